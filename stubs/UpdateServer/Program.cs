/*
 * Stand-in for the update server (the ASMX web service "Actualizacoes" that the service's proxy
 * pt.jalridor.wsactualizacoes.Actualizacoes calls) and for the download site of JalridorURL.
 * POST: answers GetDVersions(pp, packagename) with the rows of the data file (an XML DataSet of
 * Versions rows: packagename, packageversion, parent, ParentVersion, MinSrvVersion) for that
 * package, or one row whose Error names the unknown package. GET /name: the file of the download folder.
 * Usage: mono UpdateServer.exe --port 8099 --data versions.xml --files folder
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace UpdateServerStub
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string port = "8099", data = "versions.xml", files = ".";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = args[i + 1];
                else if (args[i] == "--data") data = args[i + 1];
                else if (args[i] == "--files") files = args[i + 1];
            }
            HttpListener listener;
            // The port is fixed by the service's configuration: wait while another copy holds it.
            while (true)
            {
                listener = new HttpListener();
                listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
                try { listener.Start(); break; }
                catch (Exception) { Thread.Sleep(500); }
            }
            Console.WriteLine("listening on 127.0.0.1:{0}", port);
            while (true)
            {
                HttpListenerContext c = listener.GetContext();
                try
                {
                    if (c.Request.HttpMethod == "POST") Versions(c, data);
                    else Download(c, files);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    c.Response.StatusCode = 500;
                }
                c.Response.Close();
            }
        }

        private static void Versions(HttpListenerContext c, string data)
        {
            XmlDocument req = new XmlDocument();
            req.Load(c.Request.InputStream);
            XmlNode n = req.SelectSingleNode("//*[local-name()='GetDVersions']/*[local-name()='packagename']");
            string package = n == null ? "" : n.InnerText.Trim();
            DataSet ds = new DataSet();
            ds.ReadXml(data);
            DataTable all = ds.Tables["Versions"];
            DataTable t = all.Clone();
            t.TableName = "Versions";
            if (!t.Columns.Contains("Error")) t.Columns.Add("Error");
            foreach (DataRow r in all.Rows)
            {
                if (string.Equals(r["packagename"].ToString().Trim(), package, StringComparison.OrdinalIgnoreCase)) t.ImportRow(r);
            }
            if (t.Rows.Count == 0) t.Rows.Add()["Error"] = "Unknown package " + package;
            t.AcceptChanges();

            MemoryStream ms = new MemoryStream();
            XmlWriter w = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false) });
            const string soap = "http://schemas.xmlsoap.org/soap/envelope/";
            w.WriteStartElement("soap", "Envelope", soap);
            w.WriteStartElement("Body", soap);
            w.WriteStartElement("GetDVersionsResponse", "http://tempuri.org/");
            w.WriteStartElement("GetDVersionsResult", "http://tempuri.org/");
            t.WriteXmlSchema(w);
            t.WriteXml(w, XmlWriteMode.DiffGram);
            w.WriteEndDocument();
            w.Flush();
            c.Response.ContentType = "text/xml; charset=utf-8";
            c.Response.ContentLength64 = ms.Length;
            ms.WriteTo(c.Response.OutputStream);
        }

        private static void Download(HttpListenerContext c, string files)
        {
            string file = Path.Combine(files, Path.GetFileName(Uri.UnescapeDataString(c.Request.Url.AbsolutePath)));
            if (!File.Exists(file))
            {
                c.Response.StatusCode = 404;
                return;
            }
            byte[] b = File.ReadAllBytes(file);
            c.Response.ContentType = "application/vnd.android.package-archive";
            c.Response.ContentLength64 = b.Length;
            c.Response.OutputStream.Write(b, 0, b.Length);
        }
    }
}
