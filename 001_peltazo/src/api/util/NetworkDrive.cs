using System;
using System.Collections;
using System.Runtime.InteropServices;
using peltazo.api.win32;
using peltazo.api.exceptions;

namespace peltazo.api.util
{
    /// <summary>
    /// Connects the session's network drive ("Z:" to its remote path) that a path lies on.
    /// </summary>
    public sealed class NetworkDrive : Advapi32
    {
        private const uint RESOURCETYPE_DISK = 1;

        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
        private struct NETRESOURCE
        {
            public uint dwScope;
            public uint dwType;
            public uint dwDisplayType;
            public uint dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }

        [DllImport("mpr.dll", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern int WNetAddConnection2(ref NETRESOURCE lpNetResource, string lpPassword, string lpUserName, uint dwFlags);

        [DllImport("mpr.dll", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern int WNetCancelConnection2(string lpName, uint dwFlags, bool fForce);

        private static NetworkDrive instance = new NetworkDrive();

        public static NetworkDrive INSTANCE
        {
            get { return instance; }
        }

        private NetworkDrive()
        {
        }

        /// <summary>
        /// The session's network drive ("Z:", as the table holds it) that the path lies on, else
        /// null; drive letters compare ignoring case.
        /// </summary>
        private string Drive(string path, Hashtable networkDrives)
        {
            if (path == null || path.Length < 2 || networkDrives == null)
            {
                return null;
            }
            foreach (string drive in networkDrives.Keys)
            {
                if (string.Equals(drive, path.Substring(0, 2), StringComparison.OrdinalIgnoreCase))
                {
                    return drive;
                }
            }
            return null;
        }

        public void mount(string path, Hashtable networkDrives)
        {
            string drive = Drive(path, networkDrives);
            if (drive == null)
            {
                return;
            }
            NETRESOURCE resource = new NETRESOURCE();
            resource.dwType = RESOURCETYPE_DISK;
            resource.lpLocalName = drive.ToUpper();
            resource.lpRemoteName = (string)networkDrives[drive];
            int error = WNetAddConnection2(ref resource, null, null, 0);
            if (error != ERROR_SUCCESS)
            {
                throw new PeltazoException(error, GetErrorMessage(error) + "\r\n" + drive);
            }
        }

        public void unmount(string path, Hashtable networkDrives)
        {
            string drive = Drive(path, networkDrives);
            if (drive != null)
            {
                WNetCancelConnection2(drive.ToUpper(), 0, true);
            }
        }

        /// <summary>
        /// "Z:\t\\server\share" for the program that Executor starts, or null.
        /// </summary>
        public string getMountInfo(string path, Hashtable networkDrives)
        {
            string drive = Drive(path, networkDrives);
            return drive == null ? null : drive.ToUpper() + "\t" + networkDrives[drive];
        }
    }
}
