// Stand-in for the MFP (a device): the client side of the PC's announcements and requests.
//   listen <port> <seconds>                         print each UDP datagram heard: "<from>\t<text>"
//   ask <address> <port> <name> [encoding] [seconds] send a host-name request (0x09 0x01 name)
//                                                   from <port> and print each reply
//   send <host> <port> <command><subcommand> <transaction id|-> [block ...]
//                                                   send one request of the PC service's protocol
//                                                   (the log-on's user and password encrypted) and
//                                                   print each reply until the PC closes or is quiet
//   put <host> <port> <transaction id> <path> <local file> [new]
//   get <host> <port> <transaction id> <path> <local file>
//                                                   a file transfer: the request, then the file's
//                                                   bytes over the data connection it answers with,
//                                                   and the reply with the count
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace MfpStub
{
    public static class Program
    {
        static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : "")
            {
                case "listen":
                    Receive(new UdpClient(int.Parse(args[1])), Encoding.UTF8, int.Parse(args[2]));
                    return 0;
                case "ask":
                    Encoding enc = Encoding.GetEncoding(args.Length > 4 ? args[4] : "UTF-8");
                    UdpClient udp = new UdpClient(int.Parse(args[2]));
                    udp.EnableBroadcast = true;
                    byte[] name = enc.GetBytes(args[3]);
                    byte[] req = new byte[name.Length + 2];
                    req[0] = 0x09;
                    req[1] = 0x01;
                    name.CopyTo(req, 2);
                    udp.Send(req, req.Length, new IPEndPoint(IPAddress.Parse(args[1]), int.Parse(args[2])));
                    Receive(udp, enc, args.Length > 5 ? int.Parse(args[5]) : 3);
                    return 0;
                case "send":
                    Send(args);
                    return 0;
                case "put":
                case "get":
                    using (TcpClient tcp = new TcpClient(args[1], int.Parse(args[2])))
                    {
                        string command = args[0] == "get" ? "0310" : args.Length > 6 ? "0301" : "0300";
                        foreach (string reply in Transfer(tcp, Request(command, args[3], args[4]), args[5]))
                        {
                            Print(reply);
                        }
                    }
                    return 0;
            }
            Console.Error.WriteLine("usage: MfpStub listen <port> <seconds> | ask <address> <port> <name> [encoding] [seconds]"
                + " | send <host> <port> <command><subcommand> <transaction id|-> [block ...]");
            return 2;
        }

        static void Receive(UdpClient udp, Encoding enc, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                udp.Client.ReceiveTimeout = Math.Max(1, (int)(end - DateTime.Now).TotalMilliseconds);
                try
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data = udp.Receive(ref from);
                    Console.WriteLine(from.Address + "\t" + enc.GetString(data));
                }
                catch (SocketException)
                {
                    break;
                }
            }
            udp.Close();
        }
    
        static void Send(string[] args)
        {
            string[] blocks = new string[args.Length - 5];
            Array.Copy(args, 5, blocks, 0, blocks.Length);
            using (TcpClient tcp = new TcpClient(args[1], int.Parse(args[2])))
            {
                foreach (string reply in Exchange(tcp, Request(args[3], args[4], blocks), 3000))
                {
                    Print(reply);
                }
            }
        }

        // The key and IV that the PC service decrypts the log-on fields with.
        public static string Encrypt(string text)
        {
            using (TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider())
            using (ICryptoTransform enc = des.CreateEncryptor(Encoding.ASCII.GetBytes("abcdefghijklmnopqrstuvwx"), Encoding.ASCII.GetBytes("12345678")))
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(enc.TransformFinalBlock(data, 0, data.Length));
            }
        }

        // Header: type, command, subcommand, 30-character transaction id ("-": zeros), block
        // count; then each block as an 8-digit length and its text. The log-on's user and password
        // are encrypted.
        public static string Request(string command, string tran, params string[] blocks)
        {
            StringBuilder msg = new StringBuilder("R" + command + (tran == "-" ? new string('0', 30) : tran) + blocks.Length.ToString("0000"));
            for (int i = 0; i < blocks.Length; i++)
            {
                string block = command == "0100" && i < 2 && blocks[i].Length > 0 ? Encrypt(blocks[i]) : blocks[i];
                msg.Append(block.Length.ToString("00000000") + block);
            }
            return msg.ToString();
        }

        // Sends the message with its EOT and returns each reply, at most count, until the PC
        // closes or is quiet for quietMs.
        public static List<string> Exchange(TcpClient tcp, string message, int quietMs, int count = int.MaxValue)
        {
            byte[] data = Encoding.UTF8.GetBytes(message + (char)4);
            tcp.GetStream().Write(data, 0, data.Length);
            return Read(tcp, quietMs, count);
        }

        static List<string> Read(TcpClient tcp, int quietMs, int count)
        {
            List<string> replies = new List<string>();
            tcp.ReceiveTimeout = quietMs;
            byte[] one = new byte[1];
            List<byte> reply = new List<byte>();
            try
            {
                while (replies.Count < count && tcp.GetStream().Read(one, 0, 1) > 0)
                {
                    if (one[0] == 4)
                    {
                        replies.Add(Encoding.UTF8.GetString(reply.ToArray()));
                        reply.Clear();
                    }
                    else
                    {
                        reply.Add(one[0]);
                    }
                }
            }
            catch (System.IO.IOException)
            {
            }
            return replies;
        }

        // A put (0300, 0301) sends the local file's bytes, a get (0310) receives into it, over the
        // data address "h1,h2,h3,h4,p1,p2" of the first reply; the second reply gives the count.
        public static List<string> Transfer(TcpClient tcp, string message, string file)
        {
            List<string> replies = Exchange(tcp, message, 5000, 1);
            if (replies[0][0] != 'A')
            {
                return replies;
            }
            string[] address = replies[0].Substring(47, int.Parse(replies[0].Substring(39, 8))).Split(',');
            using (TcpClient data = new TcpClient(string.Join(".", address, 0, 4), int.Parse(address[4]) * 256 + int.Parse(address[5])))
            {
                if (message.Substring(3, 2) == "10")
                {
                    using (System.IO.FileStream output = System.IO.File.Create(file))
                    {
                        data.GetStream().CopyTo(output);
                    }
                }
                else
                {
                    byte[] bytes = System.IO.File.ReadAllBytes(file);
                    data.GetStream().Write(bytes, 0, bytes.Length);
                    data.Client.Shutdown(SocketShutdown.Send);
                }
                replies.AddRange(Read(tcp, 10000, 1));
            }
            return replies;
        }

        // "type command subcommand transaction-id", then one line per block.
        static void Print(string reply)
        {
            if (reply.Length < 39)
            {
                Console.WriteLine("? " + reply);
                return;
            }
            Console.WriteLine(reply.Substring(0, 1) + " " + reply.Substring(1, 2) + " " + reply.Substring(3, 2) + " " + reply.Substring(5, 30));
            int offset = 39;
            for (int i = 0; i < int.Parse(reply.Substring(35, 4)); i++)
            {
                int length = int.Parse(reply.Substring(offset, 8));
                Console.WriteLine("  " + reply.Substring(offset + 8, length));
                offset += 8 + length;
            }
        }
    }
}
