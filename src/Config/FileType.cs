using System;
using System.Collections.Generic;
using System.Linq;

namespace Belveza.FileImporter4ELO.Config
{
    public enum ImportMode
    {
        Skip,
        MakeVersion,
        UpdateAlways,
        KeepFirst
    }

    public class FileType
    {
        /// <summary>
        /// Extensions without the dot, separated by ';', or "*" for any
        /// </summary>
        public string Extensions { set; get; }

        public ImportMode ImportMode { set; get; }

        public string DocMask { set; get; }
    }

    public class FileTypes : List<FileType>
    {
        /// <summary>
        /// Returns the first file type whose extensions hold the extension of the name (ignoring case) or "*", else null
        /// </summary>
        public FileType FindByName(string name)
        {
            string extension = System.IO.Path.GetExtension(name).TrimStart('.');

            return this.FirstOrDefault(ft => ft.Extensions.Split(';').Any(e =>
                e.Trim() == "*" || string.Compare(e.Trim(), extension, true) == 0));
        }
    }
}
