/*
 * Runs a level's lifecycle on a hierarchical state machine built in Awake and stepped each Update.
 * InitState waits preloadDuration, raises GameInitialized and moves to IntroState; IntroState
 * raises GameStarted once other code sets isIntroEnd; PauseState zeroes the time scale and pauses
 * audio, then undoes both on exit. Other code drives transitions by name through ChangeState,
 * reads IsPaused, and reaches the component through a lazily found Instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelStateMachine : MonoBehaviour {
    public bool enableDebug = false;    
    public event System.Action GameInitialized;
    public event System.Action GameStarted;
    public event System.Action GamePaused;
    public event System.Action GameResumed;
    public string CurrentStateName { get { return this.hsm.CurrentStateName; } }
    public float preloadDuration = 0.5f;

    public List<GameObject> preloadResourceList;

    internal bool isReady = false;
    internal bool isIntroEnd = false;
    private float timer = 0;

    /// <summary>
    /// Depends on the name string "PauseState" matching the name the machine reports for that
    /// state.
    /// </summary>
    public bool IsPaused { get { return this.hsm.In("PauseState"); } }

    private HierarchicalStateMachine hsm;
	private static LevelStateMachine instance;

	public static LevelStateMachine Instance
	{
		get
		{
			// Unity's object test treats a destroyed component as missing, so a stale reference
			// triggers a new scene search.
			if (!instance)
			{
				instance = FindObjectOfType(typeof(LevelStateMachine)) as LevelStateMachine;
				if (!instance)
				{
					Debug.Log ("Can not find LevelStateMachine instance");
				}
			}
			return instance;
		}
	}

    void Awake() {
        this.hsm = new HierarchicalStateMachine (enableDebug, this.gameObject);

        List<IState> stateList = new List<IState>();
        // Four states are registered; NormalState adds no behaviour of its own.
        stateList.Add(new InitState(this, this.hsm));
        stateList.Add(new NormalState(this, this.hsm));
        stateList.Add(new PauseState(this, this.hsm));
        stateList.Add (new IntroState (this, this.hsm));

        this.isReady = false;
        this.timer = 0;

        foreach (GameObject i in preloadResourceList) {
            GameObject go = Instantiate(i);
        }

        // Init comes last, after every state is constructed, and starts in InitState.
        this.hsm.Init(stateList, "InitState");
    }

	void OnDisable()
	{
		// Clearing the cache here makes the next Instance access search the scene again.
		instance = null;
	}

    void Update() {
        this.hsm.Update();
    }

    public void ChangeState(string state) {
        this.hsm.ForceChangeState (state);
    }

    public void StartUnloadAssets(IEnumerable<Object> assets) {
        StartCoroutine(DoUnloadAssets(assets));
    }

    IEnumerator DoUnloadAssets(IEnumerable<Object> assets) {
        // Assets are unloaded only after a two-second wait.
        yield return new WaitForSeconds(2);
        foreach (var i in assets) {
            Resources.UnloadAsset(i);
        }
        yield return null;
    }

    class InitState : State<LevelStateMachine> {
        Timer timer;
        public InitState(LevelStateMachine owner, HierarchicalStateMachine hsm) : base(owner, hsm) {
            // The timer is created once with the owner's preloadDuration and reset on each entry,
            // so re-entering InitState waits the full duration again.
            timer = new Timer(owner.preloadDuration, false);
        }
        public override void OnEnter() {
            Resources.UnloadUnusedAssets();
            timer.Reset();
        }
        public override void Update() {
            timer.Update();
            if (timer.IsEnd) {
                if (owner.GameInitialized != null) {
                    owner.GameInitialized();
                }
                this.hsm.ChangeState("IntroState", true);
            }
        }
    }
    
    class NormalState : State<LevelStateMachine> {
        public NormalState(LevelStateMachine owner, HierarchicalStateMachine hsm) : base(owner, hsm) {}
    }
    
    class PauseState : State<LevelStateMachine> {
        public PauseState(LevelStateMachine owner, HierarchicalStateMachine hsm) : base(owner, hsm) {}
        
        public override void OnEnter(){
            // Uses the "LevelStateMachine" key so OnExit can restore the same entry to 1.
            TimeController.GetInstance().SetTimeScale("LevelStateMachine", 0.0f);
            AudioListener.pause = true;
            if (owner.GamePaused != null) {
                owner.GamePaused();
            }
		}
        
        public override void OnExit(){
			TimeController.GetInstance().SetTimeScale("LevelStateMachine", 1.0f);
			AudioListener.pause = false;
			if (owner.GameResumed != null) {
				owner.GameResumed();
			}
		}
    }

    class IntroState : State<LevelStateMachine> {
        public IntroState(LevelStateMachine owner, HierarchicalStateMachine hsm) : base(owner, hsm) {}

        public override void Update() {
            if(owner.isIntroEnd) {
                if (owner.GameStarted != null) {
                    owner.GameStarted();
                }
                // Clearing the flag makes GameStarted fire once for each time the flag is set.
                owner.isIntroEnd = false;
            }
        }
    }
}
