/*
 * Drives the MTool.exe settings window under an X display and checks what it writes to the conf
 * files. Each test gets its own install folder and a mydocs folder that is passed as the program's
 * argument. Start waits for the main window, and ExitSaving answers the two dialogs that a saving
 * exit brings up. The tests edit settings by clicking, restore defaults, browse for files, search
 * the App Paths registry key and collect logs, then read back PELTAZO.xml, LinkApp.xml or the
 * saved log folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace Peltazo.Tests
{
    /// <summary>005: MTool.exe, the admin tool, driven by clicks under Xvfb.</summary>
    [Collection("mtool")]
    public class MToolTests
    {
        const string Title = "imagio カンタン文字認識エージェント 管理ツール（設定値変更）  ver_0.0.0";
        readonly string dir = Env.Install("mtool");
        readonly string myDocs;

        public MToolTests()
        {
            myDocs = Path.Combine(dir, "mydocs");
            Directory.CreateDirectory(myDocs);
        }

        string Conf(string name)
        {
            return File.ReadAllText(Path.Combine(dir, "conf", name));
        }

        Process Start(string args)
        {
            Process p = Env.Start("mono", Path.Combine(dir, "bin", "MTool.exe") + " " + args, dir, "DISPLAY", Env.Display(),
                "MONO_EVENTLOG_TYPE", "local:" + dir + "/eventlog");
            // Fails at once if the main window never appears, so the clicks that follow have a
            // target.
            Assert.NotNull(Env.Window(Title));
            return p;
        }

        /// <summary>終了, then Yes to saving and OK to the restart notice.</summary>
        void ExitSaving(Process p)
        {
            Env.Click("終了");
            Env.Click("Yes");
            Env.Click("OK");
            Assert.True(p.WaitForExit(20000));
        }

        [Fact]
        public void StartsWithoutArgumentsByRestartingWithMyDocuments()
        {
            using (Process first = Start(""))
            {
                Assert.True(first.WaitForExit(20000));
            }
            // Without an argument the first process exits, and a second one with the Personal
            // folder as its argument must be running; pkill ends it so it does not outlive the
            // test.
            string restarted = Env.Run("pgrep", "-af " + dir + "/bin/MTool.exe");
            Assert.Contains("MTool.exe " + Environment.GetFolderPath(Environment.SpecialFolder.Personal), restarted);
            Env.Run("pkill", "-f " + dir + "/bin/MTool.exe");
        }

        [Fact]
        public void SettingsAreLoadedWithDefaultsEditedRepairedAndSaved()
        {
            Process p = Start(myDocs);
            // Loading fills in the missing defaults and writes them to disk before any save.
            Assert.Contains("<port>52001</port>", Conf("PELTAZO.xml"));
            Assert.Contains("<name>メディアドライブ　e.Typist for imagio</name>", Conf("LinkApp.xml"));

            Env.Click("自動通知機能を有効にする");
            ExitSaving(p);
            // Unticking auto notification is saved as interval 0.
            Assert.Contains("<interval>0</interval>", Conf("PELTAZO.xml"));

            File.WriteAllText(Path.Combine(dir, "conf", "LinkApp.xml"),
                new System.Text.RegularExpressions.Regex(@"<path>\s*</path>|<path />").Replace(Conf("LinkApp.xml"), "<path>/no/such/file</path>", 1));
            p = Start(myDocs);
            Env.Click("終了");
            Assert.NotNull(Env.Window("管理ツール"));
            // Only an error box appears, with no Yes button, and the program stays open.
            Assert.Null(Env.Window("Yes", 1));
            Env.Click("OK");
            Assert.False(p.HasExited);

            Env.Focus(Title);
            Env.Click("既定値に戻す");
            ExitSaving(p);
            // Restoring the defaults brings the interval back and drops the bad path.
            Assert.Contains("<interval>600</interval>", Conf("PELTAZO.xml"));
            Assert.DoesNotContain("/no/such/file", Conf("LinkApp.xml"));
        }

        [Fact]
        public void TheNumberBoxesSaveTheNumbersTheyShow()
        {
            string conf = Path.Combine(dir, "conf", "PELTAZO.xml");
            File.WriteAllText(conf, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><peltazo><service><base><port>40123</port></base></service>"
                + "<browsing><broadcast><interval>300</interval><port>52555</port></broadcast></browsing></peltazo>");
            string exe = Path.Combine(dir, "app.exe");
            File.WriteAllText(exe, "");
            Process p = Start(myDocs);
            Env.Click("参照", 1);
            Assert.NotNull(Env.Window("Open"));
            Env.Type(exe);
            Env.Keys("Return");
            ExitSaving(p);
            // The ports and the interval read from the file must come back unchanged after a save
            // that only changed the application path.
            Assert.Matches(@"<port>40123</port>[\s\S]*<interval>300</interval>\s*<port>52555</port>", Conf("PELTAZO.xml"));

            p = Start(myDocs);
            Env.Click("既定値に戻す");
            ExitSaving(p);
            Assert.Matches(@"<port>52001</port>[\s\S]*<interval>600</interval>\s*<port>52001</port>", Conf("PELTAZO.xml"));

            // With interval 0 the box starts unticked, and ticking it again must save the default
            // 600, not 0.
            File.WriteAllText(conf, Conf("PELTAZO.xml").Replace("<interval>600<", "<interval>0<"));
            p = Start(myDocs);
            Env.Click("自動通知機能を有効にする");
            ExitSaving(p);
            Assert.Contains("<interval>600</interval>", Conf("PELTAZO.xml"));
        }

        [Fact]
        public void SearchFindsTheApplicationInAppPathsAndBrowseFillsThePath()
        {
            const string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\e_TypistIMAGIO.exe";
            // With the key deleted, the first search finds nothing and shows a box that OK
            // dismisses.
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
            Process p = Start(myDocs);
            Env.Click("検索");
            Env.Click("OK");

            string exe = Path.Combine(dir, "e_TypistIMAGIO.exe");
            File.WriteAllText(exe, "");
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
            {
                // The key's default value holds the application's path, which the second search
                // must find and save.
                k.SetValue("", exe);
            }
            Env.Focus(Title);
            Env.Click("検索");
            ExitSaving(p);
            Assert.Contains("<path>" + exe + "</path>", Conf("LinkApp.xml"));

            p = Start(myDocs);
            Env.Click("参照", 2);
            Assert.NotNull(Env.Window("Browse For Folder"));
            Env.Click("Cancel");
            Env.Click("参照", 1);
            Assert.NotNull(Env.Window("Open"));
            string other = Path.Combine(dir, "other.exe");
            File.WriteAllText(other, "");
            Env.Type(other);
            Env.Keys("Return");
            ExitSaving(p);
            Assert.Contains("<path>" + other + "</path>", Conf("LinkApp.xml"));
        }

        [Fact]
        public void LogCollectionFillsADatedFolder()
        {
            string logs = Path.Combine(dir, "logs");
            Directory.CreateDirectory(logs);
            Directory.CreateDirectory(Path.Combine(dir, "eventlog", "Application"));
            File.WriteAllText(Path.Combine(dir, "eventlog", "Application", "1.log"), "Source: test\nseeded entry");
            File.WriteAllText(Path.Combine(dir, "conf", "PELTAZO.xml"),
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?><peltazo><admintool><logstore><path>" + logs + "</path></logstore></admintool></peltazo>");
            // Only the systemsetting files and the log named with digits are collected; notes.txt
            // and other.log must be left out.
            foreach (string f in new[] { "systemsetting.txt", "systemsetting-1.txt", "notes.txt", "20261201-101010.log", "other.log" })
            {
                File.WriteAllText(Path.Combine(myDocs, f), f);
            }

            Process p = Start(myDocs);
            Env.Click("実行");
            // Collection can take a while, so this waits longer for the completion box than the
            // other window checks.
            Assert.NotNull(Env.Window("管理ツール", 120));
            Env.Click("OK");
            p.Kill();

            string saved = Directory.GetDirectories(logs).Single();
            // The collection folder is named with 14 digits and is the only folder under logs.
            Assert.Matches(@"^\d{14}$", Path.GetFileName(saved));
            Func<string, string> read = name => File.ReadAllText(Path.Combine(saved, name));
            Assert.Contains("seeded entry", read("EventLog/Application.evt"));
            Assert.True(File.Exists(Path.Combine(saved, "EventLog/Security.evt")));
            Assert.Contains("(Win32NT " + Environment.OSVersion.Version.Major + ".", read("SystemInfo.txt"));
            Assert.Contains(".NET Framework 3.5 (Install=0,SP=0)", read("SystemInfo.txt"));
            Assert.Contains(logs, read("PELTAZOConf/PELTAZO.xml"));
            Assert.True(File.Exists(Path.Combine(saved, "PELTAZOConf/LinkApp.xml")));
            Assert.Equal(new[] { "systemsetting-1.txt", "systemsetting.txt" }, Directory.GetFiles(Path.Combine(saved, "MFPSetting")).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
            Assert.Equal(new[] { "20261201-101010.log" }, Directory.GetFiles(Path.Combine(saved, "MFPLog")).Select(Path.GetFileName));
            foreach (string f in new[] { "FirewallInfo.txt", "NetStat.txt", "ServiceStat.txt" })
            {
                Assert.True(File.Exists(Path.Combine(saved, f)), f);
            }
            string result = read("Result.txt");
            Assert.Contains("Applicationログ保存, OK", result);
            Assert.Contains("MFPログ保存, OK", result);
            // Result.txt marks each step OK or NG, and the ipconfig step is expected to be NG
            // here.
            Assert.Contains("ipconfig取得, NG", result);
        }
    }
}
