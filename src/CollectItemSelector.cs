/*
 * Only in design mode, a click passes this component, with its row and column indices, to the map
 * editor; in other modes clicks are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CollectItemSelector : MonoBehaviour, IPointerClickHandler
{
	[SerializeField]
	public int rowIndex;
	[SerializeField]
	public int columnIndex;

	public void OnPointerClick(PointerEventData eventData)
	{
		if (GamePlayStateController.Instance.gameMode != GamePlayStateController.GameMode.DesignMode)
		{
			return;
		}

		GamePlayStateController.Instance.mapEditor.OnSelectCollectItem(this);
	}
}
