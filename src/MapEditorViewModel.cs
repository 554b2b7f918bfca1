using UnityEngine;

/// <summary>
/// Level editor of design mode: one thing on the map is selected at a time (a block, a collectible
/// or an empty cell), and only the selected block may be dragged.
/// </summary>
public class MapEditorViewModel : MonoBehaviour
{
    private Component selected;

    public bool CheckBlockCanSelect(BlockItem item)
    {
        return selected != item;
    }

    public bool CheckBlockCanMove(BlockItem item)
    {
        return selected == item;
    }

    public void OnSelectItem(BlockItem item)
    {
        selected = item;
    }

    public void OnSelectCollectItem(CollectItemSelector item)
    {
        selected = item;
    }

    public void OnSelectEmpty(BlockSelector cell)
    {
        selected = cell;
    }
}
