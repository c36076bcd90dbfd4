// Stand-in for the MFP (a device): the client side of the PC's announcements and requests.
//   listen <port> <seconds>                         print each UDP datagram heard: "<from>\t<text>"
//   ask <address> <port> <name> [encoding] [seconds] send a host-name request (0x09 0x01 name)
//                                                   from <port> and print each reply
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace MfpStub
{
    static class Program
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
            }
            Console.Error.WriteLine("usage: MfpStub listen <port> <seconds> | ask <address> <port> <name> [encoding] [seconds]");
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
    }
}
