/*
 * Waits on a UDP port for request datagrams from a background thread. When a request names this
 * machine, it answers the sender at the same port with the text from Broadcast.CreateInformation.
 * On a socket error the receive loop closes its client and retries after a doubling delay; any
 * other exception ends the loop. StartThread must come before StopThread, which aborts the thread
 * and closes the client to end a blocked receive.
 */
using System;
using System.Text;
using Peltazo.Logging;
using System.Threading;
using System.Net.Sockets;
using System.Net;

namespace peltazo.tools.service.net
{
	/// <summary>
	/// <para>Class Name   : UpdateRequestListener </para>
	/// </summary>
	public class UpdateRequestListener
	{
		
		//ロガーのインスタンス取得
		private static readonly Logger logger = LoggerFactory.getLogger(typeof(UpdateRequestListener));
		/// <summary>
		/// ポート番号
		/// </summary>
		private int port;
		/// <summary>
		/// 文字コード
		/// </summary>
		private Encoding encoding;
		/// <summary>
		/// UDP受信用クライアント
		/// </summary>
		private UdpClient client;
		/// <summary>
		/// 応答処理用スレッド
		/// </summary>
		private Thread thread;

		/// <summary>
		/// 受信メッセージ：リーダーバイト
		/// </summary>
		private byte MSG_LEADER { get { return 0x09; } }
		/// <summary>
		/// 受信メッセージ：接続
		/// </summary>
		private byte MSG_RENEW { get { return 0x01; } }
        /// <summary>
        /// グループ名
        /// </summary>
        private string MyWorkGroup
        {
            get
            {
                return Broadcast.GetAnnounceWorkGroupName();
            }
        }
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="setPort">ポート番号</param>
		/// <param name="setEncoding">文字コード</param>
		public UpdateRequestListener(int setPort, string setEncoding)
		{
			try
			{
				this.port = setPort;
				// If the encoding name is unknown, the error is only logged and encoding stays
				// null. ReplyJudgment then returns false for every datagram, so the listener runs
				// but never replies.
				this.encoding = Encoding.GetEncoding(setEncoding);
			}
			catch(Exception e)
			{
				logger.Error(e);
			}
		}
		/// <summary>
		/// スレッド開始
		/// </summary>
		public void StartThread()
		{
			try
			{
				// With port zero or below, thread stays null and StopThread does nothing.
				if ( port > 0 )
				{
					this.thread = new Thread(new ThreadStart(this.StartListener));
					// A background thread does not keep the process alive at exit.
					this.thread.IsBackground = true;
					this.thread.Start();
				}
				else
				{
					logger.Warn("応答通知停止(ポート)");
				}
			}
			catch(Exception e)
			{   
				logger.Error(e);
			}
		}
		/// <summary>
		/// スレッド停止
		/// </summary>
		public void StopThread()
		{
			try
			{
				if ( this.thread != null )
				{
					this.thread.Abort();
					// Ends a Receive that still waits for a request.
					if ( this.client != null )
					{
						this.client.Close();
					}
				}
			}
			catch(Exception e)
			{   
				logger.Error(e);
			}
		}
		#region Thread
		/// <summary>
		/// 受信処理スレッド
		/// </summary>
		private void StartListener()
		{
			// 再起動用インターバル
			int interval = 1;
			// Only StartThread assigns thread, and never to null, so the loop ends only through
			// the break in the general catch.
			while (thread != null)
			{
				try
				{
					// 受信用クライアント生成
					if (client == null)
					{
						// Created lazily, so a client closed after a socket error is reopened on
						// the next pass.
						client = new UdpClient(port);
					}
					// Receive overwrites this placeholder endpoint with the sender's address and
					// port.
					IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, 0);
					byte[] recvByte = client.Receive(ref endPoint);
					// リスナーが正常動作したらインターバルをリセットしておく
					interval = 1;
					if (ReplyJudgment(recvByte))
					{
						// The reply goes to the sender's address but at this listener's own port,
						// not the sender's source port.
						HostNameNotification(endPoint.Address);
					}
				}
				catch (SocketException e)
				{
					logger.Warn("Listener Error:{}", e);
					// 受信クライアントを閉じておく
					if (client != null)
					{
						try
						{
							client.Close();
						}
						catch (Exception e2)
						{
							logger.Warn("Client Close Error:{}", e2);
						}
						client = null;
					}
					// リスナーが異常終了した場合はインターバルを挿入
					int sleep = interval * 1000;
					// The delay in milliseconds runs 1, 2, 4 and on up to 2097152 seconds. After
					// that, interval becomes 4194304, which exceeds Int32.MaxValue/1000 (2147483),
					// so it resets to 1 before interval*1000 could overflow.
					Thread.Sleep(sleep);
					// 次回のインターバルを2倍にしておく
					interval *= 2;
					// overflowしないように調整
					if (Int32.MaxValue / 1000 < interval)
					{
						interval = 1;
					}
				}
				catch (Exception e)
				{
					// The ThreadAbortException raised by StopThread ends the loop without a log
					// entry.
					if (!(e is ThreadAbortException))
					{
						logger.Warn("Unexpected exception:{}", e);
					}
					// 強制終了
					break;
				}
			}
		}
		#endregion
		/// <summary>
		/// ホスト名確認要求判定
		/// </summary>
		/// <param name="recvByte"></param>
		/// <returns>true：確認要求、false：空振り</returns>
		private bool ReplyJudgment(byte[] recvByte)
		{
			try
			{
				// At least three bytes are required: the leader, the command and a non-empty name.
				// For example, 0x09 0x01 followed by "PC01" is a request if the machine name is
				// "pc01", because the comparison ignores case.
				if (2 >= recvByte.Length)
				{
					return false;
				}
				if (recvByte[0] != this.MSG_LEADER)
				{
				    return false;
				}
				if (recvByte[1] != this.MSG_RENEW)
				{
					return false;
				}
				string name = encoding.GetString(recvByte, 2, recvByte.Length - 2);
				return string.Equals(name, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				// Any decoding failure, including a null encoding, counts as not a request.
				return false;
			}
		}
		/// <summary>
		/// IP通知処理
		/// </summary>
		/// <param name="ip">送信先IPアドレス</param>
		public void HostNameNotification(IPAddress ip)
		{
			try
			{
				lock (ServiceManager.thisLock)
				{
					// A separate client is used for each reply and disposed afterwards, leaving
					// the receiving client untouched.
					using (UdpClient client = new UdpClient())
					{
						byte[] sendByte = GetSendMsg();
						IPEndPoint replyEndPoint = new IPEndPoint(ip, port);
						client.Send(sendByte, sendByte.Length, replyEndPoint);
						logger.Info("Notification:{} {}", replyEndPoint.Address, replyEndPoint.Port);
					}
				}
			}
			catch (Exception e)
			{
				logger.Warn("Send Error:{}", e);
			}
		}
		/// <summary>
		/// 送信バイト配列生成
		/// </summary>
		/// <returns></returns>
		private byte[] GetSendMsg()
		{
			// The reply payload is the broadcast information string, encoded with the configured
			// encoding.
			return encoding.GetBytes(peltazo.tools.service.net.Broadcast.CreateInformation());
		}
	}
}
