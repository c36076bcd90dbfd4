using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

// One Xvfb display and one set of namespaces serve every test: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Peltazo.Tests
{
    /// <summary>
    /// Runs the built programs as their users do: under Mono with stubs/env (the test command
    /// sources it), in a copy of bin/ whose conf/ is the test's own.
    /// </summary>
    static class Env
    {
        public static readonly string Root = FindRoot();
        public static readonly string Registry = NewDir("registry");
        static string display;

        static Env()
        {
            // Mono keeps HKEY_LOCAL_MACHINE under this folder, for this process and the programs it
            // starts.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Registry);
        }

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Peltazo.slnx")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }

        public static string NewDir(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "peltazo-" + name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A new folder with bin/ (the programs) and conf/ beside it.</summary>
        public static string Install(string name)
        {
            string dir = NewDir(name);
            Directory.CreateDirectory(Path.Combine(dir, "bin"));
            Directory.CreateDirectory(Path.Combine(dir, "conf"));
            foreach (string f in Directory.GetFiles(Path.Combine(Root, "bin")))
            {
                File.Copy(f, Path.Combine(dir, "bin", Path.GetFileName(f)));
            }
            return dir;
        }

        public static Process Start(string file, string args, string cwd = null, params string[] env)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, args);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.WorkingDirectory = cwd ?? Root;
            for (int i = 0; i + 1 < env.Length; i += 2)
            {
                info.EnvironmentVariables[env[i]] = env[i + 1];
            }
            return Process.Start(info);
        }

        /// <summary>Runs to the end (killed after the timeout) and returns its standard output.</summary>
        public static string Run(string file, string args, int seconds = 60, string cwd = null, params string[] env)
        {
            using (Process p = Start(file, args, cwd, env))
            {
                var err = p.StandardError.ReadToEndAsync();
                var output = p.StandardOutput.ReadToEndAsync();
                if (!p.WaitForExit(seconds * 1000))
                {
                    p.Kill();
                }
                return output.Result + err.Result;
            }
        }

        /// <summary>An Xvfb display for the GUI programs, started once.</summary>
        public static string Display()
        {
            lock (typeof(Env))
            {
                if (display == null)
                {
                    // Xvfb picks a free display and writes its number.
                    Process x = Start("Xvfb", "-displayfd 1 -screen 0 1024x768x24 -nolisten tcp");
                    AppDomain.CurrentDomain.ProcessExit += (s, e) => Run("kill", x.Id.ToString());
                    display = ":" + x.StandardOutput.ReadLine().Trim();
                }
                return display;
            }
        }

        /// <summary>
        /// Waits for the n-th visible window with that title; its id, or null. The first window of
        /// a run on a new machine can take longer than 30 s to show, so the wait is long: it ends
        /// as soon as the window shows.
        /// </summary>
        public static string Window(string title, int seconds = 120, int n = 1)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                string[] ids = Run("xdotool", "search --onlyvisible --name .", 10, null, "DISPLAY", Display())
                    .Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && char.IsDigit(l[0]))
                    .Where(id => Run("xdotool", "getwindowname " + id, 10, null, "DISPLAY", Display()).Trim() == title)
                    .ToArray();
                if (ids.Length >= n)
                {
                    return ids[n - 1];
                }
                Thread.Sleep(500);
            }
            return null;
        }

        /// <summary>Clicks the n-th visible window (a button is one) with that title, as a user does.</summary>
        public static void Click(string title, int n = 1)
        {
            string id = Window(title, n: n);
            Assert.True(id != null, "no window " + title);
            Thread.Sleep(500);
            Run("xdotool", "mousemove --window " + id + " 4 4 click 1", 10, null, "DISPLAY", Display());
            Thread.Sleep(500);
        }

        /// <summary>Gives the keyboard back to a window after a dialog on it has closed.</summary>
        public static void Focus(string title)
        {
            Run("xdotool", "windowfocus " + Window(title), 10, null, "DISPLAY", Display());
        }

        /// <summary>Types into the focused control; keys such as Tab are sent with Keys.</summary>
        public static void Type(string text)
        {
            Run("xdotool", "type --delay 30 \"" + text + "\"", 30, null, "DISPLAY", Display());
        }

        public static void Keys(string keys)
        {
            Run("xdotool", "key " + keys, 30, null, "DISPLAY", Display());
        }

        /// <summary>The text of every entry in an event log folder (MONO_EVENTLOG_TYPE=local:dir).</summary>
        public static string EventLog(string dir)
        {
            return !Directory.Exists(dir) ? "" : string.Join("\n",
                Directory.GetFiles(dir, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
        }
    }
}
