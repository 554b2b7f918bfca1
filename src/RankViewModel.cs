/*
 * Drives a data-bound leaderboard screen that shows story-mode rankings, or easy, normal and hard
 * endless rankings, for the current week or for all time. Entering the panel checks connectivity
 * and sign-in, then runs a weekly pass that starts an all-time pass when it ends. Each pass walks
 * the leaderboard keys in turn through chained asynchronous Play Games callbacks. For each board
 * it stages the scores in one shared buffer, turns them into rows in one of eight per-mode lists
 * and caches them on the reporter's container. The visible list is refilled from the list that
 * matches the current mode, difficulty and scope.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using Gravity;
using Gravity.DataBinding;
using Gravity.DOB;
using Gravity.Platform;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class RankViewModel : BindableMonoBehaviour
{
    private const string BindName = "RankViewModel";
    private const bool enableDebug = false;
    private const bool enableWeeklyRank = true;

    /// <summary>
    /// Key of the leaderboard the running pass is fetching. Every load callback looks up its
    /// container through this key, so it must not change until the callback for the current request
    /// has run.
    /// </summary>
    private string currentLoadingID;
    /// <summary>
    /// Leaderboard keys in the enumeration order of the game data dictionary. Passes fetch boards
    /// in this order and advance by looking up the index of the current key.
    /// </summary>
    private List<string> leaderboardIDList;
    /// <summary>
    /// Staging buffer for one board's scores, shared by the weekly and all-time passes. Sharing
    /// works because the all-time pass starts when the weekly pass ends, and a weekly pass refuses
    /// to start while either pass runs.
    /// </summary>
    private List<IScore> currentScoreList;

    #region ViewModel Properties

    #region Bind Properties

    private bool isLoading;
    /// <summary>
    /// Set when the panel could not load: no network, running in the editor, a pending sign-in, or
    /// a failure on the last board. While it is set, SurpassInfo shows the failure text and
    /// CurrentProgress reports 0.
    /// </summary>
    private bool loadFail;
    private bool isLoadingWeekly;
    private bool isAuthenticating;
    private List<string> options;
    private int optionValue;
    private bool isEndlessMode;

    /// <summary>
    /// Changing the scope also re-evaluates EnableLoadingView, which depends on it. Callers that
    /// switch scope still rebuild the list themselves, as SwipeLeft and SwipeRight do.
    /// </summary>
    public TimeScope LeaderboardTimeScope
    {
        get => leaderboardTimeScope;
        set
        {
            if (SetProperty(ref leaderboardTimeScope, value))
            {
                NotifyPropertyChanged("EnableLoadingView");
            }
        }
    }

    /// <summary>
    /// True while the pass for the scope on screen is running. The weekly tab shows the loader
    /// during the weekly pass, and the all-time tab shows it during the all-time pass that follows.
    /// </summary>
    public bool EnableLoadingView
    {
        get
        {
            return (IsLoading && leaderboardTimeScope == TimeScope.AllTime) || (IsLoadingWeekly && leaderboardTimeScope == TimeScope.Week);
        }
    }

    public string RankTitle
    {
        get
        {
            if (leaderboardTimeScope == TimeScope.Week)
            {
                return Localization.Instance.Get(1136);
            }
            return Localization.Instance.Get(1122);
        }
    }

    /// <summary>
    /// Text stating how much of the board the local player beats, formatted from a localized
    /// template with a fraction between 0 and 1. While loadFail is set, the failure text is
    /// returned instead.
    /// </summary>
    public string SurpassInfo
    {
        get
        {
            if (loadFail)
            {
                return Localization.Instance.Get(1123);
            }

            string baseText = Localization.Instance.Get(1127);

            // In endless mode the difficulty chosen by optionValue picks the container. Story mode
            // always uses the story board.
            LeaderboardScoreReporter.LeaderboardContainer container = null;
            if (isEndlessMode)
            {
                if (optionValue == 0) // Easy
                {
                    container = LeaderboardScoreReporter.Instance.GetLeaderboardContainer("EasyEndlessMode");
                }
                else if (optionValue == 1) // Normal
                {
                    container = LeaderboardScoreReporter.Instance.GetLeaderboardContainer("NormalEndlessMode");
                }
                else if (optionValue == 2) // Hard
                {
                    container = LeaderboardScoreReporter.Instance.GetLeaderboardContainer("HardEndlessMode");
                }
            }
            else
            {
                container = LeaderboardScoreReporter.Instance.GetLeaderboardContainer("StoryMode");
            }           

            // The player's rank comes from the visible rows. The board size (maxRange) comes from
            // the top leaderboard of the same scope, which the top-score callbacks fill from the
            // loaded data.
            ILeaderboard targetLeaderboard = container.topLeaderboard;
            if (leaderboardTimeScope == TimeScope.Week)
            {
                targetLeaderboard = container.topWeeklyLeaderboard;
            }

            IScore userScore = null;
            // Looks for the local player's row among the rows now on screen, so the result follows
            // the current mode, difficulty and scope.
            foreach (var item in viewList)
            {
                if (item.ScoreSource.userID == Social.localUser.id)
                {
                    userScore = item.ScoreSource;
                    break;
                }
            }

            // With no row for the player, or an empty board, the fraction is 0.
            if (userScore == null || targetLeaderboard.maxRange == 0)
            {
                return string.Format(baseText, 0);
            }
            // A lone player ranked 1 of 1 would compute (1 - 1) / 1 = 0, so this case returns the
            // full fraction instead.
            if (targetLeaderboard.maxRange == 1 && userScore.rank == 1)
            {
                return string.Format(baseText, 1f);
            }

            // Fraction of the board ranked below the player. Rank 50 on a board of 200 gives (200
            // - 50) / 200 = 0.75, and rank 1 of 10 gives 0.9. Clamp01 keeps a rank beyond maxRange
            // from producing a negative value.
            float percent = Mathf.Clamp01((targetLeaderboard.maxRange - userScore.rank) / (float)targetLeaderboard.maxRange);
            return string.Format(baseText, percent);
        }
    }

    /// <summary>
    /// The local player's score value taken from the visible rows. It is 0 after a failed load or
    /// when the player has no row in the current list.
    /// </summary>
    public long CurrentProgress
    {
        get
        {
            if (loadFail)
            {
                return 0;
            }

            long currentProgress = 0;

            IScore userScore = null;

            foreach (var item in viewList)
            {
                if (item.ScoreSource.userID == Social.localUser.id)
                {
                    userScore = item.ScoreSource;
                    break;
                }
            }

            if (userScore == null)
            {
                return currentProgress;
            }

            return userScore.value;
        }
    }

    /// <summary>
    /// Switching between story and endless mode rebuilds the visible list and refreshes the two
    /// values derived from it.
    /// </summary>
    public bool IsEndlessMode
    {
        get => isEndlessMode;
        set
        {
            if (SetProperty(ref isEndlessMode, value))
            {
                UpdateViewList();
                NotifyPropertyChanged("SurpassInfo");
                NotifyPropertyChanged("CurrentProgress");
            }
        }
    }

    public List<string> Options
    {
        get => options;
        set => SetProperty(ref options, value);
    }

    /// <summary>
    /// Index into Options, where 0, 1 and 2 select the easy, normal and hard endless boards. In
    /// endless mode any other value leaves the visible list empty.
    /// </summary>
    public int OptionValue
    {
        get => optionValue;
        set
        {
            if (SetProperty(ref optionValue, value))
            {
                UpdateViewList();
                NotifyPropertyChanged("SurpassInfo");
                NotifyPropertyChanged("CurrentProgress");
            }
        }
    }

    /// <summary>
    /// Bound list of the rows on screen. UpdateViewList refills it with the same item objects held
    /// in the per-mode lists, so profiles attached to those items later land on the objects shown
    /// here.
    /// </summary>
    private ObservableList<LeaderboardItem> viewList;
    public ObservableList<LeaderboardItem> ViewList
    {
        get => viewList;
        set => SetProperty(ref viewList, value);
    }

    public bool IsLoading
    {
        get => isLoading;
        set
        {
            if (SetProperty(ref isLoading, value))
            {
                NotifyPropertyChanged("EnableLoadingView");
            }
        }
    }

    public bool IsLoadingWeekly
    {
        get => isLoadingWeekly;
        set
        {
            if (SetProperty(ref isLoadingWeekly, value))
            {
                NotifyPropertyChanged("EnableLoadingView");
            }
        }
    }

    /// <summary>
    /// True from the sign-in request made on entering the panel until a successful authentication
    /// result arrives.
    /// </summary>
    public bool IsAuthenticating
    {
        get => isAuthenticating;
        set => SetProperty(ref isAuthenticating, value);
    }

    #endregion

    #region Bind Commands

    public ICommand BackCommand { get; private set; }

    public ICommand EndlessCommand { get; private set; }

    public ICommand ShareCommand { get; private set; }

    public ICommand HelpCommand { get; private set; }

    public ICommand SwipeLeftCommand { get; private set; }

    public ICommand SwipeRightCommand { get; private set; }

    #endregion

    #endregion

    /// <summary>
    /// All-time rows per board. The all-time pass fills them as it finishes each board, and a list
    /// is cleared only when its board is fetched again.
    /// </summary>
    private List<LeaderboardItem> storyModeList;
    private List<LeaderboardItem> easyModeList;
    private List<LeaderboardItem> normalModeList;
    private List<LeaderboardItem> hardModeList;

    /// <summary>
    /// Weekly counterparts of the lists above, filled by the weekly pass.
    /// </summary>
    private List<LeaderboardItem> storyWeeklyModeList;
    private List<LeaderboardItem> easyWeeklyModeList;
    private List<LeaderboardItem> normalWeeklyModeList;
    private List<LeaderboardItem> hardWeeklyModeList;

    /// <summary>
    /// User IDs gathered from every row of the running pass, duplicates included. The pass sends
    /// them to Social.LoadUsers when it finishes, and the next pass clears the list.
    /// </summary>
    private List<string> userIDs;
    /// <summary>
    /// Profiles from the last user lookup, keyed by ID; each lookup callback rebuilds it.
    /// </summary>
    private Dictionary<string, IUserProfile> userDataDictionary;
    /// <summary>
    /// Set after the first all-time pass. From then on a clean board no longer re-adds its cached
    /// scores, so the rows from earlier passes stay in place.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// Plays the same role as initialized, for the weekly pass.
    /// </summary>
    private bool weeklyInitialized;
    /// <summary>
    /// Set only when entering the panel triggered a sign-in, so authentication events raised
    /// elsewhere do not start a load.
    /// </summary>
    private bool waitAuthenticationResponse;

    private TimeScope leaderboardTimeScope;

    /// <summary>
    /// Builds all state and creates the commands. It then registers the view model as a binding
    /// source under BindName, hooks the panel's entry event, and subscribes to language and
    /// authentication events. The leaderboard keys are copied from the game data so each pass can
    /// step through them.
    /// </summary>
    private void Start()
    {
        leaderboardIDList = new List<string>();

        foreach (var item in GameDataSet.Instance.leaderboardDataDictionary)
        {
            leaderboardIDList.Add(item.Key);
        }

        // Assigned to the field directly, before the view model is registered for binding, so no
        // change notification is raised. The weekly view is the starting tab.
        leaderboardTimeScope = TimeScope.Week;

        // The three difficulty labels, in the order of optionValue indexes 0 to 2.
        options = new List<string>();
        options.Add(Localization.Instance.Get(1124));
        options.Add(Localization.Instance.Get(1125));
        options.Add(Localization.Instance.Get(1126));

        storyModeList = new List<LeaderboardItem>();
        easyModeList = new List<LeaderboardItem>();
        normalModeList = new List<LeaderboardItem>();
        hardModeList = new List<LeaderboardItem>();

        storyWeeklyModeList = new List<LeaderboardItem>();
        easyWeeklyModeList = new List<LeaderboardItem>();
        normalWeeklyModeList = new List<LeaderboardItem>();
        hardWeeklyModeList = new List<LeaderboardItem>();

        viewList = new ObservableList<LeaderboardItem>();
        currentScoreList = new List<IScore>();

        userIDs = new List<string>();
        userDataDictionary = new Dictionary<string, IUserProfile>();

        Localization.Instance.LanguageChanged += Instance_LanguageChanged;

        BackCommand = new RelayCommand(ExitMenu);
        EndlessCommand = new RelayCommand(ChangeViewMode);
        ShareCommand = new RelayCommand(Share);
        HelpCommand = new RelayCommand(Help);
        SwipeLeftCommand = new RelayCommand(SwipeLeft, CanSwipeLeft);
        SwipeRightCommand = new RelayCommand(SwipeRight, CanSwipeRight);

        BindUtility.AddSource(this, BindName);

        ScreenManager.Instance.RegisterStateEvent("RankPanel", OnEnterPanel);

        SocialController.Instance.AuthenticateComplete += Instance_AuthenticateComplete;
    }

    /// <summary>
    /// Acts only on the result of a sign-in that OnEnterPanel requested. A failed result leaves
    /// both flags set, so a later successful result still clears them and starts the weekly pass.
    /// </summary>
    private void Instance_AuthenticateComplete(bool result)
    {
        if (!waitAuthenticationResponse)
            return;

        if (result)
        {
            waitAuthenticationResponse = false;
            IsAuthenticating = false;
            BeginLoadWeeklyScores();
        }
    }

    /// <summary>
    /// Assigns a new list rather than editing the old one, so the setter receives a different
    /// reference. It then refreshes the two texts that use localized templates.
    /// </summary>
    private void Instance_LanguageChanged()
    {
        Options = new List<string>
        {
            Localization.Instance.Get(1124),
            Localization.Instance.Get(1125),
            Localization.Instance.Get(1126)
        };
        NotifyPropertyChanged("SurpassInfo");
        NotifyPropertyChanged("RankTitle");
    }

    private void OnDestroy()
    {
        // The instance is tested before unsubscribing, since it may be missing or already
        // destroyed at teardown.
        if (SocialController.Instance)
        {
            SocialController.Instance.AuthenticateComplete -= Instance_AuthenticateComplete;
        }

        Localization.Instance.LanguageChanged -= Instance_LanguageChanged;

        BindUtility.RemoveSource(this);
    }

    private void ExitMenu()
    {
        ScreenManager.Instance.ExitCurrentMenu();
    }

    /// <summary>
    /// Entering endless mode needs the endless chapter fully unlocked; otherwise a toast is shown
    /// and the mode stays as it is. Leaving endless mode is always allowed.
    /// </summary>
    private void ChangeViewMode()
    {
        if (!isEndlessMode && GameStateManager.Instance.EndlessChapter.UnlockState != LevelUnlockState.UnlockDone)
        {
            InstanceManager.Instance.toast.ShowGeneralText(Localization.Instance.Get(1105));
            return;
        }

        IsEndlessMode = !isEndlessMode;
    }

    /// <summary>
    /// Moves from the weekly tab to the all-time tab. The list is rebuilt and every property
    /// refreshed, because the title, progress and surpass text all depend on the scope.
    /// </summary>
    private void SwipeRight()
    {
        if (leaderboardTimeScope == TimeScope.Week)
        {
            LeaderboardTimeScope = TimeScope.AllTime;
            UpdateViewList();
            NotifyAllPropertiesChanged();
        }
    }

    /// <summary>
    /// Enables the command only on the weekly tab, the one state that SwipeRight acts on.
    /// </summary>
    private bool CanSwipeRight()
    {
        return true && leaderboardTimeScope == TimeScope.Week;
    }

    /// <summary>
    /// Moves from the all-time tab back to the weekly tab, with the same refresh as SwipeRight.
    /// </summary>
    private void SwipeLeft()
    {
        if (leaderboardTimeScope == TimeScope.AllTime)
        {
            LeaderboardTimeScope = TimeScope.Week;
            UpdateViewList();
            NotifyAllPropertiesChanged();
        }
    }

    /// <summary>
    /// Enables the command only on the all-time tab.
    /// </summary>
    private bool CanSwipeLeft()
    {
        return true && leaderboardTimeScope == TimeScope.AllTime;
    }

    private void Share()
    {
    }

    /// <summary>
    /// Opens the help box. The message template is filled with a second localized string, and the
    /// close callback does nothing.
    /// </summary>
    private void Help()
    {
        MessageBoxManager.MessageBoxArgs args = new MessageBoxManager.MessageBoxArgs();

        args.resultCallback = CloseHelp;
        args.titleText = Localization.Instance.Get(1133);
        args.messageText = string.Format(Localization.Instance.Get(1131), Localization.Instance.Get(1135));

        MessageBoxManager.Instance.Open("HelpMessageBox", args);
    }

    private void CloseHelp(MessageBoxResult result)
    {

    }

    /// <summary>
    /// Runs each time the rank panel is entered. It resets to story mode, the first difficulty and
    /// the weekly tab. It stops with loadFail set when offline, in the editor, or while a sign-in
    /// is pending; otherwise it starts the weekly pass, which chains into the all-time pass.
    /// </summary>
    private void OnEnterPanel()
    {
        // These go through the properties, so a change here rebuilds the visible list. The scope
        // is set on the field after them and raises no notification.
        OptionValue = 0;
        IsEndlessMode = false;
        leaderboardTimeScope = TimeScope.Week;

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            InstanceManager.Instance.toast.ShowGeneralText(Localization.Instance.Get(1002));
            loadFail = true;
            return;
        }

#pragma warning disable CS0162 // Unreachable code detected
        // enableDebug is a constant false, so in the editor loading is never attempted and a
        // message is shown instead.
        if (!enableDebug && Application.isEditor)
        {
            string result = string.Format(Localization.Instance.Get(1069), Localization.Instance.Get(1135));
            InstanceManager.Instance.toast.ShowGeneralText(result);
            loadFail = true;
            return;
        }
#pragma warning restore CS0162 // Unreachable code detected

        // Sign-in is requested and the load deferred; Instance_AuthenticateComplete starts the
        // weekly pass once a successful result arrives.
        if (!Social.localUser.authenticated)
        {
            SocialController.Instance.Authenticate();
            loadFail = true;
            waitAuthenticationResponse = true;
            IsAuthenticating = true;
            return;
        }

        BeginLoadWeeklyScores();
    }

    /// <summary>
    /// Fetches one all-time board for currentLoadingID. A clean board reuses the container's cached
    /// scores, but only on the first pass, since later passes keep the rows already in the per-mode
    /// list. A dirty board clears its per-mode list and requests the top six all-time scores from
    /// the rank leaderboard.
    /// </summary>
    private void LoadScores()
    {
        currentScoreList.Clear();

        var container = LeaderboardScoreReporter.Instance.GetLeaderboardContainer(currentLoadingID);

        if (!container.isDataDirty)
        {
            if (!initialized)
            {
                currentScoreList.AddRange(container.cachedScoreList);
            }
            // Passing false keeps the cache from being rewritten. On later passes the staging
            // buffer is empty here, and rewriting would wipe the cache.
            MoveNextLeaderboard(false);
            return;
        }

        currentScoreList.Clear();
        
        // Clearing the matching list makes the fresh fetch replace its rows instead of appending
        // to them. An unknown key leaves every list as it is.
        if (currentLoadingID == "StoryMode")
        {
            storyModeList.Clear();
        }
        else if (currentLoadingID == "EasyEndlessMode")
        {
            easyModeList.Clear();
        }
        else if (currentLoadingID == "NormalEndlessMode")
        {
            normalModeList.Clear();
        }
        else if (currentLoadingID == "HardEndlessMode")
        {
            hardModeList.Clear();
        }

        // Cleared before the request, so later passes use the cache even if this request fails; in
        // that case OnLoadScoreFailed caches whatever was staged. The weekly pass reads the same
        // flag without clearing it, so on the entry that clears it both passes fetch the board.
        container.isDataDirty = false;

        var id = container.rankLeaderboard.id;
        // Six rows are requested because the callback shows either the top three or the top six,
        // depending on where the local player ranks.
        PlayGamesPlatform.Instance.LoadScores(id, LeaderboardStart.TopScores, 6, LeaderboardCollection.Public,
            LeaderboardTimeSpan.AllTime, OnTopThreeUserLoaded);
    }

    /// <summary>
    /// Starts the all-time pass at the first key unless one is already running; the user ID list
    /// restarts empty.
    /// </summary>
    private void BeginLoadAllTimeScores()
    {
        if (isLoading)
            return;

        userIDs.Clear();
        currentLoadingID = leaderboardIDList[0];
        IsLoading = true;
        LoadScores();
    }
    /// <summary>
    /// Starts the weekly pass at the first key. It is refused while either pass is running, because
    /// both passes share currentScoreList, currentLoadingID and userIDs.
    /// </summary>
    private void BeginLoadWeeklyScores()
    {
        if (IsLoadingWeekly || isLoading)
            return;

        userIDs.Clear();
        currentLoadingID = leaderboardIDList[0];
        IsLoadingWeekly = true;
        LoadWeeklyScores();
    }

    /// <summary>
    /// Weekly counterpart of LoadScores, reading cachedWeekScoreList and the weekly rank
    /// leaderboard. It leaves isDataDirty unchanged.
    /// </summary>
    private void LoadWeeklyScores()
    {
        currentScoreList.Clear();

        var container = LeaderboardScoreReporter.Instance.GetLeaderboardContainer(currentLoadingID);

        if (!container.isDataDirty)
        {
            if (!weeklyInitialized)
            {
                currentScoreList.AddRange(container.cachedWeekScoreList);
            }
            MoveNextWeeklyLeaderboard(false);
            return;
        }

        currentScoreList.Clear();

        if (currentLoadingID == "StoryMode")
        {
            storyWeeklyModeList.Clear();
        }
        else if (currentLoadingID == "EasyEndlessMode")
        {
            easyWeeklyModeList.Clear();
        }
        else if (currentLoadingID == "NormalEndlessMode")
        {
            normalWeeklyModeList.Clear();
        }
        else if (currentLoadingID == "HardEndlessMode")
        {
            hardWeeklyModeList.Clear();
        }

        var id = container.rankWeeklyLeaderboard.id;
        PlayGamesPlatform.Instance.LoadScores(id, LeaderboardStart.TopScores, 6, LeaderboardCollection.Public,
            LeaderboardTimeSpan.Weekly, OnWeeklyTopThreeUserLoaded);
    }

    /// <summary>
    /// Handles the top-six all-time result. The top leaderboard is updated from the data so its
    /// size and local score are current, then the row count is chosen. It keeps three rows plus a
    /// player-centred request, or six rows when the player already sits in them or has no usable
    /// score. Invalid data goes to OnLoadScoreFailed.
    /// </summary>
    private void OnTopThreeUserLoaded(LeaderboardScoreData data)
    {
        if (data.Valid)
        {
            var container = LeaderboardScoreReporter.Instance.GetLeaderboardContainer(currentLoadingID);
            var allTimeTopLeaderboard = container.topLeaderboard as PlayGamesLeaderboard;
            if (allTimeTopLeaderboard != null)
            {
                allTimeTopLeaderboard.SetFromData(data);
            }

            int addCount = 3;
            int localScoreIndex = 0;

            // A player ranked 1 to 4 is inside the top six, so six rows are shown; the same holds
            // for a player ranked 5 on a board of only five entries. For example, rank 3 shows
            // rows 1 to 6, while rank 12 shows rows 1 to 3 followed by the player-centred slice.
            foreach (var item in data.Scores)
            {
                if (item.userID == Social.localUser.id && item.rank < 5)
                {
                    addCount = 6;
                    break;
                }
                else if (item.userID == Social.localUser.id && item.rank == 5 && allTimeTopLeaderboard.maxRange == 5)
                {
                    addCount = 6;
                    break;
                }
                ++localScoreIndex;
            }
            // A player with no score, rank 0 or value 0 gets no centred slice, and the top six are
            // shown instead.
            if (allTimeTopLeaderboard.localUserScore == null || allTimeTopLeaderboard.localUserScore.rank == 0 || allTimeTopLeaderboard.localUserScore.value == 0)
            {
                addCount = 6;
            }

            // Copies at most addCount rows, or fewer when the board returned fewer.
            for (int i = 0; i < data.Scores.Length && i < addCount; ++i)
            {
                currentScoreList.Add(data.Scores[i]);
            }

            // The three rows around the player come from the self leaderboard.
            // OnPlayerCenteredUserLoaded appends them after the top three.
            if (addCount == 3)
            {
                // Load player ranking
                var id2 = container.selfLeaderboard.id;
                PlayGamesPlatform.Instance.LoadScores(id2, LeaderboardStart.PlayerCentered, 3, LeaderboardCollection.Public,
                    LeaderboardTimeSpan.AllTime, OnPlayerCenteredUserLoaded);
            }
            else
            {
                MoveNextLeaderboard();
            }
        }
        else
        {
            OnLoadScoreFailed();
        }
    }

    /// <summary>
    /// Weekly counterpart of OnTopThreeUserLoaded, using the weekly top and self leaderboards and
    /// the same row rules.
    /// </summary>
    private void OnWeeklyTopThreeUserLoaded(LeaderboardScoreData data)
    {
        if (data.Valid)
        {
            var container = LeaderboardScoreReporter.Instance.GetLeaderboardContainer(currentLoadingID);
            var allTimeTopLeaderboard = container.topWeeklyLeaderboard as PlayGamesLeaderboard;
            if (allTimeTopLeaderboard != null)
            {
                allTimeTopLeaderboard.SetFromData(data);
            }

            int addCount = 3;
            int localScoreIndex = 0;

            foreach (var item in data.Scores)
            {
                if (item.userID == Social.localUser.id && item.rank < 5)
                {
                    addCount = 6;
                    break;
                }
                else if (item.userID == Social.localUser.id && item.rank == 5 && allTimeTopLeaderboard.maxRange == 5)
                {
                    addCount = 6;
                    break;
                }
                ++localScoreIndex;
            }
            if (allTimeTopLeaderboard.localUserScore == null || allTimeTopLeaderboard.localUserScore.rank == 0 || allTimeTopLeaderboard.localUserScore.value == 0)
            {
                addCount = 6;
            }

            for (int i = 0; i < data.Scores.Length && i < addCount; ++i)
            {
                currentScoreList.Add(data.Scores[i]);
            }

            if (addCount == 3)
            {
                // Load player ranking
                var id2 = container.selfWeeklyLeaderboard.id;
                PlayGamesPlatform.Instance.LoadScores(id2, LeaderboardStart.PlayerCentered, 3, LeaderboardCollection.Public,
                    LeaderboardTimeSpan.Weekly, OnWeeklyPlayerCenteredUserLoaded);
            }
            else
            {
                MoveNextWeeklyLeaderboard();
            }
        }
        else
        {
            OnLoadWeeklyScoreFailed();
        }
    }

    /// <summary>
    /// Appends the player-centred rows after the top three, updates the self leaderboard from the
    /// data, then closes the board. Invalid data goes to OnLoadScoreFailed, which closes the board
    /// with the top rows already staged.
    /// </summary>
    private void OnPlayerCenteredUserLoaded(LeaderboardScoreData data)
    {
        if (data.Valid)
        {
            currentScoreList.AddRange(data.Scores);

            var container = LeaderboardScoreReporter.Instance.GetLeaderboardContainer(currentLoadingID);
            var allTimeSelfLeaderboard = container.selfLeaderboard as PlayGamesLeaderboard;
            if (allTimeSelfLeaderboard != null)
            {
                allTimeSelfLeaderboard.SetFromData(data);
            }

            MoveNextLeaderboard();
        }
        else
        {
            OnLoadScoreFailed();
        }
    }

    /// <summary>
    /// Weekly counterpart of OnPlayerCenteredUserLoaded.
    /// </summary>
    private void OnWeeklyPlayerCenteredUserLoaded(LeaderboardScoreData data)
    {
        if (data.Valid)
        {
            currentScoreList.AddRange(data.Scores);

            var container = LeaderboardScoreReporter.Instance.GetLeaderboardContainer(currentLoadingID);
            var allTimeSelfLeaderboard = container.selfWeeklyLeaderboard as PlayGamesLeaderboard;
            if (allTimeSelfLeaderboard != null)
            {
                allTimeSelfLeaderboard.SetFromData(data);
            }

            MoveNextWeeklyLeaderboard();
        }
        else
        {
            OnLoadWeeklyScoreFailed();
        }
    }

    /// <summary>
    /// Variant of the top-score handler that reads scores already loaded into the container's top
    /// leaderboard instead of a Play Games result, and it has no special case for rank 5. When only
    /// three rows are kept, the rank leaderboard's range is set from the player's rank and loaded.
    /// OnNormalRankScoreLoaded then appends its scores.
    /// </summary>
    private void OnTopRankScoresLoaded(bool result)
    {
        if (result)
        {
            var container = LeaderboardScoreReporter.Instance.GetLeaderboardContainer(currentLoadingID);
            ILeaderboard leaderboard = container.topLeaderboard;

            int addCount = 3;
            int localScoreIndex = 0;
            foreach (var item in leaderboard.scores)
            {
                if (item.userID == Social.localUser.id && item.rank < 5)
                {
                    addCount = 6;
                    break;
                }

                ++localScoreIndex;
            }
            if (leaderboard.localUserScore == null || leaderboard.localUserScore.rank == 0 || leaderboard.localUserScore.value == 0)
            {
                addCount = 6;
            }

            for (int i = 0; i < leaderboard.scores.Length && i < addCount; ++i)
            {
                currentScoreList.Add(leaderboard.scores[i]);
            }

            if (addCount == 3)
            {
                container.SetRankLeaderboardRange(leaderboard.localUserScore.rank);
                container.rankLeaderboard.LoadScores(OnNormalRankScoreLoaded);
            }
            else
            {
                MoveNextLeaderboard();
            }
        }
        else
        {
            OnLoadScoreFailed();
        }
    }

    /// <summary>
    /// Weekly counterpart of OnTopRankScoresLoaded. It sets the range through the same
    /// SetRankLeaderboardRange call and then loads the weekly rank leaderboard.
    /// </summary>
    private void OnWeeklyTopRankScoresLoaded(bool result)
    {
        if (result)
        {
            var container = LeaderboardScoreReporter.Instance.GetLeaderboardContainer(currentLoadingID);
            ILeaderboard leaderboard = container.topWeeklyLeaderboard;

            int addCount = 3;
            int localScoreIndex = 0;
            foreach (var item in leaderboard.scores)
            {
                if (item.userID == Social.localUser.id && item.rank < 5)
                {
                    addCount = 6;
                    break;
                }

                ++localScoreIndex;
            }
            if (leaderboard.localUserScore == null || leaderboard.localUserScore.rank == 0 || leaderboard.localUserScore.value == 0)
            {
                addCount = 6;
            }

            for (int i = 0; i < leaderboard.scores.Length && i < addCount; ++i)
            {
                currentScoreList.Add(leaderboard.scores[i]);
            }

            if (addCount == 3)
            {
                container.SetRankLeaderboardRange(leaderboard.localUserScore.rank);
                container.rankWeeklyLeaderboard.LoadScores(OnNormalWeeklyRankScoreLoaded);
            }
            else
            {
                MoveNextWeeklyLeaderboard(!enableDebug);
            }
        }
        else
        {
            OnLoadWeeklyScoreFailed();
        }
    }

    /// <summary>
    /// Attaches profiles to the all-time rows of all four boards. Duplicate IDs are skipped because
    /// the same player can appear in several rows or boards, and Dictionary.Add throws on a
    /// repeated key. Rows whose user was not returned are left unchanged.
    /// </summary>
    private void OnUserDataLoaded(IUserProfile[] data)
    {
        userDataDictionary.Clear();

        foreach (var item in data)
        {
            if (userDataDictionary.ContainsKey(item.id))
                continue;

            userDataDictionary.Add(item.id, item);
        }

        foreach (var item in storyModeList)
        {
            if (!userDataDictionary.ContainsKey(item.ScoreSource.userID))
                continue;

            item.SetUserProfile(userDataDictionary[item.ScoreSource.userID]);
        }
        foreach (var item in easyModeList)
        {
            if (!userDataDictionary.ContainsKey(item.ScoreSource.userID))
                continue;

            item.SetUserProfile(userDataDictionary[item.ScoreSource.userID]);
        }
        foreach (var item in normalModeList)
        {
            if (!userDataDictionary.ContainsKey(item.ScoreSource.userID))
                continue;

            item.SetUserProfile(userDataDictionary[item.ScoreSource.userID]);
        }
        foreach (var item in hardModeList)
        {
            if (!userDataDictionary.ContainsKey(item.ScoreSource.userID))
                continue;

            item.SetUserProfile(userDataDictionary[item.ScoreSource.userID]);
        }
    }
    /// <summary>
    /// Weekly counterpart of OnUserDataLoaded, applied to the four weekly lists. Both callbacks
    /// rebuild the same shared dictionary from scratch.
    /// </summary>
    private void OnWeeklyUserDataLoaded(IUserProfile[] data)
    {
        userDataDictionary.Clear();

        foreach (var item in data)
        {
            if (userDataDictionary.ContainsKey(item.id))
                continue;

            userDataDictionary.Add(item.id, item);
        }

        foreach (var item in storyWeeklyModeList)
        {
            if (!userDataDictionary.ContainsKey(item.ScoreSource.userID))
                continue;

            item.SetUserProfile(userDataDictionary[item.ScoreSource.userID]);
        }
        foreach (var item in easyWeeklyModeList)
        {
            if (!userDataDictionary.ContainsKey(item.ScoreSource.userID))
                continue;

            item.SetUserProfile(userDataDictionary[item.ScoreSource.userID]);
        }
        foreach (var item in normalWeeklyModeList)
        {
            if (!userDataDictionary.ContainsKey(item.ScoreSource.userID))
                continue;

            item.SetUserProfile(userDataDictionary[item.ScoreSource.userID]);
        }
        foreach (var item in hardWeeklyModeList)
        {
            if (!userDataDictionary.ContainsKey(item.ScoreSource.userID))
                continue;

            item.SetUserProfile(userDataDictionary[item.ScoreSource.userID]);
        }
    }

    /// <summary>
    /// Appends the rank leaderboard's scores after the top rows and closes the board; a failure
    /// goes to OnLoadScoreFailed.
    /// </summary>
    private void OnNormalRankScoreLoaded(bool result)
    {
        if (result)
        {
            var container = LeaderboardScoreReporter.Instance.GetLeaderboardContainer(currentLoadingID);

            currentScoreList.AddRange(container.rankLeaderboard.scores);

            MoveNextLeaderboard();
        }
        else
        {
            OnLoadScoreFailed();
        }
    }

    /// <summary>
    /// Weekly counterpart of OnNormalRankScoreLoaded, with isDirtyUpdate true since enableDebug is
    /// false.
    /// </summary>
    private void OnNormalWeeklyRankScoreLoaded(bool result)
    {
        if (result)
        {
            var container = LeaderboardScoreReporter.Instance.GetLeaderboardContainer(currentLoadingID);

            currentScoreList.AddRange(container.rankWeeklyLeaderboard.scores);

            MoveNextWeeklyLeaderboard(!enableDebug);
        }
        else
        {
            OnLoadWeeklyScoreFailed();
        }
    }

    /// <summary>
    /// Closes the current weekly board and moves on. Staged scores become items in the matching
    /// weekly list and their user IDs are collected; with isDirtyUpdate, the container's weekly
    /// cache is replaced by them. If another key follows, that board is loaded and true is
    /// returned. After the last key the pass ends, profiles are requested and the all-time pass
    /// starts, returning false.
    /// </summary>
    private bool MoveNextWeeklyLeaderboard(bool isDirtyUpdate = true)
    {
        foreach (var item in currentScoreList)
        {
            userIDs.Add(item.userID);
            LeaderboardItem viewItem = new LeaderboardItem(item);
            if (currentLoadingID == "StoryMode")
            {
                storyWeeklyModeList.Add(viewItem);
            }
            else if (currentLoadingID == "EasyEndlessMode")
            {
                easyWeeklyModeList.Add(viewItem);
            }
            else if (currentLoadingID == "NormalEndlessMode")
            {
                normalWeeklyModeList.Add(viewItem);
            }
            else if (currentLoadingID == "HardEndlessMode")
            {
                hardWeeklyModeList.Add(viewItem);
            }
            else
            {
                Debug.LogError("Invalid leaderboard id " + currentLoadingID);
            }
        }

        // isDirtyUpdate is false on the cached path, where the staging buffer holds either a copy
        // of the cache or nothing.
        if (isDirtyUpdate)
        {
            var container = LeaderboardScoreReporter.Instance.GetLeaderboardContainer(currentLoadingID);
            container.cachedWeekScoreList.Clear();
            container.cachedWeekScoreList.AddRange(currentScoreList);
        }

        // Cleared so the next board starts with an empty buffer.
        currentScoreList.Clear();

        // With keys [A, B, C], the board after A is B, and the pass ends after C. A key missing
        // from the list (index -1) also ends the pass.
        int index = leaderboardIDList.IndexOf(currentLoadingID);
        if (index != -1 && index + 1 < leaderboardIDList.Count)
        {
            currentLoadingID = leaderboardIDList[index + 1];
            LoadWeeklyScores();
            return true;
        }
        else
        {
            IsLoadingWeekly = false;
            UpdateViewList();
            loadFail = false;
            // ToArray passes a copy, so the all-time pass started below can clear userIDs without
            // affecting this lookup.
            Social.LoadUsers(userIDs.ToArray(), OnWeeklyUserDataLoaded);
            weeklyInitialized = true;
            NotifyAllPropertiesChanged();
            // A finished weekly pass is always followed by the all-time pass.
            BeginLoadAllTimeScores();
            return false;
        }
    }

    /// <summary>
    /// All-time counterpart of MoveNextWeeklyLeaderboard. At the end of the pass it requests
    /// profiles and starts nothing further.
    /// </summary>
    private bool MoveNextLeaderboard(bool isDirtyUpdate = true)
    {
        foreach (var item in currentScoreList)
        {
            userIDs.Add(item.userID);
            LeaderboardItem viewItem = new LeaderboardItem(item);
            if (currentLoadingID == "StoryMode")
            {
                storyModeList.Add(viewItem);
            }
            else if (currentLoadingID == "EasyEndlessMode")
            {
                easyModeList.Add(viewItem);
            }
            else if (currentLoadingID == "NormalEndlessMode")
            {
                normalModeList.Add(viewItem);
            }
            else if (currentLoadingID == "HardEndlessMode")
            {
                hardModeList.Add(viewItem);
            }
            else
            {
                Debug.LogError("Invalid leaderboard id " + currentLoadingID);
            }
        }

        if (isDirtyUpdate)
        {
            var container = LeaderboardScoreReporter.Instance.GetLeaderboardContainer(currentLoadingID);
            container.cachedScoreList.Clear();
            container.cachedScoreList.AddRange(currentScoreList);
        }

        currentScoreList.Clear();

        int index = leaderboardIDList.IndexOf(currentLoadingID);
        if (index != -1 && index + 1 < leaderboardIDList.Count)
        {
            currentLoadingID = leaderboardIDList[index + 1];
            LoadScores();
            return true;
        }
        else
        {
            IsLoading = false;
            UpdateViewList();
            loadFail = false;
            Social.LoadUsers(userIDs.ToArray(), OnUserDataLoaded);
            initialized = true;
            NotifyAllPropertiesChanged();
            return false;
        }
    }

    /// <summary>
    /// A failed request still closes the board with whatever rows were staged, caches them, and
    /// lets the pass continue. Only when the failed board was the last one does the pass report
    /// failure. In that case loadFail overrides the false that MoveNextLeaderboard set, and a toast
    /// is shown.
    /// </summary>
    private void OnLoadScoreFailed()
    {
        if (!MoveNextLeaderboard())
        {
            IsLoading = false;
            loadFail = true;
            InstanceManager.Instance.toast.ShowGeneralText(Localization.Instance.Get(1123));
            initialized = true;
        }
    }

    /// <summary>
    /// Weekly counterpart of OnLoadScoreFailed. The extra BeginLoadAllTimeScores call returns at
    /// once while the all-time pass that MoveNextWeeklyLeaderboard already started is still
    /// running.
    /// </summary>
    private void OnLoadWeeklyScoreFailed()
    {
        if (!MoveNextWeeklyLeaderboard())
        {
            IsLoadingWeekly = false;
            loadFail = true;
            InstanceManager.Instance.toast.ShowGeneralText(Localization.Instance.Get(1123));
            weeklyInitialized = true;
            BeginLoadAllTimeScores();
        }
    }

    /// <summary>
    /// Rebuilds the visible rows from one of eight lists. For example, endless mode with
    /// optionValue 1 and the weekly scope gives normalWeeklyModeList, while story mode picks
    /// storyModeList or storyWeeklyModeList by scope. An optionValue outside 0 to 2 leaves the list
    /// empty.
    /// </summary>
    private void UpdateViewList()
    {
        ViewList.Clear();

        if (isEndlessMode)
        {
            if (optionValue == 0 && leaderboardTimeScope == TimeScope.AllTime) // Easy
            {
                ViewList.AddRange(easyModeList);
            }
            else if (optionValue == 1 && leaderboardTimeScope == TimeScope.AllTime) // Normal
            {
                ViewList.AddRange(normalModeList);
            }
            else if (optionValue == 2 && leaderboardTimeScope == TimeScope.AllTime) // Hard
            {
                ViewList.AddRange(hardModeList);
            }
            else if (optionValue == 0 && leaderboardTimeScope == TimeScope.Week) // Easy
            {
                ViewList.AddRange(easyWeeklyModeList);
            }
            else if (optionValue == 1 && leaderboardTimeScope == TimeScope.Week) // Normal
            {
                ViewList.AddRange(normalWeeklyModeList);
            }
            else if (optionValue == 2 && leaderboardTimeScope == TimeScope.Week) // Hard
            {
                ViewList.AddRange(hardWeeklyModeList);
            }
        }
        else
        {
            if (!isEndlessMode && leaderboardTimeScope == TimeScope.AllTime)
            {
                ViewList.AddRange(storyModeList);
            }
            else if (!isEndlessMode && leaderboardTimeScope == TimeScope.Week)
            {
                ViewList.AddRange(storyWeeklyModeList);
            }
        }
    }
}
