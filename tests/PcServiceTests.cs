using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using peltazo.service;
using peltazo.service.net;
using Xunit;

namespace Peltazo.Tests
{
    /// <summary>
    /// 001's service as ServiceManager.Start joins it (configuration, links, sequencer, listener),
    /// in this process, on loopback; conf/ is the one beside the test host's folder.
    /// </summary>
    public class PcService : IDisposable
    {
        public const int Port = 34123;
        public readonly string Data = Env.NewDir("pcdata");

        public PcService()
        {
            string root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), ".."));
            Directory.CreateDirectory(Path.Combine(root, "conf"));
            File.WriteAllText(Path.Combine(root, "conf", "PELTAZO.xml"),
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?><peltazo><service><base><port>" + Port + "</port></base></service></peltazo>");
            File.WriteAllText(Path.Combine(Data, "accounts"), "mfpuser:secret\nother:pw2\n");
            Environment.SetEnvironmentVariable("WIN32STUB_DATA", Data);
            ServiceManager.Start();
        }

        public void Dispose()
        {
            ServiceManager.Stop();
        }

        /// <summary>One request on a new connection; the replies, read back with the service's Message.</summary>
        public static List<MESSAGE> Send(string command, string tran, params string[] blocks)
        {
            using (TcpClient tcp = new TcpClient("127.0.0.1", Port))
            {
                return MfpStub.Program.Exchange(tcp, MfpStub.Program.Request(command, tran, blocks), 2000)
                    .Select(Message.Conversion).ToList();
            }
        }

        public static string Logon(string user = "mfpuser", string password = "secret")
        {
            MESSAGE reply = Send("0100", "-", user, password).Single();
            Assert.Equal("A", reply.header.type);
            return reply.header.tran_id;
        }
    }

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
            Assert.Equal(30, tran.Length);
            MESSAGE reply = PcService.Send("0100", "-", "mfpuser", "secret", Environment.MachineName).Single();
            Assert.Equal("A", reply.header.type);
            Assert.Equal(30, reply.header.tran_id.Length);
            Assert.NotEqual(new string('0', 30), reply.header.tran_id);
        }

        [Fact]
        public void LogonWithAWrongPasswordOrUnknownDomainIsRefused()
        {
            foreach (MESSAGE reply in new[] {
                PcService.Send("0100", "-", "mfpuser", "wrong").Single(),
                PcService.Send("0100", "-", "mfpuser", "secret", "OTHERDOMAIN").Single() })
            {
                Assert.Equal("N", reply.header.type);
                Assert.Equal("00001326", reply.body[0].data);
                Assert.Equal(new System.ComponentModel.Win32Exception(1326).Message, reply.body[1].data);
            }
        }

        [Fact]
        public void LogoffEndsTheSession()
        {
            string tran = PcService.Logon();
            Assert.Equal("A", PcService.Send("0199", tran).Single().header.type);
            foreach (string command in new[] { "0200", "0300", "0400", "0500" })
            {
                MESSAGE reply = PcService.Send(command, tran, "/tmp").Single();
                Assert.Equal("N", reply.header.type);
                Assert.Equal("00009098", reply.body[0].data);
            }
        }

        [Fact]
        public void UnknownRequestsGetTheUnknownError()
        {
            string tran = PcService.Logon();
            foreach (string command in new[] { "0900", "0150", "0499" })
            {
                MESSAGE reply = PcService.Send(command, tran).Single();
                Assert.Equal("N", reply.header.type);
                Assert.Equal("00009097", reply.body[0].data);
                Assert.Equal("Unkown Request.", reply.body[1].data);
            }
        }
    }
}
