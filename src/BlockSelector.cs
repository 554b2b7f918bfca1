/*
 * Forwards a click on this grid cell to the map editor's OnSelectEmpty, but only in design mode;
 * clicks in any other mode are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BlockSelector : MonoBehaviour, IPointerClickHandler
{
    public int rowIndex;
    public int columnIndex;
	
	public void OnPointerClick(PointerEventData eventData)
	{
		if(GamePlayStateController.Instance.gameMode != GamePlayStateController.GameMode.DesignMode)
		{
			return;
		}			
		GamePlayStateController.Instance.mapEditor.OnSelectEmpty(this);		
	}
}
