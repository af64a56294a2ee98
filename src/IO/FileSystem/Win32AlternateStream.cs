using System.IO;

namespace Belveza.IO.FileSystem
{
    /// <summary>
    /// A named stream beside a file: on this file system the stream "ELO" of a.pdf is the sibling file "a.pdf:ELO"
    /// </summary>
    public class Win32AlternateStream
    {
        private readonly string m_path;

        public Win32AlternateStream(string path)
        {
            m_path = path;
        }

        public bool Exists { get { return File.Exists(m_path); } }

        public FileStream OpenRead()
        {
            return File.OpenRead(m_path);
        }

        /// <summary>
        /// Opens the stream for writing; the old content is replaced
        /// </summary>
        public FileStream OpenWrite()
        {
            return new FileStream(m_path, FileMode.Create, FileAccess.Write);
        }
    }
}
