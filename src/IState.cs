/*
 * A state contract: enter, exit, change notification, frame and fixed-step updates, and names.
 */
using UnityEngine;
using Gravity.DOB;

public interface IState {
	
	void OnEnter();

	void OnExit();

	void OnStateChange(string newState);

	void Update();

	void FixedUpdate();

	string Name { get; }

	string HierachicalName {get;}
}
