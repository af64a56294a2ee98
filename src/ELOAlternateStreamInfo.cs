using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;

namespace Belveza.FileImporter4ELO
{
    public class ELOAlternateStreamInfo
    {
        [JsonIgnore]
        /// <summary>
        /// Indicates wether the stream contains document data or metadata
        /// </summary>
        public bool IsDocument { get { return Type >= 0xfe; } }
        public int Type { get; set; }
        public string Guid { get; set; }
        public DateTime LastWriteTime { get; set; }
        public string MD5 { get; set; }

        /// <summary>
        /// Creates an instance from a alternate stream sibling file
        /// </summary>
        /// <param name="fileName">the name of the sibling file</param>
        /// <returns>An instance</returns>
        public static ELOAlternateStreamInfo FromFile(string fileName)
        {
            using (Stream stm = File.OpenRead(fileName))
                return FromStream(stm);
        }

        /// <summary>
        /// Creates an instance from a stream
        /// </summary>
        /// <param name="stm">Stream containing the file contents</param>
        /// <returns>An instance</returns>
        public static ELOAlternateStreamInfo FromStream(Stream stm)
        {
            ELOAlternateStreamInfo ret = null;
            using (StreamReader rdr = new StreamReader(stm))
            {
                JsonSerializer serializer = new JsonSerializer();
                ret = (ELOAlternateStreamInfo)serializer.Deserialize(rdr, typeof(ELOAlternateStreamInfo));
            }
            return ret;
        }

        /// <summary>
        /// Save the instance to a file
        /// </summary>
        /// <param name="fileName">the name of the file</param>
        public void Save(string fileName)
        {
            using (Stream stm = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                Save(stm);
        }

        /// <summary>
        /// Save the instance to a stream
        /// </summary>
        /// <param name="stm">The stream that will receive the data</param>
        public void Save(Stream stm)
        {
            using (StreamWriter sw = new StreamWriter(stm))
                Save(sw);
        }

        /// <summary>
        /// Save the instance to a textwriter
        /// </summary>
        /// <param name="writer">The instance to save to</param>
        public void Save(TextWriter writer)
        {
            JsonSerializer serializer = new JsonSerializer();
            serializer.Serialize(writer, this);
        }
    }
}
