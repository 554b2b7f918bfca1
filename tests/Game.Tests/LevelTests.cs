using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Levels played from the main menu with the host's commands, as a player plays them (a fresh game per start).
    /// </summary>
    public class LevelTests
    {
        // The level nodes of the first story chapter's first page.
        private const string FirstPage = "ChapterViewModel.LevelChapterList[1].LevelPageItems[0].LevelNodeItems";

        // Level 1 (Map_01): the slide of (2,2) up connects start (1,0) to goal (1,4) over three fragments.
        [Fact]
        public void WonStoryLevelIsSavedWithItsStarsPaysItsRewardsAndUnlocksTheNext()
        {
            string data = Directory.CreateTempSubdirectory().FullName;
            var game = new FreshGame(data);
            Assert.Equal("101", game.Execute("show PlayerInfo.Diamond"));
            WinFirstLevel(game);
            Assert.Equal("3", game.Execute("show GameData.StarCount"));
            // First, second and third star rewards: 5 + 5 + 10 diamonds.
            Assert.Equal("121", game.Execute("show InGameShopViewModel.GoldCount"));
            game.Execute("quit");

            var again = new FreshGame(data);
            TurnToFirstChapter(again);
            again.Run("tap ChapterViewModel.LevelChapterList[1].SelectedCommand");
            Assert.Equal("3", again.Execute("show " + FirstPage + "[0].NodeStarNumber"));
            Assert.Equal("False", again.Execute("show " + FirstPage + "[1].IsLocked"));
        }

        // Level 2 (Map_02, LevelCategory 1): left alone, the walker sets off after the countdown and the corner at
        // (2,1) leads it off the map.
        [Fact]
        public void AutoMoveLevelWalksAfterItsCountdownAndFallsWhereTheRouteEnds()
        {
            string data = Directory.CreateTempSubdirectory().FullName;
            var game = new FreshGame(data);
            WinFirstLevel(game);
            game.Execute("quit");

            var again = new FreshGame(data);
            TurnToFirstChapter(again);
            again.Run("tap ChapterViewModel.LevelChapterList[1].SelectedCommand", "tap " + FirstPage + "[1].SelectCommand", "wait 4");
            again.Run("wait 5");
            Assert.Equal("False", again.Execute("show GamePlayStateController.EnableFailView"));
            again.Run("wait 8");
            Assert.Equal("True", again.Execute("show GamePlayStateController.EnableFailView"));
            Assert.Equal("The walker fell", again.Execute("show InGameCardController.FailReason"));
        }

        // Level 1 on this map: start (1,0) heads right through the crossing (1,1), down the corners (1,2), (2,2),
        // (2,1) and up through the crossing again to the goal (0,1); (2,2) stays empty until the corner at (2,3)
        // slides in. No fragments, so the walk ends at the goal without a star.
        [Fact]
        public void RouteFollowsOpenSidesCrossesOncePerAxisAndNeedsAStarToWin()
        {
            var game = new FreshGame(Directory.CreateTempSubdirectory().FullName);
            string resources = Directory.CreateTempSubdirectory().FullName;
            string original = Path.Combine(System.AppContext.BaseDirectory, "Resources");
            foreach (string file in Directory.GetFiles(original, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(resources, Path.GetRelativePath(original, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            string[] cells =
            {
                "None", "GoalZone", "None", "None",
                "StartPoint", "Both", "LeftBack", "None",
                "None", "RightForward", "None", "DragLeftForward",
                "None", "None", "None", "None",
            };
            File.WriteAllText(Path.Combine(resources, "LevelConfig", "Map_01.json"),
                "{\"rowCount\":4,\"columnCount\":4,\"playerConfig\":[{\"rowIndex\":1,\"columnIndex\":0,\"preferDirection\":\"Right\",\"goalDirection\":\"Back\"}],"
                + "\"mapConfig\":[" + string.Join(",", cells.Select(c => "{\"layerTerrian\":\"" + c + "\"}")) + "]}");
            game.Assemblies.First(a => a.GetName().Name == "Game").GetType("UnityEngine.EngineHost").GetField("ResourcesPath").SetValue(null, resources);
            Enter(game);

            Assert.Equal("moved to (1,3); lit (1,1) (1,2)", game.Execute("drag 2 3 Up"));
            Assert.Equal("moved to (2,3); lit (1,1) (1,2)", game.Execute("drag 1 3 Down"));
            Assert.Equal("moved to (2,2); lit (1,1) (1,2) (2,1) (2,2), connected to the goal", game.Execute("drag 2 3 Left"));
            game.Run("wait 10");
            Assert.Equal("0", game.Execute("show GameData.StarCount"));
            Assert.Equal("True", game.Execute("show GamePlayStateController.EnableFailView"));
            // Reaching the goal short of a star fails the target; a fall would say so.
            Assert.Equal("null", game.Execute("show InGameCardController.FailReason"));
        }

        // The result screen's ad pays the level's reward again, once: the slot is reset at the next level start.
        [Fact]
        public void DoubleRewardAdPaysOncePerLevel()
        {
            var game = FreshGame.NewPlayer();
            WinFirstLevel(game);
            game.Run("tap InGameCardController.Ads", "wait 2");
            Assert.NotEqual("121", game.Execute("show InGameShopViewModel.GoldCount"));
            Assert.Equal("cannot", game.Execute("tap InGameCardController.Ads"));
        }

        private static void WinFirstLevel(FreshGame game)
        {
            Enter(game);
            Assert.Equal("moved to (1,2); lit (1,1) (1,2) (1,3), connected to the goal", game.Execute("drag 2 2 Up"));
            // The first fragment picked up opens its panel and pauses the level until it is closed.
            game.Run("wait 3", "tap NewCollectItemViewModel.ExitPanelCommand", "wait 6");
        }

        /// <summary>
        /// A new player's way to level 1: the first story chapter's button, its introduction, the level's node.
        /// </summary>
        private static void Enter(FreshGame game)
        {
            game.Run("tap ChapterViewModel.LevelChapterList[1].SelectedCommand", "tap ChapterViewModel.IntroductionEnterLevelNodeCommand",
                "wait 2", "tap LevelNodeViewModel.NodeList[0].SelectCommand", "wait 4");
        }

        /// <summary>
        /// Once level 1 is won the endless book unlocks, and the menu turns its carousel to it: turn it back.
        /// </summary>
        private static void TurnToFirstChapter(FreshGame game)
        {
            game.Run("wait 3", "set ChapterViewModel.SelectingItemIndex 1", "set ChapterViewModel.SelectedItemIndex 1");
        }
    }
}
