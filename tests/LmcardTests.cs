/*
 * Checks that Lmcard.exe picks the highest registered version whose launch path exists and hands
 * it the card file as a full path. It also checks that the program shows and logs an error dialog
 * when started without a file. Script writes a shell script that records its own name and
 * arguments in the recorded file, and Version registers a version key pointing at a launch path.
 */
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Peltazo.Tests
{
    /// <summary>004: Lmcard.exe opens a file with the newest registered version.</summary>
    public class LmcardTests
    {
        readonly string dir = Env.Install("lmcard");

        string Script(string name)
        {
            string path = Path.Combine(dir, name);
            // The script overwrites recorded with its name and all arguments on one line, so the
            // assert sees which version ran and what it was given.
            File.WriteAllText(path, "#!/bin/sh\nprintf '%s\\n' \"" + name + " $*\" > " + dir + "/recorded\n");
            Env.Run("chmod", "+x " + path);
            return path;
        }

        void Version(string version, string launchPath)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\AlriTor\e.Contact\" + version))
            {
                key.SetValue("LaunchPath", launchPath);
            }
        }

        [Fact]
        public void OpensTheFileWithTheNewestValidVersion()
        {
            // 2.10 must win over 2.9, so versions compare by number and not as text; 3.0 points at
            // a file that does not exist and 9.x is not a number, so both are passed over.
            Version("2.9", Script("v2_9"));
            Version("2.10", Script("v2_10"));
            Version("3.0", Path.Combine(dir, "missing"));
            Version("9.x", Script("invalid"));
            Directory.CreateDirectory(Path.Combine(dir, "cards"));
            File.WriteAllText(Path.Combine(dir, "cards", "a b.card"), "");

            Env.Run("mono", Path.Combine(dir, "bin", "Lmcard.exe") + " \"a b.card\"", 60, Path.Combine(dir, "cards"));

            // Polls for up to 5 seconds because the chosen script can write its record after
            // Env.Run returns.
            for (int i = 0; i < 50 && !File.Exists(Path.Combine(dir, "recorded")); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            Assert.Equal("v2_10 " + Path.Combine(dir, "cards", "a b.card"), File.ReadAllText(Path.Combine(dir, "recorded")).Trim());

            // A file in another folder than the current one keeps its folder.
            File.Delete(Path.Combine(dir, "recorded"));
            Env.Run("mono", Path.Combine(dir, "bin", "Lmcard.exe") + " \"cards\\a b.card\"", 60, dir);
            for (int i = 0; i < 50 && !File.Exists(Path.Combine(dir, "recorded")); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            // A relative Windows path is only prefixed with the current folder and a slash, and
            // its backslash stays as given.
            Assert.Equal("v2_10 " + dir + "/cards\\a b.card", File.ReadAllText(Path.Combine(dir, "recorded")).Trim());
        }

        [Fact]
        public void WithoutAFileShowsTheErrorDialog()
        {
            using (var p = Env.Start("mono", Path.Combine(dir, "bin", "Lmcard.exe"), dir,
                "DISPLAY", Env.Display(), "MONO_EVENTLOG_TYPE", "local:" + dir + "/eventlog"))
            {
                Assert.NotNull(Env.Window("起動パラメータエラー"));
                Assert.False(p.HasExited);
                Env.Click("OK");
                Assert.True(p.WaitForExit(20000));
            }
            Assert.Contains("[Lmcard]:Program: 起動パラメータエラー", Env.EventLog(dir + "/eventlog"));
        }
    }
}
