/*
 * Placeholder loading task that advances progress in stepNumber equal waits spread over duration
 * seconds, then reports done.
 */
using System.Collections;
using UnityEngine;

public class DummyTask : MonoBehaviour, ITask {
	public int stepNumber;
	public float duration;

	private float progress;
	private bool done;
	
	#region ITask implementation

	public float Progress {
		get { return progress; }
	}

	public bool IsDone {
		get { return done; }
	}

	public void StartTask () {
		StartCoroutine( DoWork() );
	}
	
	#endregion

	IEnumerator DoWork() {
		// With duration 2 and stepNumber 4, each wait lasts 0.5 seconds.
		var delta = duration / stepNumber;
		for (var i = 0; i < stepNumber; i++) {
			progress = (float)i / stepNumber;
			yield return new WaitForSeconds(delta);
		}
		progress = 1;
		done = true;
	}

}
