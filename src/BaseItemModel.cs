/*
 * Base for item view models. Its virtual ItemType, ItemID, IconName and Name default to None or
 * empty and ignore writes, so subclasses supply the real values. ItemCount works out how many of
 * this item the player holds from those virtual values. The static GetItemCount does the same for
 * any type and ID pair.
 */
using Gravity.DOB;
using Gravity.DataBinding;

public class BaseItemModel : BindableObject
{
    public BaseItemModel()
    {
    }

    public virtual ItemType ItemType
    {
        get { return ItemType.None; }
        set { }
    }

    public virtual string ItemID
    {
        get { return string.Empty; }
        set { }
    }

    public virtual string IconName
    {
        get { return string.Empty; }
        set { }
    }

    public virtual string Name
    {
        get { return string.Empty; }
        set { }
    }

    /// <summary>
    /// Only currency items produce a count. The ID is looked up in GameDataSet, and for the Gold
    /// currency type the player's Diamond value is cast to int. An unknown currency ID, any other
    /// currency type and the Character, Package and SpecialItem cases all give 0. The base class
    /// itself also gives 0, since its ItemType is None.
    /// </summary>
    public int ItemCount()
    {
        GameStateManager manager = GameStateManager.Instance;
        BagManager bag = BagManager.Instance;
        int count = 0;
        switch (ItemType)
        {
            case ItemType.Currency:
                {
                    CurrencyItemData currData = GameDataSet.Instance.GetCurrencyItemData(ItemID);
                    if (currData == null)
                    {
                        break;
                    }
                    CurrencyType type = currData.CurrencyType;
                    PlayerCharacter myHero = PlayerCharacter.Instance;

                    switch (type)
                    {
                        // 金币
                        case CurrencyType.Gold:
                            count = (int)myHero.Diamond;
                            break;
                        default:
                            count = 0;
                            break;

                    }
                }
                break;
            // 获取角色
            case ItemType.Character:
                break;
            // 获取能量
            case ItemType.Package:
                break;
            case ItemType.SpecialItem:
                break;
            default:
                break;
        }

        return count;
    }

    /// <summary>
    /// Same lookup as ItemCount but with the type and ID passed in, so no model instance is needed.
    /// For example, an ID whose currency data has type Gold returns the player's Diamond value; an
    /// ID with no currency data returns 0.
    /// </summary>
    public static int GetItemCount(ItemType itemType, string itemID)
    {
        GameStateManager manager = GameStateManager.Instance;
        BagManager bag = BagManager.Instance;
        int count = 0;
        switch (itemType)
        {
            case ItemType.Currency:
                {
                    CurrencyItemData currData = GameDataSet.Instance.GetCurrencyItemData(itemID);
                    if (currData == null)
                    {
                        break;
                    }
                    CurrencyType type = currData.CurrencyType;
                    PlayerCharacter myHero = PlayerCharacter.Instance;

                    switch (type)
                    {
                        // 金币
                        case CurrencyType.Gold:
                            count = (int)myHero.Diamond;
                            break;
                        default:
                            count = 0;
                            break;

                    }
                }
                break;
            // 获取角色
            case ItemType.Character:
                break;
            // 获取橙光
            case ItemType.Package:
                break;
            case ItemType.SpecialItem:
                break;
            default:
                break;
        }

        return count;
    }



}
