/*
 * Holds ad configuration types. AdvertisementItem ties an ad to a watch count, an optional
 * cooldown, an ad scene group ID, per-type fill rates and rewards. AdSceneGroupItem picks scene
 * IDs by ad type and by the running platform. AdTypeRandom turns fill rates into cumulative
 * weights, so that a rolled number selects one ad type.
 */
using System;
using System.Collections.Generic;
using Gravity.ExcelSerializer;
using UnityEngine;

namespace Gravity.DOB
{
	public class AdvertisementItem
	{
		public string ItemID;

		public AdCategory Category;

		[DisplayName("观看次数")]
		public int PlayAdCount;
		
		[DisplayName("启用倒计时")]
		public bool EnableCountDown;//倒计时
		
		[DisplayName("CD时间")]
		public TimeSpan CountDown;
		
		[DisplayName("广告组ID")]
        public String AdGroupItemID;

        [DisplayName("类型配置")]
		public List<AdsTypeItem> AdItems;

		[DisplayName("奖励物品")]
		public List<Reward> RewardItems;
		
		public int belverioAdId; 

		internal AdTypeRandom AdItemsRandom;
	}

	public class AdSceneGroupItem
	{
		public String ItemID;

		[DisplayName("备注")]
		public string Description;

		[DisplayName("静态插屏AdsceneID")]
		public List<string> StaticInterstitialIdList;

		[DisplayName("视频插屏AdsceneID")]
		public List<string> InterstitialVideoIdList;

		[DisplayName("奖励视频AdsceneID")]
		public List<string> RewardedVideoIdList;

		[DisplayName("IOS静态插屏AdsceneID")]
		public List<string> IOSStaticInterstitialIdList;

		[DisplayName("IOS视频插屏AdsceneID")]
		public List<string> IOSInterstitialVideoIdList;

		[DisplayName("IOS奖励视频AdsceneID")]
		public List<string> IOSRewardedVideoIdList;

		/// <summary>
		/// Android and every platform other than IPhonePlayer get the non-IOS lists, and only
		/// IPhonePlayer gets the IOS lists. An unlisted AdsType gets a new empty list, while a list
		/// left null in the data is returned as null.
		/// </summary>
		internal List<string> GetAdSceneIdList(AdsType type)
		{
			switch(type)
			{
				case AdsType.VideoAds:
					if(Application.platform==RuntimePlatform.Android)
					{
						return this.InterstitialVideoIdList;
					}
					if(Application.platform==RuntimePlatform.IPhonePlayer)
					{
						return this.IOSInterstitialVideoIdList;
					}
					return this.InterstitialVideoIdList;
				case AdsType.InterstitialAds:
					if(Application.platform==RuntimePlatform.Android)
					{
						return this.StaticInterstitialIdList;
					}
					if(Application.platform==RuntimePlatform.IPhonePlayer)
					{
						return this.IOSStaticInterstitialIdList;
					}
					return this.StaticInterstitialIdList;
				case AdsType.RewardedVideo:
					if(Application.platform==RuntimePlatform.Android)
					{
						return this.RewardedVideoIdList;
					}
					if(Application.platform==RuntimePlatform.IPhonePlayer)
					{
						return this.IOSRewardedVideoIdList;
					}
					return this.RewardedVideoIdList;
				default:
					return new List<string>();
			}
		}
	}

	public class AdsTypeItem
	{
		public AdsType Type;
		public int FillRate;
		
		/// <summary>
		/// Running total of FillRate up to and including this item; the AdTypeRandom constructor
		/// writes it.
		/// </summary>
		internal int Weight;
	}

	public class AdTypeRandom
	{
		/// <summary>
		/// Mutates the passed items: fill rates 30, 50 and 20 become weights 30, 80 and 100.
		/// </summary>
		public AdTypeRandom(List<AdsTypeItem> adItems)
		{
			this.adItems = adItems;

			int total = 0;
			foreach(AdsTypeItem item in adItems)
			{
				total += item.FillRate;
				item.Weight = total;
			}
		}

		/// <summary>
		/// Fixed at 100, whatever the configured fill rates add up to.
		/// </summary>
		public int TotalWeight
		{
			get
			{
				return 100;
			}
		}

		/// <summary>
		/// Returns the first item whose cumulative weight is greater than frequency. With weights
		/// 30, 80 and 100, a frequency of 30 picks the second item, and 100 or more returns null.
		/// </summary>
		public AdsTypeItem DrawItem(int frequency)
		{
			foreach(AdsTypeItem item in adItems)
			{
				if(item.Weight > frequency)
				{
					return item;
				}
			}
			return null;
		}

		private List<AdsTypeItem> adItems;
	}
}
