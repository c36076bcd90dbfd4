using System;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections;

namespace peltazo.api.win32
{
	/// <summary>
	/// Adds printer and port listing and default-printer access on the local machine.
	/// </summary>
	public abstract class Winspool : peltazo.api.win32.User32
    {
        #region Const Definition
        private const uint PRINTER_ENUM_DEFAULT =0x00000001;
        private const uint PRINTER_ENUM_LOCAL = 0x00000002;
        /// <summary>
        /// CONNECTIONS and FAVORITE share the value 4, so testing for one also matches the other.
        /// </summary>
        private const uint PRINTER_ENUM_CONNECTIONS = 0x00000004;
        private const uint PRINTER_ENUM_FAVORITE = 0x00000004;
        private const uint PRINTER_ENUM_NAME = 0x00000008;
        private const uint PRINTER_ENUM_REMOTE = 0x00000010;
        private const uint PRINTER_ENUM_SHARED = 0x00000020;
        private const uint PRINTER_ENUM_NETWORK = 0x00000040;

        private const uint PORT_TYPE_WRITE = 0x0001;
        private const uint PORT_TYPE_READ = 0x0002;
        private const uint PORT_TYPE_REDIRECTED = 0x0004;
        private const uint PORT_TYPE_NET_ATTACHED = 0x0008;
        #endregion

        #region Structure Definition
        private struct PRINTER_INFO_2
        {
            public IntPtr pServerName;
            public IntPtr pPrinterName;
            public IntPtr pShareName;
            public IntPtr pPortName;
            public IntPtr pDriverName;
            public IntPtr pComment;
            public IntPtr pLocation;
            public IntPtr pDevMode;
            public IntPtr pSepFile;
            public IntPtr pPrintProcessor;
            public IntPtr pDatatype;
            public IntPtr pParameters;
            public IntPtr pSecurityDescriptor;
            public uint Attributes;
            public uint Priority;
            public uint DefaultPriority;
            public uint StartTime;
            public uint UntilTime;
            public uint Status;
            public uint cJobs;
            public uint AveragePPM;
        }

        private struct PORT_INFO_2
        {
            public IntPtr pPortName;
            public IntPtr pMonitorName;
            public IntPtr pDescription;
            public uint fPortType;
            public uint Reserved;
        }
        #endregion

        #region SDK Definition
        [DllImport("winspool.drv", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern bool EnumPrinters(
            uint flags,
            IntPtr name,
            uint level,
            IntPtr pbuf,
            uint size,
            ref uint needed,
            ref uint counts
        );

        [DllImport("winspool.drv", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern bool EnumPorts(
            string server,
            uint level,
            IntPtr ports,
            uint size,
            ref uint needed,
            ref uint counts
        );

        [DllImport("winspool.drv", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern bool GetDefaultPrinter(
            StringBuilder printer,
            ref int lpcchSize
        );

        [DllImport("winspool.drv", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern bool SetDefaultPrinter(
            string printer
        );
        #endregion

        #region Implementation
        /// <summary>
        /// Two-call pattern: the first call only returns the needed length in characters, including
        /// the terminator. Returns null when no default printer exists or the second call fails.
        /// </summary>
        protected virtual string DefaultPrinter()
        {
            int lpcchSize=0;
            GetDefaultPrinter(null,ref lpcchSize);
            // One spare character beyond the reported size. For a size of 12, the capacity is 13.
            StringBuilder printer=new StringBuilder(lpcchSize + 1);
            if(!GetDefaultPrinter(printer, ref lpcchSize))
                return null;

            return printer.ToString();
        }

        /// <summary>
        /// Returns the API result. False means the printer was not set, and the reason is left in
        /// the last Win32 error.
        /// </summary>
        protected virtual bool DefaultPrinter(string printer_name)
        {
            return SetDefaultPrinter(printer_name);
        }

        /// <summary>
        /// Returns one string array per local printer: [name, port, driver]. The list is empty when
        /// there are no printers or the enumeration fails.
        /// </summary>
        protected virtual ArrayList ListPrinters()
        {
            ArrayList list=new ArrayList();

            Type targetType=typeof(PRINTER_INFO_2);
            int size=Marshal.SizeOf(targetType);

            uint needed=0,count=0;
            // Sizing call with no buffer. It fails by design and only fills needed with the byte
            // count for level 2.
            EnumPrinters(PRINTER_ENUM_LOCAL, IntPtr.Zero, 2, IntPtr.Zero, needed, ref needed, ref count); 
            IntPtr pBuffer=Marshal.AllocHGlobal((int)needed);
            IntPtr p=IntPtr.Zero;

            // The buffer holds the PRINTER_INFO_2 array followed by the strings it points to. All
            // reads must finish before FreeHGlobal below.
            if(EnumPrinters(PRINTER_ENUM_LOCAL, IntPtr.Zero, 2, pBuffer, needed, ref needed, ref count))
            {
                for(int i=0; i< count; i++)
                {
                    string[] arr=new string[3];
                    // Entries are packed back to back at i*size bytes. Only the array part is
                    // walked, not the string area that follows it.
                    p = new IntPtr(pBuffer.ToInt64() + i * size);
                    PRINTER_INFO_2 prn = (PRINTER_INFO_2)Marshal.PtrToStructure(p, targetType);
                    arr[0]=Marshal.PtrToStringUni(prn.pPrinterName);
                    arr[1]=Marshal.PtrToStringUni(prn.pPortName);
                    arr[2]=Marshal.PtrToStringUni(prn.pDriverName);
                    list.Add(arr);
                }
            }

            if (pBuffer != IntPtr.Zero)
                Marshal.FreeHGlobal(pBuffer); 

            return list;
        }

        /// <summary>
        /// Returns one string array per port: [name, description, monitor, port type as decimal].
        /// Uses the same two-call sizing as ListPrinters.
        /// </summary>
        protected virtual ArrayList ListPorts()
        {
            ArrayList list=new ArrayList();

            Type targetType=typeof(PORT_INFO_2);
            int size=Marshal.SizeOf(targetType);

            uint needed=0,count=0;
            // A null server means the local machine. This first call only reports the buffer size
            // in bytes.
            EnumPorts(null, 2 , IntPtr.Zero, needed, ref needed, ref count); 
            IntPtr pBuffer=Marshal.AllocHGlobal((int)needed);
            IntPtr p=IntPtr.Zero;

            if(EnumPorts(null, 2 , pBuffer, needed, ref needed, ref count))
            {
                for(uint i=0; i< count; i++)
                {
                    string[] arr=new string[4];
                    p = new IntPtr(pBuffer.ToInt64() + i * size);
                    PORT_INFO_2 prn = (PORT_INFO_2)Marshal.PtrToStructure(p, targetType);
                    arr[0]=Marshal.PtrToStringUni(prn.pPortName);
                    arr[1]=Marshal.PtrToStringUni(prn.pDescription);
                    arr[2]=Marshal.PtrToStringUni(prn.pMonitorName);
                    // The port type is a bit mask of PORT_TYPE_* values, so write|read gives "3".
                    arr[3]=prn.fPortType.ToString();
                    list.Add(arr);
                }
            }

            if (pBuffer != IntPtr.Zero)
                Marshal.FreeHGlobal(pBuffer); 

            return list;
        }

        #endregion
    }
}
