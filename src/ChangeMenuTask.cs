/*
 * Loading-step task that hands StartTask to its owning ChangeMenuTaskController, which performs
 * the menu change and sets the done flag; progress is never updated here.
 */
using Gravity.Audio;
using Gravity.EventManagement;
using System;
using UnityEngine;
using Gravity.DOB;
using Gravity.DataBinding;

public class ChangeMenuTask : MonoBehaviour, ITask {

	public ChangeMenuTaskController owner;

	#region ITask

	internal bool done;
	private float progress;
	
	#region ITask implementation
	
	public float Progress {
		get { return progress; }
	}
	
	public bool IsDone {
		get { return done; }
	}
	
	public void StartTask() {
		owner.ExecuteAction(this);
	}

	#endregion	

	#endregion

}
