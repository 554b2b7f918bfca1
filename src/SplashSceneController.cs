/*
 * Plays a timed script of menu changes at splash start and then hands off to the start-up screen.
 * ResetAction, run from Awake, keeps the actions whose platform filter passes, gives each a start
 * time equal to the summed durations before it, and executes the first. Update advances each time
 * the current action's end time is exceeded. When none are left, OnEnd marks the script finished
 * and StartGameLoading sets Done, activates startUp and enters the InfoPanel menu. ContinueCommand
 * calls the same method but has no effect before the script ends.
 */
using Gravity;
using Gravity.DataBinding;
using Gravity.DOB;
using Gravity.Platform;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SplashSceneController : BindableMonoBehaviour
{
    public enum Function
    {
        ChangeMenu,
    }

    [Serializable]
    public class Action
    {
        public float duration;
        public PlatformType platformFilter;
        public Function function;
        public string stringValue;

        internal float time;
    }

    private const string BindName = "SplashSceneController";
    public GameObject startUp;

    public Action[] actions;

    private Timer timer;
    private Action current;
    private List<Action> pendingActionList;
    private float totalTimer;
    private bool end;
    private bool done;

    public bool enableDebug = true;

    public bool Done
    {
        get
        {
            return done;
        }
        set
        {
            // Set through the base class's SetProperty under the name "Done".
            SetProperty(ref done, value, "Done");
        }
    }

    public ICommand ContinueCommand
    {
        get;
        private set;
    }

    private void Awake()
    {
        pendingActionList = new List<Action>();
        
        if (Application.isMobilePlatform)
        {
            Application.targetFrameRate = 60;
        }
        
        ResetAction();
    }

    private void Start()
    {
        ContinueCommand = new RelayCommand(StartGameLoading, null);
        BindUtility.AddSource(this, BindName);
    }

    private void OnDestroy()
    {
        BindUtility.RemoveSource(this);
    }

    private void Update()
    {
        timer.Update();
        // A loop rather than a single check, so one long frame can pass several deadlines. With
        // actions ending at 1 and 3 seconds, a jump to 3.2 advances past both in the same frame.
        while (current != null)
        {
            if (!timer.Exceed(current.time + current.duration)) { break; }
            Advance();
        }
    }

    private void Advance()
    {
        // On the first call current is null, so nothing is removed.
        pendingActionList.Remove(current);
        current = GetCurrentAction();

        // If no action is kept, this branch runs during Awake and the script ends at once.
        if (current == null)
        {
            OnEnd();
        }
        else
        {
            ExecuteAction(current);
        }
    }

    private void OnEnd()
    {
        if (enableDebug)
        {
            Debug.LogFormat("OnEnd, elapsed={0}", timer.Elapsed);
        }
        end = true;
        StartGameLoading();
    }

    private void ResetAction()
    {
        pendingActionList.Clear();
        foreach (var action in actions)
        {
            var platformFilter = action.platformFilter;
            // Only actions with the None or Test filter are kept; the others are skipped and
            // take no time.
            if (platformFilter != PlatformType.None && platformFilter != PlatformType.Test) { continue; }
            // Example: kept durations of 1, 2 and 0.5 get start times of 0, 1 and 3.
            action.time = totalTimer;
            totalTimer += action.duration;
            pendingActionList.Add(action);
        }

        // Times already rise in array order. List.Sort is not stable, so actions with equal start
        // times, which zero durations produce, may swap places.
        pendingActionList.Sort((lhs, rhs) => lhs.time.CompareTo(rhs.time));

        current = null;
        Advance();
    }

    private Action GetCurrentAction()
    {
        if (pendingActionList.Count == 0) { return null; }
        return pendingActionList[0];
    }

    private void ExecuteAction(Action action)
    {
        switch (action.function)
        {
            case Function.ChangeMenu:
                ScreenManager.Instance.ChangeState(action.stringValue);
                break;
            
            default:
                Debug.LogErrorFormat("Unhandled function {0}", action.function);
                break;
        }

        if (enableDebug)
        {
            Debug.LogFormat("Execute action={0}, value={1}, elapsed={2}", action.function, action.stringValue, timer.Elapsed);
        }
    }
    
    private void StartGameLoading()
    {
        // end keeps ContinueCommand from running the hand-off before the script finishes.
        if (!end) return;
        
        Done = true;
        startUp.SetActive(true);
        
        ScreenManager.Instance.EnterMenu("InfoPanel");
    }
}
