/*
 * Wraps one Unity Social leaderboard score for display as a row. Rank-based icon and background
 * names are built once in the constructor, for ranks up to 3. The user name comes from the profile
 * once SetUserProfile supplies it, and from the score's user ID before that. The row-style flags
 * come from the rank and from a comparison with the local user's ID.
 */
using Gravity.DataBinding;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class LeaderboardItem : Gravity.DataBinding.BindableObject
{
    /// <summary>
    /// The rank is appended to these prefixes. For example, rank 2 gives "ICON_rank_paiming_2" and
    /// "BG_rank_2".
    /// </summary>
    public const string IconNamePrefix = "ICON_rank_paiming_";
    public const string BgNamePrefix   = "BG_rank_";

    public const string RankOutOfRange = "9999+";

    private IScore scoreSource;

    private IUserProfile userProfile;

    private string topRankIcon;
    private string topRankBg;

	public LeaderboardItem(IScore scoreData)
    {
        this.scoreSource = scoreData;

        // Only ranks at or below 3 get names. All other rows leave TopRankIcon and TopRankBg null.
        if (scoreData.rank <= 3)
        {
            string rank = scoreData.rank.ToString();
            this.topRankIcon = IconNamePrefix + rank;
            this.topRankBg = BgNamePrefix + rank;
        }
	}

    public IScore ScoreSource
    {
        get
        {
            return this.scoreSource;
        }
    }

    public string UserName
    {
        get { return this.userProfile != null ? userProfile.userName : this.scoreSource.userID; }
    }

    public int UserRank
    {
        get { return this.scoreSource.rank; }
    }

    public string UserRankStr
    {
        // Ranks above 9999 show the fixed label. For example, 12000 shows "9999+", while 9999
        // shows itself.
        get { return this.scoreSource.rank > 9999 ? RankOutOfRange : this.scoreSource.rank.ToString(); }
    }

    public long UserScore
    {
        get { return this.scoreSource.value; }
    }

    public bool IsTopThree
    {
        get { return this.UserRank <= 3; }
    }
    public bool IsLocalUser
    {
        get { return this.scoreSource.userID == Social.localUser.id; }
    }
    public string TopRankIcon
    {
        get { return this.topRankIcon; }
    }
    public string TopRankBg
    {
        get { return this.topRankBg; }
    }

    /// <summary>
    /// The self highlight and the divider below appear only outside the top three. Top-three rows
    /// get neither.
    /// </summary>
    public bool EnableSelfBg
    {
        get {return !this.IsTopThree && this.IsLocalUser; }
    }
    public bool EnableDownLine
    {
        get { return !this.IsTopThree && !this.IsLocalUser; }
    }

    public void SetUserProfile(IUserProfile userData)
    {
        // Raising UserName makes the row replace the user ID with the profile's name.
        this.userProfile = userData;
        this.NotifyPropertyChanged("UserName");
    }
}
