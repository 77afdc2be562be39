/*
 * Loads a license envelope (a Licenca XML document with id, ver and data nodes) either from a file
 * or from a string. It passes ver as an EncDec.TipoEnc, together with id and data, to
 * EncDec.clsEncriptaClass.Desencripta, then builds a Licenca from the returned text. LoadFile and
 * LoadBuffer share these steps and differ only in how the XML is loaded; on failure both return
 * false and write the error to the Windows event log. Lic is null until a load builds a Licenca.
 */
using System;
using System.Xml;

namespace LicencasMan
{
    public class Licenca_File
    {
        private int m_ver = 0;
        private string m_id = "";
        private string m_data="";
        private string m_Lic_str = "";
        private Licenca m_Licenca;

        public bool LoadFile(string filename, string connstrTempDB)
        {
            bool ret = false;
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            try
            {
                xmldoc.Load(filename);
                XmlNode xmlNode = xmldoc.SelectSingleNode("Licenca/id");
                m_id = xmlNode.InnerText;
                xmlNode = xmldoc.SelectSingleNode("Licenca/ver");
                // ver must be an integer; it is cast straight to EncDec.TipoEnc and becomes the
                // first argument to Desencripta.
                m_ver = System.Convert.ToInt32(xmlNode.InnerText);
                xmlNode = xmldoc.SelectSingleNode("Licenca/data");
                m_data = xmlNode.InnerText;
                //Decifrar informação
                EncDec.clsEncriptaClass enc = new EncDec.clsEncriptaClass();
                EncDec.TipoEnc _tipo = (EncDec.TipoEnc)m_ver;
                string xml = enc.Desencripta(_tipo, m_id, m_data, 475869);

                // The Licenca constructor swallows its own parse errors, so a true result shows
                // only that decryption returned a string, not that the inner XML had every node.
                m_Licenca = new Licenca(xml, connstrTempDB);
                // The envelope XML as loaded, not the decrypted text, is what strLic later
                // returns.
                this.m_Lic_str = xmldoc.InnerXml;
                ret = true;
            }
            catch(Exception ex)
            {
                // Fields read before the failure, such as m_id, keep their new values, while Lic
                // keeps the previous Licenca.
                LogEvent("Licence_File - LoadFile - " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
                ret = false;
            }
            return ret;
        }

        public bool LoadBuffer(string buffer, string connstrTempDB)
        {
            bool ret = false;
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            try
            {
                xmldoc.LoadXml(buffer);
                XmlNode xmlNode = xmldoc.SelectSingleNode("Licenca/id");
                m_id = xmlNode.InnerText;
                xmlNode = xmldoc.SelectSingleNode("Licenca/ver");
                m_ver = System.Convert.ToInt32(xmlNode.InnerText);
                xmlNode = xmldoc.SelectSingleNode("Licenca/data");
                m_data = xmlNode.InnerText;
                //Decifrar informação
                EncDec.clsEncriptaClass enc = new EncDec.clsEncriptaClass();
                EncDec.TipoEnc _tipo = (EncDec.TipoEnc)m_ver;
                string xml = enc.Desencripta(_tipo, m_id, m_data, 475869);

                m_Licenca = new Licenca(xml, connstrTempDB);
                this.m_Lic_str = xmldoc.InnerXml;
                ret = true;
            }
            catch (Exception ex)
            {
                LogEvent("Licence_File - LoadBuffer - " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
                ret = false;
            }
            return ret;
        }

        public string strLic()
        {
            return m_Lic_str;
        }
        public Licenca Lic
        {
            get { return m_Licenca; }
        }

        /// <summary>
        /// Writes to the Windows event log using the EventLog variable's text as the source. Any
        /// exception, such as a source that cannot be registered without rights, is ignored so
        /// logging never changes the load result.
        /// </summary>
        private void LogEvent(string sEvent, System.Diagnostics.EventLogEntryType tipo)
        {
            try
            {
                string EventLog = "Licenças JALRIDOR";
                string EventSource = "Application";
                System.Diagnostics.EventLog.WriteEntry(EventLog, sEvent, tipo);
            }
            catch
            {

            }
        }
    }
}
