/*
 * Serves Android APK updates. RequestDownload returns an APK as a Base64 string, downloading it
 * when needed from the URL given by MainMod into a TempApk cache folder under MainMod.settingsdir.
 * GetListaActualizacoes builds an eight-field "<@>"-separated answer about the latest package
 * version and whether it may be installed. It combines a version table from the Actualizacoes
 * service with the Versao column of the caller's Actualiza table. Failures come back as strings
 * starting with "exp_", or in GetListaActualizacoes sometimes as a default all-empty answer.
 * CompararVersoes orders dotted version strings for both methods.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Data;

namespace AldeRel
{
    public static class FuncoesTemp
    {
        /// <summary>
        /// Returns the APK bytes Base64-encoded, or a message starting with "exp_" on a bad name or
        /// a failed download. An empty string means no file could be read. A cached file named
        /// appName_packageVersion.apk is reused, and older cached versions of the same app are
        /// deleted along the way.
        /// </summary>
        public static string RequestDownload(string appName,string packageVersion)
        {
            string ret = "";
            // Spaces are removed so the same key is used in the local file name, the search
            // pattern and the download URL.
            appName = appName.Replace(" ", "");
            string sURL = MainMod.GetJalridorURL();
            // The trailing slash is dropped because the download URL is built below as base + "/"
            // + name.
            if (sURL.EndsWith("/"))
            {
                sURL = sURL.Substring(0, sURL.Length - 1);
            }
            string dir = string.Format(@"{0}\{1}",MainMod.settingsdir, "TempApk");
            DirectoryInfo di = new DirectoryInfo(dir);
            if (! di.Exists)
            {
                Directory.CreateDirectory(dir);
                // Refresh updates di's cached state after the directory is created, before
                // GetFiles is called on it.
                di.Refresh();
            }
            string fileName = string.Format("{0}_{1}.apk", appName, packageVersion);
            // A name or version containing path or other invalid characters is rejected here,
            // before it reaches GetFiles or the download target.
            if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                ret = "exp_It was not possible to download the update.\r\nInvalid application name or version.";
                return ret;
            }
            FileInfo fi = null;
            // The wildcard also matches other apps whose names merely start with appName; the
            // StartsWith(appName + "_") test below keeps only this app's files.
            FileInfo[] fis = di.GetFiles(string.Format("{0}*.apk",appName));
            //Verificar se file existe
            foreach (FileInfo fiTemp in fis)
            {
                // A case-insensitive match on the full versioned name means the requested version
                // is already cached, so no download happens.
                if (fiTemp.Name.ToLower().Equals(fileName.ToLower()))
                {
                    fi = fiTemp;
                    break;
                }
                else if (fiTemp.Name.ToLower().StartsWith((appName + "_").ToLower()) && fiTemp.Name.ToLower().EndsWith(".apk")
                    && CompararVersoes(fiTemp.Name.Substring(appName.Length + 1, fiTemp.Name.Length - appName.Length - 5), packageVersion) < 0)
                {
                    //Apagar ficheiros mais antigos
                    try{
                        // Reached only for this app's files whose version text (the part between
                        // "appName_" and ".apk") compares below packageVersion. For App_1.2.apk
                        // that text is 11 - 3 - 5 = 3 characters from index 4, giving "1.2".
                        // Deletion failures, such as a locked file, are ignored and the file
                        // stays.
                        File.Delete(fiTemp.FullName);
                    }
                    catch{
                        //Apenas apagar qde possivel
                    }
                }
            }
            if (fi == null)
            {
                WebClient client = new WebClient();
                try
                {
                    // The server URL carries no version: sURL/appName.apk is fetched and saved
                    // under the versioned local name, so the file is labeled with packageVersion
                    // whatever the server returns.
                    string fileURL = string.Format("{0}/{1}.apk", sURL, appName);
                    string localFileName = string.Format(@"{0}\{1}", di.FullName, fileName);
                    // DownloadFile blocks until done; a network or write error jumps to the catch
                    // and its message is appended to the "exp_" text.
                    client.DownloadFile(fileURL, localFileName);
                    fi = new FileInfo(localFileName); 
                }
                catch (Exception ex)
                {
                    ret = string.Format("exp_It was not possible to download the update.\r\nPlease try again later.\r\n{0}", ex.Message);
                    return ret;
                }
            }

            if (fi != null)
            {
                if (System.IO.File.Exists(fi.FullName))
                {
                    // The whole APK is held in memory, and the Base64 string is about a third
                    // larger.
                    byte[] buffer = System.IO.File.ReadAllBytes(fi.FullName);
                    ret = Convert.ToBase64String(buffer);
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds
        /// necessita&lt;@&gt;package&lt;@&gt;serverPackageVersion&lt;@&gt;parent&lt;@&gt;parentVersion&lt;@&gt;dbVersion&lt;@&gt;minSrvVersion&lt;@&gt;srvversion.
        /// An empty update URL or a failed service call gives the all-empty answer with necessita
        /// 0. A service error row or a failed database read gives "exp_" plus the message, and a
        /// null version table gives an empty string.
        /// </summary>
        public static string GetListaActualizacoes(string sqlServer, string dbName, string uid, string pwd, string packagename, string packageversion, string srvversion)
        {
            string strRet = "";
            // Normalized once here so the row loop only needs to trim and lowercase the row side.
            packagename = packagename.Trim().ToLower();
            
            try
            {
                string dpackagename = "";
                string packageversionSrv = "";
                string parent = "";
                string parentVersion = "";
                int necessita = 0;
                string versaoSrv = "";
                string minSrvVersion = "";
                string URL = MainMod.GetJalridorURL();
                if (URL.Trim().Length == 0)
                {
                    //0<@>packagename<@>packageversion<@>parent<@>parentVersion<@>srv<@>srvVersion<@>clientVersion
                    strRet = string.Format("{0}<@>{1}<@>{2}<@>{3}<@>{4}<@>{5}<@>{6}<@>{7}", "0","","","","","","","");
                    return strRet;
                }
                pt.jalridor.wsactualizacoes.Actualizacoes act = new pt.jalridor.wsactualizacoes.Actualizacoes();
                DataTable dtVersions = act.GetDVersions(142536, packagename);
                //Procurar packagename nas versões

                if (dtVersions != null)
                {
                    // Only the first row whose packagename matches after trimming and lowercasing
                    // is used; later duplicates are ignored.
                    foreach (DataRow drVersions in dtVersions.Rows)
                    {
                        if (drVersions["packagename"].ToString().ToLower().Trim().Equals(packagename))
                        {
                            dpackagename = drVersions["packagename"].ToString();
                            packageversionSrv = drVersions["packageversion"].ToString();
                            parent = drVersions["parent"].ToString();
                            parentVersion = drVersions["ParentVersion"].ToString();
                            minSrvVersion = drVersions["MinSrvVersion"].ToString();
                            break;
                        }
                    }
                    if (dpackagename.Trim().Length == 0)
                    {
                        //Não foi devolvida rosta de pakage
                        //Verificar se foi devolvido mensagem de erro
                        if (dtVersions.Rows.Count == 1)
                        {
                            // A single row with text in its Error column counts as a service
                            // error. If no package matched and there is no error, processing
                            // continues with the package fields left empty.
                            if (dtVersions.Rows[0]["Error"].ToString().Trim().Length != 0)
                            {
                                //Ocorreu Erro...
                                return string.Format("exp_{0}", dtVersions.Rows[0]["error"].ToString());
                            }
                        }
                    }

                    //necessita => 1- Se a versão do servidor é >= à versão do parent
                    //             0- Se a versão do cliente é < à versão mínima do servidor

                    //Obter versão do JALRIDOR_Lib
                    SqlConnection connection = new SqlConnection(MainMod.ConnStrManual(sqlServer, dbName, uid, pwd));
                    try
                    {
                        connection.Open();
                        SqlCommand sqlComm = new SqlCommand();
                        // Only the first row of Actualiza is read. If the table is empty,
                        // versaoSrv stays empty, the Substring calls below throw, and the method
                        // returns "exp_" with the message.
                        sqlComm.CommandText = "Select Versao from Actualiza";
                        sqlComm.Connection = connection;
                        SqlDataReader sqlDataReader = sqlComm.ExecuteReader();
                        if (sqlDataReader.Read())
                        {
                            versaoSrv = sqlDataReader["versao"].ToString();
                        }
                        sqlDataReader.Close();
                        sqlDataReader.Dispose();

                        //Merda de versoes
                        versaoSrv = string.Format("{0}.{1}.{2}", MainMod.drint(versaoSrv.Substring(0, 4)).ToString(), MainMod.drint(versaoSrv.Substring(4, 4)).ToString(), MainMod.drint(versaoSrv.Substring(8, 4)).ToString());

                        connection.Close();
                        connection.Dispose();
                    }
                    catch (Exception ex)
                    {
                        // This catch returns directly, so database errors produce an "exp_"
                        // message rather than the outer catch's default answer.
                        return string.Format("exp_{0}",ex.Message);
                    }
                    finally
                    {
                        connection.Dispose();
                    }

                    // Order matters: reaching parentVersion sets 1, then a caller srvversion below
                    // minSrvVersion forces 0 regardless. For example, versaoSrv 2.5.12 against
                    // parentVersion 2.5.0 gives 1, but srvversion 1.9 against minSrvVersion 2.0
                    // resets it to 0.
                    if (CompararVersoes(versaoSrv, parentVersion) >= 0)
                    {
                        necessita = 1;
                    }
                    if (CompararVersoes(srvversion, minSrvVersion) < 0)
                    {
                        necessita=0;
                    }

                    if (parent.Contains(";"))
                    {
                        // Only the text after the first semicolon is kept, so "A;B;C" becomes
                        // "B;C".
                        parent = parent.Substring(parent.IndexOf(";")+1);
                        parent = parent.Replace(";",";");
                    }
                
                    strRet = string.Format("{0}<@>{1}<@>{2}<@>{3}<@>{4}<@>{5}<@>{6}<@>{7}",
                    necessita.ToString(), dpackagename, packageversionSrv, parent, parentVersion, versaoSrv, minSrvVersion, srvversion);
                }
            }
            catch (Exception ex)
            {
                // Reached by exceptions outside the database block, such as an unreachable
                // service, and answered with necessita 0 and empty fields.
                strRet = string.Format("{0}<@>{1}<@>{2}<@>{3}<@>{4}<@>{5}<@>{6}<@>{7}", "0", "", "", "", "", "", "", "");
            }
            return strRet;
        }

        /// <summary>
        /// Compares dotted versions part by part as integers and returns negative, zero or positive
        /// like CompareTo. Missing parts count as 0, so 1.2 equals 1.2.0, and 1.2 is below 1.10
        /// because 2 &lt; 10. If any compared part is not an integer, including an empty string,
        /// the whole strings are compared as text instead.
        /// </summary>
        private static int CompararVersoes(string a, string b)
        {
            string[] pa = a.Split('.');
            string[] pb = b.Split('.');
            for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++)
            {
                int na = 0, nb = 0;
                if ((i < pa.Length && !int.TryParse(pa[i], out na)) || (i < pb.Length && !int.TryParse(pb[i], out nb)))
                {
                    return a.CompareTo(b);
                }
                if (na != nb)
                {
                    return na.CompareTo(nb);
                }
            }
            return 0;
        }
    }
}
