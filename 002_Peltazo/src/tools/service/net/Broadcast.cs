/*
 * Announces this computer on the local network by sending a UDP broadcast to 255.255.255.255. Its
 * text is the workgroup name, a tab and the machine name. Start with an interval launches a
 * background thread that repeats the send until Stop aborts it, while the shorter Start sends once
 * on the caller's thread. Each send opens one socket per non-loopback IPv4 address of the host,
 * bound to that address, while holding ServiceManager.thisLock.
 */
using System;

namespace peltazo.tools.service.net
{
    public sealed class Broadcast
    {
        private const string broadcast_ip = "255.255.255.255";

        private static readonly Peltazo.Logging.Logger logger
            = Peltazo.Logging.LoggerFactory.getLogger(typeof(Broadcast));

        System.Threading.Thread thread;
        int broadcast_port;
        int interval;
        string encoding;

        public void Start( int broadcast_port, string encoding)
        {
            // Sends once right away. Errors from the host lookup propagate to the caller, while
            // failures for individual addresses are only logged.
            Sender( broadcast_ip, broadcast_port, encoding);
        }

        public void Start( int broadcast_port, string encoding, int interval)
        {
            this.interval           = interval;
            this.broadcast_port     = broadcast_port;
            this.encoding           = encoding;

            // A zero or negative port or interval starts no thread and only logs a warning.
            if( this.broadcast_port > 0 && this.interval > 0)
            {
                thread = new System.Threading.Thread(
                    new System.Threading.ThreadStart( Threader));

                // Background, so the thread does not keep the process alive once the foreground
                // threads end.
                thread.IsBackground = true;
                thread.Start();
            } else {
                logger.Warn("非通知状態のため自動通知は行われていません");
            }
        }

        public void Stop()
        {
            if( thread != null)
            {
                // Abort raises ThreadAbortException inside Threader, whose outer catch logs the
                // stop.
                thread.Abort();
                thread = null;
            }
        }

        private void Threader()
        {
            try
            {
                logger.Info("自動通知を開始します。");

                while( true)
                {
                    try
                    {
                        Sender( broadcast_ip, broadcast_port, encoding);
                    }
                    catch( System.Net.Sockets.SocketException e)
                    {   // A failed host lookup skips this send only.
                        logger.Error( e);
                    }
                    // The interval is in seconds: 600 gives a 600000 ms sleep. The product is
                    // computed in int arithmetic, so intervals above 2147483 overflow.
                    System.Threading.Thread.Sleep(1000 * interval);
                }
            }
            catch( Exception e)
            {   //停止
                // ThreadAbortException is raised again at the end of this catch, so the thread
                // ends in either case. Other exceptions are logged and also end the loop.
                if( e.GetType().Equals(typeof(System.Threading.ThreadAbortException)))
                {
                    logger.Info("自動通知を停止しました。");
                } else {
                    logger.Error( e);
                }
            }

        }

        private void Sender( string broadcast_ip, int broadcast_port, string encoding)
        {
            System.Net.IPHostEntry hostinfo = System.Net.Dns.GetHostEntry(
                System.Net.Dns.GetHostName());

            // Stays true unless at least one address completes its send, so a host with no usable
            // IPv4 address also gets the warning below.
            bool sendFlag = true;

            foreach( System.Net.IPAddress ip in hostinfo.AddressList)
            {
                if(    !System.Net.IPAddress.IsLoopback(ip) 
                    && ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    System.Net.Sockets.Socket IPHandler = null;
                    try
                    {
                        // Holds the shared ServiceManager lock for the whole create and send
                        // sequence.
                        lock( ServiceManager.thisLock)
                        {
                            IPHandler =                
                                new System.Net.Sockets.Socket(
                                        System.Net.Sockets.AddressFamily.InterNetwork, 
                                        System.Net.Sockets.SocketType.Dgram, 
                                        System.Net.Sockets.ProtocolType.Udp);

                            // Port 0 lets the system choose a free port on that address, and the
                            // datagram then carries this address as its source.
                            IPHandler.Bind(
                                new System.Net.IPEndPoint(ip, 0)
                                );
                            IPHandler.SetSocketOption(
                                System.Net.Sockets.SocketOptionLevel.Socket,
                                System.Net.Sockets.SocketOptionName.Broadcast,
                                1);

                            Sender( IPHandler, broadcast_ip, broadcast_port, encoding);
                        }
                        sendFlag = false;
                    }
                    catch( Exception e)
                    {   //送信エラー
                        // Only the exception type is logged, and the loop goes on with the next
                        // address.
                        logger.Warn("送信エラー（ネットワーク障害）:{}", 
                            e.GetType());
                    }
                    finally
                    {
                        // Closed whether or not Bind or SendTo threw.
                        if( IPHandler != null) IPHandler.Close();
                    }
                }
            }

            if( sendFlag)
            {
                logger.Warn("送信エラー（ネットワーク障害）");
            }
        }


        private void Sender( 
              System.Net.Sockets.Socket handler
            , string broadcast_ip
            , int broadcast_port
            , string encoding)
        {
            System.Net.IPAddress IP_Broadcast =
                System.Net.IPAddress.Parse( broadcast_ip);

            System.Net.IPEndPoint IP_EP_Broadcast =
                new System.Net.IPEndPoint(
                    IP_Broadcast, 
                    broadcast_port);

            // An unknown encoding name throws here, and the caller logs it as a send error for
            // this address.
            byte[] rspBytes = System.Text.Encoding.GetEncoding(encoding).GetBytes(
                CreateInformation());
                
            handler.SendTo(rspBytes, IP_EP_Broadcast);
            // CreateInformation runs again for this log line, so the workgroup is queried a second
            // time.
            logger.Debug("{} {}>> {}", new object[] {
                DateTime.Now,
                handler.LocalEndPoint,
                CreateInformation() });
        }


        /// <summary>
        /// 通知用に ワークグループ名とコンピュータ名を返却
        /// </summary>
        public static string CreateInformation()
        {   //クライアント向け情報の作成
            // A workgroup WG on machine PC1 gives "WG", a tab character, then "PC1".
            return GetAnnounceWorkGroupName() + "\t" + System.Environment.MachineName; 
        }

        /// <summary>
        /// ワークグループ名を返却
        /// </summary>
        public static string GetAnnounceWorkGroupName()
        {
            String work = service.util.win32api.GetWorkGroup();

            // Null means the workgroup query failed, and a fixed fallback text is announced
            // instead.
            if(work == null)
            {
                return "*ﾜｰｸｸﾞﾙｰﾌﾟ不明";
            }

            return work;
        }

    }
}
