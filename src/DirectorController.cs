/*
 * Spawns the actors that a script asks for and reveals them on a stage. SubmitScript looks up the
 * script data and drops actors whose card slot is not set on the selected story page. It spawns
 * the first actor for each prefab name at once, queues the rest for DelayPrepareForStage, and then
 * asks the StageController to build the stage. When the stage raises BuildStageFinish, every
 * spawned actor not marked first-play is shown and polled until Idle, and then
 * PreorderActorEnterFinish fires. First-play actors stay hidden until NewActorEnter is called with
 * their slot.
 */
using System;
using UnityEngine;
using Gravity.DOB;
using System.Collections;
using System.Collections.Generic;

public class DirectorController : MonoBehaviour {

    public Transform controllerPoint;
    public StageController stage;
    /// <summary>
    /// Raised once every actor shown at stage completion has reached Idle, or at once when there
    /// were none to show.
    /// </summary>
    internal event Action PreorderActorEnterFinish;
    internal event Action NewActorEnterFinish;
    /// <summary>
    /// Raised only through ActorAnnounceScaleFinish; it is fine for the event to have no listener.
    /// </summary>
    internal event Action AnnounceScale;

    public Camera camera;

    [Header("Actor Prefab")]
    public GameObject[] actorPrefabs;
    private List<ActorController> actorList;
    private Dictionary<string, GameObject> actorPrefabDic;

    private List<ActorConfigItem> pendingActorList;

