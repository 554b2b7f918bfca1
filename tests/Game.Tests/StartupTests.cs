using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The game and its host (play/) loaded afresh and started on a data folder, as a new process would
    /// have them: the game's singletons are static and subscribe once per process, so each start needs its
    /// own copy of the two assemblies. Commands go through the host's Program.Execute.
    /// </summary>
    public sealed class FreshGame : AssemblyLoadContext
    {
        readonly Type program;

        public FreshGame(string dataDirectory)
        {
            program = LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "Play.dll")).GetType("Play.Program");
            program.GetMethod("Start").Invoke(null, new object[] { dataDirectory });
        }

        public bool AtMainMenu
        {
            get { return (bool)program.GetMethod("AtMainMenu").Invoke(null, null); }
        }

        public string Execute(string line)
        {
            return (string)program.GetMethod("Execute").Invoke(null, new object[] { line });
        }

        /// <summary>
        /// A new player at the main menu.
        /// </summary>
        public static FreshGame NewPlayer()
        {
            var game = new FreshGame(Directory.CreateTempSubdirectory().FullName);
            Assert.True(game.AtMainMenu);
            return game;
        }

        /// <summary>
        /// Runs each command line; each must print nothing or "ok".
        /// </summary>
        public void Run(params string[] lines)
        {
            foreach (string line in lines)
            {
                string output = Execute(line);
                Assert.True(output == null || output == "ok", line + ": " + output);
            }
        }

        /// <summary>
        /// A type of this copy of the game.
        /// </summary>
        public Type GameType(string name)
        {
            return Assemblies.First(a => a.GetName().Name == "Game").GetType(name, true);
        }

        /// <summary>
        /// From level 1's page: its node, then the slide of (2,2) up that joins start and goal over its three fragments.
        /// </summary>
        public void SlideFirstLevelToItsGoal()
        {
            Run("tap LevelNodeViewModel.NodeList[0].SelectCommand", "wait 4");
            Assert.EndsWith("connected to the goal", Execute("drag 2 2 Up"));
        }

        protected override Assembly Load(AssemblyName name)
        {
            return name.Name == "Game" || name.Name == "Play" ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
        }
    }

    public class StartupTests
    {
        // The start tasks as the host builds them (save check, login, intro, splash, scene load) take a new
        // player to the main menu: a save made from NewUserData, the first story chapter chosen; the save
        // written at quit is loaded by the next start.
        [Fact]
        public void NewPlayerReachesMainMenuAndTheSaveIsKept()
        {
            string data = Directory.CreateTempSubdirectory().FullName;
            var game = new FreshGame(data);

            Assert.True(game.AtMainMenu);
            // NewUserData's 100, plus 1 from the native ad the menu views once per run.
            Assert.Equal("101", game.Execute("show PlayerInfo.Diamond"));
            Assert.Equal("3", game.Execute("show PlayerInfo.PlayerMsg.Hint"));
            Assert.Equal("Char_Girl", game.Execute("show PlayerInfo.PlayerMsg.SelectedCharacter"));
            Assert.Equal("The First Book", game.Execute("show ChapterViewModel.ChapterName"));
            game.Execute("quit");

            var again = new FreshGame(data);
            Assert.True(again.AtMainMenu);
            Assert.Equal("102", again.Execute("show PlayerInfo.Diamond"));
        }
    }
}
