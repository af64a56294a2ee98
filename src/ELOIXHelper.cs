/*
 * Opens one Index Server session in the constructor and logs it out in Dispose. Every call on the
 * instance, such as listing the document masks, uses that same session.
 */
using EloixClient.IndexServer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belveza.FileImporter4ELO
{
    public class ELOIXHelper : IDisposable
    {
        public void Dispose()
        {
            // Clearing the field after logout makes a second Dispose call do nothing.
            if (m_ixConn != null)
            {
                m_ixConn.Logout();
                m_ixConn = null;
            }
        }

        private IXConnection m_ixConn = null;
        private IXConnIXServicePortIF_2 m_ix = null;

        public ELOIXHelper(string indexServerURL, string userName, string password)
        {
            IXConnFactory connectFactory = new IXConnFactory(indexServerURL, "DirImporter", "1.0");
            m_ixConn = connectFactory.Create(userName, password, System.Environment.MachineName, string.Empty);
            m_ix = m_ixConn.Ix;
        }

        public ELODocMask[] GetMaskNames()
        {
            EditInfoZ ediz = new EditInfoZ(1, SordC.mbOnlyGuid);

            // The sord is created only so its maskNames list can be read, and nothing here stores
            // it.
            EditInfo ei = m_ix.createSord("0", "0", ediz);

            List<ELODocMask> lst_ret = new List<ELODocMask>();
            foreach (MaskName mn in ei.maskNames)
            {
                ELODocMask edm = new ELODocMask();
                // Names that are not document masks are skipped, so the result holds document
                // masks only, in the server's order.
                if (!mn.documentMask)
                    continue;

                edm.Name = mn.name;
                edm.Id = mn.id;
                lst_ret.Add(edm);
            }

            return lst_ret.ToArray();
        }
    }
}
