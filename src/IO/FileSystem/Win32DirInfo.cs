using System;
using System.IO;
using System.Linq;

namespace Belveza.IO.FileSystem
{
    /// <summary>
    /// A folder of the file system, as the importer walks it
    /// </summary>
    public class Win32DirInfo : Win32FileInfo
    {
        public Win32DirInfo(string path) : base(new DirectoryInfo(path))
        {
        }

        internal Win32DirInfo(DirectoryInfo info) : base(info)
        {
        }

        /// <summary>
        /// The folder's entries in name order, subfolders as Win32DirInfo; alternate streams (names that hold ':') are left out
        /// </summary>
        public Win32FileInfo[] GetItems()
        {
            return ((DirectoryInfo)m_info).GetFileSystemInfos()
                .Where(i => !i.Name.Contains(":"))
                .OrderBy(i => i.Name, StringComparer.Ordinal)
                .Select(i => i is DirectoryInfo ? new Win32DirInfo((DirectoryInfo)i) : new Win32FileInfo(i))
                .ToArray();
        }
    }
}
