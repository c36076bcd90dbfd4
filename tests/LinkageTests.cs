/*
 * Tests the PC service's information and linkage commands against a prepared data folder. The
 * constructor seeds two printers, their ports and the registry address of the TCP/IP port, and
 * deletes the logs that linked scripts write, so each test starts with no records. Commands go
 * through PcService.Send with the log-on transaction id. Recorded polls a log for the lines a
 * launched script appends, because a launch can finish after its reply. Queue sends an
 * asynchronous request by hand on its own connection, returns the first reply, and leaves the
 * connection open for the rest.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using peltazo.service.net;
using Xunit;

namespace Peltazo.Tests
{
    /// <summary>001: the PC information jobs (04) and the linkage jobs (05), after a log on.</summary>
    [Collection("pc")]
    public class LinkageTests
    {
        readonly PcService pc;
        readonly string tran = PcService.Logon();

        public LinkageTests(PcService pc)
        {
            this.pc = pc;
            // Each line is name, port and driver separated by tabs; MFP1 sits on the TCP/IP port
            // whose IPADDRESS is set below, which is how the printer lookups find it.
            File.WriteAllText(Path.Combine(pc.Data, "printers"), "MFP1\tip_127.0.0.1\tPCL6\nLocal\tlpt1:\tPCL6\n");
            File.WriteAllText(Path.Combine(pc.Data, "ports"), "ip_127.0.0.1\tTCPMON.DLL\tStandard TCP/IP Port\t9\nlpt1:\tlocalmon\tLocal Port\t3\n");
            using (RegistryKey port = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Monitors\Standard TCP/IP Port\Ports\ip_127.0.0.1"))
            {
                port.SetValue("IPADDRESS", "127.0.0.1");
            }
            File.Delete(Path.Combine(pc.Data, "rec.log"));
            File.Delete(Path.Combine(pc.Data, "printed.log"));
        }

        MESSAGE One(string command, params string[] blocks)
        {
            return PcService.Send(command, tran, blocks);
        }

        string Recorded(string log = "rec.log", int lines = 1)
        {
            string path = Path.Combine(pc.Data, log);
            // Waits at most 100 rounds of 100 ms, ten seconds, for the file to hold at least the
            // wanted number of lines, then returns whatever is there, or an empty string if it
            // never appeared.
            for (int i = 0; i < 100 && (!File.Exists(path) || File.ReadAllLines(path).Length < lines); i++)
            {
                Thread.Sleep(100);
            }
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        [Fact]
        public void PcInformationListsLinksPrintersAndProcesses()
        {
            // The order of links is not fixed, so the entries, each a key and a display name, are
            // sorted ordinally before comparing.
            Assert.Equal(new[] { "bad,bad app", "desk,desk app", "open,open app", "print,print app", "rec,rec app" },
                One("0400").body[0].data.Split('\t').OrderBy(l => l, StringComparer.Ordinal));
            Assert.Equal("\"%1\",app,False,rec app," + pc.Data + "/rec.sh,False,", One("0401", "rec").body[0].data);
            Assert.Equal("127.0.0.1,MFP1", One("0410").body[0].data);
            string self = System.Diagnostics.Process.GetCurrentProcess().Id + ",";
            string[] processes = One("0420").body[0].data.Split('\t');
            // Each process entry has the id in its second field and ends with the user and machine
            // name, and the test's own process must be among them.
            Assert.Contains(processes, p => p.Split(',')[1] + "," == self && p.EndsWith("," + Environment.UserName + "," + Environment.MachineName));
        }

        [Fact]
        public void SynchronousLaunchesAnswerTheExitCodeOrTheProcessId()
        {
            // rec's script exits with 7, which a synchronous 0510 returns, and the argument with a
            // space arrives as one piece.
            Assert.Equal("7", One("0510", "rec", "/tmp/a b.txt").body[0].data);
            Assert.Equal("/tmp/a b.txt", Recorded().Trim());

            // A folder as Windows writes it: its last backslash stays in the one argument.
            File.Delete(Path.Combine(pc.Data, "rec.log"));
            Assert.Equal("7", One("0510", "rec", @"C:\scans\").body[0].data);
            // desk gets the same folder, so both records must keep the trailing backslash.
            One("0510", "desk", @"C:\scans\");
            Assert.Equal("C:\\scans\\\nC:\\scans\\", Recorded(lines: 2).Trim());

            File.Delete(Path.Combine(pc.Data, "rec.log"));
            Assert.Equal("7", One("0510", "open", "/tmp/c.txt").body[0].data);
            Assert.Equal("/tmp/c.txt", Recorded().Trim());

            File.Delete(Path.Combine(pc.Data, "rec.log"));
            File.Delete(Path.Combine(pc.Data, "mpr.log"));
            // desk answers a process id instead of an exit code, and its launch logs the adddacl
            // and then the removedacl call for winsta0 default.
            int pid = int.Parse(One("0510", "desk", "/tmp/d.txt").body[0].data);
            Assert.Equal("/tmp/d.txt", Recorded().Trim());
            Assert.True(pid > 1);
            Assert.Contains("adddacl winsta0 default\nremovedacl winsta0 default", Recorded("mpr.log"));

            File.Delete(Path.Combine(pc.Data, "rec.log"));
            int dispatched = int.Parse(One("0540", "rec", "/tmp/e.txt").body[0].data);
            Assert.Equal("/tmp/e.txt", Recorded().Trim());
            // The 0540 launch starts a new process, so its id differs from desk's.
            Assert.NotEqual(pid, dispatched);
        }

        [Fact]
        public void ExclusiveLaunchesRunInTurn()
        {
            Assert.Equal("7", One("0520", "rec", "/tmp/slow1.txt").body[0].data);
            Assert.Equal("/tmp/slow1.txt", Recorded().Trim());

            File.Delete(Path.Combine(pc.Data, "rec.log"));
            // 0530 yields two replies on one connection: an 18-digit job id first, then the exit
            // code once the job ends.
            MESSAGE[] replies = PcService.Send(2, "0530", tran, "rec", "/tmp/slow2.txt").ToArray();
            Assert.Equal(2, replies.Length);
            Assert.Matches(@"^\d{18}$", replies[0].body[0].data);
            Assert.Equal("7", replies[1].body[0].data);
            Assert.Equal("/tmp/slow2.txt", Recorded().Trim());

            // Two at once: each waits for its own job and answers its exit code.
            File.Delete(Path.Combine(pc.Data, "rec.log"));
            var first = System.Threading.Tasks.Task.Run(() => One("0520", "rec", "/tmp/slow3.txt"));
            Thread.Sleep(300);
            // The second request starts 300 ms after the first, and the record order slow3 then
            // slow4 shows that the jobs ran in turn, not together.
            Assert.Equal("7", One("0520", "rec", "/tmp/slow4.txt").body[0].data);
            Assert.Equal("7", first.Result.body[0].data);
            Assert.Equal("/tmp/slow3.txt\n/tmp/slow4.txt", Recorded(lines: 2).Trim());
        }

        /// <summary>Queues an asynchronous launch on its own connection; its job id.</summary>
        string Queue(TcpClient tcp, string file)
        {
            // The request ends with byte 4, and the reply is read byte by byte up to the next 4,
            // which closes one message.
            byte[] request = Encoding.UTF8.GetBytes(MfpStub.Program.Request("0530", tran, "rec", file) + (char)4);
            tcp.GetStream().Write(request, 0, request.Length);
            StringBuilder first = new StringBuilder();
            int b;
            while ((b = tcp.GetStream().ReadByte()) != 4)
            {
                first.Append((char)b);
            }
            return Message.Conversion(first.ToString()).body[0].data;
        }

        [Fact]
        public void CancelKeepsAQueuedJobFromRunning()
        {
            using (TcpClient tcp = new TcpClient("127.0.0.1", PcService.Port))
            {
                // Cancelled before it runs, so its script never writes rec.log.
                Assert.Equal("A", One("0599", Queue(tcp, "/tmp/cancelled.txt")).header.type);
            }
            Thread.Sleep(2000);
            Assert.False(File.Exists(Path.Combine(pc.Data, "rec.log")));

            // While another job runs, the cancel still takes the queued one.
            using (TcpClient running = new TcpClient("127.0.0.1", PcService.Port))
            using (TcpClient queued = new TcpClient("127.0.0.1", PcService.Port))
            {
                Queue(running, "/tmp/slow5.txt");
                // The pause lets slow5 start first, so the second job is still waiting behind it
                // when it is cancelled, and only slow5 is recorded.
                Thread.Sleep(1000);
                Assert.Equal("A", One("0599", Queue(queued, "/tmp/cancelled.txt")).header.type);
                Thread.Sleep(4000);
            }
            Assert.Equal("/tmp/slow5.txt", Recorded().Trim());
        }

        [Fact]
        public void PullPrintStartsThePrintLinkForThePrinterOfTheMfpsAddress()
        {
            MESSAGE[] replies = PcService.Send(2, "0500", tran, "/tmp/doc.pdf", "copy=2,paper=a3").ToArray();
            Assert.Equal(2, replies.Length);
            Assert.Matches(@"^\d{18}$", replies[0].body[0].data);
            Assert.Equal("A", replies[1].header.type);
            // The print link gets the file, the printer matched by address, the user part and the
            // options as given.
            Assert.Equal("/tmp/doc.pdf MFP1 u=mfpuser,d=. copy=2,paper=a3", Recorded("printed.log").Trim());
        }

        [Fact]
        public void LinkageErrors()
        {
            MESSAGE unknown = One("0510", "nosuch", "/tmp/a.txt");
            Assert.Equal("N", unknown.header.type);
            // A link key that is not registered is refused with code 9099.
            Assert.Equal("00009099", unknown.body[0].data);

            MESSAGE missing = One("0510", "bad", "/tmp/a.txt");
            Assert.Equal("N", missing.header.type);
            Assert.Equal("00000002", missing.body[0].data);
            // The bad link points at a script that does not exist, so the reply carries code 2 and
            // a message ending in that path.
            Assert.EndsWith("\r\n" + pc.Data + "/missing.sh", missing.body[1].data);

            // With MFP1 gone, no printer matches the address, and the error names it.
            File.WriteAllText(Path.Combine(pc.Data, "printers"), "Local\tlpt1:\tPCL6\n");
            MESSAGE noPrinter = One("0500", "/tmp/doc.pdf");
            Assert.Equal("N", noPrinter.header.type);
            Assert.Contains("127.0.0.1", noPrinter.body[1].data);
        }
    }
}
