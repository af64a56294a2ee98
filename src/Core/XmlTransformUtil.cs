/*
 * Renders an XML file through an XSL stylesheet into an HTML file in the same folder. It returns
 * that file's path, or null when any step throws.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace Belveza.FileImporter4ELO.Core
{
    public class XmlTransformUtil
    {
        public static string Transform(string sXmlPath, string sXslPath)
        {
            string sRetVal = null;
            string sDstFile = null;
            try
            {
                // The output keeps the input's folder and base name with an .html extension, so
                // reports\run.xml becomes reports\run.html, and the writer replaces any existing
                // file of that name.
                sDstFile = Path.Combine(Path.GetDirectoryName(sXmlPath), Path.GetFileNameWithoutExtension(sXmlPath) + ".html");

                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // Because DTDs are prohibited and there is no resolver, an input that declares a
                // DTD fails to load and ends in the catch below.
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;
                XPathDocument myXPathDoc;
                using (XmlReader reader = XmlReader.Create(sXmlPath, readerSettings))
                {
                    myXPathDoc = new XPathDocument(reader);
                }
                XslTransform myXslTrans = new XslTransform();
                myXslTrans.Load(sXslPath);
                using (XmlTextWriter result = new XmlTextWriter(sDstFile, System.Text.Encoding.UTF8))
                {
                    myXslTrans.Transform(myXPathDoc, null, result);
                }
                sRetVal = sDstFile;
            }
            catch (Exception e)
            {
                // Failures are only written to the console, so callers must check for a null
                // result.
                Console.WriteLine("Exception: {0}", e.ToString());
            }

            return sRetVal;
        }

    }
}
