/*
 * Accepts TCP connections on one IPv4 address and port on a background thread. Each socket is
 * wrapped in a Client, which starts its own receive loop, and registered in ClientControlTable.
 * Stop aborts the accept thread, closes the listening socket and shuts down every registered
 * client. When binding or listening fails, Start logs the error and closes the socket instead of
 * throwing.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;

using peltazo.service.common;
using peltazo.service.tables;
using peltazo.api.util;

namespace peltazo.service.net
{
	/// <summary>
	/// Listener の概要の説明です。
	/// </summary>
	public sealed class Listener
	{
		private Thread thread = null;
		private Socket listener = null;
		private string local_endpoint;

		public Listener(){}

		public void Start(string ip_address, int port, int backlog)
		{
			listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			try
			{
				listener.Bind(new IPEndPoint(IPAddress.Parse(ip_address), port));
				listener.Listen(backlog);
				local_endpoint = listener.LocalEndPoint.ToString();

				thread=new Thread(new ThreadStart(Accept));
				thread.IsBackground=true;
				thread.Start();


				Logger.Log(this.ToString(), "Successful to start TCP/IP service...\r\n    waiting at " + local_endpoint);
			}
			catch(SocketException e) { Logger.Log(this.ToString(), e.ErrorCode, e, true); listener.Close(); }
			catch(Exception e){Logger.Log(this.ToString(), e , true); listener.Close(); }            
		}
		public void Stop()
		{
			if (listener != null && thread != null)
			{
				try
				{
					thread.Abort();
					// Closing the listening socket also ends a pending Accept call.
					listener.Close();
					Stop(ClientControlTable.INSTANCE.GetEnumerator());
					Logger.Log(this.ToString(), local_endpoint + "  Shutdown in progress...\r\n");
				}
				catch (SocketException e) { Logger.Log(this.ToString(), e.ErrorCode, e, true); }
				catch (Exception e) { Logger.Log(this.ToString(), e, true); }            
			}
		}
		/// <summary>
		/// Each registered client is shut down; none is removed from the table here.
		/// </summary>
		private void Stop(System.Collections.IDictionaryEnumerator ide)
		{
			while (ide.MoveNext())
			{
				Client client = (Client)ide.Value; 
				client.Shutdown();
			}
		}

		private void Accept()
		{
			try
			{
				while (true) 
				{
					Socket handler = listener.Accept();
					Accept(handler);
				}
					
				}
			catch(Exception e) 
			{
				if(e.GetType().Equals(typeof(ThreadAbortException))) 
				{
					Logger.Log(this.ToString(), "Stopped TCP/IP service...at "+local_endpoint);
				}
				else if (e.GetType().Equals(typeof(SocketException))) 
				{ 
					Logger.Log(this.ToString(), ((SocketException)e).ErrorCode, e, true);
				}
				else 
				{ 
					Logger.Log(this.ToString(), e, true);
				}
				// Clearing both makes a later Stop do nothing once the accept loop has ended.
				thread = null;
				listener = null;
			}
		}

		private void Accept(Socket handler)
		{
			try
			{
				// Client's constructor already starts receiving, so the connection is live before
				// it is in the table.
				ClientControlTable.INSTANCE.Add(new Client(handler));
			}
			catch(Exception e)
			{
				if(e.GetType().Equals(typeof(SocketException))) 
				{
					Logger.Log(this.ToString(), ((SocketException)e).ErrorCode, e, true);
				}
				else 
				{
					Logger.Log(this.ToString(), e, true);
				}
				// If the Client could not be built, the socket is shut down and closed here, each
				// step ignoring its own failure.
				try { handler.Shutdown(SocketShutdown.Both); } catch {}
				try { handler.Close();} catch {}
			}
		}
	}
}
