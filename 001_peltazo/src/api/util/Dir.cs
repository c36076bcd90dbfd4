using System;
using System.Collections;
using System.Text;
using peltazo.api.win32;
using peltazo.api.exceptions;
using peltazo.service.tables;

namespace peltazo.api.util
{
    /// <summary>
    /// Folder operations of the session's user.
    /// </summary>
    public sealed class Dir : User32
    {
        private const int ERROR_INVALID_PARAMETER = 87;
        private static Dir instance = new Dir();

        public static Dir INSTANCE
        {
            get { return instance; }
        }

        private Dir()
        {
        }

        /// <summary>
        /// The entries of a folder, "." and ".." left out.
        /// </summary>
        public ArrayList List(string path)
        {
            ArrayList list = new ArrayList();
            Kernel32.WIN32_FIND_DATA data;
            IntPtr find = Kernel32.FindFirstFile(path.TrimEnd('\\') + "\\*", out data);
            if (find == Kernel32.INVALID_HANDLE_VALUE)
            {
                throw new PeltazoException(GetErrorCode(), GetErrorMessage() + "\r\n" + path);
            }
            try
            {
                do
                {
                    if (data.cFileName == "." || data.cFileName == "..")
                    {
                        continue;
                    }
                    DIRLIST entry;
                    entry.type = (data.dwFileAttributes & Kernel32.FILE_ATTRIBUTE_DIRECTORY) != 0 ? "D" : "F";
                    entry.size = (((ulong)data.nFileSizeHigh << 32) | data.nFileSizeLow).ToString();
                    long time = ((long)(uint)data.ftLastWriteTime.dwHighDateTime << 32) | (uint)data.ftLastWriteTime.dwLowDateTime;
                    entry.datetime = DateTime.FromFileTime(time).ToString("yyyy/MM/dd HH:mm:ss");
                    entry.name = data.cFileName;
                    list.Add(entry);
                }
                while (Kernel32.FindNextFile(find, out data));
            }
            finally
            {
                Kernel32.FindClose(find);
            }
            return list;
        }

        /// <summary>
        /// One entry "type,size,datetime,name" each, tab-separated.
        /// </summary>
        public string Convert(ArrayList list)
        {
            StringBuilder text = new StringBuilder();
            foreach (DIRLIST entry in list)
            {
                if (text.Length > 0)
                {
                    text.Append("\t");
                }
                text.Append(entry.type + "," + entry.size + "," + entry.datetime + "," + entry.name);
            }
            return text.ToString();
        }

        /// <summary>
        /// Deletes a file, or an empty folder.
        /// </summary>
        public void Delete(string path)
        {
            bool folder = IsFolder(path);
            Assert(folder ? Kernel32.RemoveDirectory(path) : Kernel32.DeleteFile(path), path);
        }

        public void Create(string path)
        {
            Assert(Kernel32.CreateDirectory(path, IntPtr.Zero), path);
        }

        public void Move(string from, string to)
        {
            Assert(Kernel32.MoveFile(from, to), from);
        }

        /// <summary>
        /// Copies a file, or a folder with all it holds; an existing target fails.
        /// </summary>
        public void Copy(string from, string to)
        {
            if (!IsFolder(from))
            {
                Assert(Kernel32.CopyFile(from, to, true), from);
                return;
            }
            Create(to);
            foreach (DIRLIST entry in List(from))
            {
                Copy(from + "\\" + entry.name, to + "\\" + entry.name);
            }
        }

        /// <summary>
        /// A special folder (Personal, Desktop, ...) in the profile of the session's user.
        /// </summary>
        public string GetSpecialFolder(string name, string transaction_id)
        {
            SESSION session = (SESSION)SessionControlTable.INSTANCE.GetAt(transaction_id);
            string folder;
            switch (name)
            {
                case "Personal":
                case "MyDocuments":
                    folder = "Documents";
                    break;
                case "Desktop":
                case "DesktopDirectory":
                    folder = "Desktop";
                    break;
                case "MyPictures":
                    folder = "Pictures";
                    break;
                case "MyMusic":
                    folder = "Music";
                    break;
                case "Favorites":
                    folder = "Favorites";
                    break;
                default:
                    throw new PeltazoException(ERROR_INVALID_PARAMETER, GetErrorMessage(ERROR_INVALID_PARAMETER) + "\r\n" + name);
            }
            IntPtr token;
            if (!LogonUser(session.user_id, session.domain, session.password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out token))
            {
                throw new PeltazoException(GetErrorCode(), GetErrorMessage());
            }
            try
            {
                int size = 260;
                StringBuilder profile = new StringBuilder(size);
                if (!GetUserProfileDirectory(token, profile, ref size))
                {
                    throw new PeltazoException(GetErrorCode(), GetErrorMessage());
                }
                return profile.ToString() + "\\" + folder;
            }
            finally
            {
                Close(token);
            }
        }

        /// <summary>
        /// False leaves the last error set.
        /// </summary>
        public bool IsExist(string path)
        {
            return Kernel32.GetFileAttributes(path) != Kernel32.INVALID_FILE_ATTRIBUTES;
        }

        private bool IsFolder(string path)
        {
            uint attributes = Kernel32.GetFileAttributes(path);
            return attributes != Kernel32.INVALID_FILE_ATTRIBUTES && (attributes & Kernel32.FILE_ATTRIBUTE_DIRECTORY) != 0;
        }

        private void Assert(bool done, string path)
        {
            if (!done)
            {
                throw new PeltazoException(GetErrorCode(), GetErrorMessage() + "\r\n" + path);
            }
        }
    }
}
