/*
 * Runs the peltazo service under mono-service in a private directory and tests it over loopback
 * TCP. PcService is a collection fixture shared by every class in the "pc" collection. Its
 * constructor writes the config, an accounts file, a recording shell script, an extension map and
 * a link table, then starts the process and polls the port; Dispose kills the process. Its static
 * Send and Logon helpers open a new connection for each request, so tests share the process but no
 * connection. PcServiceStartTests starts its own process for each case, to check startup without a
 * link table and with a broken one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using peltazo.service.net;
using Xunit;

namespace Peltazo.Tests
{
    /// <summary>
    /// 001's service, peltazo.exe under mono-service as the README starts it, in its own copy of
    /// bin/ with conf/ and the Windows stand-in's data written by the run; requests on loopback.
    /// </summary>
    public class PcService : IDisposable
    {
        /// <summary>
        /// Differs from the 34124 used by PcServiceStartTests, so the two services never ask for
        /// the same port.
        /// </summary>
        public const int Port = 34123;
        public readonly string Data = Env.NewDir("pcdata");
        readonly string dir = Env.Install("pc");
        readonly Process service;

        public PcService()
        {
            File.WriteAllText(Path.Combine(dir, "conf", "PELTAZO.xml"),
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?><peltazo><service><base><port>" + Port + "</port></base></service></peltazo>");
            // Two accounts, one per line as name:password; the defaults of Logon match the first.
            File.WriteAllText(Path.Combine(Data, "accounts"), "mfpuser:secret\nother:pw2\n");
            // The linked applications: scripts of this run that record their arguments.
            File.WriteAllText(Path.Combine(Data, "rec.sh"), "#!/bin/sh\ncase \"$1\" in *slow*) sleep 2;; esac\nprintf '%s\\n' \"$*\" >> " + Data + "/rec.log\nexit 7\n");
            Env.Run("chmod", "+x " + Path.Combine(Data, "rec.sh"));
            // Maps the .txt extension to rec.sh, tab separated.
            File.WriteAllText(Path.Combine(Data, "assoc"), ".txt\t" + Data + "/rec.sh\n");
            // Entries back to back, as the admin tool writes them.
            string link = "<{0}>\n      <args>{1}</args>\n      <invoker>app</invoker>\n      <interaction>{2}</interaction>\n"
                + "      <indesktop>{2}</indesktop>\n      <name>{0} app</name>\n      <path>{3}</path>\n    </{0}>";
            // The format places the tag and name from {0}, args from {1}, both interaction and
            // indesktop from {2}, and the path from {3}. rec and desk share rec.sh and differ only
            // in y versus n; print and open have empty paths; bad points at a script that is never
            // written.
            File.WriteAllText(Path.Combine(dir, "conf", "LinkApp.xml"), "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<peltazo>\n  <link>\n"
                + string.Format(link, "print", "\"%1\" \"%2\" \"%3\" \"%4\"", "n", "")
                + string.Format(link, "rec", "\"%1\"", "n", Data + "/rec.sh")
                + string.Format(link, "desk", "\"%1\"", "y", Data + "/rec.sh")
                + string.Format(link, "open", "\"%1\"", "n", "")
                + string.Format(link, "bad", "\"%1\"", "n", Data + "/missing.sh")
                + "\n  </link>\n</peltazo>\n");
            // WIN32STUB_DATA points at Data, so the accounts and assoc files written above are
            // found there, and the event log goes to a local directory inside this install.
            service = Env.Start("mono", "bin/mono-service.exe -l:" + dir + "/lock bin/peltazo.exe", dir,
                "WIN32STUB_DATA", Data, "MONO_EVENTLOG_TYPE", "local:" + dir + "/eventlog");
            // Tries at most 100 times, 200 ms apart, which is about 20 seconds. If no connection
            // succeeds, the constructor still returns and the tests fail on their own connects.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", Port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }
        }

        public void Dispose()
        {
            // The exit status is not checked; the wait only keeps a lingering process from
            // outliving the fixture by more than 10 seconds.
            Env.Run("kill", service.Id.ToString());
            service.WaitForExit(10000);
        }

        /// <summary>One request on a new connection; its first reply, read back with the service's Message.</summary>
        public static MESSAGE Send(string command, string tran, params string[] blocks)
        {
            // Asks for exactly one reply and returns it.
            return Send(1, command, tran, blocks)[0];
        }

        /// <summary>The first replies, up to count, that come within 10 seconds of each other.</summary>
        public static List<MESSAGE> Send(int count, string command, string tran, params string[] blocks)
        {
            using (TcpClient tcp = new TcpClient("127.0.0.1", Port))
            {
                // Each raw reply from Exchange, with its 10000 ms gap limit, is converted to a
                // MESSAGE before the connection is closed.
                return MfpStub.Program.Exchange(tcp, MfpStub.Program.Request(command, tran, blocks), 10000, count)
                    .Select(Message.Conversion).ToList();
            }
        }

        public static string Logon(string user = "mfpuser", string password = "secret")
        {
            // A logon carries "-" in place of a transaction id; the id returned is the one the
            // accepted reply assigns.
            MESSAGE reply = Send("0100", "-", user, password);
            Assert.Equal("A", reply.header.type);
            return reply.header.tran_id;
        }
    }

    /// <summary>001 started in its own copy of bin/ with another LinkApp.xml, or none.</summary>
    public class PcServiceStartTests
    {
        const int Port = 34124;
        readonly string dir = Env.Install("pcstart");

        Process Start(string links)
        {
            File.WriteAllText(Path.Combine(dir, "conf", "PELTAZO.xml"),
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?><peltazo><service><base><port>" + Port + "</port></base></service></peltazo>");
            // With null no LinkApp.xml is written by this test.
            if (links != null)
            {
                File.WriteAllText(Path.Combine(dir, "conf", "LinkApp.xml"), "<?xml version=\"1.0\" encoding=\"UTF-8\"?><peltazo><link>" + links + "</link></peltazo>");
            }
            // Here WIN32STUB_DATA is the install directory itself, so the accounts file goes
            // there.
            File.WriteAllText(Path.Combine(dir, "accounts"), "mfpuser:secret\n");
            return Env.Start("mono", "bin/mono-service.exe -l:" + dir + "/lock bin/peltazo.exe", dir,
                "WIN32STUB_DATA", dir, "MONO_EVENTLOG_TYPE", "local:" + dir + "/eventlog");
        }

        /// <summary>One request, once the service listens; its reply.</summary>
        MESSAGE Send(string command, string tran, params string[] blocks)
        {
            // The filter lets a SocketException through once i reaches 100, so there are at most
            // 101 attempts, about 20 seconds, before the error surfaces.
            for (int i = 0; ; i++)
            {
                try
                {
                    using (TcpClient tcp = new TcpClient("127.0.0.1", Port))
                    {
                        return Message.Conversion(MfpStub.Program.Exchange(tcp, MfpStub.Program.Request(command, tran, blocks), 10000, 1)[0]);
                    }
                }
                catch (SocketException) when (i < 100)
                {
                    Thread.Sleep(200);
                }
            }
        }

        [Fact]
        public void WithoutLinkFileTheListIsEmptyAndABrokenOneFailsTheStart()
        {
            using (Process service = Start(null))
            {
                // The process is killed before the asserts, so a failed assert cannot leave it
                // running.
                MESSAGE list = Send("0400", Send("0100", "-", "mfpuser", "secret").header.tran_id);
                Env.Run("kill", service.Id.ToString());
                service.WaitForExit(10000);
                Assert.Equal("A", list.header.type);
                // A link table that was never written yields an accepted reply whose first block
                // is empty.
                Assert.Equal("", list.body[0].data);
            }

            string entry = "<rec><args>\"%1\"</args><name>rec</name><path>/bin/true</path></rec>";
            // The same tag twice makes the table unparseable. The service must exit by itself
            // within 30 seconds; it is killed only so that a hung one does not linger.
            using (Process service = Start(entry + entry))
            {
                bool ended = service.WaitForExit(30000);
                if (!ended)
                {
                    Env.Run("kill", service.Id.ToString());
                }
                Assert.True(ended);
            }
            // The reason for the failed start is read from the event log.
            Assert.Contains("LinkTable.Parse", Env.EventLog(dir + "/eventlog"));
        }
    }

    /// <summary>
    /// xunit builds one PcService for all classes marked [Collection("pc")] and disposes it after
    /// the last one.
    /// </summary>
    [CollectionDefinition("pc")]
    public class PcCollection : ICollectionFixture<PcService> { }

    /// <summary>001: log on and off, and the error replies.</summary>
    [Collection("pc")]
    public class LogonTests
    {
        [Fact]
        public void LogonWithAndWithoutDomainGivesASession()
        {
            string tran = PcService.Logon();
            // Session ids are 30 characters; the all-zero check below shows a real id was issued.
            Assert.Equal(30, tran.Length);
            // A fifth block equal to the machine name is accepted as the domain.
            MESSAGE reply = PcService.Send("0100", "-", "mfpuser", "secret", Environment.MachineName);
            Assert.Equal("A", reply.header.type);
            Assert.Equal(30, reply.header.tran_id.Length);
            Assert.NotEqual(new string('0', 30), reply.header.tran_id);
        }

        [Fact]
        public void LogonWithAWrongPasswordOrUnknownDomainIsRefused()
        {
            foreach (MESSAGE reply in new[] {
                PcService.Send("0100", "-", "mfpuser", "wrong"),
                PcService.Send("0100", "-", "mfpuser", "secret", "OTHERDOMAIN") })
            {
                Assert.Equal("N", reply.header.type);
                // The code comes back as eight digits, and the text must equal the platform
                // message for 1326.
                Assert.Equal("00001326", reply.body[0].data);
                Assert.Equal(new System.ComponentModel.Win32Exception(1326).Message, reply.body[1].data);
            }
        }

        [Fact]
        public void LogoffEndsTheSession()
        {
            string tran = PcService.Logon();
            Assert.Equal("A", PcService.Send("0199", tran).header.type);
            // After logoff, every session command with a "/tmp" argument is refused with the same
            // code.
            foreach (string command in new[] { "0200", "0300", "0400", "0500" })
            {
                MESSAGE reply = PcService.Send(command, tran, "/tmp");
                Assert.Equal("N", reply.header.type);
                Assert.Equal("00009098", reply.body[0].data);
            }
        }

        [Fact]
        public void UnknownRequestsGetTheUnknownError()
        {
            string tran = PcService.Logon();
            // 0150 and 0499 sit beside the known 0100 and 0400 families, yet are still unknown.
            foreach (string command in new[] { "0900", "0150", "0499" })
            {
                MESSAGE reply = PcService.Send(command, tran);
                Assert.Equal("N", reply.header.type);
                Assert.Equal("00009097", reply.body[0].data);
                Assert.Equal("Unkown Request.", reply.body[1].data);
            }
        }
    }
}
