/*
 * Drives an animated actor through a three-state machine: waiting, playing an entry animation, and
 * idling. Awake registers the states and starts in ExitState, and Update ticks the machine each
 * frame. PrepareFroStage and ShowActor force the machine back to waiting or into entry. The entry
 * state hands over to idle once the layer-0 animation is 90% through. Idle fires random animator
 * triggers and can time back out to waiting; on a first play it also reports a play flag to the
 * server and invokes a one-shot callback.
 */
using System;
using System.Collections.Generic;
using Gravity.DOB;
using UnityEngine;

public class ActorController : MonoBehaviour
{
    public enum ActorState
    {
        Wait = 0,
        Enter = 1,
        Idle = 2,
    }

    public Animator animator;

    [Header("Idle")]
    public bool enableRandom;

    public float randomRate;

    public string[] randomTrigger;

    [Header("Exit")]
    public bool enableExit;

    public float exitWaitTime;

    public bool enableDebug;

    private HierarchicalStateMachine hsm;

    /// <summary>
    /// Set by other code before entry. While it is true, each idle entry sends the play flag.
    /// IdleState clears it once layer 0 reaches an Idle-tagged state, which also fires
    /// FirstEnterFinish once and then drops it.
    /// </summary>
    internal bool IsFirstPlay;

    internal CardSlotItem slotItem;

    internal ActorState State;

    internal Action FirstEnterFinish;

    private const string EnterTrigger = "Enter";

    private const string ExitTrigger = "Exit";

    private const string IdleTag = "Idle";

    private void Awake()
    {
        hsm = new HierarchicalStateMachine(enableDebug, gameObject);
        List<IState> list = new List<IState>();
        list.Add(new IdleState(this, hsm));
        list.Add(new EnterState(this, hsm));
        list.Add(new ExitState(this, hsm));
        // Starting in ExitState leaves State at Wait until ShowActor forces entry.
        hsm.Init(list, "ExitState");
    }

    private void Update()
    {
        hsm.Update();
    }

    public void PrepareFroStage(Vector3 local)
    {
        // Only x and z come from the argument; the current local y is kept.
        base.transform.localPosition = new Vector3(local.x, base.transform.localPosition.y, local.z);
        hsm.ChangeState("ExitState", forceChange: true);
    }

    public void ShowActor()
    {
        hsm.ChangeState("EnterState", forceChange: true);
    }

    private bool CheckCardCollect()
    {
        LevelPageModel selectedPageItem = GameStateManager.Instance.SelectedPageItem;
        return true;
    }

    private class EnterState : State<ActorController>
    {
        public EnterState(ActorController actor, HierarchicalStateMachine hsm)
            : base(actor, hsm)
        {
        }

        public override void OnEnter()
        {
            owner.State = ActorState.Enter;
            owner.animator.SetTrigger("Enter");
        }

        public override void Update()
        {
            // normalizedTime is read from whatever state layer 0 is currently playing. Once it
            // passes 0.9 (90% of one loop), the actor is forced into idle.
            if (owner.animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.9f)
            {
                hsm.ChangeState("IdleState", forceChange: true);
            }
        }
    }

    private class IdleState : State<ActorController>
    {
        private Timer timer;

        private Timer exitTimer;

        public IdleState(ActorController actor, HierarchicalStateMachine hsm)
            : base(actor, hsm)
        {
        }

        public override void OnEnter()
        {
            owner.State = ActorState.Idle;
            // Both timers are rebuilt on every entry, so their countdowns restart each time idle
            // is re-entered.
            timer = new Timer(owner.randomRate, false);
            if (owner.enableExit)
            {
                exitTimer = new Timer(owner.exitWaitTime, false);
            }
            // The page type decides which ID identifies the play flag: a level page sends its page
            // ID, an endless level sends its item ID, and any other page type sends nothing.
            if (owner.IsFirstPlay)
            {
                IStoryPage selectedStoryPage = GameStateManager.Instance.SelectedStoryPage;
                if (selectedStoryPage is LevelPageModel)
                {
                    int pageID = (selectedStoryPage as LevelPageModel).PageID;
                    ClientService.Instance.ServerService.SetOperaPlayFlag(pageID, owner.slotItem);
                }
                else if (selectedStoryPage is EndlessLevelModel)
                {
                    string itemID = (selectedStoryPage as EndlessLevelModel).LevelData.ItemID;
                    ClientService.Instance.ServerService.SetEndlessOperaPlayFlag(itemID, owner.slotItem);
                }
            }
        }

        public override void Update()
        {
            if (owner.IsFirstPlay && owner.animator.GetCurrentAnimatorStateInfo(0).IsTag("Idle"))
            {
                owner.IsFirstPlay = false;
                if (owner.FirstEnterFinish != null)
                {
                    owner.FirstEnterFinish();
                    owner.FirstEnterFinish = null;
                }
            }
            // The exit check runs first, and the random trigger block below still runs in the same
            // call after a forced change to ExitState.
            if (owner.enableExit)
            {
                exitTimer.Update();
                if (exitTimer.IsEnd)
                {
                    hsm.ChangeState("ExitState", forceChange: true);
                }
            }
            if (owner.randomTrigger.Length >= 1)
            {
                timer.Update();
                if (timer.IsEnd)
                {
                    // Integer Random.Range excludes the upper bound, so with 3 triggers the index
                    // is 0, 1 or 2.
                    string text = owner.randomTrigger[UnityEngine.Random.Range(0, owner.randomTrigger.Length)];
                    owner.animator.SetTrigger(text);
                    timer.Reset();
                }
            }
        }
    }

    private class ExitState : State<ActorController>
    {
        public ExitState(ActorController actor, HierarchicalStateMachine hsm)
            : base(actor, hsm)
        {
        }

        public override void OnEnter()
        {
            owner.State = ActorState.Wait;
        }
    }
}
