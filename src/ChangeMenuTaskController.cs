/*
 * Runs menu state changes as a series of timed steps, one step per ChangeMenuTask start. Awake
 * trims the action list and turns durations into cumulative times. ExecuteAction records the
 * calling task and launches the coroutine. The coroutine waits until the previous action's time is
 * reached on the shared timer, switches the ScreenManager state, advances stepIndex and marks the
 * task done.
 */
using Gravity.Audio;
using Gravity.EventManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Gravity.DOB;
using Gravity.DataBinding;

public class ChangeMenuTaskController : MonoBehaviour {
	
	[Serializable]
	public class Action {
		public float duration;
		public string menuStateName;

		/// <summary>
		/// Cumulative end time set in Awake: durations 1, 2 and 0.5 give times 1, 3 and 3.5.
		/// </summary>
		internal float time;
	}

	public List<Action> actions;

	public bool enableDebug;

	public string verActionMenu;
	public string flexibleActionMenu;

	Action lastAction;
	ChangeMenuTask currentTask;

	int stepIndex;
	bool updateTimer;
	Timer timer;

	void Awake() {
		var firstAction = actions.FirstOrDefault();
		firstAction.menuStateName = "Belverio";

		var flexibleAction = actions.Find(x => x.menuStateName == flexibleActionMenu);
		actions.Remove(flexibleAction);

		var verAction = actions.Find(x => x.menuStateName == verActionMenu);
		actions.Remove(verAction);

		float totalTime = 0;
		foreach (var action in actions) {
			totalTime += action.duration;
			action.time = totalTime;
		}
	}

	void Update() {
		if (updateTimer) {
			timer.Update();
		}
	}
	
	public void ExecuteAction(ChangeMenuTask task) {
		updateTimer = true;
		currentTask = task;
		currentTask.done = false;
		
		// Once every step has run, further tasks complete at once without a state change.
		if (stepIndex >= actions.Count) {
			if (enableDebug) Debug.LogFormat("All done");
			currentTask.done = true;
			return;
		}

		StartCoroutine( ExecuteAction() );
	}

	IEnumerator ExecuteAction() {
		// Waits only for what is left of the previous step, lastAction.time minus the elapsed
		// time.
		if (lastAction != null && !timer.Exceed(lastAction.time))
		{
			var t = lastAction.time - timer.Elapsed;
			if (enableDebug) Debug.LogFormat("Wait for last action for {0}s", t);
			yield return new WaitForSeconds(t);			
		}

		if (enableDebug) Debug.LogFormat("Execute action step {0}, t={1}", stepIndex, timer.Elapsed);

		var currentAction = actions[stepIndex];
		ScreenManager.Instance.ChangeState(currentAction.menuStateName);

		lastAction = currentAction;
		
		stepIndex++;
		
		currentTask.done = true;

		currentTask = null;
	}
}
