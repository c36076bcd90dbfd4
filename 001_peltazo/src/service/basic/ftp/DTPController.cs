/*
 * Runs one data transfer for a session. The constructor fixes the command and the path from the
 * request. Assert checks that the file can be opened under the session user's identity with that
 * user's network drives mounted. Run opens a listener on a port the system picks and replies at
 * once with its address and the job ID. A background thread then accepts one data connection,
 * passes it and the opened file to DTPWorker, and sends the final reply over the control client.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Net;
using System.Threading;

using peltazo.service.net;
using peltazo.service.common;
using peltazo.service.tables;

using peltazo.api.exceptions;
using peltazo.api.util;
using peltazo.api.cipher;

namespace peltazo.service.basic.ftp
{
    public class DTPController : Job
    {
        #region MEMBERS

        private MESSAGE msg = new MESSAGE();

        private Client client;
        private string local_ip;
        private Socket listener;
        private Thread thread;
        private int cmd;
        private string path;

        private string job_id;

        #endregion
        
        #region CONSTRUCTOR

        /// <summary>
        /// Takes a new job ID and parses the subcommand as a decimal number, so "00", "01" and "10"
        /// give 0, 1 and 10. Body block 0 must hold the file path, or the constructor throws.
        /// </summary>
        public DTPController(MESSAGE msg, Client client, string local_ip)
        {
            this.msg = msg;
            this.client = client;
            this.local_ip = local_ip;
            this.job_id = ServiceManager.CreateJobID();            

            this.cmd = int.Parse(msg.header.subcommand);
            this.path = msg.body[0].data;
        }

        #endregion        

        #region BASIC METHODS

        public override string JOB_ID
        {
            get { return job_id; }
        }

        /// <summary>
        /// Opens the file and closes it at once, only to prove access; any failure propagates to
        /// the caller. The handle, the mount and the impersonation are undone in reverse order on
        /// every path.
        /// </summary>
        public void Assert()
        {
            SESSION session = (SESSION)SessionControlTable.INSTANCE.GetAt(msg.header.tran_id);

            IntPtr accessToken = IntPtr.Zero;
            try
            {
                accessToken = Identity.INSTANCE.ImpersonateOn(session.user_id, session.password, session.domain);

                NetworkDrive.INSTANCE.mount(path, session.networkDrives);
                IntPtr handle = IntPtr.Zero;
                try
                {
                    handle = openFile();
                }
                finally
                {
                    if (handle != IntPtr.Zero)
                    {
                        FtpIO.INSTANCE.CloseFile(handle);
                    }
                    NetworkDrive.INSTANCE.unmount(path, session.networkDrives);
                }
            }
            finally
            {
                if (accessToken != IntPtr.Zero)
                {
                    Identity.INSTANCE.ImpersonateOff(accessToken);
                }
            }
        }

        /// <summary>
        /// Command 0 requests access value 0x02, command 1 value 0x01, and every other command 0.
        /// </summary>
        protected IntPtr openFile()
        {
            uint desired = 0;
            if (this.cmd == 0x00)
            {
                desired = 0x02;
            }
            else if (this.cmd == 0x01)
            {
                desired = 0x01;
            }
            else
            {
                desired = 0;
            }

            return FtpIO.INSTANCE.CreateFile(path, desired);
        }

        /// <summary>
        /// On success the reply holds the listener address in block 0 and the job ID in block 1;
        /// the transfer itself has not begun yet. A SocketException keeps its own error code.
        /// </summary>
        public override void Run()
        {
            MESSAGE _msg = msg;
            
            try
            {
                _msg.header.type = "A";
                _msg.header.block_count = 2;

                BODY[] body = new BODY[_msg.header.block_count];
                body[0].data = Start();
                body[0].length = body[0].data.Length;
                body[1].data = this.job_id;
                body[1].length = body[1].data.Length;
                _msg.body = body;
            }
            catch (SocketException ex)
            {
                _msg = Error(_msg.header, ex.ErrorCode, ex.Message);
            }
            catch (Exception ex)
            {
                _msg = Error(_msg.header, this.ABORT_CODE, ex.Message);
            }
            finally
            {
                msg = _msg;
            }
        }

        /// <summary>
        /// Client is cleared first so that Dispose, on the accept thread, sends no final reply.
        /// When Start never ran there is nothing to stop, but the request still comes back marked
        /// "A".
        /// </summary>
        public override MESSAGE Cancel(MESSAGE msg)
        {
            this.client = null;
            
            MESSAGE result = msg;

            try
            {
                if(this.thread != null)
                {
                    this.thread.Abort();
                    // Ends an Accept that still waits for the data connection.
                    this.listener.Close();
                }
                result.header.type = "A";
            }
            catch(Exception ex)
            {
                result = Error(result.header, ABORT_CODE, ex.Message);
            }

            return result;
        }

        public override MESSAGE Result()
        {
            return msg;
        }

        #endregion
        
        #region APPEND METHODS

        /// <summary>
        /// Binding to port 0 lets the system choose a free port on the local address. A backlog of
        /// 0 fits the single connection Accept takes, and the background flag keeps the thread from
        /// holding the process open.
        /// </summary>
        private string Start()
        {
            IPAddress ipaddress = IPAddress.Parse(this.local_ip);
            IPEndPoint endpoint = new IPEndPoint(ipaddress, 0);
            this.listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            this.listener.Bind(endpoint);
            this.listener.Listen(0);

            this.thread = new Thread(new ThreadStart(this.Accept));
            this.thread.IsBackground = true;
            this.thread.Start();

            return Convert(this.listener);
        }

        /// <summary>
        /// Formats the endpoint as six comma-separated numbers, as in an FTP PASV reply: the four
        /// address bytes, then the port's high and low bytes. Port 5001 gives 19 and 137, because
        /// 19*256+137 = 5001.
        /// </summary>
        private string Convert(Socket listener)
        {
            string ip = ((IPEndPoint)listener.LocalEndPoint).Address.ToString().Replace(".", ",");
            int port = ((IPEndPoint)listener.LocalEndPoint).Port;

            int h = (port - (port % 256)) / 256;
            int l = port % 256;

            return ip + "," + h + "," + l;
        }

        /// <summary>
        /// Runs on the background thread and serves exactly one connection; afterwards Dispose
        /// closes the listener. The outcome, success or error, goes out as a new reply through the
        /// control client.
        /// </summary>
        private void Accept()
        {            
            MESSAGE _msg = msg;
            DTPWorker worker = null;
            Socket soc = null;
            string remote_endpoint = null;

            try
            {
                soc = listener.Accept();
                remote_endpoint = soc.RemoteEndPoint.ToString();
                Logger.Log(ToString(), "DTP >> Connect from " + remote_endpoint, true);

                worker = new DTPWorker();                

                SESSION session = (SESSION)SessionControlTable.INSTANCE.GetAt(msg.header.tran_id); 
                IntPtr accessToken = IntPtr.Zero;
                IntPtr handle = IntPtr.Zero;

                // As in Assert, the transfer runs under the session user's identity with that
                // user's drives mounted. Everything is undone even when the worker fails.
                try
                {
                    accessToken = Identity.INSTANCE.ImpersonateOn(session.user_id, session.password, session.domain);
                    NetworkDrive.INSTANCE.mount(path, session.networkDrives);
                    try
                    {                    
                        // Command 1 is switched to 0 here, so the file opens with command 0's
                        // access value and the worker runs with command 0. Assert used the
                        // unchanged value.
                        if(cmd == 0x01)
                        {
                            cmd = 0x00;
                        }                        
                        handle = openFile();
                        // The worker's integer result is sent as text in block 0, with the job ID
                        // in block 1.
                        int response = worker.Run(soc, handle, cmd, msg.header.tran_id);
                        _msg.header.type = "A";
                        _msg.header.block_count = 2;
                        BODY[] body = new BODY[_msg.header.block_count];
                        body[0].data = response.ToString();
                        body[0].length = body[0].data.Length;
                        body[1].data = this.job_id;
                        body[1].length = body[1].data.Length;
                        _msg.body = body;
                    }
                    finally
                    {
                        NetworkDrive.INSTANCE.unmount(path, session.networkDrives);
                    }
                }
                finally
                {
                    if (handle != IntPtr.Zero)
                    {
                        FtpIO.INSTANCE.CloseFile(handle);
                    }
                    if (accessToken != IntPtr.Zero)
                    {
                        Identity.INSTANCE.ImpersonateOff(accessToken);
                    }
                }
            }
            catch (Exception ex)
            {
                // Types are compared exactly, so a subclass of SocketException or PeltazoException
                // falls to the last branch and takes its code from Dir. An abort from Cancel lands
                // in the first branch, and its reply is not sent because Cancel clears client
                // before aborting.
                if (ex.GetType().Equals(typeof(ThreadAbortException)))
                {
                    Logger.Log(ToString(), "DTP >> Cancel FTP ...at " + remote_endpoint, true);
                    _msg = Error(_msg.header, ABORT_CODE, ex.Message);
                }
                else if(ex.GetType().Equals(typeof(SocketException)))
                {
                    Logger.Log(ToString(), ((SocketException)ex).ErrorCode, ex, true);
                    _msg = Error(_msg.header, ((SocketException)ex).ErrorCode, ex.Message);
                }
                else if(ex.GetType().Equals(typeof(PeltazoException)))
                {
                    Logger.Log(ToString(), ((PeltazoException)ex).ErrorCode, ex, true);
                    _msg = Error(_msg.header, ((PeltazoException)ex).ErrorCode, ex.Message);
                }
                else
                {
                    Logger.Log(ToString(), ex, true);
                    _msg = Error(_msg.header, Dir.INSTANCE.GetErrorCode(), ex.Message);
                }
            }
            finally
            {
                Logger.Log(ToString(), "DTP >>Disconnect from " + remote_endpoint, true);                
                Dispose(soc, _msg);                
            }
        }

        private void Delete(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each step has its own try, so one failure does not skip the rest; a null socket left by
        /// a failed Accept is one such case. The reply goes out last, and only while client is set.
        /// </summary>
        private void Dispose(Socket handler, MESSAGE msg)
        {
            try
            {
                handler.Shutdown(SocketShutdown.Both);
            }
            catch
            {
            }

            try
            {
                handler.Close();
            }
            catch
            {
            }

            try
            {
                this.listener.Close();
            }
            catch
            {
            }

            try
            {
                if(client != null)
                {
                    client.Send(Message.Conversion(msg));
                }
            }
            catch
            {
            }
        }
        #endregion
    }
}
