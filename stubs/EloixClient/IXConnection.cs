/*
 * Stand-in for the client library of the archive's index server, which no package registry
 * serves here. It speaks HTTP to the configured URL: each call is one POST of JSON holding the
 * method name, the session ticket and the arguments; the answer is the JSON of the result, or
 * status 500 with the server's message, which is thrown as an exception.
 * The server is the stand-in in stubs/IndexServer.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace EloixClient.IndexServer
{
    public class IXConnFactory
    {
        private readonly string m_url;

        public IXConnFactory(string url, string appName, string appVersion)
        {
            m_url = url;
        }

        /// <summary>
        /// Logs in and returns the connection that keeps the ticket
        /// </summary>
        public IXConnection Create(string userName, string password, string computerName, string runAsUser)
        {
            IXConnection conn = new IXConnection(m_url);
            conn.Ticket = conn.Call<string>("login", userName, password, computerName, runAsUser);
            return conn;
        }
    }

    public class IXConnection
    {
        private readonly string m_url;

        internal string Ticket;

        internal IXConnection(string url)
        {
            m_url = url;
            Ix = new IXServicePort(this);
        }

        public IXConnIXServicePortIF_2 Ix { get; private set; }

        public void Logout()
        {
            Call<object>("logout");
            Ticket = null;
        }

        /// <summary>
        /// Posts the file's bytes to an upload URL and returns the answer's text
        /// </summary>
        public string Upload(string uploadUrl, string fileName)
        {
            return Post(uploadUrl, File.ReadAllBytes(fileName));
        }

        internal T Call<T>(string method, params object[] args)
        {
            string request = JsonConvert.SerializeObject(new { method = method, ticket = Ticket, args = args });
            return JsonConvert.DeserializeObject<T>(Post(m_url, Encoding.UTF8.GetBytes(request)));
        }

        private static string Post(string url, byte[] body)
        {
            using (WebClient client = new WebClient())
            {
                try
                {
                    return Encoding.UTF8.GetString(client.UploadData(url, "POST", body));
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream()))
                        throw new Exception(reader.ReadToEnd());
                }
            }
        }
    }

    internal class IXServicePort : IXConnIXServicePortIF_2
    {
        private readonly IXConnection m_conn;

        internal IXServicePort(IXConnection conn)
        {
            m_conn = conn;
        }

        public EditInfo createSord(string parentId, string maskId, EditInfoZ editInfoZ)
        {
            return m_conn.Call<EditInfo>("createSord", parentId, maskId, editInfoZ);
        }

        public EditInfo createDoc(string parentId, string maskId, string docTemplate, EditInfoZ editInfoZ)
        {
            return m_conn.Call<EditInfo>("createDoc", parentId, maskId, docTemplate, editInfoZ);
        }

        public EditInfo checkoutSord(string objId, EditInfoZ editInfoZ, LockZ lockZ)
        {
            return m_conn.Call<EditInfo>("checkoutSord", objId, editInfoZ, lockZ);
        }

        public EditInfo checkoutDoc(string objId, string docId, EditInfoZ editInfoZ, LockZ lockZ)
        {
            return m_conn.Call<EditInfo>("checkoutDoc", objId, docId, editInfoZ, lockZ);
        }

        public int checkinSord(Sord sord, SordZ sordZ, LockZ lockZ)
        {
            return m_conn.Call<int>("checkinSord", sord, sordZ, lockZ);
        }

        public Document checkinDocBegin(Document document)
        {
            return m_conn.Call<Document>("checkinDocBegin", document);
        }

        public Document checkinDocEnd(Sord sord, SordZ sordZ, Document document, LockZ lockZ)
        {
            return m_conn.Call<Document>("checkinDocEnd", sord, sordZ, document, lockZ);
        }

        public FindResult findFirstSords(FindInfo findInfo, int max, SordZ sordZ)
        {
            return m_conn.Call<FindResult>("findFirstSords", findInfo, max, sordZ);
        }

        public FindResult findNextSords(string searchId, int idx, int max, SordZ sordZ)
        {
            return m_conn.Call<FindResult>("findNextSords", searchId, idx, max, sordZ);
        }

        public void findClose(string searchId)
        {
            m_conn.Call<object>("findClose", searchId);
        }
    }
}
