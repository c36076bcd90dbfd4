// Stand-in for the MFP (a device): the client side of the PC's announcements and requests.
//   listen <port> <seconds>                         print each UDP datagram heard: "<from>\t<text>"
//   ask <address> <port> <name> [encoding] [seconds] send a host-name request (0x09 0x01 name)
//                                                   from <port> and print each reply
//   send <host> <port> <command><subcommand> <transaction id|-> [block ...]
//                                                   send one request of the PC service's protocol
//                                                   (the log-on's user and password encrypted) and
//                                                   print each reply until the PC closes or is quiet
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

        // Sends the message with its EOT and returns each reply until the PC closes or is quiet
        // for quietMs.
        public static List<string> Exchange(TcpClient tcp, string message, int quietMs)
        {
            List<string> replies = new List<string>();
            NetworkStream stream = tcp.GetStream();
            byte[] data = Encoding.UTF8.GetBytes(message + (char)4);
            stream.Write(data, 0, data.Length);
            tcp.ReceiveTimeout = quietMs;
            StringBuilder reply = new StringBuilder();
            byte[] buffer = new byte[4096];
            try
            {
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    reply.Append(Encoding.UTF8.GetString(buffer, 0, n));
                    int eot;
                    while ((eot = reply.ToString().IndexOf((char)4)) >= 0)
                    {
                        replies.Add(reply.ToString(0, eot));
                        reply.Remove(0, eot + 1);
                    }
                }
            }
            catch (System.IO.IOException)
            {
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
