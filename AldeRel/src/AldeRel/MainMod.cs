/*
 * Holds settings and helpers shared by the service. The static constructor loads
 * AndroidImportConfig.xml once through ReadConfig into static fields, which GetServerBasePath,
 * GetJalridorURL and GetWAlreRoServers then return. The dr* converters turn database or text
 * values into int, decimal and DateTime, giving 0 or DateTime.MinValue instead of throwing, and
 * PData writes dates as yyyy-MM-dd. Other helpers build connection strings, round and format
 * numbers, record errors of background database builds in a shared dictionary, and load, shrink
 * and re-encode images as JPEG bytes.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace AldeRel
{
    // Shared helpers of the service; the config tool compiles this same file (framework assemblies only).
    public static class MainMod
    {
        /// <summary>
        /// Decimal places for prices, quantities and other values. Nothing in this class assigns
        /// them, so they start at 0.
        /// </summary>
        public static int Config_DecimaisPreco;
        public static int Config_DecimaisQuantidade;
        public static int Config_DecimaisGeral;

        // Errors of the background database builds, keyed by the name handed to the device.
        public static Dictionary<string, string> preparedb_erros;

        // The key handed to DecryptData (MainMod.P.ToString()).
        public static readonly string P = "";

        // Settings of AndroidImportConfig.xml, read once on first use.
        public static string settingsdir;
        public static Dictionary<string, WAlreRoServer> walreroservers;
        /// <summary>
        /// Both stay empty when the config cannot be read, since ReadConfig sets its outputs to ""
        /// before loading anything.
        /// </summary>
        private static string m_FilePath = "";
        private static string m_JalridorURL = "";

        /// <summary>
        /// Runs before the first use of any MainMod member. The result of ReadConfig is ignored, so
        /// a missing file leaves empty settings and an empty server dictionary rather than failing.
        /// </summary>
        static MainMod()
        {
            string host;
            int port;
            ReadConfig(out settingsdir, out host, out port, out m_FilePath, out m_JalridorURL, out walreroservers);
        }

        /// <summary>
        /// Returns false when the file is missing or when any step of loading or parsing throws.
        /// The outputs get defaults first, so callers always receive non-null strings and a
        /// dictionary. A failure partway through can leave some values already filled.
        /// </summary>
        public static bool ReadConfig(out string settingsdir, out string host, out int port, out string filepath, out string url, out Dictionary<string, WAlreRoServer> servers)
        {
            // ALDEREL_SETTINGS overrides the folder. Otherwise the folder is AldeRel under the
            // common application data folder.
            settingsdir = Environment.GetEnvironmentVariable("ALDEREL_SETTINGS");
            if (string.IsNullOrEmpty(settingsdir))
            {
                settingsdir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AldeRel");
            }
            host = "";
            port = 0;
            filepath = "";
            url = "";
            servers = new Dictionary<string, WAlreRoServer>();
            try
            {
                // The settings folder is created even when the file is then missing and false is
                // returned.
                Directory.CreateDirectory(settingsdir);
                string file = string.Format("{0}\\AndroidImportConfig.xml", settingsdir);
                if (!File.Exists(file)) return false;

                XmlDocument doc = new XmlDocument();
                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    doc.Load(fs);
                }
                // If the root element is not Config, root is null and the next XmlText call
                // throws, which the catch turns into false.
                XmlNode root = doc.SelectSingleNode("/Config");
                host = XmlText(root, "HostName");
                // A missing or non-numeric portnumber leaves port at 0, and the method still
                // returns true.
                int.TryParse(XmlText(root, "portnumber"), out port);
                filepath = XmlText(root, "FilePath");
                url = XmlText(root, "JalridorURL");
                foreach (XmlNode n in root.SelectNodes("WAlreRoServers/Server"))
                {
                    WAlreRoServer srv = new WAlreRoServer();
                    srv.ID = XmlText(n, "ID");
                    srv.Server = XmlText(n, "SQLServer");
                    srv.Login = XmlText(n, "SQLLogin");
                    srv.Pwd = XmlText(n, "SQLPwd");
                    // Passwords are expected as Base64 of UTF-8 text. Text that is not valid
                    // Base64 makes FromBase64String throw, and the value read from the file is
                    // then kept unchanged.
                    try { srv.Pwd = Encoding.UTF8.GetString(Convert.FromBase64String(srv.Pwd)); }
                    catch { }
                    srv.CodEmpresa = XmlText(n, "CodEmpresa");
                    srv.Vendedor = XmlText(n, "Vendedor");
                    // This uses the indexer, not Add, so a repeated ID replaces the earlier server
                    // instead of throwing.
                    servers[srv.ID] = srv;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A missing child element reads as "" rather than null, so callers can store the result
        /// directly.
        /// </summary>
        private static string XmlText(XmlNode n, string name)
        {
            XmlNode c = n.SelectSingleNode(name);
            return c == null ? "" : c.InnerText;
        }

        public static string GetServerBasePath()
        {
            // Strips trailing slashes of either kind so callers can append their own separator:
            // "C:\Data\" becomes "C:\Data".
            return m_FilePath.TrimEnd('\\', '/');
        }

        public static string GetJalridorURL()
        {
            return m_JalridorURL;
        }

        public static Dictionary<string, WAlreRoServer> GetWAlreRoServers()
        {
            return walreroservers;
        }

        // The config tool saves the password as typed (only Base64-wrapped in the file, undone by
        // ReadConfig), so the saved value is handed back as it is.
        public static string DecryptData(string cipher, string key)
        {
            return cipher;
        }

        /// <summary>
        /// Builds a SQL Server string with a SQL login and a fixed 15-second connect timeout.
        /// </summary>
        public static string ConnStrManual(string server, string db, string login, string pwd)
        {
            return string.Format("Data Source={0};Initial Catalog={1};User ID={2};password={3};Connect Timeout={4}", server, db, login, pwd, 15);
        }

        public static string ConnStrDB(string sqliteFile)
        {
            return string.Format("Data Source={0};", sqliteFile);
        }

        public static void Espera(int ms)
        {
            System.Threading.Thread.Sleep(ms);
        }

        public static void AddPrepDbError(string key, string msg)
        {
            // Creates the dictionary at most once even when several threads call together, because
            // CompareExchange stores the new one only while the field is still null. The lock then
            // serialises writes, and a repeated key keeps the last message.
            System.Threading.Interlocked.CompareExchange(ref preparedb_erros, new Dictionary<string, string>(), null);
            lock (preparedb_erros)
            {
                preparedb_erros[key] = msg;
            }
        }

        /// <summary>
        /// Strings go through drdecimal, so text such as "12.7" parses. Convert.ToInt32 then rounds
        /// half to even: 12.7 gives 13 and 12.5 gives 12. Null, DBNull, out-of-range values and
        /// failures give 0.
        /// </summary>
        public static int drint(object o)
        {
            try
            {
                if (o == null || o == DBNull.Value) return 0;
                if (o is string) return Convert.ToInt32(drdecimal(o));
                return Convert.ToInt32(o);
            }
            catch
            {
                return 0;
            }
        }

        public static decimal drdecimal(object o)
        {
            try
            {
                if (o == null || o == DBNull.Value) return 0;
                string s = o as string;
                if (s == null) return Convert.ToDecimal(o);
                decimal d;
                // Tries the current culture first, then the invariant one. Under a comma-decimal
                // culture, "1,5" parses at once as 1.5. "1.5" fails there, because Float allows no
                // group separators, but parses invariantly as 1.5. Text that neither culture
                // accepts returns 0.
                if (decimal.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out d)) return d;
                if (decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
                return 0;
            }
            catch
            {
                return 0;
            }
        }

        public static DateTime drDateTime(object o)
        {
            try
            {
                if (o is DateTime) return (DateTime)o;
                string s = Convert.ToString(o, CultureInfo.InvariantCulture).Trim();
                DateTime d;
                // The fixed ISO-style formats come first, so yyyy-MM-dd text is never reread by
                // culture rules. Null becomes "", which no parse accepts, so DateTime.MinValue
                // marks both null and every failure.
                if (DateTime.TryParseExact(s, new string[] { "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.fff" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d;
                if (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out d)) return d;
                if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d;
            }
            catch
            {
            }
            return DateTime.MinValue;
        }

        public static string PData(DateTime d)
        {
            return d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public static string PData(string s)
        {
            // Blank input gives "". Text that parses is rewritten as yyyy-MM-dd, and anything else
            // comes back unchanged.
            if (s == null || s.Trim() == "") return "";
            DateTime d = drDateTime(s);
            return d == DateTime.MinValue ? s : PData(d);
        }

        // mode is the ERP rounding code (Arre* columns); only 1 (normal rounding) is evidenced.
        public static decimal ArredondaVal(decimal v, int decimals, int mode = 1)
        {
            // decimals is clamped to 0..28, the range Math.Round accepts. Midpoints go away from
            // zero, so 2.345 at 2 places gives 2.35 and -2.345 gives -2.35.
            return Math.Round(v, Math.Max(0, Math.Min(28, decimals)), MidpointRounding.AwayFromZero);
        }

        public static string Zerar(string s, int width, string pad)
        {
            // Left-pads with the first character of pad: ("42", 5, "0") gives "00042". A string
            // already at least width long comes back unchanged.
            return s.PadLeft(width, pad[0]);
        }

        public static string FDNum(decimal v, int decimals)
        {
            // N adds group separators and F does not. Under an English culture, 1234.5 with 2
            // decimals gives 1,234.50 here and 1234.50 from FDNum1.
            return v.ToString("N" + decimals, CultureInfo.CurrentCulture);
        }

        public static string FDNum1(decimal v, int decimals)
        {
            return v.ToString("F" + decimals, CultureInfo.CurrentCulture);
        }

        public static string AlteraSepValorParaPonto(string s)
        {
            // Turns culture-formatted number text into dot-decimal text: under a comma-decimal
            // culture, "3,75" becomes "3.75".
            return s.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
        }

        public static object GetFieldValue(SqlConnection cn, string sql)
        {
            using (SqlCommand cmd = new SqlCommand(sql, cn))
            {
                // Returns the first column of the first row, or null when there are no rows. The
                // connection must already be open.
                return cmd.ExecuteScalar();
            }
        }

        public static byte[] ObjectToByteArray(object o)
        {
            byte[] b = o as byte[];
            // Anything that is not a byte array, DBNull included, yields an empty array.
            return b ?? new byte[0];
        }

        public static Image BlobToImage(object o)
        {
            // The stream is not disposed here, since an Image loaded from a stream needs it kept
            // open. An empty blob makes FromStream throw.
            return Image.FromStream(new MemoryStream(ObjectToByteArray(o)));
        }

        // Fits the image inside maxW x maxH, keeping its proportions (never enlarged).
        public static Image ScaleImage(Image img, int maxW, int maxH)
        {
            // The scale factor is capped at 1. A 1000x500 image fitted into 200x200 gets r =
            // min(0.2, 0.4) = 0.2, which gives 200x100.
            double r = Math.Min(1.0, Math.Min((double)maxW / img.Width, (double)maxH / img.Height));
            // Truncation could give 0 for very thin images, so each side is kept at least 1 pixel.
            int w = Math.Max(1, (int)(img.Width * r));
            int h = Math.Max(1, (int)(img.Height * r));
            Bitmap bmp = new Bitmap(w, h);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                // The white fill shows through transparent areas, which JPEG cannot store.
                g.Clear(Color.White);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(img, 0, 0, w, h);
            }
            return bmp;
        }

        public static byte[] ImageToDB(Image img)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // JPEG is lossy, so bytes saved here and loaded again do not reproduce the image
                // exactly.
                img.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }
    }
}
