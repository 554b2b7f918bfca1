/*
 * Message-type IDs for account, mail, ladder tournament, noticeboard and gift requests. Each
 * member has an explicit, unordered value, so a new member needs a number not already used here.
 */
using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“Â∑˛ŒÒ∆˜¬Á¬Á¬Á∑˛ŒÒ¿‡–Õ(◊‘∂Ø…˙≥…)<br />
	/// 3795, // CreateAccount
	/// 47378, // Login
	/// 56275, // Logout
	/// 8152, // GetServerVersion
	/// 24157, // SetUsername
	/// 36278, // SetUserIcon
	/// 27444, // SetPlayerLevel
	/// 29208, // SetDeviceToken
	/// 5729, // SetPlatformInfo
	/// 49181, // GetAccountData
	/// 49799, // GetGameStateData
	/// 16075, // GetMailboxData
	/// 50008, // GetSocialData
	/// 38304, // ReadMail
	/// 11975, // ClaimMailReward
	/// 13395, // StartLadderTournament
	/// 18742, // EndLadderTournament
	/// 35230, // GetLadderRank
	/// 3955, // GetNoticeboard
	/// 5964, // RedeemGift
	/// 11426, // SendServiceMail
	/// </summary>
	public enum ServerNetworkServiceMsgType : int
	{
		CreateAccount = 3795,
		/// <summary>
		/// Login and Logout carry the same numbers, 47378 and 56275, as the like-named members of
		/// ServerServiceMsgType. No other value in this enum appears there.
		/// </summary>
		Login = 47378,
		Logout = 56275,
		GetServerVersion = 8152,
		SetUsername = 24157,
		SetUserIcon = 36278,
		SetPlayerLevel = 27444,
		SetDeviceToken = 29208,
		SetPlatformInfo = 5729,
		GetAccountData = 49181,
		GetGameStateData = 49799,
		GetMailboxData = 16075,
		GetSocialData = 50008,
		ReadMail = 38304,
		ClaimMailReward = 11975,
		StartLadderTournament = 13395,
		EndLadderTournament = 18742,
		GetLadderRank = 35230,
		GetNoticeboard = 3955,
		RedeemGift = 5964,
		SendServiceMail = 11426,
	}

}
