/*
 * Handles logon and logoff requests on the control connection. Run chooses the action from the
 * header subcommand and always leaves a reply in msg for Result to return, turning every exception
 * into an error reply built by Job.Error. A logon decrypts the credentials, checks them through
 * Identity, and registers a SESSION under a new transaction ID. Later requests such as Ftp must
 * carry that ID; a logoff removes its entry.
 */
using System;
using System.Collections;
using System.Net.Sockets;

using peltazo.service.net;
using peltazo.service.tables;
using peltazo.service.common;
using peltazo.api.exceptions;
using peltazo.api.util;
using peltazo.api.cipher;

namespace peltazo.service.basic
{
    public sealed class Authentication : Job
    {
        #region MEMBERS

        private string remote_endpoint;
        private MESSAGE msg;

        #endregion

        #region CONSTRUCTOR

        public Authentication(MESSAGE msg, string remote_endpoint)
        {
            this.msg = msg;
            this.remote_endpoint = remote_endpoint;
        }

        #endregion

        #region OVERRIDED METHODS

        /// <summary>
        /// Subcommand "00" logs on, "99" logs off, and anything else gets error 9097. A
        /// PeltazoException keeps its own code; any other exception becomes 9099.
        /// </summary>
        public override void Run()
        {
            MESSAGE _msg = msg;

            try
            {
                if (_msg.header.subcommand.Equals("00"))
                {
                    _msg = Logon(_msg);
                }
                else if (_msg.header.subcommand.Equals("99"))
                {
                    _msg = Logoff(_msg);
                }
                else
                {
                    _msg = Error(_msg.header, this.UNKNOWN_CODE, this.UNKNOWN_MSG);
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

        public override MESSAGE Result()
        {
            return msg;
        }

        #endregion

        #region APPEND METHODS

        /// <summary>
        /// Keeps the text before the first colon, so "host:port" yields "host".
        /// </summary>
        private string ParseIP(string _endpoint)
        {
            string[] parse = _endpoint.Split(':');
            return parse[0];
        }
        
        /// <summary>
        /// Body blocks 0 and 1 hold the encoded user ID and password. An optional block 2 selects
        /// the domain, which defaults to "L" when only two blocks arrive. Any exception from the
        /// credential check propagates to Run, so a failed logon stores no session.
        /// </summary>
        private MESSAGE Logon(MESSAGE msg)
        {
            MESSAGE result = msg;

            string userid = result.body[0].data;
            string password = result.body[1].data;
            string domain = Identity.INSTANCE.GetDomainName(result.body.Length < 3 ? "L" : result.body[2].data);

            // Null or empty fields are passed on unchanged; only non-empty ones are decoded and
            // then decrypted with the two fixed string arguments.
            if(userid != null && userid.Length > 0)
            {
                userid = CipherEx.INSTANCE.Decrypt(CipherEx.INSTANCE.Decode(result.body[0].data), "abcdefghijklmnopqrstuvwx", "12345678");
            }

            if(password != null && password.Length > 0)
            {
                password = CipherEx.INSTANCE.Decrypt(CipherEx.INSTANCE.Decode(result.body[1].data), "abcdefghijklmnopqrstuvwx", "12345678");
            }

            Identity.INSTANCE.LogonNormal(userid, password, domain);
            
            string transaction_id = ServiceManager.CreateTransactionID(remote_endpoint);
            SESSION session;
            session.user_id = userid;
            session.password = password;
            session.domain = domain;
            session.remote_ip = ParseIP(remote_endpoint);
            // A failed network-drive lookup must not fail the logon, so it falls back to an empty
            // table.
            try
            {
                session.networkDrives = RegistryUtil.INSTANCE.getNetworkDriveWhenSameUser(userid, password, domain);
            }
            catch
            {
                session.networkDrives = new Hashtable();
            }

            SessionControlTable.INSTANCE.Add(transaction_id, session);

            // The new transaction ID goes back in the reply header, and the client must send it
            // with every later request.
            result.header.tran_id = transaction_id;
            result = CreateResponse(result);
            
            return result;
        }

        /// <summary>
        /// Removes the session named by the request's transaction ID; after that, Ftp requests
        /// carrying it are refused as invalid.
        /// </summary>
        private MESSAGE Logoff(MESSAGE msg)
        {
            SessionControlTable.INSTANCE.RemoveAt(msg.header.tran_id);
            return CreateResponse(msg);
        }

        /// <summary>
        /// Turns the request into an empty acknowledgement: type "A" with zero blocks.
        /// </summary>
        private MESSAGE CreateResponse(MESSAGE msg)
        {
            MESSAGE result = msg;

            result.header.type = "A";
            result.header.block_count = 0;
            BODY[] body = new BODY[result.header.block_count];
            result.body = body;

            return result;
        }

        #endregion
    }
}
