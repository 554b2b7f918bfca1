/*
 * Holds a facing rotation, identity for left and 180 degrees about Y otherwise, and applies it
 * again in every LateUpdate.
 */
using UnityEngine;

public class CharacterHelper : MonoBehaviour 
{
	public Transform target;

	Quaternion currentRotation;

	void LateUpdate()
	{
		transform.rotation = currentRotation;
	}

	public void SetRotation(bool faceLeft)
	{
		if(faceLeft)
		{
			currentRotation = Quaternion.identity;
		}
		else
		{
			currentRotation = Quaternion.Euler(0, 180f, 0);
		}
	}
}
