/*
 * Runs the game without a player, driven by standard input. Main takes the data directory from
 * --data (default PlayData) and calls Start, which builds the start scene and runs frames until
 * the main menu is reached. Main then passes each input line to Execute and prints any non-null
 * reply. Execute splits the line into a command word and the rest, settles pending server calls,
 * and dispatches to the path commands, the level's drag and click, or EngineHost for keys, GUI
 * clicks, waiting and quitting. Tap, Show and Set share Resolve, which turns a bind name followed
 * by properties and [i] indexes into an object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Gravity.DataBinding;
using Gravity.DOB;
using UnityEngine;
using UnityEngine.UI;

namespace Play
{
    /// <summary>
    /// Does the part of Unity and the device: settings, the scenes, the frame loop, and one command
    /// per line of standard input (see README.md).
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Seconds of real time Start allows for reaching the main menu; after that it stops
        /// running frames and reports that the menu was not reached.
        /// </summary>
        const float StartTimeLimit = 120;

        public static void Main(string[] args)
        {
            // The word after --data names the data directory, and a missing or trailing flag falls
            // back to PlayData: '--data Saves' gives Saves, a lone '--data' gives PlayData.
            int data = Array.IndexOf(args, "--data");
            Start(data >= 0 && data + 1 < args.Length ? args[data + 1] : "PlayData");
            string line;
            // The loop stops at end of input or when the engine itself asks to quit.
            while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
            {
                string output = Execute(line);
                if (output != null)
                {
                    Console.WriteLine(output);
                }
                // A typed quit has already called EngineHost.Quit inside Execute, so Main returns
                // without running it a second time.
                if (line.Trim() == "quit")
                {
                    return;
                }
            }
            // Reached on end of input or a quit requested by the game; the engine is shut down the
            // same way a typed quit would do it.
            Execute("quit");
        }

        /// <summary>
        /// Settings, scene builders, the start scene; then frames until the main menu is up. The intro
        /// story is printed as its lines appear, and the host presses the splash's start button when
        /// the splash shows it.
        /// </summary>
        public static void Start(string dataDirectory)
        {
            EngineHost.ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
            // GetFullPath makes a relative --data value absolute against the current directory at
            // start-up, while resources are looked up beside the executable.
            EngineHost.PersistentDataPath = Path.GetFullPath(dataDirectory);
            EngineHost.InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            AnimatorStates.Listen();
            MainMenuScene.Register();
            LevelScene.Register();
            StartScene.Load();
            // pressed makes sure the start button is invoked at most once. intro holds the last
            // second-line text seen, so each new intro line is printed only once.
            bool pressed = false;
            string intro = "";
            float end = Time.realtimeSinceStartup + StartTimeLimit;
            while (!AtMainMenu() && Time.realtimeSinceStartup < end)
            {
                EngineHost.RunFrame();
                // A line is printed only when the second text changes to something non-empty, so
                // an unchanged frame or a text cleared to empty prints nothing.
                if (StartScene.IntroB.text != intro && StartScene.IntroB.text != "")
                {
                    Console.WriteLine("(intro) " + StartScene.IntroA.text.Trim() + " " + StartScene.IntroB.text.Trim());
                }
                intro = StartScene.IntroB.text;
                // StartText is first tested as a Unity object, so an unassigned or destroyed one
                // counts as not shown.
                if (!pressed && StartScene.StartText && StartScene.StartText.activeSelf)
                {
                    pressed = true;
                    Console.WriteLine("(host) start button pressed");
                    StartScene.StartButton.onClick.Invoke();
                }
            }
            // Server calls started on the way to the menu are answered before the result is
            // reported.
            Settle();
            Console.WriteLine(AtMainMenu() ? "(host) main menu" : "(host) the main menu was not reached");
        }

        public static bool AtMainMenu()
        {
            // The menu counts as up only when its view model is registered as a binding source and
            // the scene change reports its load done. Each singleton is checked for existence
            // before it is used.
            return BindingManager.Instance && BindingManager.Instance.GetSource("MainMenuViewModel") != null
                && SceneChangeController.Instance && SceneChangeController.Instance.CheckLoadDone();
        }

        /// <summary>
        /// Runs one command line and returns what to print.
        /// </summary>
        public static string Execute(string line)
        {
            // Splits into at most two parts, the command word and the rest, so arguments keep
            // their inner spaces. A blank line gives no words and prints nothing.
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return null;
            }
            // Settling first makes each command act on the state left after the replies to earlier
            // commands.
            Settle();
            string argument = words.Length > 1 ? words[1].Trim() : "";
            try
            {
                switch (words[0])
                {
                    case "tap":
                        return Tap(argument);
                    case "show":
                        return Show(Resolve(argument));
                    case "drag":
                        // Row, column and direction all come from the one argument string, read by
                        // word index; a missing or non-numeric part raises CommandException.
                        return LevelScene.Drag(Number(argument, 0), Number(argument, 1), Word(argument, 2));
                    case "click":
                        return LevelScene.Click(Number(argument, 0), Number(argument, 1));
                    case "set":
                        return Set(argument);
                    case "key":
                        KeyCode key;
                        // The argument must name a KeyCode member, such as Escape. Only a key-up
                        // is queued, then frames run so it is handled before returning.
                        if (!Enum.TryParse(argument, out key))
                        {
                            throw new CommandException("not a key: " + argument);
                        }
                        EngineHost.QueueKeyUp(key);
                        Settle();
                        return null;
                    case "network-debug":
                        // NetworkDebug beside the connection and session controllers it drives. Its Start sets up
                        // the network again, so ServerManager starts the local server again (the save is read anew).
                        GameObject network = GameObject.Find("Network");
                        // NetworkDebug is added only once; a repeated network-debug command just
                        // settles and answers ok.
                        if (!network.GetComponent<NetworkDebug>())
                        {
                            // The log text its Clear Log button clears.
                            GameObject log = Build.Child(network, "TextLogger");
                            // The logger object stays inactive until TextLogger has its Text
                            // target assigned, and only then is it woken.
                            log.SetActive(false);
                            Build.Add<TextLogger>(log, t => t.target = Build.Add<Text>(log));
                            Build.Wake(log);
                            NetworkDebug window = network.AddComponent<NetworkDebug>();
                            window.serverHost = "127.0.0.1";
                            window.serverPort = 14222;
                        }
                        Settle();
                        return "ok";
                    case "gui":
                        // The answer is ok only if ClickGui reports that a GUI control took the
                        // click; frames run afterwards in either case.
                        string taken = EngineHost.ClickGui(argument) ? "ok" : "cannot";
                        Settle();
                        return taken;
                    case "wait":
                        float seconds;
                        // The invariant culture makes the dot the decimal mark, so 'wait 1.5'
                        // advances the engine one and a half seconds, and nothing is printed.
                        if (!float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                        {
                            throw new CommandException("not a number: " + argument);
                        }
                        EngineHost.RunFor(seconds);
                        return null;
                    case "quit":
                        EngineHost.Quit();
                        return "bye";
                    default:
                        // Any unknown word, including a misspelled command, prints this list.
                        return "commands: tap PATH, show PATH, set SOURCE.PROPERTY VALUE, key KEY, network-debug, drag ROW COL DIR, click ROW COL, gui LABEL, wait SECONDS, quit";
                }
            }
            catch (CommandException e)
            {
                // A CommandException holds a message about bad input, so only its text is printed.
                return "error: " + e.Message;
            }
            catch (Exception e)
            {
                // As Unity does with an exception in an event handler: logged, and the game goes on.
                Debug.LogException(e);
                return "error";
            }
        }

        /// <summary>
        /// Frames until the queued server calls are answered, plus a few for their replies to be shown.
        /// </summary>
        public static void Settle()
        {
            // The wrapper keeps pending calls in its private writeQueue field, which is read by
            // reflection on each pass. If the server service is not a ServerServiceWrapper, the
            // waiting loop runs no frames.
            var wrapper = ClientService.Instance.ServerService as ServerServiceWrapper;
            FieldInfo queue = typeof(ServerServiceWrapper).GetField("writeQueue", BindingFlags.Instance | BindingFlags.NonPublic);
            // At most 1000 frames are spent waiting for the queue to drain, so a call that gets no
            // answer does not hold up the host without end.
            for (int i = 0; i < 1000 && wrapper != null && ((ICollection)queue.GetValue(wrapper)).Count > 0; i++)
            {
                EngineHost.RunFrame();
            }
            // Three further frames let views apply the replies that just arrived.
            for (int i = 0; i < 3; i++)
            {
                EngineHost.RunFrame();
            }
        }

        /// <summary>
        /// Marks faulty command input. Execute prints its message after "error: ", whereas other
        /// exceptions are logged through Unity.
        /// </summary>
        class CommandException : Exception
        {
            public CommandException(string message) : base(message)
            {
            }
        }

        static string Word(string arguments, int index)
        {
            // The index counts space-separated words: with "2 3 left", index 0 gives 2, index 1
            // gives 3 and index 2 gives left.
            string[] words = arguments.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (index >= words.Length)
            {
                throw new CommandException("missing argument");
            }
            return words[index];
        }

        static int Number(string arguments, int index)
        {
            int value;
            // The word is fetched a second time only to build the error message.
            if (!int.TryParse(Word(arguments, index), out value))
            {
                throw new CommandException("not a whole number: " + Word(arguments, index));
            }
            return value;
        }

        static string Tap(string path)
        {
            object target = Resolve(path);
            // A path that leads to an ICommand runs it directly; any other object is tried as the
            // source of a view that holds a button.
            var command = target as ICommand ?? ViewButton(target);
            if (command == null)
            {
                return "not a command: " + path;
            }
            // A command that cannot run now is left unrun and answers "cannot", which is not
            // treated as an error.
            if (!command.CanExecute())
            {
                return "cannot";
            }
            command.Execute();
            Settle();
            return "ok";
        }

        /// <summary>
        /// A list item that is no command, tapped: the button its view shows (a story card's), as a command.
        /// </summary>
        static ICommand ViewButton(object item)
        {
            foreach (DataContext view in UnityEngine.Object.FindObjectsOfType<DataContext>())
            {
                // The first DataContext bound to this item that has a Button in its children is
                // used. A null item matches no view.
                Button button = item != null && view.Source == item ? view.GetComponentInChildren<Button>() : null;
                if (button)
                {
                    // The command presses the button through its onClick and can execute only
                    // while the button is interactable.
                    return new RelayCommand(button.onClick.Invoke, () => button.interactable);
                }
            }
            return null;
        }

        /// <summary>
        /// Sets a property of a bound source through its public setter, as a control bound to it would (a scroll's
        /// page); the data the source holds is not written.
        /// </summary>
        static string Set(string argument)
        {
            // The value is the text after the last space, and the property name lies between the
            // last dot before that space and the space. For "Shop.Page 2": space = 9, dot = 4,
            // source "Shop", property "Page", value "2".
            int space = argument.LastIndexOf(' ');
            int dot = argument.LastIndexOf('.', space < 0 ? 0 : space);
            // No dot or bracket may come before that dot, so the source is a single bind name;
            // "A.B.C 1" is rejected with the usage text.
            if (space < 0 || dot < 0 || argument.IndexOfAny(new[] { '.', '[' }) < dot)
            {
                throw new CommandException("usage: set SOURCE.PROPERTY VALUE");
            }
            object target = Resolve(argument.Substring(0, dot));
            string name = argument.Substring(dot + 1, space - dot - 1);
            PropertyInfo property = target.GetType().GetProperty(name);
            if (property == null || property.GetSetMethod() == null)
            {
                throw new CommandException("no property " + name + " with a public setter in " + target.GetType().Name);
            }
            // The value text is converted to the property's type with the invariant culture. A
            // failed conversion is not a CommandException, so Execute logs it and answers "error".
            property.SetValue(target, Convert.ChangeType(argument.Substring(space + 1), property.PropertyType, CultureInfo.InvariantCulture));
            Settle();
            return "ok";
        }

        /// <summary>
        /// A bind name registered with BindingManager (or a message box's name), then properties, [i] for a list item.
        /// </summary>
        public static object Resolve(string path)
        {
            object value = null;
            string[] segments = path.Split('.');
            for (int i = 0; i < segments.Length; i++)
            {
                // A segment is a name of word characters followed by any number of [n] indexes.
                // Group 3 keeps one capture per index, so "Items[1][0]" gives the name Items and
                // the captures [1] and [0].
                Match m = Regex.Match(segments[i], @"^(\w+)((\[\d+\])*)$");
                if (!m.Success)
                {
                    throw new CommandException("bad path segment " + segments[i]);
                }
                string name = m.Groups[1].Value;
                if (i == 0)
                {
                    // The first segment is looked up as a binding source; only if none exists is a
                    // message box of that name tried, and its view model is used instead.
                    value = BindingManager.Instance.GetSource(name);
                    // A message box: the MessageBoxViewModel its panel's buttons bind to (YesCommand...).
                    MessageBoxManager.MessageBoxItem box = value == null && MessageBoxManager.Instance ? MessageBoxManager.Instance.GetMessageBoxItem(name) : null;
                    value = box != null ? box.viewModel : value;
                    if (value == null)
                    {
                        throw new CommandException("no binding source " + name);
                    }
                }
                else
                {
                    // GetProperty finds only public properties by exact name, so fields and
                    // non-public members cannot be reached by a path.
                    PropertyInfo property = value.GetType().GetProperty(name);
                    if (property == null)
                    {
                        throw new CommandException("no property " + name + " in " + value.GetType().Name);
                    }
                    value = property.GetValue(value);
                }
                foreach (Capture index in m.Groups[3].Captures)
                {
                    value = Item((IEnumerable)value, int.Parse(index.Value.Trim('[', ']')));
                }
                // A null may end the path, and Show prints it as "null", but a later segment
                // cannot step into it.
                if (value == null && i < segments.Length - 1)
                {
                    throw new CommandException(name + " is null");
                }
            }
            return value;
        }

        /// <summary>
        /// The sequence is walked and counted, so any IEnumerable can be indexed; an index past the
        /// end raises CommandException.
        /// </summary>
        static object Item(IEnumerable list, int index)
        {
            int i = 0;
            foreach (object item in list)
            {
                if (i++ == index)
                {
                    return item;
                }
            }
            throw new CommandException("no item [" + index + "]");
        }

        static string Show(object value)
        {
            // Strings are enumerable too, so they are excluded and printed whole. A list prints
            // its count, then one line per item using ToString: "count 2", "[0] a", "[1] b".
            if (value is IEnumerable list && !(value is string))
            {
                var text = new StringBuilder();
                var items = new List<object>();
                foreach (object item in list)
                {
                    items.Add(item);
                }
                text.Append("count ").Append(items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    text.Append("\n[").Append(i).Append("] ").Append(items[i]);
                }
                return text.ToString();
            }
            return value == null ? "null" : value.ToString();
        }
    }
}
