/*
 * Stand-in for the archive's index server: the archive in memory behind the calls that the
 * importer makes. It starts with the root entry (id 1, type 9999) and the masks "Basic entry",
 * "Folder" and one document mask for each name given at the start. Masks of fields are not
 * heeded: every answer holds whole entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EloixClient.IndexServer;

namespace IndexServer
{
    public class Archive : IXConnIXServicePortIF_2
    {
        private readonly string m_url;
        private readonly List<MaskName> m_masks = new List<MaskName>();
        private readonly Dictionary<int, Sord> m_sords = new Dictionary<int, Sord>();
        private readonly Dictionary<int, List<DocVersion>> m_versions = new Dictionary<int, List<DocVersion>>();
        private readonly Dictionary<string, List<Sord>> m_searches = new Dictionary<string, List<Sord>>();
        private int m_lastId = 1;
        private int m_lastVersionId = 0;
        private int m_lastSearchId = 0;

        /// <summary>
        /// The bytes of each version by its id, as they were uploaded
        /// </summary>
        public readonly Dictionary<int, byte[]> Content = new Dictionary<int, byte[]>();

        /// <summary>
        /// The ticket of the session that makes the current call, for the upload URLs
        /// </summary>
        public string Ticket;

        public Archive(string url, IEnumerable<string> documentMasks)
        {
            m_url = url;
            m_sords[1] = new Sord() { id = 1, guid = NewGuid(), name = "Archive", type = 9999 };
            m_masks.Add(new MaskName() { id = 0, name = "Basic entry", documentMask = true });
            m_masks.Add(new MaskName() { id = 1, name = "Folder", documentMask = false });
            foreach (string name in documentMasks)
                m_masks.Add(new MaskName() { id = m_masks.Count, name = name, documentMask = true });
        }

        private static string NewGuid()
        {
            return Guid.NewGuid().ToString("B").ToUpper();
        }

        private MaskName FindMask(string maskId)
        {
            MaskName mask = m_masks.FirstOrDefault(m => m.id.ToString() == maskId || m.name == maskId);
            if (mask == null)
                throw new Exception("Unknown mask " + maskId);
            return mask;
        }

        private IEnumerable<Sord> Children(Sord parent)
        {
            return m_sords.Values.Where(s => s.parentId == parent.id.ToString());
        }

        /// <summary>
        /// Finds an entry by id, guid, "ARCPATH:¶name¶name" from the root or "FSPATH[parentId]:/file.ext"
        /// </summary>
        private Sord Find(string objId)
        {
            Sord found;
            int id;
            if (objId.StartsWith("ARCPATH:"))
            {
                found = m_sords[1];
                foreach (string name in objId.Substring(8).Split(new char[] { '¶' }, StringSplitOptions.RemoveEmptyEntries))
                    found = found == null ? null : Children(found).FirstOrDefault(s => s.name == name);
            }
            else if (objId.StartsWith("FSPATH["))
            {
                int end = objId.IndexOf("]:/");
                string fileName = objId.Substring(end + 3);
                found = Children(Find(objId.Substring(7, end - 7))).FirstOrDefault(s => s.docVersion != null &&
                    string.Equals(s.name + "." + s.docVersion.ext.TrimStart('.'), fileName, StringComparison.OrdinalIgnoreCase));
            }
            else if (int.TryParse(objId, out id))
                m_sords.TryGetValue(id, out found);
            else
                found = m_sords.Values.FirstOrDefault(s => s.guid == objId);

            if (found == null)
                throw new Exception("Entry not found: " + objId);
            return found;
        }

        /// <summary>
        /// Stores a new entry under a new id, or updates an existing one
        /// </summary>
        private int Store(Sord sord)
        {
            sord.parentId = Find(sord.parentId).id.ToString();
            if (sord.id == 0)
                sord.id = ++m_lastId;
            m_sords[sord.id] = sord;
            Console.WriteLine("Stored entry {0} '{1}' (type {2}) under {3}", sord.id, sord.name, sord.type, sord.parentId);
            return sord.id;
        }

        private string UploadUrl(int versionId)
        {
            return string.Format("{0}?vid={1}&ticket={2}", m_url, versionId, Ticket);
        }

        public EditInfo createSord(string parentId, string maskId, EditInfoZ editInfoZ)
        {
            Sord sord = new Sord() { guid = NewGuid(), parentId = parentId, mask = FindMask(maskId).id };
            return new EditInfo() { sord = sord, maskNames = m_masks.ToArray() };
        }

        public EditInfo createDoc(string parentId, string maskId, string docTemplate, EditInfoZ editInfoZ)
        {
            EditInfo ei = createSord(parentId, maskId, editInfoZ);
            ei.document = new Document();
            return ei;
        }

        public EditInfo checkoutSord(string objId, EditInfoZ editInfoZ, LockZ lockZ)
        {
            return new EditInfo() { sord = Find(objId) };
        }

        /// <summary>
        /// The entry with all its versions, the newest first
        /// </summary>
        public EditInfo checkoutDoc(string objId, string docId, EditInfoZ editInfoZ, LockZ lockZ)
        {
            Sord sord = Find(objId);
            List<DocVersion> versions;
            if (!m_versions.TryGetValue(sord.id, out versions))
                throw new Exception("Entry " + objId + " is no document");
            foreach (DocVersion version in versions)
                version.url = UploadUrl(version.id);
            return new EditInfo() { sord = sord, document = new Document() { objId = sord.id.ToString(), docs = versions.AsEnumerable().Reverse().ToArray() } };
        }

        /// <summary>
        /// This stub ignores sordZ and stores the whole entry sent, unlike the index server, which
        /// writes only the members that sordZ selects.
        /// </summary>
        public int checkinSord(Sord sord, SordZ sordZ, LockZ lockZ)
        {
            return Store(sord);
        }

        /// <summary>
        /// Gives each new version an upload URL
        /// </summary>
        public Document checkinDocBegin(Document document)
        {
            foreach (DocVersion version in document.docs)
            {
                version.id = ++m_lastVersionId;
                version.url = UploadUrl(version.id);
            }
            return document;
        }

        /// <summary>
        /// Stores the entry with the version whose upload text stands in uploadResult
        /// </summary>
        public Document checkinDocEnd(Sord sord, SordZ sordZ, Document document, LockZ lockZ)
        {
            DocVersion version = document.docs[0];
            int versionId;
            if (!int.TryParse(version.uploadResult, out versionId) || !Content.ContainsKey(versionId))
                throw new Exception("Unknown upload " + version.uploadResult);
            version.id = versionId;

            int id = Store(sord);
            if (!m_versions.ContainsKey(id))
                m_versions[id] = new List<DocVersion>();
            m_versions[id].Add(version);
            sord.docVersion = version;
            sord.histCount = m_versions[id].Count;
            Console.WriteLine("Stored version {0} of entry {1}: {2} bytes", version.version, id, Content[versionId].Length);

            document.objId = id.ToString();
            return document;
        }

        public FindResult findFirstSords(FindInfo findInfo, int max, SordZ sordZ)
        {
            string searchId = (++m_lastSearchId).ToString();
            m_searches[searchId] = Children(Find(findInfo.findChildren.parentId)).Where(s =>
                (findInfo.findByIndex == null || string.Equals(s.name, findInfo.findByIndex.name, StringComparison.OrdinalIgnoreCase)) &&
                (findInfo.findByType == null || !findInfo.findByType.typeStructures || s.type < 254) &&
                (findInfo.findByType == null || !findInfo.findByType.typeDocuments || s.type >= 254)).ToList();
            return findNextSords(searchId, 0, max, sordZ);
        }

        public FindResult findNextSords(string searchId, int idx, int max, SordZ sordZ)
        {
            List<Sord> found = m_searches[searchId];
            return new FindResult() { sords = found.Skip(idx).Take(max).ToArray(), moreResults = idx + max < found.Count, searchId = searchId };
        }

        public void findClose(string searchId)
        {
            m_searches.Remove(searchId);
        }
    }
}
