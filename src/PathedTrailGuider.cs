/*
 * Sends a trail object along a chain of path nodes and then returns it to where it began. Move
 * activates the trail whose key matches, clears its trail renderers, and starts the first node.
 * Update interpolates toward each node's target over that node's duration. After the last node it
 * waits delayTime and snaps back through OnMoveEnd. Calling Move during that wait snaps back
 * first.
 */
using UnityEngine;
using Gravity.DOB;
using System.Reflection;


public class PathedTrailGuider : MonoBehaviour
{
	public Transform moveTarget;
	public PathNode[] pathNodes;
	public ColorConfig[] colorConfigs;
	public float delayTime;

	private bool enableMove;
	private PathNode currentNode;
	private Timer timer;
	private int currentNodeIndex;
	private Vector3 position;
	private Vector3 startPosition;
	private bool enableDelay;

	void Update()
	{
		UpdateDelay();

		if (!enableMove)
		{
			return;
		}

		timer.Update();

		// Each leg starts from where the previous leg ended. With durations 1 and 2, the target
		// reaches node 0 after one second and node 1 two seconds later.
		moveTarget.position = Vector3.Lerp(startPosition, currentNode.target.position, timer.NormalizedTime);

		if (timer.IsEnd)
		{
			currentNodeIndex++;
			if (currentNodeIndex == pathNodes.Length)
			{
				// After the last node, the timer is reused to count delayTime for UpdateDelay.
				timer = new Timer(delayTime, false);
                enableMove = false;
                enableDelay = true;
			}
			else
			{
				currentNode = pathNodes[currentNodeIndex];
				startPosition = moveTarget.position;
				timer = new Timer(currentNode.duration, false);
			}
		}
	}

	private void UpdateDelay()
	{
		if (!enableDelay)
		{
			return;
		}
		timer.Update();

		if (timer.IsEnd)
		{
			enableDelay = false;
			OnMoveEnd();
		}
	}

	public void OnMoveEnd()
	{
		moveTarget.position = position;
	}

	/// <summary>
	/// Writes a non-public instance field of the given TrailRenderer by name through reflection.
	/// </summary>
	public static void SetPrivateField(TrailRenderer instance, string fieldname, object value)
    {
		BindingFlags flag = BindingFlags.Instance | BindingFlags.NonPublic;
		var t = instance.GetType();
		var field = t.GetField(fieldname, flag);
		field.SetValue(instance, value);
	}

	public void Move(string key)
	{
		// With no nodes or no target there is nothing to move, so the call is ignored.
		if (pathNodes.Length == 0 || moveTarget == null)
		{
			return;
		}

		if (enableDelay)
		{
			enableDelay = false;
			OnMoveEnd();
		}

		foreach (var item in colorConfigs)
		{
			// Every trail other than the matching one is turned off. If no key matches, the
			// previous moveTarget is used.
			item.trail.SetActive(item.key == key);

			if (item.key == key)
			{
				moveTarget = item.trail.transform;
			}
		}

		TrailRenderer[] arry = moveTarget.GetComponentsInChildren<TrailRenderer>();
		foreach(var item in arry)
        {
			// Clearing the trails stops a line being drawn from the snapped-back position.
			item.Clear();
        }

		// Saved so that OnMoveEnd can return the target here once the delay ends.
		position = moveTarget.position;
		startPosition = position;
		currentNodeIndex = 0;
		currentNode = pathNodes[currentNodeIndex];
		enableMove = true;
		timer = new Timer(currentNode.duration, false);
	}

	[System.Serializable]
	public class PathNode
	{
		public float duration;
		public Transform target;
	}

	[System.Serializable]
	public class ColorConfig
    {
		public GameObject trail;
		public string key;
	}
}
