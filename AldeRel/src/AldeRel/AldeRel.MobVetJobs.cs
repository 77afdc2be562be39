/*
 * Counts pending work for a seller, runs a seller's stored SQL job steps, and starts the
 * background build of a seller's SQLite file. TemRecibosPorProcessar adds two counts: unprocessed
 * receipts in the main database, and unprocessed incoming files on a second server whose address
 * and credentials are read from a config table. ExecuteJobSteps runs the TabJobs commands for one
 * seller in Passo order. MobVetSQLToDevice in the sibling file calls it and reads its result the
 * same way: an empty string means success and an exp_ prefix marks an error. MobVetSQLToDevice_new
 * prepares the file name and arguments, then leaves the loading to MobilVet_DoWork on bgwLoadDB.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;
using System.Security;
using System.Data.SQLite;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Data.SqlClient;
using System.Timers;
using System.ComponentModel;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Threading;

namespace AldeRel
{
    public partial class AldeRel : EN_IAndroidImport
    {
        /// <summary>
        /// Worker started by MobVetSQLToDevice_new. Each call replaces the reference, so only the
        /// most recently started worker is held here.
        /// </summary>
        private BackgroundWorker bgwLoadDB;
        /// <summary>
        /// Returns pending receipts plus pending incoming files. For example, 3 open receipts and 2
        /// unprocessed type 5015 files give 5. Returns -1 only when the first connection cannot be
        /// opened. Errors after that leave the method as exceptions, with the finally blocks still
        /// disposing the command and both connections.
        /// </summary>
        public int TemRecibosPorProcessar(string SQLServer, string SQLLogin, string SQLPwd, string SQLDBName, string vendedor, string codecn_vend, string codecn_forn)
        {
            string connStr = string.Format("Data Source={0};Initial Catalog={1};User ID={2};password={3};Connect Timeout={4}", SQLServer, SQLDBName, SQLLogin, SQLPwd, 15);
            int numrPendRec = 0;
            int numrPendECN = 0;
            string admin = "";
            string pwd = "";
            string srvecn = "";

            SqlConnection cnn = new SqlConnection(connStr);
            try
            {
                cnn.Open();
            }
            catch (Exception ex)
            {
                return -1;
            }
            SqlCommand cmd = new SqlCommand();
            try
            {
            cmd.Connection = cnn;
            // A receipt counts only when it is neither processed nor sent. The isnull calls make
            // NULL flags count as not 'S'.
            cmd.CommandText = "Select count(*) from PDA_Recibos where isnull(processado,'')<>'S' and isnull(enviadoECN,'')<>'S' and vendedor=@vendedor";
            cmd.Parameters.AddWithValue("@vendedor", vendedor ?? "");
            numrPendRec = (int)cmd.ExecuteScalar();
            cmd.Parameters.Clear();

            // Reuses the same command, so the vendedor parameter is cleared first. Only the first
            // row of the config table is read. If there is no row, srvecn stays empty and the
            // remote count is skipped.
            cmd.CommandText = "Select Servidor,Login,Password from elsifcomnet_config ";
            SqlDataReader dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                admin = dr["login"].ToString();
                pwd = Decrip(dr["Password"].ToString());
                srvecn = dr["Servidor"].ToString();
            }
            dr.Close();
            // The second server is queried only when the config gave a server name and the caller
            // passed a seller code. Otherwise numrPendECN stays 0.
            if (srvecn.Length > 0 && codecn_vend.Length > 0)
            {
                SqlConnection cn2 = new SqlConnection(MainMod.ConnStrManual(srvecn, "elsifcomnet", admin, pwd));
                try
                {
                cn2.Open();
                SqlCommand cmd2 = new SqlCommand();
                cmd2.Connection = cn2;
                // Counts files with Processada 'N' and Tipo '5015' from this seller to the given
                // receiver. A NULL receiver argument becomes an empty string.
                cmd2.CommandText = "select count(*) from FicheirosRecebe With (NoLock) where isnull(Processada,'')='N' and isnull(Tipo,'')='5015' and emissor=@emissor and receptor=@receptor";
                cmd2.Parameters.AddWithValue("@emissor", codecn_vend);
                cmd2.Parameters.AddWithValue("@receptor", codecn_forn ?? "");
                numrPendECN = (int)cmd2.ExecuteScalar();
                }
                finally
                {
                cn2.Close();
                cn2.Dispose();
                }
            }

            }
            finally
            {
            cmd.Dispose();
            cnn.Close();
            cnn.Dispose();
            }
            return numrPendRec + numrPendECN;
        }

        /// <summary>
        /// Returns two timestamps on separate lines, taken before and after blocking the calling
        /// thread for mils milliseconds. With mils 1500, the second stamp is about 1.5 seconds
        /// after the first.
        /// </summary>
        public string Multi(int mils)
        {
            string rt = string.Format("Request received at : {0}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            System.Threading.Thread.Sleep(mils);
            rt = string.Format("{0}\r\n Request received at : {1}", rt, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));


            return rt;
        }
        /// <summary>
        /// Runs each TabJobs Comando for seller vend in ascending Passo order. It returns an empty
        /// string when every step succeeds, or an exp_ message naming the failing step. Steps
        /// before a failure have already run and are not undone.
        /// </summary>
        private string ExecuteJobSteps(string s, string db, string u, string p, string vend)
        {
            string em = "";
            string connStr = MainMod.ConnStrManual(s, db, u, p);
            SqlConnection cnn = new SqlConnection(connStr);
            // A second connection is needed because cnn stays busy with the open reader while the
            // steps run. SqlClient does not allow another command on a connection that has an open
            // reader unless MARS is enabled.
            SqlConnection cnnexec = new SqlConnection(connStr);
            try
            {
                cnn.Open();
                cnnexec.Open();
                StringBuilder sb = new StringBuilder();
                sb.Append("Select Passo, Descricao, Comando from TabJobs Where Vendedor=@Vendedor Order By Passo ");
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = cnn;
                // The parameter size of 2 makes SqlClient cut longer seller codes to two
                // characters before the comparison.
                cmd.Parameters.Add("@Vendedor", System.Data.SqlDbType.VarChar, 2).Value = vend;
                cmd.CommandText = sb.ToString();
                SqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    string cmdstr = dr["Comando"].ToString();
                    int passo = MainMod.drint(dr["Passo"]);
                    string descPasso = dr["Descricao"].ToString();
                    #region Executa
                    try
                    {
                        // Each step is sent as raw command text, exactly as stored in TabJobs, on
                        // the second connection.
                        SqlCommand cmdexec = new SqlCommand();
                        cmdexec.Connection = cnnexec;
                        cmdexec.CommandText = cmdstr;
                        cmdexec.ExecuteNonQuery();
                        cmdexec.Dispose();
                    }
                    catch (Exception ex)
                    {
                        // The failure is logged with seller, step, description and command. The
                        // loop then stops, so later steps never run.
                        WriteEventLog(ex, "ExecuteJobSteps", string.Format("Seller{0}\r\nStep {1}\r\nDescription{2}\r\nCommand{3}", vend, passo, descPasso, cmdstr), EventLogEntryType.Error);
                        em = string.Format("exp_{0}\r\nStep{1}\r\nDescription{2}", ex.Message, passo, descPasso);
                        break;
                    }
                    #endregion
                }
                dr.Close();
                dr.Dispose();
                cmd.Dispose();
                cnn.Close();
                cnnexec.Close();
            }
            catch (Exception ex)
            {
                // Covers failures outside the per-step handler, such as opening either connection
                // or reading TabJobs.
                WriteEventLog(ex, "ExecuteJobSteps", string.Format("Exception found while exporting data for seller {0}", vend), EventLogEntryType.Error);
                em = string.Format("exp_{0}", ex.Message);
            }
            finally
            {
                cnn.Dispose();
                cnnexec.Dispose();
            }
            return em;
        }

        /// <summary>
        /// Returns straight after starting the background load, so the caller gets the file name
        /// before the SQLite file is filled. Only a connection failure is reported here, as an exp_
        /// message.
        /// </summary>
        public string MobVetSQLToDevice_new(string pp, string Vendedor, string cecnVend, string s, string db, string u, string p)
        {
            #region SQLConnect
            string connStr = MainMod.ConnStrManual(s, db, u, p);
            SqlConnection cnn = new SqlConnection(connStr);
            try
            {
                // This connection is opened only to test the server and credentials, and is closed
                // right after.
                cnn.Open();
            }
            catch (Exception exsqlconn)
            {
                return string.Format("exp_{0}", exsqlconn.Message);
            }
            DateTime dia = DateTime.Now;
            cnn.Close();
            cnn.Dispose();
            #endregion
            string fn_s = "";
            // CriaDatabaseMobilVet returns the SQLite connection string and fills fn_s through ref
            // with the file name. Both go to the worker.
            string connstrLite = CriaDatabaseMobilVet(Vendedor, s, db, ref fn_s);
            // Creates the shared error dictionary when it is still null, so it exists before the
            // worker starts.
            if (MainMod.preparedb_erros == null) { MainMod.preparedb_erros = new System.Collections.Generic.Dictionary<string, string>(); }
            AldeRel.bgwArgs_MobVet_CriaDB bgwa = new AldeRel.bgwArgs_MobVet_CriaDB();
            bgwa.s = s;
            bgwa.db = db;
            bgwa.u = u;
            bgwa.p = p;
            bgwa.vendedor = Vendedor;
            bgwa.connstrLite = connstrLite;
            bgwa.db_filename = fn_s;

            bgwLoadDB = new BackgroundWorker();
            bgwLoadDB.DoWork += new DoWorkEventHandler(MobilVet_DoWork);
            // The arguments object carries SQL Server credentials, seller, SQLite connection
            // string and file name to MobilVet_DoWork.
            bgwLoadDB.RunWorkerAsync(bgwa);
            // Drops the last three characters of the file name. For example, a 12-character name
            // returns its first 9 characters. A name shorter than three characters makes Substring
            // throw.
            fn_s = fn_s.Substring(0, fn_s.Length - 3);
            return fn_s;
        }
    }

}
