using System;

namespace Belveza.FileImporter4ELO.Config
{
    /// <summary>
    /// The settings of one import, read with XmlSerializer from config.xml in the config folder.
    /// </summary>
    public class MigrationConfig
    {
        public MigrationConfig()
        {
            Folders = new Folder[0];
            FileTypes = new FileTypes();
            CacheConfig = new CacheConfig();
        }

        public string IndexServerURL { set; get; }

        public string UserName { set; get; }

        public string Password { set; get; }

        /// <summary>
        /// The archive entry under which the folders go: an object id, a guid, or a path that starts with ¶
        /// </summary>
        public string ParentId { set; get; }

        public Folder[] Folders { set; get; }

        public FileTypes FileTypes { set; get; }

        /// <summary>
        /// The document mask of files whose file type names none
        /// </summary>
        public string DocMask { set; get; }

        public bool EnableScriptingFeature { set; get; }

        public bool ImportZeroByteFilesWith1Byte { set; get; }

        public CacheConfig CacheConfig { set; get; }
    }

    public class Folder
    {
        public Folder()
        {
        }

        public Folder(string path)
        {
            Path = path;
        }

        public string Path { set; get; }

        public bool Exclude { set; get; }
    }

    /// <summary>
    /// How existing archive entries are found: by the "ELO" marker beside each file, by a search, or both.
    /// </summary>
    [Flags]
    public enum DuplicateCheckMode
    {
        CACHE = 1,
        SEARCH = 2
    }

    public class CacheConfig
    {
        public CacheConfig()
        {
            DuplicateCheckMode = DuplicateCheckMode.CACHE | DuplicateCheckMode.SEARCH;
        }

        public DuplicateCheckMode DuplicateCheckMode { set; get; }
    }
}
