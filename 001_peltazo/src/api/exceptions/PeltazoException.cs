using System;

namespace peltazo.api.exceptions
{
    /// <summary>
    /// A failure of the api layer: the Win32 error code and its message.
    /// </summary>
    public class PeltazoException : Exception
    {
        private int error_code;

        public PeltazoException(int error_code, string message) : base(message)
        {
            this.error_code = error_code;
        }

        public int ErrorCode
        {
            get { return error_code; }
        }
    }

    public class PeltazoEventArgs : EventArgs
    {
    }
}
