/*
 * Describes a chapter: an inclusive page range, a star requirement for unlocking, a fragment price
 * and a CNY product ID, along with its display texts and assets.
 */
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{
  	public class IntRange
  	{
    	public int MinValue;
    	public int MaxValue;

    	/// <summary>
    	/// Counts both ends: MinValue 3 and MaxValue 7 give 5. A MaxValue below MinValue gives zero
    	/// or a negative number.
    	/// </summary>
    	public int RangeSize()
    	{
      	return MaxValue-MinValue+1;
    	}
  	}

  	public class LevelChapterData{
      	[DisplayName("章节ID")]
      	public int ChapterID;
      	[DisplayName("章节名称")]
      	public string ChapterName;
      	[DisplayName("游戏模式")]
      	public string GameModeName;
      	[DisplayName("解锁需要的星级数")]
      	public int UnlockStarNumber;
      	[DisplayName("封面资源")]
      	public string MaterialName;
      	[DisplayName("背景资源")]
      	public string BGIconName;
      	[DisplayName("页数区间")]
      	public IntRange PageRange;
      	[DisplayName("特效颜色Key")]
      	public string FxColorKey;
      	[DisplayName("是否是ComingSoon")]
      	public bool IsComingSoon;
      	[DisplayName("解锁描述")]
      	public string LockDescription;
      	[DisplayName("书本简介")]
      	public string Introduction;
      	[DisplayName("名言")]
      	public string WellKnownRemark;
      	[DisplayName("出处")]
      	public string RemarkBookName;

      	/// <summary>
      	/// FragmentPrice is the fragment count for unlocking; ProductID names the product for a CNY
      	/// unlock.
      	/// </summary>
      	[DisplayName("碎片解锁")]
      	public int FragmentPrice;
      	[DisplayName("CNY解锁")]
      	public string ProductID;
    }
}
