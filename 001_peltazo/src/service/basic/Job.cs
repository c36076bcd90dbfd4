/*
 * Base class for request handlers: subclasses implement Run to process the message they hold and
 * Result to return the reply. It supplies the shared error codes, a default cancel that
 * acknowledges with an empty body, and Error, which builds the two-block failure reply every
 * handler uses.
 */
using System;
using peltazo.service.net;

namespace peltazo.service.basic
{
    public abstract class Job
    {
        #region MEMBERS

        protected int UNKNOWN_CODE = 9097;
        protected string UNKNOWN_MSG = "Unkown Request.";
        protected int INVALID_CODE = 9098;
        protected string INVALID_MSG = "Invalid session";
        protected int ABORT_CODE = 9099;

        private string job_id;

        #endregion

        #region CONSTRUCTOR

        public Job()
        {
        }

        #endregion

        #region BASIC METHODS

        public abstract void Run();

        public abstract MESSAGE Result();        

        #endregion

        #region APPEND METHODS

        /// <summary>
        /// The default cancel only acknowledges: type "A" and zero body blocks.
        /// </summary>
        public virtual MESSAGE Cancel(MESSAGE msg)
        {
            MESSAGE result = msg;
            
            try
            {
                result.header.type = "A";
                result.header.block_count = 0;
                BODY[] body = new BODY[result.header.block_count];
                result.body = body;
            }
            catch (Exception ex)
            {
                Error(result.header, ABORT_CODE, ex.Message);
            }
            
            return result;
        }

        /// <summary>
        /// Keeps the request header but marks it "N". Block 0 holds the code padded to eight
        /// digits, so 9099 becomes "00009099", and block 1 holds the message text.
        /// </summary>
        public virtual MESSAGE Error(HEADER header, int error_code, string error_msg)
        {
            HEADER _header = header;

            _header.type = "N";
            _header.block_count = 2;

            BODY[] _body = new BODY[_header.block_count];
            _body[0].data = error_code.ToString("00000000");
            _body[0].length = _body[0].data.Length;
            _body[1].data = error_msg;
            _body[1].length = _body[1].data.Length;

            MESSAGE msg = new MESSAGE();
            msg.header = _header;
            msg.body = _body;

            return msg;
        }

        public virtual string JOB_ID
        {
            get { return job_id; }
        }

        #endregion
    }
}
