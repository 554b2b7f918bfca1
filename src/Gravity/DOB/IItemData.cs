/*
 * Any item identified by its ItemType together with its string ItemID.
 */
namespace Gravity.DOB
{
    public interface IItemData
    {
        ItemType ItemType { get; }
        string ItemID { get; }
    }
}
