using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using peltazo.tools;
using peltazo.tools.service.net;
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
            File.WriteAllText(Path.Combine(dir, "conf", "PELTAZO.xml"),
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?><peltazo><browsing><broadcast><interval>600</interval><port>"
                + port + "</port><encode>UTF-8</encode></broadcast></browsing></peltazo>");
            File.WriteAllText(Path.Combine(dir, "workgroup"), "TESTGROUP\n");
            Process p = Env.Start("ip", "netns exec pz-pc mono bin/Broadcast.exe", dir, "DISPLAY", Env.Display(),
                "WIN32STUB_DATA", dir, "MONO_EVENTLOG_TYPE", "local:" + dir + "/eventlog");
            Assert.NotNull(Env.Window(Title));
            return p;
        }

        [Fact]
        public void NotifyWithoutDestinationBroadcastsOnce()
        {
            Process form = StartForm(52021);
            var heard = System.Threading.Tasks.Task.Run(() => Lan.Mfp("listen 52021 6", 6));
            Thread.Sleep(2000);
            Env.Click("通知");
            string text = heard.Result;
            form.Kill();
            Assert.Equal(Lan.PC + "\tTESTGROUP\t" + Environment.MachineName, text.Trim());
        }

        [Fact]
        public void ExitKeepsAChangedDestinationAndRefusesOneTooLong()
        {
            Process form = StartForm(52022);
            Env.Click(ByAddress);
            Env.Keys("Tab");
            Env.Type(new string('a', 64));
            Env.Click("終了");
            Assert.NotNull(Env.Window("手動通知"));
            Assert.Null(Env.Window("Yes", 1));
            Env.Click("OK");
            Env.Focus(Title);
            Env.Click(ByAddress);
            Env.Keys("Tab");
            Env.Keys("--repeat 64 BackSpace");
            Env.Type("mfp");
            Env.Click("終了");
            Env.Click("Yes");
            Assert.True(form.WaitForExit(20000));
            form.Dispose();
            Assert.Contains("<address>mfp</address>", File.ReadAllText(Path.Combine(dir, "conf", "PELTAZO.xml")));
        }

        /// <summary>Notify with a destination: Notification as btnEnter_Click joins it, on loopback.</summary>
        [Fact]
        public void NotifySendsToTheResolvedAddressAndLogsIt()
        {
            Environment.SetEnvironmentVariable("DISPLAY", Env.Display());
            using (Form frm = new Form())
            using (UdpClient mfp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 52023)))
            {
                MessageForm.Frm = frm;
                MessageForm.TxtBox = new TextBox();
                Notification n = new Notification(52023, "UTF-8");
                IPAddress[] address;

                Assert.NotEqual("", n.GetIPAddress("no-such-host.invalid", out address));
                Assert.Empty(address);

                Assert.Equal("", n.GetIPAddress("localhost", out address));
                n.StartSend(address);
                mfp.Client.ReceiveTimeout = 5000;
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                string sent = System.Text.Encoding.UTF8.GetString(mfp.Receive(ref from));
                Assert.EndsWith("\t" + Environment.MachineName, sent);
                Assert.Contains("127.0.0.1:52023 >> " + sent, MessageForm.TxtBox.Text);
            }
        }
    }
}
