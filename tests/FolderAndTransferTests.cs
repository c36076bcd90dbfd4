/*
 * Exercises the PC service's folder and file-transfer commands as a logged-on client would. Each
 * command is sent with a transaction id from a fresh log on, and the test reads the reply header
 * type, A on success and N on failure. Each test gets its own folder, and paths are sent in
 * Windows form. Transfers open their own TCP connection so that Transfer can push or pull the file
 * bytes and return every reply. The network-drive test checks the connect and cancel calls that
 * are logged around a job.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Microsoft.Win32;
using peltazo.service.net;
using Xunit;

namespace Peltazo.Tests
{
    /// <summary>001: the folder jobs (02) and the file transfer jobs (03), after a log on.</summary>
    [Collection("pc")]
    public class FolderAndTransferTests
    {
        readonly PcService pc;
        readonly string dir = Env.NewDir("folders");
        /// <summary>
        /// xUnit builds the class afresh for every test, so each test logs on anew and sends with a
        /// transaction id of its own.
        /// </summary>
        readonly string tran = PcService.Logon();

        public FolderAndTransferTests(PcService pc)
        {
            this.pc = pc;
        }

        /// <summary>
        /// Joins with a backslash and turns slashes into backslashes, so Win("c/x.txt") gives
        /// dir\c\x.txt.
        /// </summary>
        string Win(string path)
        {
            return dir + "\\" + path.Replace('/', '\\');
        }

        MESSAGE One(string command, params string[] blocks)
        {
            return PcService.Send(command, tran, blocks);
        }

        [Fact]
        public void FolderJobsListCreateCopyMoveDeleteAndResolve()
        {
            Directory.CreateDirectory(Path.Combine(dir, "a"));
            File.WriteAllText(Path.Combine(dir, "a", "x.txt"), "hello");

            // The steps build on one another: b must exist before a file lands in it, and c must
            // hold x.txt before it is taken to b, so reordering them breaks the asserts below.
            Assert.Equal("A", One("0220", Win("b")).header.type);
            Assert.Equal("A", One("0240", Win("a"), Win("c")).header.type);
            Assert.Equal("A", One("0230", Win("c/x.txt"), Win("b/y.txt")).header.type);
            Assert.Equal("A", One("0210", Win("c")).header.type);

            MESSAGE list = One("0200", Win("b"));
            Assert.Equal("A", list.header.type);
            // A listing entry is type, size, timestamp and name separated by commas; y.txt holds
            // the 5 bytes of hello.
            Assert.Matches(@"^F,5,\d{4}/\d\d/\d\d \d\d:\d\d:\d\d,y\.txt$", list.body[0].data);
            Assert.Equal("hello", File.ReadAllText(Path.Combine(dir, "b", "y.txt")));
            Assert.False(Directory.Exists(Path.Combine(dir, "c")));
            // a is still listed with its 5-byte file, so the command that filled c left a in
            // place.
            Assert.Equal("F,5", One("0200", Win("a")).body[0].data.Substring(0, 3));

            // 0250 with Personal answers the special folder for the logged-on user, a profile path
            // under the service's data folder.
            Assert.Equal(pc.Data + "/profiles/mfpuser\\Documents", One("0250", "Personal").body[0].data);
        }

        [Fact]
        public void FolderJobsOnAMissingPathGiveTheWindowsError()
        {
            foreach (string command in new[] { "0200", "0210", "0230" })
            {
                MESSAGE reply = One(command, Win("missing"), Win("to"));
                Assert.Equal("N", reply.header.type);
                // The second block must be the Windows message for the code in the first block,
                // then CRLF, then the path, and this holds for every command tried.
                Assert.Equal(new System.ComponentModel.Win32Exception(int.Parse(reply.body[0].data)).Message + "\r\n" + Win("missing"), reply.body[1].data);
            }
            // The error code comes back zero-padded to eight digits.
            Assert.Equal("00000003", One("0200", Win("missing")).body[0].data);
        }

        [Fact]
        public void PutAndGetMoveExactlyTheFilesBytes()
        {
            // A seeded Random gives the same 70000 bytes on every run, so a failure can be
            // repeated.
            byte[] bytes = new byte[70000];
            new Random(1).NextBytes(bytes);
            File.WriteAllBytes(Path.Combine(dir, "src.bin"), bytes);
            using (TcpClient tcp = new TcpClient("127.0.0.1", PcService.Port))
            {
                MESSAGE[] replies = MfpStub.Program.Transfer(tcp, MfpStub.Program.Request("0300", tran, Win("dst.bin")), Path.Combine(dir, "src.bin"))
                    .Select(Message.Conversion).ToArray();
                // The first reply gives the data address as four IP parts and then the port's high
                // and low bytes; the second reports the byte count and the same job id.
                Assert.Matches(@"^127,0,0,1,\d+,\d+$", replies[0].body[0].data);
                Assert.Equal("70000", replies[1].body[0].data);
                Assert.Equal(replies[0].body[1].data, replies[1].body[1].data);
            }
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(dir, "dst.bin")));

            using (TcpClient tcp = new TcpClient("127.0.0.1", PcService.Port))
            {
                MESSAGE[] replies = MfpStub.Program.Transfer(tcp, MfpStub.Program.Request("0310", tran, Win("dst.bin")), Path.Combine(dir, "back.bin"))
                    .Select(Message.Conversion).ToArray();
                Assert.Equal("70000", replies[1].body[0].data);
            }
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(dir, "back.bin")));
        }

        [Fact]
        public void PutNewOfAnExistingFileFailsAndLeavesIt()
        {
            File.WriteAllText(Path.Combine(dir, "kept.txt"), "kept");
            File.WriteAllText(Path.Combine(dir, "other.txt"), "other");
            using (TcpClient tcp = new TcpClient("127.0.0.1", PcService.Port))
            {
                // Putting anew onto an existing file yields a single N reply, and the existing
                // file keeps its content.
                MESSAGE reply = Message.Conversion(MfpStub.Program.Transfer(tcp, MfpStub.Program.Request("0301", tran, Win("kept.txt")), Path.Combine(dir, "other.txt")).Single());
                Assert.Equal("N", reply.header.type);
                Assert.Equal("00000080", reply.body[0].data);
            }
            Assert.Equal("kept", File.ReadAllText(Path.Combine(dir, "kept.txt")));
            // Getting a file that does not exist is refused as well.
            Assert.Equal("N", One("0310", Win("missing.bin")).header.type);
        }

        [Fact]
        public void CancelEndsAWaitingTransferAndItsJob()
        {
            MESSAGE put = One("0300", Win("waiting.bin"));
            string[] address = put.body[0].data.Split(',');
            string job = put.body[1].data;

            MESSAGE cancel = One("0399", job);
            Assert.Equal("A", cancel.header.type);
            System.Threading.Thread.Sleep(500);
            // The port is the high byte times 256 plus the low byte, so ...,200,10 gives 51210;
            // after the cancel nothing listens there, and connecting throws.
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", int.Parse(address[4]) * 256 + int.Parse(address[5])));
            MESSAGE again = One("0399", job);
            Assert.Equal("N", again.header.type);
            // The first cancel removed the job, so a second cancel of the same id is refused with
            // code 9099.
            Assert.Equal("00009099", again.body[0].data);
        }

        [Fact]
        public void AFolderJobOnANetworkDriveConnectsItAroundTheJob()
        {
            // Registers a mapped drive Y with its remote path under one user's hive; listing
            // Y:\docs as the other user must connect the drive before the job and cancel it after.
            using (RegistryKey drive = Registry.Users.CreateSubKey(@"S-1-5-21-1000-2000-3000-1001\Network\Y"))
            {
                drive.SetValue("RemotePath", @"\\server\share");
                drive.SetValue("UserName", "");
            }
            // The log is cleared first so it holds only the calls made around this one job.
            File.Delete(Path.Combine(pc.Data, "mpr.log"));
            string other = PcService.Logon("other", "pw2");
            PcService.Send("0200", other, @"Y:\docs");
            Assert.Equal("add Y: \\\\server\\share\ncancel Y: \n", File.ReadAllText(Path.Combine(pc.Data, "mpr.log")));
        }
    }
}
