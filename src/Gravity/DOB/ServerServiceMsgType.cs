/*
 * Message-type IDs for gameplay requests: login, player and inventory data, purchases, item use,
 * level start and end, tutorials, ads, rewards, missions, month card, gacha and pet selection. All
 * 52 members have explicit, distinct values with no pattern linking related members. A new
 * member's number has to be chosen and checked against the existing ones rather than derived.
 */
using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“Â∑˛ŒÒ∆˜¿‡–Õ(◊‘∂Ø…˙≥…)<br />
	/// 47378, // Login
	/// 56275, // Logout
	/// 41605, // GetPlayerData
	/// 18886, // GetInventoryData
	/// 24355, // GetStateData
	/// 20507, // BuyShopItem
	/// 20552, // BuyItem
	/// 21901, // UseHintItem
	/// 20720, // UseStepItem
	/// 23368, // UseStillItem
	/// 55703, // RemoveCharacterNewFlag
	/// 18888, // SelectCharacter
	/// 3741, // StartStoryLevel
	/// 35854, // EndStoryLevel
	/// 24059, // UnlockLevelPage
	/// 37975, // UnlockLevel
	/// 7500, // SetLevelChapterUnlockState
	/// 2376, // SetTutorialState
	/// 1607, // GetTutorialState
	/// 42097, // SetTriggerTutorialState
	/// 23438, // GetTriggerTutorialState
	/// 12624, // GetViewAdCountDown
	/// 21199, // ViewAd
	/// 54673, // GetLastLevelID
	/// 44790, // ClaimFreeReward
	/// 34119, // GetClaimFreeRewardCountDown
	/// 12910, // SetOperaPlayFlag
	/// 65434, // UnlockChapter
	/// 19890, // ClaimLevelPageReward
	/// 12316, // SetRateGameFlag
	/// 51150, // InviteFacebookFriend
	/// 19336, // GetInviteFacebookFriendCountDown
	/// 16421, // FacebookShare
	/// 64906, // StartSubscriptionItem
	/// 17168, // ViewCreditsAd
	/// 40832, // ViewFatherGift
	/// 9566, // UnlockLevelPlayAD
	/// 20124, // ClaimDailyReward
	/// 6530, // ClaimDailyMissionReward
	/// 11093, // ClaimActivityMission
	/// 36756, // RefreshDailyMission
	/// 60859, // StartEndlessLevel
	/// 31831, // EndEndlessLevel
	/// 28935, // ClaimEndlessMission
	/// 31885, // SetEndlessOperaPlayFlag
	/// 64081, // ClaimMonthCardReward
	/// 40070, // OpenGachabox
	/// 35199, // SelectPet
	/// 64161, // StartDailyLevel
	/// 30770, // EndDailyLevel
	/// 38647, // ClaimDailyLevel
	/// 2260, // ClaimRandomEntry
	/// </summary>
	public enum ServerServiceMsgType : int
	{
		/// <summary>
		/// Login and Logout share their values, 47378 and 56275, with the members of the same names
		/// in ServerNetworkServiceMsgType.
		/// </summary>
		Login = 47378,
		Logout = 56275,
		GetPlayerData = 41605,
		GetInventoryData = 18886,
		GetStateData = 24355,
		BuyShopItem = 20507,
		BuyItem = 20552,
		UseHintItem = 21901,
		UseStepItem = 20720,
		UseStillItem = 23368,
		RemoveCharacterNewFlag = 55703,
		SelectCharacter = 18888,
		/// <summary>
		/// StartStoryLevel (3741) and EndStoryLevel (35854) have unrelated numbers, like the
		/// endless and daily start/end pairs below. One ID of a pair cannot be computed from the
		/// other.
		/// </summary>
		StartStoryLevel = 3741,
		EndStoryLevel = 35854,
		UnlockLevelPage = 24059,
		UnlockLevel = 37975,
		SetLevelChapterUnlockState = 7500,
		/// <summary>
		/// The Set/Get tutorial pairs differ in the same way: SetTutorialState is 2376, and
		/// GetTutorialState is 1607, the smallest value in this enum.
		/// </summary>
		SetTutorialState = 2376,
		GetTutorialState = 1607,
		SetTriggerTutorialState = 42097,
		GetTriggerTutorialState = 23438,
		GetViewAdCountDown = 12624,
		ViewAd = 21199,
		GetLastLevelID = 54673,
		ClaimFreeReward = 44790,
		GetClaimFreeRewardCountDown = 34119,
		SetOperaPlayFlag = 12910,
		/// <summary>
		/// UnlockChapter, at 65434, is the largest value here, so every member lies between 1607
		/// and 65434.
		/// </summary>
		UnlockChapter = 65434,
		ClaimLevelPageReward = 19890,
		SetRateGameFlag = 12316,
		InviteFacebookFriend = 51150,
		GetInviteFacebookFriendCountDown = 19336,
		FacebookShare = 16421,
		StartSubscriptionItem = 64906,
		ViewCreditsAd = 17168,
		ViewFatherGift = 40832,
		UnlockLevelPlayAD = 9566,
		ClaimDailyReward = 20124,
		ClaimDailyMissionReward = 6530,
		ClaimActivityMission = 11093,
		RefreshDailyMission = 36756,
		StartEndlessLevel = 60859,
		EndEndlessLevel = 31831,
		ClaimEndlessMission = 28935,
		SetEndlessOperaPlayFlag = 31885,
		ClaimMonthCardReward = 64081,
		OpenGachabox = 40070,
		SelectPet = 35199,
		StartDailyLevel = 64161,
		EndDailyLevel = 30770,
		ClaimDailyLevel = 38647,
		ClaimRandomEntry = 2260,
	}

}
