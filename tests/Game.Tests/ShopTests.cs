/*
 * Plays a newly started game through the host's text commands. A tap runs a view-model command and
 * returns "cannot" when the command may not run, a show reads a bound value, and a wait lets the
 * game run on. After each shop, offer, reward, mission, subscription and ad flow, the tests check
 * the diamond, hint and state values it leaves. Every expected number starts from a new player's
 * 101 diamonds and 3 hints, as the affordability and daily-claim tests show. When a test must read
 * or change the game's internals, it reaches the local server singleton through the game's own
 * types, using reflection and dynamic. Field walks from a private server field down through public
 * properties, and Pay calls the store listener's success handler directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Gravity.DOB;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Shop, offers, gacha, daily rewards, missions, free reward, month card, subscription and ads, played from the
    /// main menu with the host's commands (a fresh game per start). The store answers unpaid; where a paid answer
    /// is needed, the test itself calls the store's listener as a paying store would.
    /// </summary>
    public class ShopTests
    {
        [Fact]
        public void ShopChargesDiamondsGrantsItemsAndRealMoneyGrantsNothing()
        {
            var game = FreshGame.NewPlayer();
            // The hint item costs 30 and gives 3, so 101 diamonds and 3 hints become 71 and 6.
            game.Run("tap MainMenuViewModel.ShopCommand", "tap ShopViewModel.HintItemList[0].BuyCommand");
            Assert.Equal("71", game.Execute("show PlayerInfo.Diamond"));
            Assert.Equal("6", game.Execute("show PlayerInfo.PlayerMsg.Hint"));

            // The free one-time package (+50) leaves the list once bought.
            game.Run("tap ShopViewModel.PackageItemList[3].BuyCommand");
            // 71 + 50 = 121. The show output's first line is the list count, which drops from six
            // to five.
            Assert.Equal("121", game.Execute("show PlayerInfo.Diamond"));
            Assert.Equal("count 5", game.Execute("show ShopViewModel.PackageItemList").Split('\n')[0]);

            // The hint package (80): 5 hints, 5 steps, 5 hourglasses.
            game.Run("tap ShopViewModel.PackageItemList[0].BuyCommand");
            // 121 − 80 = 41 diamonds and 6 + 5 = 11 hints.
            Assert.Equal("41", game.Execute("show PlayerInfo.Diamond"));
            Assert.Equal("11", game.Execute("show PlayerInfo.PlayerMsg.Hint"));

            // Diamond items are paid in real money, so the unpaid store answer shows a toast and
            // the balance stays at 41.
            game.Run("tap ShopViewModel.DiamondItemList[0].BuyCommand");
            Assert.Equal("Not paid", game.Execute("show ToastViewModel.GeneralText"));
            Assert.Equal("41", game.Execute("show PlayerInfo.Diamond"));
        }

        [Fact]
        public void ShortOfDiamondsOpensQuickTopUpWhichTheStoreLeavesUnpaid()
        {
            var game = FreshGame.NewPlayer();
            game.Run("tap MainMenuViewModel.ShopCommand");
            // Three buys at 30 take 101 diamonds down to 11 and hints from 3 to 12. The fourth tap
            // finds 11 short of 30 and opens the quick top-up for the 19 that are missing instead
            // of buying.
            for (int i = 0; i < 4; i++)
            {
                game.Run("tap ShopViewModel.HintItemList[0].BuyCommand");
            }
            Assert.Equal("11", game.Execute("show PlayerInfo.Diamond"));
            Assert.Equal("12", game.Execute("show PlayerInfo.PlayerMsg.Hint"));
            Assert.Equal("You need 19 diamonds and have 11.", game.Execute("show QuickPaymentViewModel.Description"));

            game.Run("tap QuickPaymentViewModel.BuyCommand");
            Assert.Equal("Not paid", game.Execute("show ToastViewModel.GeneralText"));
            Assert.Equal("11", game.Execute("show PlayerInfo.Diamond"));
        }

        [Fact]
        public void SpecialOffersAreShownBoughtOnceAndTheFatherGiftIsMarkedViewed()
        {
            var game = FreshGame.NewPlayer();
            Assert.Equal("True", game.Execute("show MainMenuViewModel.EnableChildGift"));
            Assert.Equal("True", game.Execute("show MainMenuViewModel.EnableFatherGift"));
            // The server already keeps today's date as the father package time for a new player,
            // which is what marks the father gift as viewed.
            Assert.Equal(DateTime.Today, ((DateTime)Field(Server(game), "player", "FatherPackageTime")).Date);

            // Each offer is priced as its own product: the spring sale pack and the spring gift pack.
            Assert.Equal("$ 0.99", game.Execute("show ChildGiftViewModel.PaymentFormat"));
            Assert.Equal("$ 1.99", game.Execute("show FatherGiftViewModel.PaymentFormat"));
            game.Run("tap ChildGiftViewModel.BuyCommand");
            Assert.Equal("Not paid", game.Execute("show ToastViewModel.GeneralText"));
            // The father gift tap leaves the starting 101 untouched, and the child gift stays
            // buyable because its purchase was never paid.
            game.Run("tap FatherGiftViewModel.BuyCommand");
            Assert.Equal("101", game.Execute("show PlayerInfo.Diamond"));
            Assert.Equal("True", game.Execute("show ChildGiftViewModel.EnableBuy"));

            // The compensation gift is the free one-time package: 101 + 50 = 151. EnableBuy then
            // turns false, and a second tap pays nothing.
            game.Run("tap CompensateGiftViewModel.BuyCommand");
            Assert.Equal("151", game.Execute("show PlayerInfo.Diamond"));
            Assert.Equal("False", game.Execute("show CompensateGiftViewModel.EnableBuy"));
            game.Run("tap CompensateGiftViewModel.BuyCommand");
            Assert.Equal("151", game.Execute("show PlayerInfo.Diamond"));
        }

        // Level 1 won twice gives the 6 stars the free box needs; the first win also opens the random gacha.
        [Fact]
        public void GachaboxesNeedLevelStarsOrTheStoreAndTheRandomGachaPaysItsEntry()
        {
            var game = FreshGame.NewPlayer();
            game.Run("tap ChapterViewModel.LevelChapterList[1].SelectedCommand", "tap ChapterViewModel.IntroductionEnterLevelNodeCommand", "wait 2");
            game.SlideFirstLevelToItsGoal();
            game.Run("wait 3", "tap NewCollectItemViewModel.ExitPanelCommand", "wait 6");
            // The six entries are all shown, in a random order; the hourglass is the one to pick.
            int still = Enumerable.Range(0, 6).First(i => game.Execute("show RnadomGachaboxViewModel.EntryItems[" + i + "].ItemID") == "Random_Still");
            game.Run("tap RnadomGachaboxViewModel.EntryItems[" + still + "].SelectCommand", "wait 3", "tap GamePauseMenuViewModel.ExitGame", "wait 4");
            Assert.Equal("4", game.Execute("show PlayerInfo.PlayerMsg.Still"));

            // One win gives 3 of the 6 stars the free box needs, so the free box is refused and
            // the paid box is left unpaid.
            Assert.Equal("3", game.Execute("show PlayerInfo.PlayerMsg.FreeRewardState.GachaboxStarNumber"));
            game.Run("tap GachaboxViewModel.FreeGachaboxCommand");
            Assert.Equal("Not enough stars", game.Execute("show ToastViewModel.GeneralText"));
            game.Run("tap GachaboxViewModel.PaymentCommand");
            Assert.Equal("Not paid", game.Execute("show ToastViewModel.GeneralText"));

            game.Run("tap MainMenuViewModel.LevelPanelCommand", "wait 2");
            game.SlideFirstLevelToItsGoal();
            game.Run("wait 9", "tap GamePauseMenuViewModel.ExitGame", "wait 4");
            // The second win brings the stars to 6. Opening the free box uses all 6 and must
            // change at least one of diamonds, hints or steps.
            Assert.Equal("6", game.Execute("show PlayerInfo.PlayerMsg.FreeRewardState.GachaboxStarNumber"));
            string before = Items(game);
            game.Run("tap GachaboxViewModel.FreeGachaboxCommand");
            Assert.Equal("0", game.Execute("show PlayerInfo.PlayerMsg.FreeRewardState.GachaboxStarNumber"));
            Assert.NotEqual(before, Items(game));
        }

        [Fact]
        public void DailyRewardIsDoubledAfterAnAd()
        {
            var game = FreshGame.NewPlayer();
            game.Run("tap DailyRewardViewModel.AdsSignCommand", "wait 1");
            // The ad doubles the day-one reward: 101 + 2 × 10 = 121, and the counter records one
            // claim.
            Assert.Equal("121", game.Execute("show PlayerInfo.Diamond"));
            Assert.Equal("1", game.Execute("show PlayerInfo.PlayerMsg.FreeRewardState.DailyRewardCounter"));
        }

        [Fact]
        public void MissionsProgressFromKpiEventsAndAreClaimedRefreshedAndFinished()
        {
            var game = FreshGame.NewPlayer();
            const string list = "show GameStateManager.DailyMissionsItemModelList";
            // Collecting 50 diamonds (daily reward and the free package) completes mission 5, which every day draws.
            game.Run("tap DailyRewardViewModel.SignCommand", "tap CompensateGiftViewModel.BuyCommand");
            // Mission 5 is drawn every day but its slot among the three is not fixed, so its index
            // is looked up. The 60 diamonds collected (10 from the reward, 50 from the package)
            // show as 50/50.
            int five = Enumerable.Range(0, 3).First(i => game.Execute(list + "[" + i + "].ItemID") == "5");
            Assert.Equal("50/50", game.Execute(list + "[" + five + "].CurrentProgressFormatDesc"));
            Assert.Equal("True", game.Execute(list + "[" + five + "].IsDone"));

            // The activity reward needs 20 activity points first.
            game.Run("tap DailyMissionsViewModel.ClaimFinishCommand");
            Assert.Equal("False", game.Execute("show DailyMissionActivityMission.IsClaimed"));
            // Substring(5) drops the "show " prefix to make the list path a tap target. Mission 5
            // pays 10 (161 → 171) and 20 activity points, and those points let the box pay 10 more
            // (181).
            game.Run("tap " + list.Substring(5) + "[" + five + "].ClaimCommand");
            Assert.Equal("171", game.Execute("show PlayerInfo.Diamond"));
            Assert.Equal("20", game.Execute("show PlayerInfo.PlayerMsg.ActivityValue"));
            game.Run("tap DailyMissionsViewModel.ClaimFinishCommand");
            Assert.Equal("181", game.Execute("show PlayerInfo.Diamond"));
            Assert.Equal("True", game.Execute("show DailyMissionActivityMission.IsClaimed"));

            // The drawn buying mission, if any, was done by the package: claim all pays it.
            int done = Enumerable.Range(0, 3).Count(i => game.Execute(list + "[" + i + "].IsDone") == "True");
            game.Run("tap DailyMissionsViewModel.ClaimAllCommand");
            Assert.Equal((181 + 10 * done).ToString(), game.Execute("show PlayerInfo.Diamond"));

            // The refresh (after an ad) draws the unfinished missions again; the claimed one stays.
            game.Run("tap DailyMissionsViewModel.RefreshCommand", "wait 1");
            // The message box manager is read by reflection to check that, once the refresh has
            // waited out its ad, the box left open is not MaskMessageBox.
            object boxes = game.GameType("MessageBoxManager").GetProperty("Instance").GetValue(null);
            Assert.NotEqual("MaskMessageBox", boxes.GetType().GetProperty("CurrentOpenMSG").GetValue(boxes));
            Assert.Equal("count 3", game.Execute(list).Split('\n')[0]);
            // The refresh keeps three missions listed, and mission 5 is among them with its award
            // already taken.
            Assert.Contains(Enumerable.Range(0, 3), i => game.Execute(list + "[" + i + "].ItemID") == "5" && game.Execute(list + "[" + i + "].IsGetAward") == "True");

            // A claim for a mission that is not in today's set is refused, and nothing is paid.
            int gone = Enumerable.Range(1, 5).First(id => Enumerable.Range(0, 3).All(i => game.Execute(list + "[" + i + "].ItemID") != id.ToString()));
            string diamonds = game.Execute("show PlayerInfo.Diamond");
            // The args type is created by name from the game's assembly, filled through dynamic
            // and handed straight to the server, as a client request would be.
            dynamic args = Activator.CreateInstance(game.GameType("Gravity.DOB.MissionMessageArgs"));
            args.missionIDs.Add(gone);
            ((dynamic)Server(game)).ClaimDailyMissionReward(args);
            game.Run("wait 1");
            Assert.Equal(diamonds, game.Execute("show PlayerInfo.Diamond"));
        }

        // The box claims one activity mission: once it is claimed, no more activity points leave anything to claim.
        [Fact]
        public void ClaimedActivityMissionLeavesNoRedPoint()
        {
            var game = FreshGame.NewPlayer();
            object server = Server(game);
            // AddActivityValue is private and is invoked to add 60 points, more than the 20 the
            // box needs, so a single claim can take the box.
            server.GetType().GetMethod("AddActivityValue", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(server, new object[] { 60 });
            game.Run("tap DailyMissionsViewModel.ClaimFinishCommand", "wait 1");
            Assert.Equal("True", game.Execute("show DailyMissionActivityMission.IsClaimed"));
            Assert.Equal("False", game.Execute("show DailyMissionsViewModel.EnableRedPoint"));
        }

        // The clock is not moved here: the claim time the server keeps is moved 4 hours back instead.
        [Fact]
        public void FreeRewardIsClaimedOnlyAfterItsCountdown()
        {
            var game = FreshGame.NewPlayer();
            game.Run("tap FreeRewardViewModel.ClaimCommand");
            Assert.Equal("111", game.Execute("show PlayerInfo.Diamond"));
            // A second claim straight after the first is refused. The countdown reads 03:59:59,
            // one second into a four-hour wait.
            Assert.Equal("cannot", game.Execute("tap FreeRewardViewModel.ClaimCommand"));
            Assert.Equal("03:59:59", game.Execute("show FreeRewardViewModel.CountDownFormat"));

            // The bonus ad of the cycle (+10) shows the countdown again, which the menu polls.
            game.Run("tap ViewAdFreeDiamond.ClaimCommand", "wait 1");
            // FreeRewardState is changed in place through the server's player field. Moving
            // ClaimTime 4 hours back ends the wait, and the claim then pays 10 more: 121 → 131.
            dynamic state = Field(Server(game), "player", "FreeRewardState");
            state.ClaimTime = state.ClaimTime.AddHours(-4);
            game.Run("wait 2", "tap FreeRewardViewModel.ClaimCommand");
            Assert.Equal("131", game.Execute("show PlayerInfo.Diamond"));
        }

        [Fact]
        public void MonthCardIsBoughtOnlyWhenPaidAndClaimedOnceADay()
        {
            var game = FreshGame.NewPlayer();
            // Without a month card, the daily card reward command cannot run.
            Assert.Equal("cannot", game.Execute("tap MonthlyViewModel.GetMonthCardRewardCommand"));
            game.Run("tap MainMenuViewModel.ShopCommand", "tap ShopViewModel.PackageItemList[5].BuyCommand");
            Assert.Equal("Not paid", game.Execute("show ToastViewModel.GeneralText"));
            Assert.Equal("False", game.Execute("show MonthlyViewModel.IsOwnMonthCard"));

            // A paid answer for month_card grants the card and 60 diamonds (101 → 161). The first
            // daily claim adds 10, and a second claim the same day is refused.
            Pay(game, "month_card", null);
            Assert.Equal("True", game.Execute("show MonthlyViewModel.IsOwnMonthCard"));
            Assert.Equal("161", game.Execute("show PlayerInfo.Diamond"));
            game.Run("tap MonthlyViewModel.GetMonthCardRewardCommand");
            Assert.Equal("171", game.Execute("show PlayerInfo.Diamond"));
            Assert.Equal("cannot", game.Execute("tap MonthlyViewModel.GetMonthCardRewardCommand"));
        }

        [Fact]
        public void SubscriptionRewardsOnlyAPaidUnexpiredPurchaseAndIsRefusedWhileHeld()
        {
            var game = FreshGame.NewPlayer();
            // The unpaid subscription grants nothing: the balance stays at 101 and the state reads
            // Expired.
            game.Run("tap SubscriptionViewModel.SubscribeCommand", "wait 1");
            Assert.Equal("101", game.Execute("show PlayerInfo.Diamond"));
            Assert.Equal("Expired", game.Execute("show SubscriptionViewModel.BtnState"));

            // Times use the sortable "s" format. A paid answer whose expiry lies a day in the past
            // pays nothing, while one seven days ahead pays 50 (101 → 151) and turns the state ON.
            Pay(game, "sub_weekly", DateTime.Now.AddDays(-1).ToString("s"));
            Assert.Equal("101", game.Execute("show PlayerInfo.Diamond"));
            string week = DateTime.Now.AddDays(7).ToString("s");
            Pay(game, "sub_weekly", week);
            Assert.Equal("151", game.Execute("show PlayerInfo.Diamond"));
            Assert.Equal("ON", game.Execute("show SubscriptionViewModel.BtnState"));

            // Held: refused before the store is asked, and a paid answer that does not extend it pays nothing.
            game.Run("tap SubscriptionViewModel.SubscribeCommand", "wait 1");
            // A second paid answer with the same expiry does not extend the subscription, so the
            // balance stays at 151.
            Pay(game, "sub_weekly", week);
            Assert.Equal("151", game.Execute("show PlayerInfo.Diamond"));
        }

        [Fact]
        public void WatchedAdPaysItsRewardThenCountsDown()
        {
            var game = FreshGame.NewPlayer();
            Assert.Equal("True", game.Execute("show ViewAdFreeDiamond.CanViewAd"));
            game.Run("tap ViewAdFreeDiamond.ClaimCommand", "wait 1");
            // The ad pays 10 (101 → 111) and starts a 30-minute wait, shown as 00:29:59 one second
            // later, during which the tap cannot run.
            Assert.Equal("111", game.Execute("show PlayerInfo.Diamond"));
            Assert.Equal("1", game.Execute("show ViewAdFreeDiamond.ViewAdCount"));
            Assert.Equal("00:29:59", game.Execute("show ViewAdFreeDiamond.CountDownFormat"));
            Assert.Equal("cannot", game.Execute("tap ViewAdFreeDiamond.ClaimCommand"));

            // The countdown ends: the start time the server keeps is moved 40 minutes back, and the menu polls it.
            dynamic slot = ((dynamic)Field(Server(game), "state", "AdItemStates"))["FreeDiamond"];
            // Forty minutes back puts the start past the 30-minute wait, so the next poll finds
            // the ad available again.
            slot.StartTime = slot.StartTime.AddMinutes(-40);
            game.Run("wait 2");
            Assert.Equal("True", game.Execute("show ViewAdFreeDiamond.CanViewAd"));
        }

        // Rules.

        [Fact]
        public void PricesAreAffordableUpToTheBalanceAndSpendTakesThem()
        {
            var game = FreshGame.NewPlayer();
            dynamic server = Server(game);
            // The enum is parsed from the server's own assembly so that the value has the type the
            // server's methods take.
            dynamic diamond = Enum.Parse(server.GetType().Assembly.GetType("Gravity.DOB.CurrencyType"), "Diamond");
            // The balance of 101 can be afforded exactly and 102 cannot. Spending all 101 leaves
            // 0, which cannot afford even 1.
            Assert.True(server.CanAfford(diamond, 101));
            Assert.False(server.CanAfford(diamond, 102));
            server.Spend(diamond, 101);
            Assert.False(server.CanAfford(diamond, 1));
            Assert.Equal(0L, Field(server, "player", "Diamond"));
        }

        [Fact]
        public void DailyClaimsAreAllowedAgainFromLocalMidnight()
        {
            var game = FreshGame.NewPlayer();
            dynamic state = Field(Server(game), "player", "FreeRewardState");
            game.Run("tap DailyRewardViewModel.SignCommand");

            // The claim time the server keeps is moved instead of the clock: at 00:00 it is still today.
            state.DailyRewardClaimTime = DateTime.Today;
            game.Run("tap DailyRewardViewModel.SignCommand");
            Assert.Equal("1", game.Execute("show PlayerInfo.PlayerMsg.FreeRewardState.DailyRewardCounter"));

            // Claimed yesterday at 23:59: day 2 (2 hints) is paid.
            state.DailyRewardClaimTime = DateTime.Today.AddMinutes(-1);
            game.Run("tap DailyRewardViewModel.SignCommand");
            Assert.Equal("2", game.Execute("show PlayerInfo.PlayerMsg.FreeRewardState.DailyRewardCounter"));
            Assert.Equal("5", game.Execute("show PlayerInfo.PlayerMsg.Hint"));
        }

        [Fact]
        public void PackageIsSoldOnlyInsideItsSaleWindow()
        {
            var game = FreshGame.NewPlayer();
            dynamic package = ((dynamic)Field(Server(game), "gameData")).GetPackageItemData("CompensateGift");
            // ValidityPeriod is a nested type of the package data. It is created by reflection and
            // set on the package together with EnablePeriod.
            dynamic period = Activator.CreateInstance(package.GetType().GetNestedType("ValidityPeriod"));
            package.EnablePeriod = true;
            package.Period = period;
            // An offset of −2 gives a window from two days ago to yesterday, and 1 gives one from
            // tomorrow to the day after. Both exclude now, so the balance stays at 101. Only the
            // window from yesterday to tomorrow lets the free +50 through.
            foreach (int days in new[] { -2, 1 })
            {
                period.StartDate = DateTime.Now.AddDays(days);
                period.EndDate = period.StartDate.AddDays(1);
                game.Run("tap CompensateGiftViewModel.BuyCommand");
                Assert.Equal("101", game.Execute("show PlayerInfo.Diamond"));
            }
            period.StartDate = DateTime.Now.AddDays(-1);
            period.EndDate = DateTime.Now.AddDays(1);
            game.Run("tap CompensateGiftViewModel.BuyCommand");
            Assert.Equal("151", game.Execute("show PlayerInfo.Diamond"));
        }

        [Fact]
        public void GachaDrawsEachEntryInProportionToItsWeight()
        {
            var data = GameDataSet.Instance;
            data.Init();
            foreach (GachaboxType type in new[] { GachaboxType.NormalA, GachaboxType.NormalB })
            {
                Gachabox box = data.GetGachabox(type);
                Assert.Equal(box.EntryList.Sum(e => e.Weight), box.TotalWeight);
                // Every value from 0 to TotalWeight − 1 is drawn once, and each entry must be hit
                // exactly Weight times. For weights 2 and 3, the five values would give the first
                // entry two draws and the second three. TotalWeight itself is past all the values
                // and returns null.
                var drawn = Enumerable.Range(0, box.TotalWeight).Select(box.DrawItem).ToList();
                Assert.All(box.EntryList, e => Assert.Equal(e.Weight, drawn.Count(d => d == e)));
                Assert.Null(box.DrawItem(box.TotalWeight));
            }
        }

        // The ad-priced hint: 3 views a day; the shop then refuses, and so does the server if asked.
        [Fact]
        public void AdPricedItemStopsAtItsDailyViewCap()
        {
            var game = FreshGame.NewPlayer();
            game.Run("tap MainMenuViewModel.ShopCommand");
            for (int i = 0; i < 3; i++)
            {
                // Each ad view gives one hint, so three views take hints from 3 to 6. After that
                // the icon is off, the tap cannot run, and a direct server request for the same
                // item is refused too.
                Assert.Equal("True", game.Execute("show ShopViewModel.AdHintItemList[0].EnableAdIcon"));
                game.Run("tap ShopViewModel.AdHintItemList[0].BuyCommand", "wait 1");
            }
            Assert.Equal("6", game.Execute("show PlayerInfo.PlayerMsg.Hint"));
            Assert.Equal("False", game.Execute("show ShopViewModel.AdHintItemList[0].EnableAdIcon"));
            Assert.Equal("cannot", game.Execute("tap ShopViewModel.AdHintItemList[0].BuyCommand"));
            ((dynamic)Server(game)).BuyShopItem(6);
            game.Run("wait 1");
            Assert.Equal("6", game.Execute("show PlayerInfo.PlayerMsg.Hint"));
        }

        // The shop-item ad slot's last allowed view still grants the item.
        [Fact]
        public void LastViewOfTheShopItemAdSlotStillGrantsTheItem()
        {
            var game = FreshGame.NewPlayer();
            dynamic slot = ((dynamic)Field(Server(game), "state", "AdItemStates"))["RewardShopItem"];
            // ViewCount is set to 998 in the server's slot state; the view made next still pays
            // one hint, taking hints from 3 to 4.
            slot.ViewCount = 998;
            game.Run("tap MainMenuViewModel.ShopCommand", "tap ShopViewModel.AdHintItemList[0].BuyCommand", "wait 1");
            Assert.Equal("4", game.Execute("show PlayerInfo.PlayerMsg.Hint"));
        }

        private static string Items(FreshGame game)
        {
            // Diamonds, hints and steps are joined into one string, so a single comparison shows
            // whether the free box granted anything.
            return string.Join(",", new[] { "Diamond", "PlayerMsg.Hint", "PlayerMsg.Step" }.Select(p => game.Execute("show PlayerInfo." + p)));
        }

        internal static object Server(FreshGame game)
        {
            // Instance is read from the game's own LocalServerService type by name, so the object
            // returned is the running game's server.
            return game.GameType("Gravity.DOB.LocalServerService").GetProperty("Instance").GetValue(null);
        }

        /// <summary>
        /// A private field of the server, then public properties below it.
        /// </summary>
        private static object Field(object server, string field, params string[] properties)
        {
            // A wrong field or property name ends in a null reference here rather than a null
            // result.
            object value = server.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(server);
            foreach (string property in properties)
            {
                value = value.GetType().GetProperty(property).GetValue(value);
            }
            return value;
        }

        /// <summary>
        /// The store's answer that the purchase was paid, as a paying store would send it to its listener.
        /// </summary>
        private static void Pay(FreshGame game, string productID, string expireTime)
        {
            // The args come from the game's PurchaseArgs type and go to OnPurchaseSucceeded on the
            // store manager. The wait then lets the grant reach the player, and products without
            // an expiry pass null.
            dynamic args = Activator.CreateInstance(game.GameType("Gravity.Platform.PurchaseArgs"));
            args.productID = productID;
            args.expireTime = expireTime;
            dynamic store = game.GameType("Gravity.Platform.ServiceProviderManager").GetProperty("Instance").GetValue(null);
            store.OnPurchaseSucceeded(args);
            game.Run("wait 1");
        }

    }
}
