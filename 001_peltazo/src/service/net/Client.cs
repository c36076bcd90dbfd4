/*
 * Serves one TCP connection. Incoming bytes are decoded as UTF-8 and appended to a Message until
 * the end-of-transmission character (char 4) arrives. The text is then parsed and dispatched to a
 * job by its two-digit command, and the job's reply is sent back with the same terminator before
 * the next receive starts. A zero-byte read or any error releases the socket and removes the
 * client from ClientControlTable.
 */
using System;
using System.Net.Sockets;

using peltazo.service.common;
using peltazo.service.tables;
using peltazo.service.basic;


namespace peltazo.service.net
{
	/// <summary>
	/// Client の概要の説明です。
	/// </summary>
	public sealed class Client 
	{
		const int BUFFER_SIZE = 1024;
		byte[] BUFFER = new byte[BUFFER_SIZE];

		bool IsSocketAvailable = true;

		Socket handler = null;
		string remote_endpoint;
		string eot;
		private string encoding;

		public Client(Socket handler)
		{
			this.eot = ((char)4).ToString();
			this.encoding = "utf-8";
			this.handler = handler;
			remote_endpoint = handler.RemoteEndPoint.ToString();
			Logger.Log(this.ToString(), "connected from " + remote_endpoint, true);
			
			// Receiving begins as soon as the object is built, with a fresh Message carrying the
			// partial text between callbacks.
			handler.BeginReceive(BUFFER,0,BUFFER_SIZE,SocketFlags.None,new AsyncCallback(Receive),new Message());
		}

		public void Shutdown()
		{
			Release(handler);
		}



		public void Send(string p)
		{
			Send(handler, p);
		}
		private void Send(Socket handler,string p)
		{
			Logger.Log(this.ToString(), ">> "+p, false);
			byte[] msg = System.Text.Encoding.GetEncoding(encoding).GetBytes(p+eot);
			handler.Send(msg,0,msg.Length,SocketFlags.None);
		}


		private string ParseIP(string _endpoint)
		{
			string[] ary = _endpoint.Split(':');
			// Keeps the part before the first colon: "host:5000" gives "host".
			return ary[0];
		}


		private void Release(Socket handler)
		{
			IsSocketAvailable = false;
			try
			{
				handler.Shutdown(SocketShutdown.Both);
			}
			catch{}
			finally
			{
				handler.Close();
			}
			return;
		}


		private void Receive(IAsyncResult ar)
		{
			try
			{
				Message msg = (Message)ar.AsyncState;

				// After Release, a pending callback does nothing, so EndReceive is not called on a
				// closed socket.
				if(IsSocketAvailable)
				{
					int receiveCount = handler.EndReceive(ar);
					if(receiveCount>0)
					{
						msg.APPEND = System.Text.Encoding.GetEncoding(encoding).GetString(BUFFER,0,receiveCount);
						if(msg.IsEot(eot))
						{
							Logger.Log(this.ToString(), msg.CONTENTS, false);
							// The job runs on this callback thread and the next receive is armed
							// only afterwards, so requests on one connection are handled one at a
							// time; a synchronous linkage request holds the connection until its
							// job completes.
							Send(handler, msg.Convert(Executor(msg)));
							msg.Clear();
						}
						handler.BeginReceive(BUFFER,0,BUFFER_SIZE,SocketFlags.None,new AsyncCallback(Receive),msg);
					}
					else
					{
						Logger.Log(this.ToString(), "disconnected from " + remote_endpoint, true);
						Release(handler);
						ClientControlTable.INSTANCE.RemoveAt(this);
					}
				}
			}
			catch(Exception e)
			{
				if(e.GetType().Equals(typeof(SocketException)))
				{
					Logger.Log(this.ToString(), ((SocketException)e).ErrorCode, e ,true);
				}
				else
				{
					Logger.Log(this.ToString(), e, true);					
				}
				Release(handler);
				ClientControlTable.INSTANCE.RemoveAt(this);
			}
		}
        
		private MESSAGE Executor(Message message)
		{
			MESSAGE msg = message.Convert(message.CONTENTS);

			// Unknown commands fall to Default; Ftp is given the local address and Linkage the
			// peer's.
			Job job = new Default(msg);
			switch (msg.header.command)
			{
				case "01":
					job = new Authentication(msg, remote_endpoint);
					break;
				case "02":
					job = new Directory(msg);
					break;
				case "03":
					job = new Ftp(msg, this, ParseIP(handler.LocalEndPoint.ToString()));
					break;
				case "04":
					job = new peltazo.service.basic.Environment(msg);
					break;
				case "05":
					job = new Linkage(msg, this, ParseIP(remote_endpoint));
					break;
			}

			job.Run();
			return job.Result();
		}
	}
}
