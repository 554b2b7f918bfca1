/*
 * Holds card, story and script configuration. CardItemData describes a card and its unlock
 * condition. StoryItemData places a description ID and an optional inset illustration in a card
 * slot. ScriptItemData lists the actors for a stage prefab, each with a card slot, a position and
 * a prefab name.
 */
using System.Collections.Generic;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{
  	/// <summary>
  	/// Item ID and amount, used as a card's unlock condition.
  	/// </summary>
  	public class UnlockCardInfo
	{
		public string ItemID;
		public int Amount;
	}

	public class CardItemData : IItemData {
		[DisplayName("图标名")]
		public string IconName;
		[DisplayName("卡牌名称")]
		public string Name;
		[DisplayName("卡牌描述")]
		public string Description;
		[DisplayName("解锁描述")]
		public string UnlockDesc;
		[DisplayName("无尽卡牌解锁描述")]
		public string EndlessUnlockDesc;
		[DisplayName("解锁条件")]
		public UnlockCardInfo UnlockCardInfo;
		public bool ContentScroll;

		#region IItemData implementation
		public ItemType ItemType {
			get;
			set;
		}
		public string ItemID {
			get;
			set;
		}
		#endregion
	}

    public class StoryDescItemData
    {
        public string ItemID { get; set; }
        [DisplayName("描述")]
        public string Description;
    }

    public class StoryItemData
    {
      	public string ItemID { get; set; }
        [DisplayName("CardID")]
        public string CardID;
      	[DisplayName("描述ID")]
      	public string DescriptionID;
      	[DisplayName("排版类型")]
      	public StoryCategory StoryCategory;
      	[DisplayName("是否有插图")]
      	public bool UseInset;
      	[DisplayName("插图资源名称")]
      	public string InsetIconName;
      	[DisplayName("插图描述")]
      	public string InsetDesc;

      	public CardSlotItem CardSlot;
    }

    public class ScriptItemData
    {
      	public string ItemID;

      	public string StagePrefabName;
      	[DisplayName("配置")]
      	public List<ActorConfigItem> Actors;
    }

    /// <summary>
    /// One actor placement in a script: its card slot, a position string and a prefab name.
    /// </summary>
    public class ActorConfigItem{
      	public CardSlotItem CardSlot;
      	public string Position;
      	public string PrefabName;
    }
}
