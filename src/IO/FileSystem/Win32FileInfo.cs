using System;
using System.IO;

namespace Belveza.IO.FileSystem
{
    /// <summary>
    /// A file of the file system, as the importer walks it
    /// </summary>
    public class Win32FileInfo
    {
        protected readonly FileSystemInfo m_info;

        internal Win32FileInfo(FileSystemInfo info)
        {
            m_info = info;
        }

        public string FullName { get { return m_info.FullName; } }

        public string Name { get { return m_info.Name; } }

        public string Extension { get { return m_info.Extension; } }

        public long Length { get { return ((FileInfo)m_info).Length; } }

        /// <summary>
        /// Setting it sets the time of the file itself
        /// </summary>
        public DateTime LastWriteTime
        {
            get { return m_info.LastWriteTime; }
            set { m_info.LastWriteTime = value; }
        }

        public FileStream OpenRead()
        {
            return ((FileInfo)m_info).OpenRead();
        }

        public Win32AlternateStream GetAlternateStream(string name)
        {
            return new Win32AlternateStream(FullName + ":" + name);
        }
    }
}
