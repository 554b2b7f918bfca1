/*
 * On start, registers the book controller with both the level-node and endless view models set in
 * the inspector.
 */
using UnityEngine;

public class BookControllerRegister : MonoBehaviour
{
	public LevelNodeViewModel levelNode;
	public EndlessLevelViewModel endlessNode;

	private void Start()
	{
		levelNode.RegisterBookController();
		endlessNode.RegisterBookController();
	}
}
