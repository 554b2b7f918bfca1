/*
 * Checks calendar-day arithmetic in TimeUtility, scheduling in TimeService while game time is
 * paused, and ScreenManager's menus, where entering one hides the menu below and exiting restores
 * it. The engine tests begin with EngineHost.Reset and advance time only through
 * EngineHost.RunFor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so these never touch the static
    /// Time.timeScale or scene objects while another Engine test does.
    /// </summary>
    [Collection("Engine")]
    public class UtilityTests
    {
        [Fact]
        public void DaysFollowTheLocalCalendar()
        {
            var morning = new DateTime(2024, 2, 28, 0, 0, 0);
            var lateEvening = new DateTime(2024, 2, 28, 23, 59, 0);
            var afterMidnight = new DateTime(2024, 2, 29, 0, 1, 0);
            Assert.True(TimeUtility.IsSameDay(morning, lateEvening));
            Assert.False(TimeUtility.IsSameDay(lateEvening, afterMidnight));
            Assert.Equal(0, TimeUtility.DaysSpan(morning, lateEvening));
            // 23:59 to 00:01 is two minutes yet counts as one day, so DaysSpan compares dates, not
            // elapsed hours; with 2024's 29 February, morning plus 30 days is 29 March, 29 days
            // and a minute after lateEvening but 30 dates on.
            Assert.Equal(1, TimeUtility.DaysSpan(lateEvening, afterMidnight));
            // A 30-day month card bought in the evening has run out on the 30th calendar day.
            Assert.Equal(30, TimeUtility.DaysSpan(lateEvening, morning.AddDays(30)));
        }

        [Fact]
        public void ScheduledActionWaitsRealTimeAndStoppedOneNeverRuns()
        {
            EngineHost.Reset();
            // With game time frozen, the scheduled action can fire only by counting unscaled time.
            Time.timeScale = 0;
            int ran = 0, stoppedRan = 0;
            var task = TimeService.Instance.CreateScheduledAction(() => ran++, TimeSpan.FromSeconds(1));
            var stopped = TimeService.Instance.CreateScheduledAction(() => stoppedRan++, TimeSpan.FromSeconds(1));
            TimeService.Instance.StartTask(task);
            TimeService.Instance.StartTask(stopped);
            EngineHost.RunFor(0.5f);
            TimeService.Instance.StopTask(stopped);
            Assert.Equal(0, ran);
            EngineHost.RunFor(1f);
            TimeService.Instance.StopTask(task);
            // Restored before the asserts, so a failing check doesn't leave time frozen for later
            // tests.
            Time.timeScale = 1;
            Assert.Equal(1, ran);
            Assert.Equal(0, stoppedRan);
        }

        [Fact]
        public void OnlyTheTopMenuIsShownAndEachMoveRunsTheHandlers()
        {
            EngineHost.Reset();
            var main = new GameObject("MainMenuPanel");
            var shop = new GameObject("ShopPanel");
            shop.SetActive(false);
            var host = new GameObject("ScreenManager");
            // Unity calls Awake and OnEnable only when the object becomes active, so startState
            // and panels are set before ScreenManager can read them.
            host.SetActive(false);
            var screens = host.AddComponent<ScreenManager>();
            screens.startState = "MainMenuPanel";
            screens.panels = new List<GameObject> { main, shop };
            host.SetActive(true);

            var log = new List<string>();
            // Registered after activation, so showing the start menu logs nothing; the shop has no
            // exit handler, so leaving it adds no entry.
            screens.RegisterStateEvent("MainMenuPanel", () => log.Add("main enter"), () => log.Add("main exit"));
            screens.RegisterStateEvent("ShopPanel", () => log.Add("shop enter"));
            screens.EnterMenu("ShopPanel");
            Assert.Equal("ShopPanel", screens.GetCurrentMenuName());
            Assert.False(main.activeSelf);
            Assert.True(shop.activeSelf);

            screens.ExitCurrentMenu();
            Assert.Equal(screens.startState, screens.GetCurrentMenuName());
            Assert.True(main.activeSelf);
            Assert.False(shop.activeSelf);
            Assert.Equal(new[] { "main exit", "shop enter", "main enter" }, log);

            // ChangeState replaces the current menu rather than stacking on it, so exiting the
            // shop leaves no menu.
            screens.ChangeState("ShopPanel");
            screens.ExitCurrentMenu();
            Assert.Null(screens.GetCurrentMenuName());
        }
    }
}
