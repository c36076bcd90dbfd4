/*
 * Holds the shared network-namespace fixture and the tests for the JCaster.exe service. Lan runs
 * lan.sh up once for the lan collection, runs MfpStub inside the pz-mfp namespace, and can hide
 * this host's hosts entry in the pz-pc namespace for the length of an action. The JCaster tests
 * write a broadcast setting with a chosen port and interval and start the service under
 * mono-service. They then listen or send a name request from the MFP side and stop the service
 * with kill. Last, they inspect what was heard, the event log and the rewritten settings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Peltazo.Tests
{
    /// <summary>The PC and MFP namespaces of stubs/lan.sh, made once for the tests that cross them.</summary>
    public class Lan
    {
        public const string PC = "10.231.0.1";

        public Lan()
        {
            Env.Run(Path.Combine(Env.Root, "stubs", "lan.sh"), "up");
        }

        public static string Mfp(string args, int seconds)
        {
            return Env.Run("ip", "netns exec pz-mfp mono " + Path.Combine(Env.Root, "bin", "MfpStub.exe") + " " + args, seconds + 30);
        }

        /// <summary>Runs the action while this host's name does not resolve in the PC namespace.</summary>
        public static void Unresolved(Action action)
        {
            string hosts = "/etc/netns/pz-pc/hosts", kept = File.ReadAllText(hosts);
            try
            {
                // Drops every line that starts with the PC address and a space, so the machine
                // name mapped to it stops resolving; the finally puts the file back even when the
                // action throws.
                File.WriteAllText(hosts, string.Join("\n", kept.Split('\n').Where(l => !l.StartsWith(PC + " "))));
                action();
            }
            finally
            {
                File.WriteAllText(hosts, kept);
            }
        }
    }

    [CollectionDefinition("lan")]
    public class LanCollection : ICollectionFixture<Lan> { }

    /// <summary>002: JCaster.exe under mono-service in the PC namespace, heard by the MFP stand-in.</summary>
    [Collection("lan")]
    public class JCasterTests
    {
        readonly string dir = Env.Install("jcaster");

        Process StartService(int port, int interval)
        {
            File.WriteAllText(Path.Combine(dir, "conf", "PELTAZO.xml"),
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?><peltazo><browsing><broadcast><interval>" + interval
                + "</interval><port>" + port + "</port><encode>UTF-8</encode></broadcast></browsing></peltazo>");
            File.WriteAllText(Path.Combine(dir, "workgroup"), "TESTGROUP\n");
            return Env.Start("ip", "netns exec pz-pc mono bin/mono-service.exe -l:" + dir + "/lock bin/JCaster.exe", dir,
                "WIN32STUB_DATA", dir, "MONO_EVENTLOG_TYPE", "local:" + dir + "/eventlog");
        }

        void Stop(Process service)
        {
            Env.Run("kill", service.Id.ToString());
            // kill sends SIGTERM by default, which lets mono-service stop the service and log its
            // state; the wait is capped at 10 seconds.
            service.WaitForExit(10000);
        }

        [Fact]
        public void AnnouncesWorkgroupAndNameEveryInterval()
        {
            // The listener starts a second before the service so the first announcements are
            // caught; with an interval of 2 and a 7-second listen, at least two lines are
            // expected.
            var heard = new System.Threading.Tasks.Task<string>(() => Lan.Mfp("listen 52011 7", 7));
            heard.Start();
            Thread.Sleep(1000);
            Process service = StartService(52011, 2);
            string text = heard.Result;

            // While the host name does not resolve the sends fail; once it does they go on.
            Lan.Unresolved(() => Thread.Sleep(5000));
            string again = Lan.Mfp("listen 52011 5", 5);
            Stop(service);
            string line = Lan.PC + "\tTESTGROUP\t" + Environment.MachineName;
            // Counts whole matching lines, and the heard text goes into the failure message.
            Assert.True(text.Split('\n').Count(l => l.Trim() == line) >= 2, text);
            Assert.Contains(line, again);
            // The defaults are written back for the nodes the file lacked.
            Assert.Contains("<port>52001</port>", File.ReadAllText(Path.Combine(dir, "conf", "PELTAZO.xml")));
        }

        [Fact]
        public void RepliesToARequestForItsOwnNameOnly()
        {
            Process service = StartService(52012, 600);
            DateTime end = DateTime.Now.AddSeconds(30);
            // Polls the event log for up to 30 seconds for the start message, so the requests are
            // not sent before the service is listening.
            while (!Env.EventLog(dir + "/eventlog").Contains("自動通知を開始します") && DateTime.Now < end)
            {
                Thread.Sleep(200);
            }
            Thread.Sleep(1000);
            string other = Lan.Mfp("ask " + Lan.PC + " 52012 another-pc UTF-8 2", 2);
            // The name is sent in upper case, so the service's name match must ignore case; the
            // request for another-pc gets no answer at all.
            string own = Lan.Mfp("ask " + Lan.PC + " 52012 " + Environment.MachineName.ToUpper() + " UTF-8 3", 3);
            Stop(service);
            Assert.Equal("", other.Trim());
            Assert.Equal(Lan.PC + "\tTESTGROUP\t" + Environment.MachineName, own.Trim());
            // Stopping through kill must leave the stopped state in the event log.
            Assert.Contains("MELNETRA サービス状態：Stopped", Env.EventLog(dir + "/eventlog"));
        }
    }
}
