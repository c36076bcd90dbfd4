using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace peltazo.tools.service.net
{
    /// <summary>
    /// Sends the announcement to given addresses instead of broadcasting it.
    /// </summary>
    public sealed class Notification
    {
        private static readonly Peltazo.Logging.Logger logger
            = Peltazo.Logging.LoggerFactory.getLogger(typeof(Notification));

        private int port;
        private string encoding;

        public Notification(int port, string encoding)
        {
            this.port = port;
            this.encoding = encoding;
        }

        /// <summary>
        /// Resolves a host name or address to its IPv4 addresses; returns "" or the message to show.
        /// </summary>
        public string GetIPAddress(string host, out IPAddress[] address)
        {
            List<IPAddress> list = new List<IPAddress>();
            address = list.ToArray();
            try
            {
                IPAddress ip;
                IPAddress[] all = IPAddress.TryParse(host, out ip) ? new IPAddress[] { ip } : Dns.GetHostAddresses(host);
                foreach (IPAddress a in all)
                {
                    if (a.AddressFamily == AddressFamily.InterNetwork)
                    {
                        list.Add(a);
                    }
                }
            }
            catch (Exception e)
            {
                logger.Warn("アドレス解決エラー:{} {}", host, e.Message);
            }
            if (list.Count == 0)
            {
                return "通知先のアドレスが見つかりません：" + host;
            }
            address = list.ToArray();
            return string.Empty;
        }

        /// <summary>
        /// Sends the announcement to each address on the configured port over UDP.
        /// </summary>
        public void StartSend(IPAddress[] address)
        {
            string info = Broadcast.CreateInformation();
            byte[] sendByte = Encoding.GetEncoding(encoding).GetBytes(info);
            foreach (IPAddress ip in address)
            {
                lock (ServiceManager.thisLock)
                {
                    using (UdpClient client = new UdpClient())
                    {
                        client.Send(sendByte, sendByte.Length, new IPEndPoint(ip, port));
                    }
                }
                logger.Info("Notification:{} {}", ip, port);
                MessageForm.WriteLine(DateTime.Now + " " + ip + ":" + port + " >> " + info);
            }
        }
    }
}
