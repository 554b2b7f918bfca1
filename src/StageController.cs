/*
 * Builds the stage prefab that is asked for and announces when it is ready. Stage prefabs and
 * named position points are looked up by GameObject name. BuildStage swaps in the stage instance
 * and forces BuildState. BuildState waits until animator layer 0 reaches normalized time 0.7, then
 * moves to IdleState, whose entry raises BuildStageFinish. EmptyState is the resting state before
 * any build.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class StageController : MonoBehaviour {

	public Animator animator;
	private HierarchicalStateMachine hsm;

	public Transform stageParent;

	public GameObject[] stageList;

	public Transform[] positionList;

	private string stagePrefabName;
	private GameObject stageObj;

	private Dictionary<string, Transform> positionDictionary;
	private Dictionary<string, GameObject> stageDictionary;

	internal event Action BuildStageFinish;

	void Awake()
	{
		hsm = new HierarchicalStateMachine(false, this.gameObject);

		List<IState> stateList = new List<IState>();
		stateList.Add(new BuildState(this, hsm));
		stateList.Add(new IdleState(this, hsm));
		stateList.Add(new EmptyState(this, hsm));

		hsm.Init(stateList, "EmptyState");

		positionDictionary = new Dictionary<string, Transform>();
		foreach(var item in positionList)
		{
			// Positions and stages are keyed by object name, so duplicate names make Add throw.
			positionDictionary.Add(item.name, item);
		}

		stageDictionary = new Dictionary<string, GameObject>();
		foreach(var item in stageList)
		{
			stageDictionary.Add(item.name, item);
		}
	}

	void Update()
	{
		hsm.Update();
	}

	public Vector3 ConvertPointToStagePosition(string pointName)
	{
		if (positionDictionary.ContainsKey(pointName))
		{
			// Returns the point's local position, not its world position.
			return positionDictionary[pointName].transform.localPosition;
		}
		return Vector3.zero;
	}
	
	public void BuildStage(string prefabName)
	{

		// When the same stage is asked for again, the instance and its animator are reused and
		// only the build wait restarts.
		if (stagePrefabName == prefabName)
		{
			hsm.ForceChangeState("BuildState");
			return;
		}

		if (stageObj != null)
		{
			Destroy(stageObj);
			stageObj = null;
		}

		// A name that is not in stageList throws KeyNotFoundException here, after the previous
		// stage has already been destroyed.
		var prefab = stageDictionary[prefabName];
		stageObj = Instantiate(prefab);
		stageObj.transform.SetParent(stageParent);
		animator = stageObj.GetComponent<Animator>();

		stagePrefabName = prefabName;

		hsm.ForceChangeState("BuildState");
	}

	private class EmptyState: State<StageController>
	{
		public EmptyState(StageController actor, HierarchicalStateMachine hsm) : base (actor, hsm) {}

	}

	private class BuildState: State<StageController>
	{
		public BuildState(StageController actor, HierarchicalStateMachine hsm) : base (actor, hsm) {}

		public override void Update()
		{
			// Reads the animator of the latest stage instance and moves on once layer 0's
			// normalized time reaches 0.7.
			if (owner.animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.7f)
			{
				hsm.ChangeState("IdleState", true);
			}
		}
	}

	private class IdleState: State<StageController>
	{
		public IdleState(StageController actor, HierarchicalStateMachine hsm) : base (actor, hsm) {}

		public override void OnEnter()
		{
			// Raised on every entry into IdleState, so each build produces one notification.
			if (owner.BuildStageFinish != null)
			{
				owner.BuildStageFinish();
			}
		}
	}


}
