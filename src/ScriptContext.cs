/*
 * Groups a target sord, its index server port, the current document version, file information and
 * counters. SetObjKey edits the sord's index keys in place. ErrorCount reads the process-wide
 * error counter rather than a value held by this instance.
 */
using System;

namespace Belveza.FileImporter4ELO
{
    public class ScriptContext
    {
        public bool AfterImport
        {
            set;
            get;
        }

        public int Depth
        {
            set;
            get;
        }

        public int Level
        {
            set;
            get;
        }

        /// <summary>
        /// Sord über den die Dateien importiert werden.
        /// </summary>
        public EloixClient.IndexServer.Sord Sord
        {
            set;
            get;
        }

        public int? SordId
        {
            set;
            get;
        }

        public EloixClient.IndexServer.IXConnIXServicePortIF_2 IXConnect
        {
            set;
            get;
        }

        public EloixClient.IndexServer.DocVersion DocVersion
        {
            set;
            get;
        }

        public Belveza.IO.FileSystem.Win32FileInfo FileInfo
        {
            set;
            get;
        }

        public string FileName
        {
            set;
            get;
        }

        public Config.FileType FileType
        {
            set;
            get;
        }

        /// <summary>
        /// Every context reads the same static counter, so HasErrors becomes true once an error has
        /// been counted anywhere in the process.
        /// </summary>
        public int ErrorCount { get { return Core.ErrorWarningStatistics.ErrorCount; } }

        public bool HasErrors { get { return (ErrorCount > 0); } }

        public void SetMapKeys()
        {
        }

        /// <summary>
        /// Sord must be set before this is called. The key is found by id, and the first match wins
        /// if ids repeat. Its name and data are then replaced, not merged.
        /// </summary>
        public void SetObjKey(int id, string name, string[] value)
        {
            EloixClient.IndexServer.ObjKey[] objKeys = Sord.objKeys;
            EloixClient.IndexServer.ObjKey curObjKey = null;
            // A sord without keys is treated as an empty array, so the append below still works.
            if (objKeys == null)
                objKeys = new EloixClient.IndexServer.ObjKey[0];
            foreach (EloixClient.IndexServer.ObjKey objKey in objKeys)
            {
                if (objKey.id == id)
                {
                    curObjKey = objKey;
                    break;
                }
            }

            if (curObjKey == null)
            {
                // Element not found, we must create it first
                curObjKey = new EloixClient.IndexServer.ObjKey();
                curObjKey.id = id;
                // The append copies the old keys into an array one longer. With ids 1 and 3
                // present, adding id 5 gives three keys with id 5 last, and the new array is
                // assigned back to the sord.
                int size = objKeys.Length + 1;
                EloixClient.IndexServer.ObjKey[] objKeysTemp = new EloixClient.IndexServer.ObjKey[size];
                objKeys.CopyTo(objKeysTemp, 0);
                objKeysTemp[objKeysTemp.GetUpperBound(0)] = curObjKey;
                Sord.objKeys = objKeysTemp;
            }

            // curObjKey is the element held in the sord's array, so these assignments change the
            // sord's key directly.
            curObjKey.name = name;
            curObjKey.data = value;
        }

        /// <summary>
        /// Sets an object key on the current object
        /// </summary>
        /// <param name="id">the id of the objkey to modify</param>
        /// <param name="name">the name of the objkey</param>
        /// <param name="value">the new value</param>
        public void SetObjKey(int id, string name, string value)
        {
            SetObjKey(id, name, new string[] { value });
        }
    }
}
