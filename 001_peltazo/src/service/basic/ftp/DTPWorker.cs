/*
 * Moves file data between an open data socket and a file handle through FtpIO in 8192-byte chunks,
 * and returns the number of bytes moved.
 */
using System;
using System.Net.Sockets;

using peltazo.service.common;
using peltazo.api.util;


namespace peltazo.service.basic.ftp
{
	/// <summary>
	/// DTPWorker の概要の説明です。
	/// </summary>
	public sealed class DTPWorker
	{
		public int Run(System.Net.Sockets.Socket handler, IntPtr hFile, int cmd, string transaction_id)
		{
			int readCount = 0;
			// Commands 0 and 1 upload from the socket into the file; every other value downloads
			// from the file to the socket.
			if (cmd.Equals(0) || cmd.Equals(1))
			{readCount = Put(handler, hFile);
			}else{readCount = Get(handler, hFile);};
			return readCount;
		}
		
		private int Put(Socket handler, IntPtr hFile)
		{
			Byte[] buff = new Byte[8192];
			int readCount = 0;
			int receiveCount =0;
			// Receive returns 0 only when the peer has shut down sending, so the upload ends when
			// the client closes its side.
			while ((receiveCount = handler.Receive(buff, 0, buff.Length, SocketFlags.None)) > 0) 
			{
				int writeCount = FtpIO.INSTANCE.Write(hFile, buff, receiveCount);
				readCount+=writeCount;
			}
			// The flush runs only if something was written.
			if(readCount > 0){ FtpIO.INSTANCE.Flush(hFile); }

			return readCount;
		}

		private int Get(Socket handler, IntPtr hFile)
		{
			Byte[] buff = new Byte[8192];
			int totalCount = 0;
			int receiveCount = 0;

			while((receiveCount = FtpIO.INSTANCE.Read(hFile, ref buff)) > 0)
			{
				handler.Send(buff, 0, receiveCount, SocketFlags.None);
				totalCount+=receiveCount;
			}
			return totalCount;
		}
	}
}
