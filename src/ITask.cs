/*
 * A task contract: start the task, then poll Progress and IsDone.
 */
using Gravity.DOB;

public interface ITask {

	float Progress { get; }

	bool IsDone { get; }

	void StartTask();
}
