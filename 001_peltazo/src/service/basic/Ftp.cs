/*
 * Serves file-transfer control requests for a logged-on session. Run first checks the request's
 * transaction ID against SessionControlTable. Execute then either starts a DTPController, which
 * opens a data listener and replies with its address, or cancels one found by job ID in
 * JobControlTable. Every failure becomes an error reply from Job.Error, which Result returns.
 */
using System;
using System.Net.Sockets;

using peltazo.service.net;
using peltazo.service.tables;
using peltazo.service.common;
using peltazo.service.basic.ftp;
using peltazo.api.exceptions;

namespace peltazo.service.basic
{
    public sealed class Ftp : Job
    {
        #region MEMBERS

        private string local_ip;
        private Client client;
        private MESSAGE msg;
        
        #endregion

        #region CONSTRUCTOR

        public Ftp(MESSAGE msg, Client client, string local_ip)
        {
            this.msg = msg;
            this.client = client;
            this.local_ip = local_ip;
        }

        #endregion

        #region OVERRIDED METHODS

        public override void Run()
        {
            MESSAGE _msg = msg;

            try
            {
                // Every subcommand, cancel included, needs a live session; otherwise error 9098 is
                // returned.
                if (SessionControlTable.INSTANCE.IsValidate(_msg.header.tran_id))
                {
                    _msg = Execute(_msg, this.client, this.local_ip);
                }
                else
                {
                    _msg = Error(_msg.header, INVALID_CODE, INVALID_MSG);
                }
            }
            catch (PeltazoException ex)
            {
                Logger.Log(ToString(), ex.ErrorCode, ex, true);
                _msg = Error(_msg.header, ex.ErrorCode, ex.Message);
            }
            catch (Exception ex)
            {
                Logger.Log(ToString(), ABORT_CODE, ex, true);
                _msg = Error(_msg.header, ABORT_CODE, ex.Message);
            }

            msg = _msg;
        }

        /// <summary>
        /// Body block 0 carries the job ID that was returned when the transfer started, and the
        /// controller stored under it does the actual cancel. If the lookup or the cast fails, the
        /// exception becomes an error reply.
        /// </summary>
        public override MESSAGE Cancel(MESSAGE msg)
        {
            MESSAGE result = msg;

            try
            {
                BODY[] body = result.body;
                DTPController ctrl = (DTPController)JobControlTable.INSTANCE.GetAt(body[0].data, true);
                result = ctrl.Cancel(result);
            }
            catch (PeltazoException ex)
            {
                Logger.Log(ToString(), ex.ErrorCode, ex, true);
                result = Error(result.header, ex.ErrorCode, ex.Message);
            }
            catch (Exception ex)
            {
                Logger.Log(ToString(), ABORT_CODE, ex, true);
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

        private MESSAGE Execute(MESSAGE msg, Client client, string local_ip)
        {
            MESSAGE result = msg;

            // Subcommands "00", "01" and "10" start a transfer. Assert runs first, so a file the
            // user cannot open fails here, before any listener exists. The controller is
            // registered only when Assert succeeds, and its job ID is what a later "99" must send.
            if (result.header.subcommand.Equals("00") || result.header.subcommand.Equals("01") || result.header.subcommand.Equals("10"))
            {
                DTPController dtp = new DTPController(result, client, local_ip);
                dtp.Assert();
                dtp.Run();
                result = dtp.Result();

                JobControlTable.INSTANCE.Add(dtp.JOB_ID, dtp);
            }
            else if (result.header.subcommand.Equals("99"))
            {
                result = Cancel(result);
            }
            else
            {
                result = Error(result.header, UNKNOWN_CODE, UNKNOWN_MSG);
            }

            return result;
        }
        #endregion
    }
}
