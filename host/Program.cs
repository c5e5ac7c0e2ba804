// The host: plays the device for the app. It boots the stand-in device, installs the app and launches
// it, prints what the screen shows whenever it changes, and takes the user's part from standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.StandIn;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;

namespace Tajpset.Host
{
    /// <summary>
    /// Runs the simulated device on the main thread while a background thread feeds it commands
    /// from standard input, so every device and app call happens on that one thread.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The text last printed by Show; Run empties it so the screen is printed again after every
        /// command, even when nothing changed.
        /// </summary>
        static string shown = "";

        /// <summary>
        /// Reads the app folder from the assembly's AssemblyMetadata entry keyed AppDir; Single
        /// throws when that entry is missing or appears twice.
        /// </summary>
        public static string AppDir => typeof(Program).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "AppDir").Value;

        /// <summary>
        /// Boots the device, installs the app (with its own assets unless others are given) and launches
        /// the activity marked MainLauncher.
        /// </summary>
        public static void Start(int api, string assets = null)
        {
            Device.Boot(api);
            Device.Install(AppDir, assets ?? Path.Combine(AppDir, "Assets"));
            Launch();
        }

        /// <summary>
        /// Single throws unless exactly one type in the assembly carries an Activity attribute with
        /// MainLauncher set.
        /// </summary>
        static void Launch() =>
            Device.Start(typeof(Program).Assembly.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));

        public static void Main(string[] args)
        {
            // With no argument the device runs API level 34; a non-numeric argument makes
            // int.Parse throw before anything boots.
            Start(args.Length > 0 ? int.Parse(args[0]) : 34);
            Console.WriteLine("Commands: allow|deny|never (one a permission, or one for all), grant, back, launch (again), tap, press, pause, resume, wait <s>, quit");
            // Prints the final state on exit, including an exit through the quit command or the
            // end of input.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Show();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.StartsWith("wait "))
                    {
                        // Sleeps only the reader thread: later commands are held back while the
                        // main loop keeps running the work already queued.
                        Thread.Sleep(TimeSpan.FromSeconds(double.Parse(line[5..])));
                    }
                    else
                    {
                        var command = line.Trim();
                        Device.Post(() => Run(command));
                    }
                }
                // On end of input the exit is queued rather than called, so commands posted
                // earlier still run first.
                Device.Post(() => Environment.Exit(0));
            }) { IsBackground = true }.Start();
            // The condition never holds and the time is negative, so this never returns; Loop
            // checks it before taking each item, so Show runs once at start and after every queued
            // piece of work.
            Device.Loop(() =>
            {
                Show();
                return false;
            }, -1);
        }

        static void Run(string line)
        {
            Console.WriteLine("> " + line);
            shown = "";
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                // An empty or blank line has no first word, gives null, and falls to Unknown
                // command.
                switch (words.FirstOrDefault())
                {
                    case "allow" or "deny" or "never":
                        // Every word, the command included, is parsed case-insensitively; "allow
                        // deny" on a three-permission prompt allows the first and denies the other
                        // two, since the last answer covers the rest. A bad word throws
                        // ArgumentException, and answering with no open request throws
                        // InvalidOperationException.
                        Device.Answer(words.Select(w => Enum.Parse<Answer>(w, true)).ToArray());
                        break;
                    case "grant":
                        Device.AllFilesAccess = true;
                        // Closes the settings screen on top and lets the activity below resume.
                        Device.Back();
                        break;
                    case "launch":
                        // Drops every screen and dialog without pausing them, then starts the
                        // launcher activity afresh.
                        Device.Screens.Clear();
                        Device.Dialogs.Clear();
                        Launch();
                        break;
                    case "back":
                        Device.Back();
                        break;
                    case "tap":
                        // Clicks the first button found depth-first; a system screen on top fails
                        // the cast, an empty stack fails the ^1 index, and a screen without
                        // buttons fails First.
                        Buttons(((Activity)Device.Screens[^1]).Window.DecorView).First().PerformClick();
                        break;
                    case "press":
                        Buttons(Device.Dialogs[^1].Window.DecorView).First().PerformClick();
                        break;
                    case "pause":
                        Device.Pause();
                        break;
                    case "resume":
                        Device.Resume();
                        break;
                    case "quit":
                        Environment.Exit(0);
                        break;
                    default:
                        Console.WriteLine("Unknown command.");
                        break;
                }
            }
            catch (Exception e) when (e is InvalidOperationException or InvalidCastException or ArgumentException)
            {
                Console.WriteLine("Not possible now: " + e.Message);
            }
        }

        /// <summary>
        /// Walks children depth-first and, unlike Describe, also yields hidden buttons.
        /// </summary>
        static IEnumerable<Button> Buttons(View view) =>
            view is ViewGroup group ? Enumerable.Range(0, group.ChildCount).SelectMany(i => Buttons(group.GetChildAt(i))) : new[] { view as Button }.OfType<Button>();

        /// <summary>
        /// Prints the top screen, the dialogs and the permission prompt when they changed.
        /// </summary>
        static void Show()
        {
            var lines = new List<string>();
            switch (Device.Screens.LastOrDefault())
            {
                case SystemScreen screen:
                    var intent = screen.Intent;
                    lines.Add($"[system screen] {intent.Action} data={intent.Data} type={intent.Type} flags={intent.Flags} request={screen.RequestCode}");
                    break;
                case null:
                    lines.Add("[home screen]");
                    break;
                case Activity activity:
                    // The title part stays empty for an activity that is not an AppCompatActivity.
                    lines.Add($"[{activity.GetType().Name}] {(activity as AppCompatActivity)?.SupportActionBar?.Title}");
                    Describe(activity.Window.DecorView, lines);
                    // Dialogs are listed only while an activity is on top.
                    foreach (var dialog in Device.Dialogs)
                    {
                        lines.Add("[dialog]");
                        Describe(dialog.Window.DecorView, lines);
                    }
                    break;
            }
            if (Device.Prompt != null)
            {
                lines.Add("[permission prompt] " + string.Join(", ", Device.Prompt));
            }
            var text = string.Join(Environment.NewLine, lines);
            if (text != shown)
            {
                Console.WriteLine((shown = text) + Environment.NewLine);
            }
        }

        static void Describe(View view, List<string> lines)
        {
            // A hidden view hides its whole subtree.
            if (view == null || view.Visibility != ViewStates.Visible)
            {
                return;
            }
            switch (view)
            {
                case Button button:
                    lines.Add($"  [{button.Text}]");
                    break;
                case TextView textView:
                    lines.Add("  " + textView.Text);
                    break;
                case ProgressBar:
                    lines.Add("  (spinner)");
                    break;
                // Views of any other kind add no line.
                case ViewGroup group:
                    for (var i = 0; i < group.ChildCount; i++)
                    {
                        Describe(group.GetChildAt(i), lines);
                    }
                    break;
            }
        }
    }
}
