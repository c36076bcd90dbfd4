using System;
using peltazo.api.win32;
using peltazo.api.exceptions;

namespace peltazo.api.util
{
    /// <summary>
    /// The file side of a transfer.
    /// </summary>
    public sealed class FtpIO : Advapi32
    {
        private static FtpIO instance = new FtpIO();

        public static FtpIO INSTANCE
        {
            get { return instance; }
        }

        private FtpIO()
        {
        }

        /// <summary>
        /// desired: 0 opens an existing file to read, 1 creates a new file (fails when it exists),
        /// 2 creates or replaces one.
        /// </summary>
        public IntPtr CreateFile(string path, uint desired)
        {
            uint access = desired == 0 ? Kernel32.GENERIC_READ : Kernel32.GENERIC_WRITE;
            uint disposition = desired == 0 ? Kernel32.OPEN_EXISTING : desired == 1 ? Kernel32.CREATE_NEW : Kernel32.CREATE_ALWAYS;
            IntPtr handle = Kernel32.CreateFile(path, access, 0, IntPtr.Zero, disposition, 0, IntPtr.Zero);
            if (handle == Kernel32.INVALID_HANDLE_VALUE)
            {
                throw new PeltazoException(GetErrorCode(), GetErrorMessage() + "\r\n" + path);
            }
            return handle;
        }

        public void CloseFile(IntPtr handle)
        {
            Close(handle);
        }

        /// <summary>
        /// Fills buff and returns the count; 0 at the end of the file.
        /// </summary>
        public int Read(IntPtr handle, ref byte[] buff)
        {
            uint count;
            if (!Kernel32.ReadFile(handle, buff, (uint)buff.Length, out count, IntPtr.Zero))
            {
                throw new PeltazoException(GetErrorCode(), GetErrorMessage());
            }
            return (int)count;
        }

        public int Write(IntPtr handle, byte[] buff, int length)
        {
            uint count;
            if (!Kernel32.WriteFile(handle, buff, (uint)length, out count, IntPtr.Zero))
            {
                throw new PeltazoException(GetErrorCode(), GetErrorMessage());
            }
            return (int)count;
        }

        public void Flush(IntPtr handle)
        {
            Kernel32.FlushFileBuffers(handle);
        }
    }
}
