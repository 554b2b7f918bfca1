/*
 * Drives whole game sessions through FreshGame's text commands: Run sends several commands, and
 * Execute returns one command's textual result, which the tests compare with expected strings.
 * Where no command exposes a value, the tests read the running game through reflection: Static
 * resolves a static member of a game type, and Member and Step then walk a dotted path of fields,
 * properties, list indexes and method calls. Tests that check persistence give two FreshGame
 * instances the same temporary data directory, ending the first with "quit" before starting the
 * second. CopyResources points EngineHost.ResourcesPath at an editable copy of the resources, and
 * one test builds an ObjectiveManager directly without a game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Gravity.DOB;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Pets, avatars, the collection and its stories, settings, rank and sign-in, Facebook, quitting and the debug
    /// windows, played from the main menu with the host's commands (a fresh game per start).
    /// </summary>
    public class MetaTests
    {
        [Fact]
        public void PetIsPreviewedBoughtWithDiamondsAndEquippedButOnePricedInMoneyIsRefused()
        {
            var game = FreshGame.NewPlayer();
            // Selecting item 1 only previews the pet; the asserts after this confirm the name and
            // the model before anything is bought.
            game.Run("tap MainMenuViewModel.CharacterCommand", "tap AvaterViewModel.PetCommand", "tap PetViewModel.PetItems[1].SelectCommond");
            Assert.Equal("Dog", game.Execute("show PetViewModel.CurrentName"));
            // modelItemArray[3] is the slot this test reads the previewed model from; "(Clone)" is
            // the suffix Unity gives instantiated copies.
            Assert.Equal("Pet_B(Clone)", Member(Member(Static(game, "UIModelManager", "Instance"), "modelItemArray[3]"), "model.name"));

            // On an unowned pet the first ClickCommand buys it, and the next one equips it;
            // PaymentFormat moves from "Use" to "In use".
            game.Run("tap PetViewModel.ClickCommand");
            Assert.Equal("51", game.Execute("show PlayerInfo.Diamond"));
            Assert.Equal("Use", game.Execute("show PetViewModel.PaymentFormat"));
            game.Run("tap PetViewModel.ClickCommand");
            Assert.Equal("Pet_B", game.Execute("show PlayerInfo.PlayerMsg.SelectedPet"));
            Assert.Equal("In use", game.Execute("show PetViewModel.PaymentFormat"));

            // Pet_D costs real money: the server refuses it, nothing is charged or granted.
            game.Run("tap PetViewModel.PetItems[3].SelectCommond", "tap PetViewModel.ClickCommand");
            // The balance is still 51, the same as after the diamond purchase, which shows the
            // refused money purchase charged nothing.
            Assert.Equal("51", game.Execute("show PlayerInfo.Diamond"));
            Assert.Equal("False", game.Execute("show PetViewModel.PetItems[3].IsOwn"));
        }

        [Fact]
        public void AvatarIsBoughtEquippedUnlockedByAdsOrSentToItsRouteAndLosesItsNewFlagOnLeaving()
        {
            var game = FreshGame.NewPlayer();
            // Selecting index 1 and tapping buy leaves 1 diamond; the repeat of that balance after
            // the second buy shows the refused buy took nothing.
            game.Run("tap MainMenuViewModel.CharacterCommand", "set AvaterViewModel.SelectedItemIndex 1", "tap AvaterViewModel.BuyCommand");
            Assert.Equal("1", game.Execute("show PlayerInfo.Diamond"));
            // Owned: a second buy is refused and charges nothing.
            game.Run("tap AvaterViewModel.BuyCommand", "tap AvaterViewModel.EquipCommand");
            Assert.Equal("1", game.Execute("show PlayerInfo.Diamond"));
            Assert.Equal("Char_Boy", game.Execute("show PlayerInfo.PlayerMsg.SelectedCharacter"));
            // BuyButtonType is 3 after equipping, 1 while the snowman's ads are incomplete at 2/3,
            // and 2 after the third ad.
            Assert.Equal("3", game.Execute("show AvaterViewModel.BuyButtonType"));

            // The snowman needs three ads.
            game.Run("set AvaterViewModel.SelectedItemIndex 2", "tap AvaterViewModel.AdBuyCommand", "tap AvaterViewModel.AdBuyCommand");
            Assert.Equal("2/3", game.Execute("show AvaterViewModel.PlayAdCount"));
            Assert.Equal("1", game.Execute("show AvaterViewModel.BuyButtonType"));
            game.Run("tap AvaterViewModel.AdBuyCommand");
            Assert.Equal("2", game.Execute("show AvaterViewModel.BuyButtonType"));

            // Unaffordable or non-shop avatars send the player elsewhere: index 4 opens the daily
            // reward box and index 3 opens the shop panel.
            game.Run("set AvaterViewModel.SelectedItemIndex 4", "tap AvaterViewModel.BuyCommand");
            Assert.Equal("DialyRewardMessageBox", Member(Static(game, "MessageBoxManager", "Instance"), "CurrentOpenMSG"));
            game.Run("tap DailyRewardViewModel.BackCommand", "set AvaterViewModel.SelectedItemIndex 3", "tap AvaterViewModel.BuyCommand");
            Assert.Equal("ShopPanel", CurrentMenu(game));
            game.Run("tap ShopViewModel.BackCommand", "set AvaterViewModel.SelectedItemIndex 2");
            // The flag stays set while the avatar screen is open and clears only once BackCommand
            // leaves it.
            Assert.Equal("True", game.Execute("show AvaterViewModel.CharacterItemList[2].IsNew"));
            game.Run("tap AvaterViewModel.BackCommand");
            Assert.Equal("False", game.Execute("show AvaterViewModel.CharacterItemList[2].IsNew"));
        }

        [Fact]
        public void CollectionShowsCardInfoAndAWonCardOpensItsStoryWhoseCreditsAdPaysOnce()
        {
            // Both sessions share this directory, so the card won in the first run is in the save
            // that the second run loads.
            string data = Directory.CreateTempSubdirectory().FullName;
            var game = new FreshGame(data);
            game.Run("tap MainMenuViewModel.PokedexCommand", "tap PokedexViewModel.ChangeCardCommand");
            Assert.Equal("Card", game.Execute("show PokedexViewModel.ItemType"));
            game.Run("tap PokedexViewModel.ChapterACardList[0].SelectCommand");
            Assert.Equal("True", game.Execute("show NewCollectItemViewModel.EnableCollectView"));
            Assert.Equal("Card 1", game.Execute("show NewCollectItemViewModel.ItemName"));
            game.Run("tap NewCollectItemViewModel.ExitPanelCommand", "tap PokedexViewModel.ChangeTabCommand");
            Assert.Equal("Item", game.Execute("show PokedexViewModel.ItemType"));

            // No card yet: the page's story stays shut.
            game.Run("tap PokedexViewModel.BackCommand", "tap ChapterViewModel.LevelChapterList[1].SelectedCommand",
                "tap ChapterViewModel.IntroductionEnterLevelNodeCommand", "wait 2", "tap LevelNodeViewModel.CardStoryCommand");
            // Before any card is won, the story button shows a toast instead of opening the story.
            Assert.Equal("Collect the cards first", game.Execute("show ToastViewModel.GeneralText"));
            WinFirstLevel(game);
            game.Execute("quit");

            game = new FreshGame(data);
            game.Run("tap ChapterViewModel.LevelChapterList[1].SelectedCommand", "wait 2", "tap LevelNodeViewModel.CardStoryCommand", "wait 3");
            Assert.Equal("Story_01", game.Execute("show CardStoryViewModel.CurrentStoryList[0].ItemID"));
            // The director built the script's stage, placed the card's actor (hidden until its story text is read) and
            // gave the input back.
            object director = Static(game, "DirectorController", "Instance");
            // Each path step is a field, a property or a call, so GetChild(0) reads the first
            // child under the controller point.
            Assert.Equal("Stage_01(Clone)", Member(director, "stage.animator.name"));
            Assert.Equal("Actor_01(Clone)", Member(director, "controllerPoint.GetChild(0).name"));
            Assert.Equal(true, Static(game, "InstanceManager", "Instance.eventSystem.activeSelf"));
            game.Run("tap CardStoryViewModel.CurrentStoryList[0].InsetCommand");
            Assert.Equal("StoryPlotMessagebox", Member(Static(game, "MessageBoxManager", "Instance"), "CurrentOpenMSG"));
            game.Run("tap StoryPlotMessagebox.YesCommand");

            // The server object is reached by reflection, which lets the test call its ad callback
            // directly without playing an ad.
            object server = Member(Static(game, "Gravity.DOB.ClientService", "Instance"), "ServerService");
            string before = game.Execute("show PlayerInfo.Diamond");
            // Member turns "ViewCreditsAd(Story_01)" into a call with the string "Story_01",
            // because that parameter is neither Type nor int.
            Member(server, "ViewCreditsAd(Story_01)");
            Assert.Equal(int.Parse(before) + 5, int.Parse(game.Execute("show PlayerInfo.Diamond")));
            // The second call leaves the balance at before + 5, so the credits reward is paid only
            // once.
            Member(server, "ViewCreditsAd(Story_01)");
            Assert.Equal(int.Parse(before) + 5, int.Parse(game.Execute("show PlayerInfo.Diamond")));
        }

        [Fact]
        public void SoundAndEffectSwitchesReachTheAudioAndAreKeptAcrossRuns()
        {
            string data = Directory.CreateTempSubdirectory().FullName;
            var game = new FreshGame(data);
            game.Run("tap MainMenuViewModel.GameSettingCommand", "tap GameSettingViewModel.SwitchEffectCommand", "tap GameSettingViewModel.SwitchSoundCommand");
            // The "GetInstance()" step is a call with no arguments, so Static invokes the static
            // method instead of reading a field.
            object audio = Static(game, "GameAudioManager", "GetInstance()");
            Assert.Equal(true, Member(audio, "loopBgm.mute"));
            Assert.Equal(true, Member(audio, "isSoundMute"));
            game.Execute("quit");

            var again = new FreshGame(data);
            // After the restart both switches read False and background music is still muted,
            // which shows the settings were saved and reapplied.
            Assert.Equal("False", again.Execute("show GameSettingViewModel.SoundSwitch"));
            Assert.Equal("False", again.Execute("show GameSettingViewModel.EffectSwitch"));
            Assert.Equal(true, Member(Static(again, "GameAudioManager", "GetInstance()"), "loopBgm.mute"));
        }

        [Fact]
        public void NextLanguageLoadsItsTextsAndIsKeptAcrossRuns()
        {
            string data = Directory.CreateTempSubdirectory().FullName;
            var game = new FreshGame(data);
            Assert.Equal("English", game.Execute("show GameSettingViewModel.Language"));
            game.Run("tap MainMenuViewModel.GameSettingCommand", "tap GameSettingViewModel.NextLanguageCommand");
            // NextLanguageCommand moves from English to Simplified Chinese, and the chapter name
            // switches to the CHS text straight away.
            Assert.Equal("简体中文", game.Execute("show GameSettingViewModel.Language"));
            Assert.Equal("[CHS] The First Book", game.Execute("show ChapterViewModel.ChapterName"));
            game.Execute("quit");

            var again = new FreshGame(data);
            Assert.Equal("[CHS] The First Book", again.Execute("show ChapterViewModel.ChapterName"));
            again.Run("tap MainMenuViewModel.GameSettingCommand", "tap GameSettingViewModel.NextLanguageCommand");
            // One more tap in the second run returns to English, so the choice wraps around.
            Assert.Equal("English", again.Execute("show GameSettingViewModel.Language"));
        }

        // A text that the chosen language's file lacks reads as null: no other language stands in for it.
        [Fact]
        public void TextMissingFromTheLanguageFileIsNullNotAnotherLanguagesText()
        {
            var game = FreshGame.NewPlayer();
            // The test edits only the copy; the files next to the test binaries stay untouched.
            string resources = CopyResources(game);
            string chs = Path.Combine(resources, "Data", "Client", "Languages_CHS.json");
            // The filter matches the exact text "\"id\": 2010,", so it relies on the copy keeping
            // each id on its own line with this spacing.
            File.WriteAllLines(chs, File.ReadAllLines(chs).Where(line => !line.Contains("\"id\": 2010,")));
            // English is still active and its file is unchanged, so pet 1 keeps its English name
            // until the language is switched.
            Assert.Equal("Dog", game.Execute("show PetViewModel.PetItems[1].Name"));

            game.Run("tap MainMenuViewModel.GameSettingCommand", "tap GameSettingViewModel.NextLanguageCommand");
            Assert.Equal("[CHS] Cat", game.Execute("show PetViewModel.PetItems[0].Name"));
            Assert.Equal("null", game.Execute("show PetViewModel.PetItems[1].Name"));
        }

        // The Facebook sign-in reward is paid once per player; the next run finds the user still signed in.
        [Fact]
        public void RestoreFindsNothingAndTheFacebookSignInRewardIsPaidOnce()
        {
            string data = Directory.CreateTempSubdirectory().FullName;
            var game = new FreshGame(data);
            // None of these buttons changes the balance; 101 is checked right after them.
            game.Run("tap MainMenuViewModel.GameSettingCommand", "tap GameSettingViewModel.RestoreCommand", "tap GameSettingViewModel.FAQCommand",
                "tap GameSettingViewModel.ContactUsCommand", "tap GameSettingViewModel.RateCommand");
            Assert.Equal("101", game.Execute("show PlayerInfo.Diamond"));
            Assert.Equal("Guest", game.Execute("show GameSettingViewModel.FacebookName"));
            game.Run("tap GameSettingViewModel.FacebookLoginCommand");
            // The sign-in adds 50 diamonds, and the name changes from "Guest" to the signed-in
            // user.
            Assert.Equal("151", game.Execute("show PlayerInfo.Diamond"));
            Assert.Equal("Local User", game.Execute("show GameSettingViewModel.FacebookName"));
            Assert.Equal("cannot", game.Execute("tap GameSettingViewModel.FacebookLoginCommand"));
            game.Execute("quit");

            var again = new FreshGame(data);
            // The restarted game reports 152, and the sign-in button stays refused because the
            // user is still signed in.
            Assert.Equal("152", again.Execute("show PlayerInfo.Diamond"));
            again.Run("tap MainMenuViewModel.GameSettingCommand");
            Assert.Equal("Local User", again.Execute("show GameSettingViewModel.FacebookName"));
            Assert.Equal("cannot", again.Execute("tap GameSettingViewModel.FacebookLoginCommand"));
        }

        [Fact]
        public void RankSignsInAndReadsBackTheStoryScoreReportedAfterALevel()
        {
            var game = FreshGame.NewPlayer();
            game.Run("tap MainMenuViewModel.OpenRankCommand");
            Assert.Equal("False", game.Execute("show RankViewModel.IsAuthenticating"));
            // Before any level is won the rank list is empty, and the endless tab stays off with a
            // toast.
            Assert.Equal("count 0", game.Execute("show RankViewModel.ViewList"));
            game.Run("tap RankViewModel.EndlessCommand");
            Assert.Equal("False", game.Execute("show RankViewModel.IsEndlessMode"));
            Assert.Equal("Not open yet", game.Execute("show ToastViewModel.GeneralText"));

            game.Run("tap RankViewModel.BackCommand", "tap ChapterViewModel.LevelChapterList[1].SelectedCommand",
                "tap ChapterViewModel.IntroductionEnterLevelNodeCommand", "wait 2");
            WinFirstLevel(game);
            game.Run("tap MainMenuViewModel.OpenRankCommand");
            Assert.Equal("This week", game.Execute("show RankViewModel.RankTitle"));
            // After level 1 is won, the player's own row leads the weekly list with a score of 1,
            // and swiping to all-time shows the same score.
            Assert.Equal("1", game.Execute("show RankViewModel.ViewList[0].UserScore"));
            Assert.Equal("True", game.Execute("show RankViewModel.ViewList[0].IsLocalUser"));
            game.Run("tap RankViewModel.SwipeRightCommand");
            Assert.Equal("AllTime", game.Execute("show RankViewModel.LeaderboardTimeScope"));
            Assert.Equal("1", game.Execute("show RankViewModel.ViewList[0].UserScore"));
        }

        [Fact]
        public void GooglePlayButtonSignsInAndOutAndAchievementsNeedASignIn()
        {
            var game = FreshGame.NewPlayer();
            game.Run("tap MainMenuViewModel.GameCenterCommand", "tap GooglePlayViewModel.AchievementCommand");
            // Achievements need a sign-in: the first tap only shows a toast, and LoginCommand then
            // toggles the button text.
            Assert.Equal("Could not sign in to Google Play", game.Execute("show ToastViewModel.GeneralText"));
            game.Run("tap GooglePlayViewModel.LoginCommand");
            Assert.Equal("Sign out", game.Execute("show GooglePlayViewModel.SignInText"));
            game.Run("tap GooglePlayViewModel.LoginCommand");
            Assert.Equal("Sign in", game.Execute("show GooglePlayViewModel.SignInText"));
        }

        // An achievement reports its progress in percent with every event and completes at its target.
        [Fact]
        public void AchievementProgressReachesCompletionAtItsTarget()
        {
            var message = new AchievementMessage { AchievementID = "Ach_Rule", State = AchievementState.Active };
            var manager = new ObjectiveManager();
            // The objective completes when the FinishLevelCount total, summed by Add, is at least
            // 2.
            manager.AddObjective(new AchievementObjective(message, KPIType.FinishLevelCount, KPIValueOperation.Add, KPICompleteFunction.GreaterEqual, 2));
            // The game's UnityEngine.Social keeps reported progress in this private static
            // dictionary, keyed by achievement id.
            var progress = (Dictionary<string, double>)typeof(UnityEngine.Social).GetField("progress", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

            // Progress is reported as a percentage of the target: 1 of 2 gives 50, and 2 of 2
            // gives 100 and marks the message Completed.
            manager.PostEvent(KPIType.FinishLevelCount, 1);
            Assert.Equal(50, progress["Ach_Rule"]);
            Assert.Equal(AchievementState.Active, message.State);
            manager.PostEvent(KPIType.FinishLevelCount, 1);
            Assert.Equal(100, progress["Ach_Rule"]);
            Assert.Equal(AchievementState.Completed, message.State);
        }

        [Fact]
        public void FacebookInvitePaysThenCountsDownAndSharePaysOnce()
        {
            var game = FreshGame.NewPlayer();
            game.Run("tap FacebookViewModel.InviteCommand");
            // The invite pays and then sets CanInvite to False with a countdown of under an hour.
            Assert.Equal("111", game.Execute("show PlayerInfo.Diamond"));
            Assert.Equal("False", game.Execute("show FacebookViewModel.CanInvite"));
            Assert.StartsWith("00:59:", game.Execute("show FacebookViewModel.InviteCountDown"));
            game.Run("tap FacebookViewModel.InviteCommand", "tap FacebookViewModel.ShareCommand");
            // The second invite tap is refused, and the balance moves from 111 to 116 with the
            // share; a second share leaves it at 116.
            Assert.Equal("116", game.Execute("show PlayerInfo.Diamond"));
            Assert.Equal("False", game.Execute("show FacebookViewModel.CanRewardShare"));
            game.Run("tap FacebookViewModel.ShareCommand");
            Assert.Equal("116", game.Execute("show PlayerInfo.Diamond"));
        }

        [Fact]
        public void BackKeyAtTheMainMenuAsksAndYesQuitsWithTheGameSaved()
        {
            string data = Directory.CreateTempSubdirectory().FullName;
            var game = new FreshGame(data);
            // The share runs before the back presses; the restarted game later reads the balance
            // saved at quit.
            game.Run("tap FacebookViewModel.ShareCommand");
            PressBackUntilTheExitBoxOpens(game);
            game.Run("tap ExitGameMessageBox.NoCommand");
            Assert.Equal(false, ExitBoxOpen(game));
            // Answering No neither quits nor leaves the box open.
            Assert.Equal(false, Static(game, "UnityEngine.EngineHost", "QuitRequested"));
            // The answered box has left the message box stack, so one back press asks again.
            game.Run("key Escape");
            Assert.Equal(true, ExitBoxOpen(game));
            game.Run("tap ExitGameMessageBox.YesCommand");
            Assert.Equal(true, Static(game, "UnityEngine.EngineHost", "QuitRequested"));
            // What the program does once the game has asked to quit.
            game.Execute("quit");

            var again = new FreshGame(data);
            // The second session over the same directory reads the balance that was saved at quit.
            Assert.Equal("107", again.Execute("show PlayerInfo.Diamond"));
        }

        [Fact]
        public void DebugWindowButtonsActOnTheRunningGame()
        {
            var game = FreshGame.NewPlayer();
            // The "gui" commands press the debug window's buttons: CHS switches the language, and
            // Authenticate signs in, so the Google Play button reads the CHS "Sign out".
            game.Run("gui CHS", "gui Authenticate", "tap MainMenuViewModel.GameCenterCommand");
            Assert.Equal("简体中文", game.Execute("show GameSettingViewModel.Language"));
            Assert.Equal("[CHS] Sign out", game.Execute("show GooglePlayViewModel.SignInText"));

            game.Run("gui Play");
            Assert.Equal(true, Member(Static(game, "RippleEffect", "Instance"), "enabled"));
            // Push adds a screen state, Save stores it, Pop empties the stack, and Load 0 restores
            // one state.
            game.Run("gui Push ShopPanel", "gui Save", "gui Pop");
            object screens = Static(game, "ScreenManagerEx", "Instance");
            Assert.Equal(0, Member(screens, "StateStackCount"));
            game.Run("gui Load 0");
            Assert.Equal(1, Member(screens, "StateStackCount"));

            // The call step resolves its SystemUtilityDebug argument as a game type, because
            // FindObjectOfType takes a Type.
            object clipboard = Static(game, "UnityEngine.Object", "FindObjectOfType(SystemUtilityDebug)");
            Set(clipboard, "content", "copied");
            game.Run("gui Copy");
            // Clearing content between Copy and Paste proves the pasted text came back through the
            // clipboard.
            Set(clipboard, "content", "");
            game.Run("gui Paste");
            Assert.Equal("copied", Member(clipboard, "content"));

            game.Run("tap ChapterViewModel.LevelChapterList[1].SelectedCommand", "tap ChapterViewModel.IntroductionEnterLevelNodeCommand", "wait 2", "gui Next Page", "wait 2");
            Assert.Equal("2/2", game.Execute("show LevelNodeViewModel.PageNumberDesc"));

            // The "network-debug" command must come before the Connect and Disconnect buttons are
            // pressed.
            game.Run("network-debug", "gui Connect");
            Assert.Equal("Connecting", Member(Static(game, "ConnectionController", "Instance"), "CurrentState").ToString());
            game.Run("gui Disconnect");
            Assert.Equal("Disconnected", Member(Static(game, "ConnectionController", "Instance"), "CurrentState").ToString());
        }

        /// <summary>
        /// Level 1 from its page (LevelTests): the slide of (2,2) up joins start and goal over its three fragments;
        /// then back to the main menu.
        /// </summary>
        private static void WinFirstLevel(FreshGame game)
        {
            game.SlideFirstLevelToItsGoal();
            // The pauses give the fragment panel time to open, the level time to end after it
            // closes, and the main menu time to load.
            game.Run("wait 3", "tap NewCollectItemViewModel.ExitPanelCommand", "wait 6", "tap InGameCardController.MainMenu", "wait 4");
        }

        /// <summary>
        /// Each back press closes one layer (the reward view, the boxes that popped up; none while the first chapter's
        /// book plays its unlock animation); with nothing left, it opens the exit box.
        /// </summary>
        private static void PressBackUntilTheExitBoxOpens(FreshGame game)
        {
            // The loop stops once the exit box is open, or after 20 presses; the title check after
            // it fails if the box never opened.
            for (int i = 0; i < 20 && !(bool)ExitBoxOpen(game); i++)
            {
                game.Run("key Escape");
            }
            Assert.Equal("Quit", game.Execute("show ExitGameMessageBox.TitleText"));
        }

        private static object ExitBoxOpen(FreshGame game)
        {
            // The GetMessageBoxItem step receives ExitGameMessageBox as a Type, which Step
            // resolves by name in the game's assembly.
            return Static(game, "MessageBoxManager", "Instance.GetMessageBoxItem(ExitGameMessageBox).panel.activeSelf");
        }

        private static string CurrentMenu(FreshGame game)
        {
            return (string)Member(Static(game, "ScreenManager", "Instance"), "GetCurrentMenuName()");
        }

        /// <summary>
        /// A copy of the game's Resources that the fresh game reads from now on.
        /// </summary>
        private static string CopyResources(FreshGame game)
        {
            // Copies every file with the same relative paths, so the game finds what it expects
            // under the new root.
            string resources = Directory.CreateTempSubdirectory().FullName;
            string original = Path.Combine(AppContext.BaseDirectory, "Resources");
            foreach (string file in Directory.GetFiles(original, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(resources, Path.GetRelativePath(original, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // Overwriting this static field on the game's own EngineHost type means loads after
            // this point read from the copy.
            game.GameType("UnityEngine.EngineHost").GetField("ResourcesPath").SetValue(null, resources);
            return resources;
        }

        /// <summary>
        /// A static member of a type of the fresh game, then a path as for Member.
        /// </summary>
        private static object Static(FreshGame game, string type, string path)
        {
            // The first segment is looked up on the type with a null target, which reads a static
            // member; the rest, for example ".eventSystem.activeSelf" after "Instance", starts
            // with a dot, and Member drops the resulting empty entry.
            string first = path.Split('.')[0];
            return Member(Step(game.GameType(type), null, first), path.Substring(first.Length));
        }

        /// <summary>
        /// Fields, properties and calls by name, public or not: "a.b[2].M(x)"; a call's arguments are whole numbers,
        /// type names of the game where the method takes a Type, or strings.
        /// </summary>
        private static object Member(object target, string path)
        {
            // The path is split at every dot before any call is parsed, so a call argument cannot
            // contain a dot.
            foreach (string step in path.Split('.', StringSplitOptions.RemoveEmptyEntries))
            {
                target = Step(target.GetType(), target, step);
            }
            return target;
        }

        private static object Step(Type type, object target, string step)
        {
            // FlattenHierarchy also returns public and protected static members of base types;
            // private members of a base type still need the base walk below.
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            // A trailing "[n]" gives the list index, so "modelItemArray[3]" gives 3; without
            // brackets the index is -1, meaning no indexing.
            int index = step.EndsWith("]") ? int.Parse(step.Substring(step.IndexOf('[') + 1).TrimEnd(']')) : -1;
            // The member name is the text before the first "[" or "(", so
            // "ViewCreditsAd(Story_01)" gives "ViewCreditsAd".
            string name = step.Split('[', '(')[0];
            object value;
            if (step.EndsWith(")"))
            {
                // The argument text is split on commas, with empty pieces dropped, so
                // "GetInstance()" gives no arguments and "M(1,a)" gives two.
                string[] args = step.Substring(name.Length + 1).TrimEnd(')').Split(',', StringSplitOptions.RemoveEmptyEntries);
                // Overloads are told apart only by argument count; the first non-generic method
                // with that name and count is the one invoked.
                MethodInfo method = type.GetMethods(all).First(m => m.Name == name && m.GetParameters().Length == args.Length && !m.IsGenericMethod);
                // Each argument is converted by parameter type: a game type found by full or short
                // name for Type, int.Parse for int, and the raw string otherwise.
                object[] values = method.GetParameters().Select((p, i) => p.ParameterType == typeof(Type)
                    ? type.Assembly.GetTypes().First(t => t.FullName == args[i] || t.Name == args[i])
                    : p.ParameterType == typeof(int) ? (object)int.Parse(args[i]) : args[i]).ToArray();
                value = method.Invoke(target, values);
            }
            else
            {
                // GetField and GetProperty on a derived type do not return private members
                // declared on its base types, so the lookup climbs BaseType until one matches.
                Type t = type;
                while (t.GetField(name, all) == null && t.GetProperty(name, all) == null)
                {
                    t = t.BaseType;
                }
                FieldInfo field = t.GetField(name, all);
                // A field takes precedence over a property of the same name on the type where the
                // search stopped.
                value = field != null ? field.GetValue(target) : t.GetProperty(name, all).GetValue(target);
            }
            // The index applies to the fetched value, which must implement IList for the cast to
            // succeed.
            return index < 0 ? value : ((System.Collections.IList)value)[index];
        }

        private static void Set(object target, string field, object value)
        {
            // Only instance fields are found, on the object's runtime type without climbing to
            // base types, so a private field declared on a base class is not reached.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