    private static DirectorController instance;
    /// <summary>
    /// Awake stores the instance directly, so the scene search runs only before Awake or after
    /// OnDestroy has cleared the reference.
    /// </summary>
    public static DirectorController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<DirectorController>();
            }
            return instance;
        }
    }
    
    /// <summary>
    /// Seconds to wait before each queued duplicate actor spawns; the wait also comes before the
    /// first queued actor.
    /// </summary>
    public float pendingItemInterval = 1f;

    void Awake()
    {
        instance = this;
        pendingActorList = new List<ActorConfigItem>();
        actorList = new List<ActorController>();
        actorPrefabDic = new Dictionary<string, GameObject>();
        foreach (var item in actorPrefabs)
        {
            // Prefabs are keyed by GameObject name. Two prefabs with the same name make Add throw,
            // and each script's PrefabName must match a name exactly.
            actorPrefabDic.Add(item.name, item);
        }

        // Subscribing once here means every later stage build starts the reveal of the actors
        // submitted before it.
        stage.BuildStageFinish += OnSetUpStageFinish;

        // The actor parent stays hidden until a script is submitted.
        controllerPoint.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        if (stage != null)
        {
            stage.BuildStageFinish -= OnSetUpStageFinish;
        }

        PreorderActorEnterFinish = null;
        instance = null;
    }

    public void SubmitScript(string scriptID)
    {
        ScriptItemData itemData = GameDataSet.Instance.GetScriptItemData(scriptID);

        if (itemData == null)
        {
            // An unknown script id leaves the current actors, the queue and the stage as they are.
            return;
        }

        actorList.Clear();
        pendingActorList.Clear();
        controllerPoint.gameObject.SetActive(true);

        GameObject prefab = null;
        ActorController item = null;

        List<string> records = new List<string>();

        Vector3 localPosition = Vector3.one;
        foreach (var actor in itemData.Actors)
        {
            // An actor whose slot is not set in CardSlotFlag is neither spawned nor queued.
            if (!CheckCollectCard(actor.CardSlot)) continue;
            
            // Only the first actor of each prefab name spawns now. For actors A, B and A, both A
            // and B spawn at once and the second A is queued.
            if (records.Contains(actor.PrefabName))
            {
                pendingActorList.Add(actor);
                continue;
            }


            // A PrefabName with no matching prefab throws KeyNotFoundException.
            prefab = actorPrefabDic[actor.PrefabName];
            item = Instantiate(prefab).GetComponent<ActorController>();
            item.transform.SetParent(controllerPoint);

            // A point name that is not in the stage's position list gives Vector3.zero.
            localPosition = stage.ConvertPointToStagePosition(actor.Position);

            item.PrepareFroStage(localPosition);
            item.IsFirstPlay = CheckFirstPlay(actor.CardSlot);
            item.slotItem = actor.CardSlot;

            records.Add(actor.PrefabName);

            actorList.Add(item);
        }

        if (pendingActorList.Count > 0)
        {
            StartCoroutine(DelayPrepareForStage());
        }

        // The stage build starts after the immediate actors are in actorList, so
        // OnSetUpStageFinish can see them.
        stage.BuildStage(itemData.StagePrefabName);

    }

    private IEnumerator DelayPrepareForStage()
    {
        GameObject prefab = null;
        ActorController actor = null;

        Vector3 localPosition = Vector3.one;
        while (pendingActorList.Count > 0)
        {
            yield return new WaitForSeconds(pendingItemInterval);

            // Queued actors spawn in submission order, one per interval, until the queue is empty.
            var item = pendingActorList[0];
            pendingActorList.Remove(item);

            prefab = actorPrefabDic[item.PrefabName];
            actor = Instantiate(prefab).GetComponent<ActorController>();
            actor.transform.SetParent(controllerPoint);

            localPosition = stage.ConvertPointToStagePosition(item.Position);


            actor.PrepareFroStage(localPosition);
            actor.IsFirstPlay = CheckFirstPlay(item.CardSlot);
            actor.slotItem = item.CardSlot;
            actorList.Add(actor);
        }
    }

    public void TheEnd()
    {
        controllerPoint.gameObject.SetActive(false);

        ActorController item = null;
        // Taking from the front until the list is empty removes and destroys every actor without
        // enumerating a list that is changing.
        while (actorList.Count > 0)
        {
            item = actorList[0];
            actorList.Remove(item);
            Destroy(item.gameObject);
        }
    }

    public void ActorAnnounceScaleFinish()
    {
        if (null != AnnounceScale)
        {
            AnnounceScale();
        }
    }

    public void NewActorPlayFinish()
    {
        NewActorEnterStateFinish();
    }

    public void NewActorEnter(CardSlotItem slotItem)
    {
        foreach (var item in actorList)
        {
            // Only first-play actors of the given slot are shown here; the others were already
            // shown when the stage finished.
            if (item.IsFirstPlay && item.slotItem == slotItem)
            {
                item.ShowActor();
            }
        }
    }

    private void NewActorEnterStateFinish()
    {
        if (NewActorEnterFinish != null)
        {
            NewActorEnterFinish();
        }
    }

    private void OnSetUpStageFinish()
    {
        List<ActorController> itemList = new List<ActorController>();
        foreach (var item in actorList)
        {
            // First-play actors stay hidden until NewActorEnter names their slot.
            if (item.IsFirstPlay)
            {
                continue;
            }
            item.ShowActor();
            itemList.Add(item);
        }
        StartCoroutine(CheckActorState(itemList));
    }

    /// <summary>
    /// Checks the shown actors once per frame and removes each one that has reached Idle. It raises
    /// PreorderActorEnterFinish when none are left.
    /// </summary>
    private IEnumerator CheckActorState(List<ActorController> itemList)
    {
        if (itemList == null)
        {
            if (PreorderActorEnterFinish != null)
            {
                PreorderActorEnterFinish();
            }
            yield break;
        }

        if (itemList.Count < 1)
        {
            if (PreorderActorEnterFinish != null)
            {
                PreorderActorEnterFinish();
            }
            yield break;
        }

        // Idle actors are gathered first and removed after the loop, because removing from
        // itemList while enumerating it would throw.
        List<ActorController> pendignList = new List<ActorController>();
        while (itemList.Count > 0)
        {
            yield return null;
            foreach (var item in itemList)
            {
                if (item.State == ActorController.ActorState.Idle)
                {
                    pendignList.Add(item);
                }
            }

            foreach (var item in pendignList)
            {
                itemList.Remove(item);
            }
            pendignList.Clear();
        }

        if (PreorderActorEnterFinish != null)
        {
            PreorderActorEnterFinish();
        }
    }

    private bool CheckFirstPlay(CardSlotItem item)
    {
        var model = GameStateManager.Instance.SelectedStoryPage as IStoryPage;
        // The slot counts as a first play when its bit is set in CardSlotFlag and clear in
        // PlayFlag. For example, item 0b0100 with CardSlotFlag 0b0101 and PlayFlag 0b0001 gives
        // true.
        var has = (model.CardSlotFlag & item) != 0;
        return has && ((model.PlayFlag & item) == 0);
    }

    private bool CheckCollectCard(CardSlotItem item)
    {
        var model = GameStateManager.Instance.SelectedStoryPage as IStoryPage;
        // Unlike CheckFirstPlay, this ignores PlayFlag, so slots that were already played still
        // spawn.
        var has = (model.CardSlotFlag & item) != 0;
        return has;
    }
}
