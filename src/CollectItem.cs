/*
 * A pickup that reacts when the player touches it. In an endless level it raises the step budget
 * of every task; otherwise it records a collected item and shows the new-item view. In both cases
 * it then plays a sound and hides itself. Outside design mode, when external data is in use, Start
 * picks the icon: a fixed name for endless levels, or the icon of the fragment that unlocks the
 * selected level's card. The named value converter turns that name into a sprite.
 */
using UnityEngine;
using Gravity.DOB;
using Gravity.DataBinding;

public class CollectItem : MonoBehaviour
{
	public BlockItem owner;
	public SpriteRenderer spriteRender;
	public string valueConverterName;

	private void Start()
	{
		if (spriteRender == null)
		{
			spriteRender = this.GetComponentInChildren<SpriteRenderer>();
		}

		if (GamePlayStateController.Instance.gameMode == GamePlayStateController.GameMode.DesignMode)
		{
			return;
		}

		if (InGameGameData.Instance.UseExternal)
		{
			string iconName = string.Empty;
			// If no fragment item is found for the card, the converter still runs with the name
			// unchanged from its initial value.
			if (EndlessLevelDataContainer.Instance.levelType == Gravity.DOB.LevelType.EndlessLevel)
			{
				iconName = "icon_jiabushu";
			}
			else
			{
				var nestedLevelData = GameStateManager.Instance.SelectedLevelNode.NestLevelData;
				var cardAssetName = nestedLevelData.CardAssetName;

				var cardItem = GameDataSet.Instance.GetCardItemData(cardAssetName);
				var fragmentItem = GameDataSet.Instance.GetFragmentItemData(cardItem.UnlockCardInfo.ItemID);
				if (fragmentItem != null)
				{
					iconName = fragmentItem.IconName;
				}
			}
			var converter = ValueConverterProvider.Instance.GetValueConverter(valueConverterName);
			spriteRender.sprite = converter.Convert(iconName, typeof(Sprite)) as Sprite;
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (!other.CompareTag("Player"))
		{
			return;
		}

		if (EndlessLevelDataContainer.Instance.levelType == Gravity.DOB.LevelType.EndlessLevel)
		{
			ObservableList<GameTaskModel> taskList = TaskViewModel.Instance.TaskList;
			foreach (GameTaskModel taskItem in taskList)
			{
				++taskItem.MaxProgress;    // 计数+1
			}

			// The last task in the list sets the displayed target; for example, a MaxProgress of
			// 9.6 rounds to 10.
			TaskViewModel.Instance.TargetValue = Mathf.RoundToInt(taskList [taskList.Count - 1].MaxProgress);

			// 随机目标，要按照添加进去的顺序来检测
			var remainStep = Mathf.RoundToInt(taskList [taskList.Count - 1].MaxProgress - taskList [taskList.Count - 1].CurrentDoneProgress);

			// A negative remainder means more progress is done than allowed. For example,
			// MaxProgress 10 with CurrentDoneProgress 12 gives -2, which is shown in red and
			// reported as not enough steps.
			if (remainStep < 0)
			{
				TaskViewModel.Instance.TargetValueRemain = string.Format("<color=red>{0}</color>", remainStep);
				GamePlayStateController.Instance.OnStepNotEnough();
			}
			else if (remainStep == 0)
			{
				// At exactly zero steps left, when not connected to the goal zone, a message box
				// opens and the remaining-steps text is left as it was.
				if (EndlessLevelDataContainer.Instance.levelType == Gravity.DOB.LevelType.EndlessLevel
					&& !GamePlayStateController.Instance.connectGoalZone)
				{
					MessageBoxManager.Instance.Open("EndlessStepMessageBox", new MessageBoxManager.MessageBoxArgs());
				}
			}
			else
			{
				TaskViewModel.Instance.TargetValueRemain = remainStep.ToString();
				GamePlayStateController.Instance.OnStepEnough();
			}

			TaskViewModel.Instance.RemainSteps = remainStep;
			StarFlyController.Instance.OnCollectStep();
		}
		else
		{
			InGameGameData.Instance.OnCollectItem();
			NewCollectItemViewModel.Instance.EnableNewCollectItemView();
		}

		// The sound only plays when an audio manager instance exists.
		if(GameAudioManager.GetInstance()) 
		GameAudioManager.GetInstance().PlayMultipleAudio(AudioName.CollectItem, this);

		Kill();
	}

	/// <summary>
	/// Deactivates rather than destroys, so ResetItem can show the same item again.
	/// </summary>
	private void Kill()
	{
		gameObject.SetActive(false);
	}

	public void ResetItem()
	{
		gameObject.SetActive(true);
	}
}
