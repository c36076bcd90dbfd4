/*
 * Hands the file it was started with to the newest installed application version listed in the
 * registry. Main joins the arguments into one full path, GetApplicationPath picks the highest
 * version subkey whose LaunchPath file exists, and Process.Start runs that executable with the
 * quoted path. Failures are logged to the event log and shown in an error message box, and
 * unhandled exceptions are logged as errors.
 */
using System;

using System.IO;

using System.Windows.Forms;

using System.Diagnostics;

using System.Collections.Generic;

using Peltazo.Logging;

namespace peltazo.tools
{
    static class Program
    {
		readonly static Peltazo.Logging.Logger logger;
    	
		static Program() 
		{
			// Must run before the logger is created, because EventLogLogger reads Application only
			// in its constructor to build the prefix.
			EventLogLogger.Application = "[Lmcard]";
			logger = LoggerFactory.getLogger(typeof(Program));
		}
		
        private static void UnhandledException(object sender, UnhandledExceptionEventArgs e) 
        {
        	// ExceptionObject need not be an Exception; such objects are not logged.
        	Exception ex = e.ExceptionObject as Exception;
        	if (ex != null) 
        	{
        		logger.Error(ex);
        	}
        }

        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
        	AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledException);
        	
            string[] args = Environment.GetCommandLineArgs();
            // Element 0 is the program's own path, so more than one element means a file argument
            // was given.
            if (args.Length > 1)
            {
                try
                {
                    // Null when no version qualifies; Process.Start then throws and the catch
                    // below reports it.
                    string exe = GetApplicationPath();
                    // Quoted so a path with spaces reaches the started program as a single
                    // argument.
                    string arg = "\"" + MakeAssocFilePath(args) + "\"";
                    Process.Start(exe, arg);
                }
                catch (Exception ex)
                {
                    logger.Warn(ex);
                    ShowError("指定されたファイルが見つかりません", "起動時エラー");
                }
            }
            else
            {
            	logger.Info("起動パラメータエラー");
            	ShowError("2:指定されたファイルが見つかりません", "起動パラメータエラー");
            }
        }

        /// <summary>
        /// Any exception from showing the box is discarded, so reporting an error never throws out
        /// of Main.
        /// </summary>
        private static void ShowError(string msg, string caption)
        {
            try
            {
                MessageBox.Show(msg, caption,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// 拡張子との関連付けで起動されたときの起動ファイル名
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static string
            MakeAssocFilePath(string[] args)
        {
            // Drops element 0 and joins the rest with spaces, which rejoins an unquoted path that
            // arrived split, and resolves a relative path against the current directory. Example:
            // "C:\My", "Cards\a.card" gives "C:\My Cards\a.card".
            string[] tmpargs = new string[args.Length - 1];
            int j = 0;
            bool first = true;
            foreach (string arg in args)
            {
                if (!first) tmpargs[j++] = arg;
                first = false;
            }
            string fileName = string.Join(" ", tmpargs);

            // Resolving the path can throw for malformed input, which Main's catch turns into the
            // startup error message.
            return Path.GetFullPath(fileName);
        }

        private static bool
            IsValidKey(string key)
        {
            // Accepts subkey names made only of digits and dots, such as "10.2"; "10.2b" is
            // rejected.
            foreach (char ch in key)
            {
                if (!Char.IsDigit(ch) && ch != '.')
                    return false;
            }
            return true;
        }
        
        /// <summary>
        /// 最新リリースされた Exe Path を返す
        /// </summary>
        /// <returns></returns>
        private static string GetApplicationPath()
        {
            string path = null;
            using (Microsoft.Win32.RegistryKey hkScope =
                Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\AlriTor\\e.Contact"))
            {
                if (hkScope != null)
                {
                    string[] versions = hkScope.GetSubKeyNames();
                    List<string> sortver = new List<string>();

                    foreach (string version in versions)
                    {
                        if (IsValidKey(version))
                            sortver.Add(version);
                    }
                    // Sorted newest first, so the loop below takes the highest version with an
                    // existing launch file and falls back to older ones.
                    sortver.Sort(new VersionComparer());

                    foreach (string version in sortver)
                    {
                        string tmp = GetLaunchPath("SOFTWARE\\AlriTor\\e.Contact\\" + version);
                        if (tmp != null)
                        {
                            path = tmp;
                            break;
                        }
                    }
                }
            }

            return path;
        }

        private static string
            GetLaunchPath(string subkey)
        {
            string path = null;
            using (Microsoft.Win32.RegistryKey hkScope =
               Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subkey))
            {
                if (hkScope != null)
                {
                    // A missing value gives null, which File.Exists rejects, so the result is
                    // either an existing file path or null.
                    path = (string)hkScope.GetValue("LaunchPath");
                    path = File.Exists(path) ?
                        path : null;
                }
            }

            return path;
        }

        /// <summary>
        /// Sorts version strings in descending order, putting "10.2" before "9.15" and "1.10"
        /// before "1.9", because both parts are compared as integers.
        /// </summary>
        private class VersionComparer
            : IComparer<string>
        {
            private static int GetMajor(string s)
            {
                try
                {
                    int i = s.IndexOf('.');
                    if (i >= 0)
                    {
                        s = s.Substring(0, i);
                    }
                    // Parses the part before the first dot; text that fails to parse counts as 0.
                    return int.Parse(s);
                }
                catch (Exception)
                {
                }
                return 0;
            }
            private static int GetMinor(string s)
            {
                try
                {
                    int i = s.IndexOf('.');
                    if (i < 0)
                    {
                        return 0;
                    }
                    // Everything after the first dot is parsed whole, so "1.2.3" fails to parse
                    // and its minor counts as 0.
                    s = s.Substring(i + 1);
                    return int.Parse(s);
                }
                catch (Exception)
                {
                }
                return 0;
            }

            public int Compare(string s1, string s2)
            {
                int m1 = GetMajor(s1);
                int m2 = GetMajor(s2);

                if (m1 != m2)
                {
                    // The reversed subtraction puts larger versions first; for 10 against 9 it
                    // returns -1.
                    return m2 - m1;
                }

                m1 = GetMinor(s1);
                m2 = GetMinor(s2);

                return m2 - m1;
            }
        }
    }
}
