using System.Linq;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Chapters, pages, level nodes, endless and daily levels, played from the main menu with the host's commands.
    /// </summary>
    public class ChapterTests
    {
        private const string FirstChapter = "ChapterViewModel.LevelChapterList[1]";
        private const string SecondChapter = "ChapterViewModel.LevelChapterList[2]";

        // The first chapter's book plays its unlock animation on the carousel; chosen, it shows its introduction (no
        // star yet), then its pages. The locked second chapter opens the unlock box instead.
        [Fact]
        public void ChosenChapterOpensItsIntroductionAndPagesAndALockedOneTheUnlockBox()
        {
            var game = NewGame();
            Assert.Equal("UnlockDone", game.Execute("show " + FirstChapter + ".UnlockState"));
            game.Run("tap " + FirstChapter + ".SelectedCommand");
            Assert.Equal("BookItroductionPanel", Box(game));
            game.Run("tap ChapterViewModel.IntroductionEnterLevelNodeCommand", "wait 2");
            Assert.Equal("LevelNodePanel", Menu(game));
            Assert.Equal("The River", game.Execute("show LevelNodeViewModel.PageName"));

            game.Run("tap LevelNodeViewModel.BackCommand", "wait 2");
            TurnTo(game, 2);
            Assert.Equal("cannot", game.Execute("tap " + FirstChapter + ".SelectedCommand"));
            game.Run("tap " + SecondChapter + ".SelectedCommand");
            Assert.Equal("UnlockChapterMessageBox", Box(game));
            Assert.Equal("MainMenuPanel", Menu(game));
        }

        // Real money goes to the store, which answers unpaid: still locked, nothing spent. Diamonds pay the price.
        [Fact]
        public void ChapterUnlocksForDiamondsButNotForAnUnpaidPurchase()
        {
            var game = NewGame();
            TurnTo(game, 2);
            game.Run("tap " + SecondChapter + ".SelectedCommand");
            int diamonds = Diamonds(game);
            game.Run("tap ChapterViewModel.MoneyUnlockCommand", "wait 1");
            Assert.Equal("Not paid", game.Execute("show ToastViewModel.GeneralText"));
            Assert.Equal("Locked", game.Execute("show " + SecondChapter + ".UnlockState"));
            Assert.Equal(diamonds, Diamonds(game));

            game.Run("tap ChapterViewModel.FragmentUnlockCommand", "wait 2");
            Assert.Equal("UnlockDone", game.Execute("show " + SecondChapter + ".UnlockState"));
            Assert.Equal(diamonds - 100, Diamonds(game));
            game.Run("tap " + SecondChapter + ".SelectedCommand");
            Assert.Equal("BookItroductionPanel", Box(game));
        }

        // Short of the price, the quick top-up is told what is missing, as for every other purchase.
        [Fact]
        public void ChapterShortOfDiamondsAsksTheQuickTopUpForTheShortfall()
        {
            var game = NewGame();
            game.Run("tap MainMenuViewModel.ShopCommand", "tap ShopViewModel.HintItemList[0].BuyCommand", "tap ShopViewModel.BackCommand");
            TurnTo(game, 2);
            game.Run("tap " + SecondChapter + ".SelectedCommand", "tap ChapterViewModel.FragmentUnlockCommand");
            Assert.Equal("You need " + (100 - Diamonds(game)) + " diamonds and have " + Diamonds(game) + ".", game.Execute("show QuickPaymentViewModel.Description"));
        }

        // Page 2 is bought for its 20 diamonds, which opens its first level only; the page list turns back to page 1.
        // Page 1's reward is paid once, when both its levels have three stars: before, and a second time, the reward
        // is only previewed, and the server refuses a second claim.
        [Fact]
        public void PagesTurnUnlockForTheirPriceAndAFullPagePaysItsRewardOnce()
        {
            var game = NewGame();
            EnterFirstChapter(game);
            int diamonds = Diamonds(game);
            game.Run("tap LevelNodeViewModel.CurPageItem.ClaimRewardCommand");
            Assert.Equal("RewardPreviewMessagebox", Box(game));
            game.Run("tap PageRewardPreviewViewModel.CloseCommand", "tap LevelNodeViewModel.SwipeRightCommand", "wait 2");
            Assert.Equal("The Bridge", game.Execute("show LevelNodeViewModel.PageName"));
            Assert.Equal("False", game.Execute("show LevelNodeViewModel.IsUnlockPageStory"));
            Assert.Equal(diamonds, Diamonds(game));

            game.Run("tap LevelNodeViewModel.UnlockPageCommand", "wait 8");
            Assert.Equal(diamonds - 20, Diamonds(game));
            Assert.Equal("False", game.Execute("show LevelNodeViewModel.NodeList[0].IsLocked"));
            Assert.Equal("True", game.Execute("show LevelNodeViewModel.NodeList[1].IsLocked"));

            game.Run("tap LevelNodeViewModel.OpenSelectedPageCommand", "tap SelectedPageViewModel.PageItemList[0].SkipPageCommand");
            Assert.Equal("The River", game.Execute("show LevelNodeViewModel.PageName"));
            WinFirstLevel(game);
            game.Run("tap LevelNodeViewModel.NodeList[1].SelectCommand", "wait 4");
            Assert.StartsWith("rotated", game.Execute("click 2 1"));
            game.Run("wait 12");
            Assert.Equal("3", game.Execute("show GameData.StarCount"));
            game.Run("tap InGameCardController.MainMenu", "wait 4");

            diamonds = Diamonds(game);
            game.Run("tap LevelNodeViewModel.CurPageItem.ClaimRewardCommand", "wait 1");
            Assert.Equal(diamonds + 20, Diamonds(game));
            game.Run("tap NewCollectItemViewModel.ExitPanelCommand", "tap LevelNodeViewModel.CurPageItem.ClaimRewardCommand", "wait 1");
            Assert.Equal("RewardPreviewMessagebox", Box(game));
            Assert.Equal(diamonds + 20, Diamonds(game));
            ((dynamic)ShopTests.Server(game)).ClaimLevelPageReward(1);
            game.Run("wait 1");
            Assert.Equal(diamonds + 20, Diamonds(game));
        }

        // Level 4 (an ad level on a page opened by stars) stays locked until level 3 has a star; then its node opens
        // the ad box, and the watched ad unlocks it and pays the ad's diamond.
        [Fact]
        public void AdLevelNodeUnlocksAfterTheWatchedAdAndPaysItsReward()
        {
            var game = NewGame();
            EnterFirstChapter(game);
            WinFirstLevel(game);
            game.Run("tap LevelNodeViewModel.SwipeRightCommand", "wait 2", "tap LevelNodeViewModel.NodeList[1].UnlockCommand");
            Assert.NotEqual("LevelAdMessageBox", Box(game));

            game.Run("tap LevelNodeViewModel.NodeList[0].SelectCommand", "wait 4");
            WinMap3(game);
            game.Run("wait 12", "tap InGameCardController.MainMenu", "wait 4");
            Assert.Equal("True", game.Execute("show LevelNodeViewModel.NodeList[1].IsLocked"));
            int diamonds = Diamonds(game);
            game.Run("tap LevelNodeViewModel.NodeList[1].UnlockCommand");
            Assert.Equal("LevelAdMessageBox", Box(game));
            game.Run("tap LevelAdMessageBox.YesCommand", "wait 2");
            Assert.Equal("False", game.Execute("show LevelNodeViewModel.NodeList[1].IsLocked"));
            Assert.Equal(diamonds + 1, Diamonds(game));
        }

        // Winning level 1 opens the endless book. A run of three passed levels is the best record and pays 2 diamonds a
        // level; the 3-level mission is claimed, the 10-level one is not. Three tries a day (runs left through the
        // pause menu): the fourth retry opens the out-of-tries box.
        [Fact]
        public void EndlessRunKeepsItsRecordPaysMissionsAndCountsTheDailyTries()
        {
            var game = NewGame();
            EnterFirstChapter(game);
            WinFirstLevel(game);
            game.Run("tap LevelNodeViewModel.BackCommand", "wait 4");
            Assert.Equal("UnlockDone", game.Execute("show ChapterViewModel.LevelChapterList[0].UnlockState"));
            game.Run("tap ChapterViewModel.LevelChapterList[0].SelectedCommand", "tap ChapterViewModel.IntroductionEnterLevelNodeCommand", "wait 3");
            Assert.Equal("EndlessForePanel", Menu(game));
            Assert.Equal("Tries left: 3", game.Execute("show EndlessLevelViewModel.RemainChallenge"));

            game.Run("tap EndlessLevelViewModel.StartGameCommand");
            for (int level = 1; level <= 3; level++)
            {
                WaitFor(game, "GamePlayStateController.SceneName", "Level " + level, 20);
                game.Run("wait 2");
                WinMap2OrMap3(game);
            }
            WaitFor(game, "GamePlayStateController.SceneName", "Level 4", 20);
            int diamonds = int.Parse(game.Execute("show InGameShopViewModel.GoldCount"));
            // Level 4 is left alone: its walker falls (level 2's map) or its 120 s run out (level 3's).
            WaitFor(game, "GamePlayStateController.EnableSuccessView", "True", 130);
            // 2 per level passed, and 1 for the native ad of the result view.
            Assert.Equal(diamonds + 7, int.Parse(game.Execute("show InGameShopViewModel.GoldCount")));
            game.Run("tap InGameCardController.MainMenu", "wait 5");
            Assert.Equal("3", game.Execute("show EndlessLevelViewModel.RecordLevel"));
            diamonds = Diamonds(game);
            game.Run("tap EndlessLevelViewModel.MissionList[1].ClaimCommand");
            Assert.Equal(diamonds, Diamonds(game));
            game.Run("tap EndlessLevelViewModel.MissionList[0].ClaimCommand", "wait 1");
            Assert.Equal(diamonds + 10, Diamonds(game));
            Assert.Equal("True", game.Execute("show EndlessLevelViewModel.MissionList[0].IsGetAward"));

            game.Run("tap EndlessLevelViewModel.StartGameCommand", "wait 4");
            for (int retry = 0; retry < 2; retry++)
            {
                game.Run("tap GamePauseMenuViewModel.ExitGame", "wait 5");
                Assert.Equal("True", game.Execute("show GamePlayStateController.EnableFailView"));
                game.Run("tap InGameCardController.ResetLevel", "wait 5");
            }
            game.Run("tap GamePauseMenuViewModel.ExitGame", "wait 5", "tap InGameCardController.ResetLevel", "wait 2");
            Assert.Equal("EndlessChallengeMessageBox", Box(game));
            game.Run("tap InGameChallengeCountViewModel.NoCommand", "wait 5");
            Assert.Equal("Tries left: 0", game.Execute("show EndlessLevelViewModel.RemainChallenge"));
        }

        // Today's two daily levels (2 and 4, both Map_02) won with three stars; the reward is claimed, then doubled by
        // an ad, each once. Claims before the levels are done are refused.
        [Fact]
        public void DailyLevelsWonWithThreeStarsPayTheirRewardAndItsAdDoubleOnce()
        {
            var game = NewGame();
            game.Run("tap DailyLevelViewModel.DoubleCommand");
            Assert.Equal("Mission not done", game.Execute("show ToastViewModel.GeneralText"));
            Assert.Equal("Play", game.Execute("show DailyLevelViewModel.StartLevelFormat"));

            game.Run("tap DailyLevelViewModel.ClaimCommand", "wait 4");
            Assert.Equal("Daily Puzzle", game.Execute("show GamePlayStateController.SceneName"));
            Assert.StartsWith("rotated", game.Execute("click 2 1"));
            game.Run("wait 12", "tap InGameCardController.NextLevel", "wait 5");
            Assert.StartsWith("rotated", game.Execute("click 2 1"));
            game.Run("wait 12");
            Assert.Equal("3", game.Execute("show GameData.StarCount"));
            game.Run("tap InGameCardController.NextLevel", "wait 5");
            Assert.Equal("Claim", game.Execute("show DailyLevelViewModel.StartLevelFormat"));

            int diamonds = Diamonds(game);
            game.Run("tap DailyLevelViewModel.ClaimCommand", "wait 1");
            Assert.Equal(diamonds + 20, Diamonds(game));
            game.Run("tap DailyLevelViewModel.DoubleCommand", "wait 2");
            Assert.Equal(diamonds + 40, Diamonds(game));
            game.Run("tap DailyLevelViewModel.DoubleCommand", "tap DailyLevelViewModel.ClaimCommand");
            Assert.Equal(diamonds + 40, Diamonds(game));
            Assert.Equal("Done", game.Execute("show ToastViewModel.GeneralText"));
        }

        /// <summary>
        /// A new player at the main menu, once the first chapter's unlock animation has played.
        /// </summary>
        private static FreshGame NewGame()
        {
            var game = FreshGame.NewPlayer();
            game.Run("wait 1");
            return game;
        }

        /// <summary>
        /// The carousel's scroll snap sets the chapter being selected, then the selected one.
        /// </summary>
        private static void TurnTo(FreshGame game, int index)
        {
            game.Run("set ChapterViewModel.SelectingItemIndex " + index, "set ChapterViewModel.SelectedItemIndex " + index);
        }

        private static void EnterFirstChapter(FreshGame game)
        {
            game.Run("tap " + FirstChapter + ".SelectedCommand", "tap ChapterViewModel.IntroductionEnterLevelNodeCommand", "wait 2");
        }

        // Level 1 (Map_01): three stars; its card sends the result screen's next button to the level nodes.
        private static void WinFirstLevel(FreshGame game)
        {
            game.SlideFirstLevelToItsGoal();
            game.Run("wait 3", "tap NewCollectItemViewModel.ExitPanelCommand", "wait 6", "tap InGameCardController.NextLevel", "wait 4");
        }

        private static void WinMap3(FreshGame game)
        {
            Assert.StartsWith("moved", game.Execute("drag 0 1 Down"));
            Assert.EndsWith("connected to the goal", game.Execute("drag 2 2 Up"));
        }

        // Endless levels are drawn from levels 2 (Map_02: one corner to turn) and 3 (Map_03: two slides).
        private static void WinMap2OrMap3(FreshGame game)
        {
            string click = game.Execute("click 2 1");
            if (click == "no block")
            {
                WinMap3(game);
            }
            else
            {
                Assert.EndsWith("connected to the goal", click);
            }
        }

        /// <summary>
        /// Half seconds of play, at most the given seconds, until the value shows.
        /// </summary>
        private static void WaitFor(FreshGame game, string path, string value, int seconds)
        {
            for (int i = 0; i < seconds * 2 && game.Execute("show " + path) != value; i++)
            {
                game.Run("wait 0.5");
            }
            Assert.Equal(value, game.Execute("show " + path));
        }

        private static int Diamonds(FreshGame game)
        {
            return int.Parse(game.Execute("show PlayerInfo.Diamond"));
        }

        private static string Box(FreshGame game)
        {
            object manager = game.GameType("MessageBoxManager").GetProperty("Instance").GetValue(null);
            return (string)manager.GetType().GetProperty("CurrentOpenMSG").GetValue(manager);
        }

        private static string Menu(FreshGame game)
        {
            object manager = game.GameType("ScreenManager").GetProperty("Instance").GetValue(null);
            return (string)manager.GetType().GetMethod("GetCurrentMenuName").Invoke(manager, null);
        }
    }
}
