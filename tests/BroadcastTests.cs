/*
 * Drives the Broadcast.exe window inside the pz-pc network namespace and checks what it sends by
 * running a listener in the pz-mfp namespace. Each test first writes a settings file and a
 * workgroup file into its own install folder. It then starts the program with that folder as its
 * data and event-log location and waits for the main window. After that it clicks and types
 * through the window and reads back the listener's output, the event log or the saved settings.
 * The class is in the lan collection, so the namespaces are set up once and these tests run one
 * after another.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Peltazo.Tests
{
    /// <summary>003: Broadcast.exe, the manual notification window, in the PC namespace.</summary>
    [Collection("lan")]
    public class BroadcastTests
    {
        const string Title = "imagio カンタン文字認識エージェント 手動通知  ver_0.0.0";
        const string ByAddress = "通知先（機器のホスト名、またはIPアドレス）を指定する";
        readonly string dir = Env.Install("broadcast");

        Process StartForm(int port)
        {
            // The settings carry only the broadcast node, with the port that the calling test
            // listens on, so each test picks a port of its own.
            File.WriteAllText(Path.Combine(dir, "conf", "PELTAZO.xml"),
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?><peltazo><browsing><broadcast><interval>600</interval><port>"
                + port + "</port><encode>UTF-8</encode></broadcast></browsing></peltazo>");
            File.WriteAllText(Path.Combine(dir, "workgroup"), "TESTGROUP\n");
            Process p = Env.Start("ip", "netns exec pz-pc mono bin/Broadcast.exe", dir, "DISPLAY", Env.Display(),
                "WIN32STUB_DATA", dir, "MONO_EVENTLOG_TYPE", "local:" + dir + "/eventlog");
            // Fails the test at once if the titled window never comes up, so every caller can
            // click into a window known to be there.
            Assert.NotNull(Env.Window(Title));
            return p;
        }

        [Fact]
        public void NotifyWithoutDestinationBroadcastsOnce()
        {
            Process form = StartForm(52021);
            // The listener is started before the click so it is already waiting, and the 6 is
            // given both in its arguments and as its time limit, which bounds how long
            // heard.Result can block.
            var heard = System.Threading.Tasks.Task.Run(() => Lan.Mfp("listen 52021 6", 6));
            Thread.Sleep(2000);
            Env.Click("通知");
            string text = heard.Result;
            // A send that fails for want of the host name is logged as an error.
            Lan.Unresolved(() => { Env.Click("通知"); Thread.Sleep(1000); });
            form.Kill();
            // The expected message is one line of the PC address, the workgroup and the machine
            // name joined by tabs; Trim drops the line ending.
            Assert.Equal(Lan.PC + "\tTESTGROUP\t" + Environment.MachineName, text.Trim());
            Assert.Contains("Could not resolve host", Env.EventLog(dir + "/eventlog"));
        }

        [Fact]
        public void ExitKeepsAChangedDestinationAndRefusesOneTooLong()
        {
            Process form = StartForm(52022);
            Env.Click(ByAddress);
            Env.Keys("Tab");
            // Sixty-four characters is too long, so 終了 brings up an error box titled with the
            // short window name instead of the Yes/No question, and the window stays open.
            Env.Type(new string('a', 64));
            Env.Click("終了");
            Assert.NotNull(Env.Window("手動通知"));
            Assert.Null(Env.Window("Yes", 1));
            Env.Click("OK");
            Env.Focus(Title);
            Env.Click(ByAddress);
            Env.Keys("Tab");
            // Sixty-four backspaces clear the rejected name before the accepted one is typed.
            Env.Keys("--repeat 64 BackSpace");
            Env.Type("mfp");
            Env.Click("終了");
            Env.Click("Yes");
            Assert.True(form.WaitForExit(20000));
            form.Dispose();
            Assert.Contains("<address>mfp</address>", File.ReadAllText(Path.Combine(dir, "conf", "PELTAZO.xml")));
        }

        [Fact]
        public void NotifySendsToTheTypedDestinationOnly()
        {
            Process form = StartForm(52023);
            var heard = System.Threading.Tasks.Task.Run(() => Lan.Mfp("listen 52023 15", 15));
            Thread.Sleep(2000);
            Env.Click(ByAddress);
            Env.Keys("Tab");
            Env.Type("no-such-host.invalid");
            Env.Click("通知");
            // A destination that cannot be resolved brings up an error box, which must be
            // dismissed and the main window refocused before typing again.
            Assert.NotNull(Env.Window("手動通知"));
            Env.Click("OK");
            Env.Focus(Title);
            Env.Click(ByAddress);
            Env.Keys("Tab");
            // Twenty backspaces clear exactly the 20 characters of no-such-host.invalid.
            Env.Keys("--repeat 20 BackSpace");
            Env.Type("mfp");
            Env.Click("通知");
            string text = heard.Result;
            form.Kill();
            Assert.Equal(Lan.PC + "\tTESTGROUP\t" + Environment.MachineName, text.Trim());
            // The event log must show that the notification went to the MFP namespace's address on
            // this test's port.
            Assert.Contains("Notification:10.231.0.2 52023", Env.EventLog(dir + "/eventlog"));
        }
    }
}
