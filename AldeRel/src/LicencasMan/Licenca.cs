/*
 * Parses decrypted license XML rooted at ELSIFLIC into header values, one Aplicacao per aplicacoes
 * node and one Contribuinte per clicontrib node. Errors while loading or reading the XML are
 * swallowed: reading stops at the failing point and later values keep their defaults. After
 * construction, ActualizaContagem can count active sessions per application from object names in
 * the database given by the stored connection string. GetAplicacao and ExisteImeiApp answer
 * lookups against the parsed applications.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Data.SqlClient;

namespace LicencasMan
{
    /// <summary>
    /// Estrutura com as Licenças JALRIDOR, como vem da DB
    /// </summary>
    public class Licenca
    {
        private string strContribuinte;
        private string strNomeCabecalho;
        private string strObservacoes;
        private string strCliente;
        private string strDataCriacao;
        private string strTipoHasp;
        private string strHaspID;
        private int intBloqueado;
        private int intBloqueadoDownload;
        private string h_vc="";
        private int intAutorizaTodosContribuintes = 0;
        public List<Aplicacao> Aplicacoes = new List<Aplicacao>();
        public List<Contribuinte> Contribuintes = new List<Contribuinte>();

        /// <summary>
        /// Used only by ActualizaContagem; the constructor never opens it.
        /// </summary>
        string connstrTempDB="";

        public Licenca(string xml, string connectionTempDB)
        {
            connstrTempDB = connectionTempDB;
            XmlDocument xmldoc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the document are not
            // fetched.
            xmldoc.XmlResolver = null;
            // NUL characters are not allowed in XML, so they are turned into spaces before
            // LoadXml.
            string xml2 = xml.Replace('\0', ' ');
            try
            {
                xmldoc.LoadXml(xml2);
                XmlNode xmlNode = xmldoc.SelectSingleNode("ELSIFLIC/cliente");
                // Required node. If cliente is missing, SelectSingleNode returns null, InnerText
                // throws, and the outer catch ends parsing with every other value unset.
                strCliente = xmlNode.InnerText;
                try
                {
                    // Optional nodes (contribuinte, nomecabecalho, haspp3) sit in their own try
                    // blocks, so a missing one only leaves that value null or empty.
                    xmlNode = xmldoc.SelectSingleNode("ELSIFLIC/contribuinte");
                    strContribuinte = xmlNode.InnerText;
                }
                catch
                {
                }
                try
                {
                    xmlNode = xmldoc.SelectSingleNode("ELSIFLIC/nomecabecalho");
                    strNomeCabecalho = xmlNode.InnerText;
                }
                catch
                {
                }
                // Every node from here to bloqueadodownload is required. bloqueado and
                // bloqueadodownload must also hold integers, or Convert.ToInt32 throws and no
                // applications are read.
                xmlNode = xmldoc.SelectSingleNode("ELSIFLIC/observacoes");
                strObservacoes = xmlNode.InnerText;
                xmlNode = xmldoc.SelectSingleNode("ELSIFLIC/datacriacao");
                strDataCriacao = xmlNode.InnerText;
                xmlNode = xmldoc.SelectSingleNode("ELSIFLIC/tipohasp");
                strTipoHasp = xmlNode.InnerText;
                xmlNode = xmldoc.SelectSingleNode("ELSIFLIC/haspid");
                strHaspID = xmlNode.InnerText;
                try
                {
                    xmlNode = xmldoc.SelectSingleNode("ELSIFLIC/haspp3");
                    h_vc = xmlNode.InnerText;
                }
                catch
                {
                }
                try
                {
                    xmlNode = xmldoc.SelectSingleNode("ELSIFLIC/autorizatodoscontribuintes");
                    // A missing node or non-integer text falls back to 0.
                    intAutorizaTodosContribuintes = System.Convert.ToInt32(xmlNode.InnerText);
                }
                catch
                {
                    intAutorizaTodosContribuintes = 0;
                }
                xmlNode = xmldoc.SelectSingleNode("ELSIFLIC/bloqueado");
                intBloqueado = System.Convert.ToInt32(xmlNode.InnerText);
                xmlNode = xmldoc.SelectSingleNode("ELSIFLIC/bloqueadodownload");
                intBloqueadoDownload = System.Convert.ToInt32(xmlNode.InnerText);
                // Each aplicacoes node needs id, descricao, postos, versao, expiracao, contrato
                // and imeis. A missing attribute throws out to the outer catch, which keeps
                // applications already added and skips clicontrib.
                foreach (XmlNode node in xmldoc.SelectNodes("ELSIFLIC/aplicacoes"))
                {
                    xmlNode = (XmlNode)node;
                    Aplicacao a = new Aplicacao();
                    a.Id = xmlNode.Attributes["id"].Value.ToString();
                    a.Descricao = xmlNode.Attributes["descricao"].Value.ToString();
                    a.Postos = System.Convert.ToInt32(xmlNode.Attributes["postos"].Value.ToString());
                    a.PostosOnline = 0;
                    a.Versao = xmlNode.Attributes["versao"].Value.ToString();
                    a.Expiracao = xmlNode.Attributes["expiracao"].Value.ToString();
                    a.Contrato = xmlNode.Attributes["contrato"].Value.ToString();
                    a.Imeis = xmlNode.Attributes["imeis"].Value.ToString();
                    
                    // maxempresas, datainicontrato and datafimcontrato are optional and default to
                    // 0 or an empty string.
                    try { a.MaxEmpresas = System.Convert.ToInt32(xmlNode.Attributes["maxempresas"].Value.ToString()); }
                    catch (Exception ex) { a.MaxEmpresas = 0; }

                    try { a.DataIniContrato = xmlNode.Attributes["datainicontrato"].Value.ToString(); }
                    catch (Exception ex) { a.DataIniContrato = ""; }

                    try { a.DataFimContrato = xmlNode.Attributes["datafimcontrato"].Value.ToString(); }
                    catch (Exception ex) { a.DataFimContrato = ""; }

                    Aplicacoes.Add(a);
                }
                //Se não tiver clicontrib não existe e entao a data será sempre a da requisição sem verificar
                try
                {
                    // Has its own catch, so a clicontrib node missing id or data keeps the earlier
                    // contributors and drops the rest without touching the applications.
                    foreach (XmlNode node in xmldoc.SelectNodes("ELSIFLIC/clicontrib"))
                    {
                        xmlNode = (XmlNode)node;
                        Contribuinte contrib = new Contribuinte();
                        contrib.Contrib = xmlNode.Attributes["id"].Value.ToString();
                        contrib.Data = xmlNode.Attributes["data"].Value.ToString();
                        Contribuintes.Add(contrib);
                    }
                }
                catch (Exception ex2)
                {

                }
            }
            catch (Exception ex)
            {
            }
        }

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

        /// <summary>
        /// Recounts sessions for every application from object names beginning #WELIC in the
        /// connection's database. Counts are reset only after the query runs, so a connection
        /// failure leaves the previous values, and an error while reading leaves partial counts.
        /// All exceptions are swallowed.
        /// </summary>
        public void ActualizaContagem()
        {
            //Abrir BD Temporária com os postos em utilização
            //Total
            //Por APPID
            try
            {
                SqlConnection con = new SqlConnection(connstrTempDB);

                con.Open();
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // T-SQL SUBSTRING is 1-based: characters 7-12 hold the 6-character application id,
                // 13-26 a 14-digit login time, and 27-76 the machine name.
                sb.Append("Select substring(Name,7,6) as name,");
                sb.Append("substring(name,13,14) as LoginTime,");
                sb.Append("substring(name,27,50) as machinename from sysobjects ");
                sb.Append("Where Substring(name,1,6)='#WELIC' ");
                SqlCommand comm = new SqlCommand(sb.ToString(), con);
                SqlDataReader sqlDataReader = comm.ExecuteReader();
                for (int i = 0; i <= this.Aplicacoes.Count - 1; i++)
                {
                    Aplicacoes[i].PostosOnline = 0;
                    Aplicacoes[i].machines.Clear();
                }
                while (sqlDataReader.Read())
                {
                    string appid = sqlDataReader["name"].ToString();
                    string logintime = sqlDataReader["logintime"].ToString();
                    string machinename = sqlDataReader["machinename"].ToString();
                    for (int i = 0; i <= this.Aplicacoes.Count - 1; i++)
                    {
                        // Case-insensitive id match. Each row is counted for at most the first
                        // matching application, and rows with no match are ignored.
                        if (Aplicacoes[i].Id.ToUpper() == appid.ToUpper())
                        {
                            Aplicacoes[i].PostosOnline += 1;
                            MachineLogin mNew = new MachineLogin();
                            // Underscores become spaces and the ends are trimmed, so trailing
                            // underscore padding disappears while inner underscores show as
                            // spaces.
                            mNew.machinename = machinename.Replace('_', ' ').Trim();
                            // The login time is read as year (4 digits) then month, day, hour,
                            // minute and second (2 each). A non-numeric slice or an invalid date
                            // throws and ends the whole refresh.
                            int y = System.Convert.ToInt32(logintime.Substring(0, 4));
                            int m = System.Convert.ToInt32(logintime.Substring(4, 2));
                            int d = System.Convert.ToInt32(logintime.Substring(6, 2));
                            int h = System.Convert.ToInt32(logintime.Substring(8, 2));
                            int nn = System.Convert.ToInt32(logintime.Substring(10, 2));
                            int ss = System.Convert.ToInt32(logintime.Substring(12, 2));
                            DateTime dtlogin = new DateTime(y, m, d, h, nn, ss);
                            // Uses the current culture's long date and time patterns, joined by
                            // the Portuguese " às ".
                            mNew.logintime = string.Format("{0} às {1}", dtlogin.ToLongDateString(), dtlogin.ToLongTimeString());

                            Aplicacoes[i].machines.Add(mNew);
                            break;
                        }
                    }
                }
                sqlDataReader.Close();
                sqlDataReader.Dispose();
                con.Close();
                con.Dispose();
            }
            catch
            {
            }

        }

        /// <summary>
        /// Returns true only when the application exists and Imei equals one of its "§"-separated
        /// entries exactly, case included. Empty entries are dropped, so an empty Imei never
        /// matches.
        /// </summary>
        public bool ExisteImeiApp(string appID, string Imei)
        {
            //Ver Licença para IMEI na appid
            Aplicacao app = GetAplicacao(appID);
            if (app == null)
            {
                return false;
            }
            string IMEISAutorizados = app.Imeis;
            string[] tokens = IMEISAutorizados.Split(new string[] { "§" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string imeitmp in tokens)
            {
                if (Imei.Equals(imeitmp)) return true;
            }
            return false;
        }

        /// <summary>
        /// Linear search using case-sensitive == on Id. Returns the first match, or null, which
        /// callers such as ExisteImeiApp must check.
        /// </summary>
        public Aplicacao GetAplicacao(string AppID)
        {
            Aplicacao ret = null;
            foreach (Aplicacao app in this.Aplicacoes)
            {
                if (app.Id == AppID)
                {
                    ret = app;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Observações
        /// </summary>
        public string Observacoes
        {
            get { return strObservacoes; }
            set { strObservacoes = value; }
        }

        /// <summary>
        /// Cliente
        /// </summary>
        public string Cliente
        {
            get { return strCliente; }
            set { strCliente = value; }
        }
        /// <summary>
        /// Cabecalho
        /// </summary>
        public string NomeCabecalho
        {
            get { return strNomeCabecalho; }
            set { strNomeCabecalho = value; }
        }
        /// <summary>
        /// Contribuinte Autorizado
        /// </summary>
        public string Contribuinte
        {
            get { return strContribuinte; }
            set { strContribuinte = value; }
        }
        /// <summary>
        /// Data Criação da Licença
        /// </summary>
        public string DataCriacao
        {
            get { return strDataCriacao; }
            set { strDataCriacao = value; }
        }
        /// <summary>
        /// Tipo de Hasp instalado na Máquina
        /// </summary>
        public string TipoHasp
        {
            get { return strTipoHasp; }
            set { strTipoHasp = value; }
        }
        /// <summary>
        /// Hasp ID para validação
        /// </summary>
        public string HaspId
        {
            get { return strHaspID; }
            set { strHaspID = value; }
        }
        /// <summary>
        /// Estado em que se encontra o Cliente (0 ou 1)
        /// </summary>
        public int Bloqueado
        {
            get { return intBloqueado; }
            set { intBloqueado = value; }
        }
        public int BloqueadoDownload
        {
            get { return intBloqueadoDownload; }
            set { intBloqueadoDownload = value; }
        }
        /// <summary>
        /// 0 unless the autorizatodoscontribuintes node parsed as an integer.
        /// </summary>
        public int AutorizaTodosContribuintes
        {
            get {return intAutorizaTodosContribuintes;}
            set { intAutorizaTodosContribuintes = value; }
        }

        /// <summary>
        /// Read-only; holds the haspp3 node text, or an empty string when that node is absent.
        /// </summary>
        public string VC
        {
            get { return h_vc; }
        }
    }

  
}
