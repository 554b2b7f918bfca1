/*
 * Lists the two-byte codes that ServerNetworkServiceProxy writes first in each request, one code
 * per request method. Some requests share a layout (ReadMail and ClaimMailReward both send one
 * Int32), so the code is what sets them apart, and every value must stay unique.
 */
namespace Gravity.DOB
{
	/// <summary>
	/// The ushort base keeps each value within 0 to 65535, matching the (ushort) cast used when a
	/// code is written.
	/// </summary>
	public enum OperationCode : ushort
	{
		CreateAccount = 3795,
		UserLogin = 47378,
		UserLogout = 56275,
		SetUsername = 24157,
		SetUserIcon = 36278,
		SetPlayerLevel = 27444,
		SetDeviceToken = 29208,
		StartLadderTournament = 13395,
		EndLadderTournament = 18742,
		GetLadderRank = 35230,
		GetServerVersion = 8152,
		RedeemGift = 5964,
		SendServiceMail = 11426,
		SetPlatformInfo = 5729,

		GetAccountData = 49181,
		GetGameStateData = 49799,
		GetMailboxData = 16075,
		GetNoticeboard = 3955,
		GetSocialData = 50008,

		ReadMail = 38304,
		ClaimMailReward = 11975,
	}
}
