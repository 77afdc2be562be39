using System;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.ServiceModel;
using AldeRel;

namespace AldeRel
{
    public partial class AldeRel : EN_IAndroidImport
    {
        public string SQLToSQLite_AUtilTempTransf(string i_pp, string i_ser, string i_db, string i_l, string i_p)
        {
            // Any other first argument returns "exp_invalid" before any connection is attempted.
            if (i_pp != "142536")
                return "exp_invalid";

            String str = "";

            // Testa conexão com o SQL Server
            SqlConnection conn = new SqlConnection(MainMod.ConnStrManual(i_ser, i_db, i_l, i_p));

            try
            {
                // The SQL Server connection is opened before any file is made, so a bad server or
                // login returns "exp_" plus the message without leaving a file behind.
                conn.Open();
            }
            catch (Exception exp)
            {
                return "exp_" + exp.Message;
            }

            DateTime startTime = DateTime.Now;
            while (true)
            {
                str = "";
                string path = "";

                // Cria o arquivo SQLite
                string connStrSQLite = CriaDBAutilTempTransf(i_db, i_l, ref path);
                // The ToLower comparison accepts "exp_exists" with any casing after the
                // case-sensitive "exp_" prefix.
                if (connStrSQLite.StartsWith("exp_"))
                {
                    if (connStrSQLite.ToLower() == "exp_exists")
                    {
                        // Tenta outro arquivo
                        continue;
                    }
                    else
                    {
                        conn.Close();
                        conn.Dispose();
                        return connStrSQLite;
                    }
                }

                // Cria comando para trazer dados do SQL Server
                SqlCommand command = new SqlCommand();
                command.Connection = conn;
                // Cria comando que vai inserir no SQLite
                SQLiteConnection conSQLite = new SQLiteConnection(connStrSQLite);

                try
                {
                    conSQLite.Open();
                }
                catch (Exception exp)
                {
                    conSQLite.Dispose();

                    command.Dispose();

                    // Fecha conexão com o SQL Server
                    conn.Close();
                    conn.Dispose();

                    return "exp_" + exp.Message;
                }

                SQLiteCommand operatorCommand = new SQLiteCommand();
                operatorCommand.Connection = conSQLite;
                try
                {
                    operatorCommand.CommandText = "PRAGMA journal_mode = OFF";
                    operatorCommand.ExecuteNonQuery();
                    operatorCommand.CommandText = "PRAGMA synchronous = 0";
                    operatorCommand.ExecuteNonQuery();
                }
                catch (Exception exp)
                {
                    operatorCommand.Dispose();

                    conSQLite.Close();
                    conSQLite.Dispose();

                    command.Dispose();

                    // Fecha conexão com o SQL Server
                    conn.Close();
                    conn.Dispose();

                    return "exp_" + exp.Message;
                }

                // Fecha conexão com o SQLite
                conSQLite.Close();
                conSQLite.Dispose();

                // Fecha comando do SQL Server
                command.Dispose();

                // Fecha conexão com o SQL Server
                conn.Close();
                conn.Dispose();

                // The file name is taken relative to the server base path, skipping the separator
                // after it. For example, base "D:\base" (7 chars) and path "D:\base\t1.db" give
                // Substring(8) = "t1.db".
                string fileName = path.Substring(MainMod.GetServerBasePath().Length + 1);

                // The result is "name|length", with the part after the bar being whatever
                // GetFileLength reports for the file.
                return fileName + "|" + GetFileLength(path);
            }
        }
    }
}
