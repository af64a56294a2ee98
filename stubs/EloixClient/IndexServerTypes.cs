/*
 * Stand-in for the client library of the archive's index server, which no package registry
 * serves here: the service interface, data classes and constants that the importer uses.
 * The mask constants are own values; the stand-in server (stubs/IndexServer) always answers
 * with whole entries.
 */
namespace EloixClient.IndexServer
{
    /// <summary>
    /// The calls of the index server; IXConnection.Ix sends each to the server
    /// </summary>
    public interface IXConnIXServicePortIF_2
    {
        EditInfo createSord(string parentId, string maskId, EditInfoZ editInfoZ);
        EditInfo createDoc(string parentId, string maskId, string docTemplate, EditInfoZ editInfoZ);
        EditInfo checkoutSord(string objId, EditInfoZ editInfoZ, LockZ lockZ);
        EditInfo checkoutDoc(string objId, string docId, EditInfoZ editInfoZ, LockZ lockZ);
        int checkinSord(Sord sord, SordZ sordZ, LockZ lockZ);
        Document checkinDocBegin(Document document);
        Document checkinDocEnd(Sord sord, SordZ sordZ, Document document, LockZ lockZ);
        FindResult findFirstSords(FindInfo findInfo, int max, SordZ sordZ);
        FindResult findNextSords(string searchId, int idx, int max, SordZ sordZ);
        void findClose(string searchId);
    }

    /// <summary>
    /// An archive entry: a folder (type below 254) or a document
    /// </summary>
    public class Sord
    {
        public int id;
        public string parentId;
        public string guid;
        public string name;
        public string desc;
        public int type;
        public int mask;
        public string XDateIso;
        public ObjKey[] objKeys;
        public SordDetails details;
        public DocVersion docVersion;
        public int histCount;
        public bool deleted;
    }

    public class SordDetails
    {
        public int archivingMode;
    }

    public class ObjKey
    {
        public int id;
        public string name;
        public string[] data;
    }

    public class Document
    {
        public string objId;
        public DocVersion[] docs;
    }

    public class DocVersion
    {
        public int id;
        public string ext;
        public string version;
        public string url;
        public string uploadResult;
    }

    public class MaskName
    {
        public int id;
        public string name;
        public bool documentMask;
    }

    public class EditInfo
    {
        public Sord sord;
        public Document document;
        public MaskName[] maskNames;
    }

    public class FindInfo
    {
        public FindChildren findChildren;
        public FindByIndex findByIndex;
        public FindOptions findOptions;
        public FindByType findByType;
    }

    public class FindChildren
    {
        public string parentId;
    }

    public class FindByIndex
    {
        public bool exactName;
        public string name;
    }

    public class FindOptions
    {
        public string wildcards;
        public string searchMode;
    }

    public class FindByType
    {
        public bool typeDocuments;
        public bool typeStructures;
    }

    public class FindResult
    {
        public Sord[] sords;
        public bool moreResults;
        public string searchId;
    }

    /// <summary>
    /// Which members of an entry a call reads or writes
    /// </summary>
    public class SordZ
    {
        public long bset;

        public SordZ(long bset)
        {
            this.bset = bset;
        }
    }

    public class EditInfoZ
    {
        public long bset;
        public SordZ sordZ;

        public EditInfoZ(long bset, SordZ sordZ)
        {
            this.bset = bset;
            this.sordZ = sordZ;
        }
    }

    public class LockZ
    {
    }

    /// <summary>
    /// Each constant is a new instance, so that a caller may change it
    /// </summary>
    public static class SordC
    {
        public static SordZ mbOnlyGuid { get { return new SordZ(1L); } }
        public static SordZ mbLean { get { return new SordZ(255L); } }
    }

    public static class EditInfoC
    {
        public static EditInfoZ mbSordLean { get { return new EditInfoZ(1L, SordC.mbLean); } }
        public static EditInfoZ mbDocument { get { return new EditInfoZ(2L, SordC.mbOnlyGuid); } }
        public static EditInfoZ mbSordDoc { get { return new EditInfoZ(3L, SordC.mbLean); } }
    }

    public static class LockC
    {
        public static LockZ NO { get { return new LockZ(); } }
    }

    public static class SearchModeC
    {
        public const string ONE_TERM = "ONE_TERM";
    }
}
