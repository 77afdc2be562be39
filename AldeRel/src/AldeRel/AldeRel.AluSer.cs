/*
 * Serves three operations on technician requests stored in MovOcorrencias on SQL Server, each
 * opening its own connection from s, db, u and p and answering "exp_" plus a message on failure.
 * AluSer_CheckPedidos copies the requests this equipment has not yet marked into a temporary
 * SQLite file and returns that file as Base64, or "0" when there are none. AluSer_SetPedidoRead
 * stamps one request with the equipment id so the next check from that equipment skips it.
 * AluSer_SetDatasPedido writes Intervencao and the date and time of one named milestone on a
 * request.
 */
using System;
using System.IO;
using System.Text;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Web;
using System.ServiceModel;
using System.Data;

namespace AldeRel
{
    public partial class AldeRel : EN_IAndroidImport
    {
        #region AluSer_CheckPedidos
        public String AluSer_CheckPedidos(
            String pp,
            String s,
            String db,
            String u,
            String p,
            String tec,
            String idequip)
        {
            bool hasData = false;
            SqlConnection SqlConn = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            try
            {
                SqlConn.Open();
            }
            catch (Exception exp)
            {
                return "exp_" + exp.Message;
            }

            String sqFile = "";
            String sqlConnStr = "";
            // AluSer_CreateDBTransf names the file after the current second; when that name
            // already exists it returns exp_exists after MainMod.Espera(1000), and this loop asks
            // again until a later second gives a free name. Any other exp_ text closes the server
            // connection and is returned as is.
            while (true)
            {
                sqFile = "";
                sqlConnStr = AluSer_CreateDBTransf(db, u, tec, ref sqFile);
                if (sqlConnStr.StartsWith("exp_"))
                {
                    if (sqlConnStr.ToLower() != "exp_exists")
                    {
                        SqlConn.Close();
                        SqlConn.Dispose();
                        return sqlConnStr;
                    }
                    continue;
                }
                break;
            }
            SqlCommand SqlCmd = new SqlCommand();
            SqlCmd.Connection = SqlConn;
            SQLiteConnection SqliteConn = new SQLiteConnection(sqlConnStr);
            try
            {
                SqliteConn.Open();
            }
            catch (Exception exp)
            {
                SqliteConn.Dispose();
                SqlCmd.Dispose();
                SqlConn.Close();
                SqlConn.Dispose();
                return "exp_" + exp.Message;
            }
            SQLiteCommand SqliteCmd = new SQLiteCommand();
            SqliteCmd.Connection = SqliteConn;
            try
            {
                // Skips the rollback journal and disk syncing while this connection fills the
                // file, which is read back whole and then deleted.
                SqliteCmd.CommandText = "PRAGMA journal_mode = OFF";
                SqliteCmd.ExecuteNonQuery();
                SqliteCmd.CommandText = "PRAGMA synchronous = 0";
                SqliteCmd.ExecuteNonQuery();
            }
            catch (Exception exp)
            {
                SqliteCmd.Dispose();
                SqliteConn.Close();
                SqliteConn.Dispose();
                SqlCmd.Dispose();
                SqlConn.Close();
                SqlConn.Dispose();
                return "exp_" + exp.Message;
            }
            SqliteCmd.Dispose();
            // true and 0 ask only for requests this equipment has not marked read, of any
            // NumRegisto. The helper answers "0" for none, otherwise a row count or an exp_ text,
            // and anything other than "0" sends the file back.
            String blckreturn = AluSer_InsertTablesMovimentos(SqlConn, SqliteConn, tec, idequip, true, 0, u);
            if (blckreturn != "0")
            {
                hasData = true;
            }
            SqliteConn.Close();
            SqliteConn.Dispose();
            String retVal = "0";
            if (hasData)
            {
                // The SQLite connection is closed before the file is opened, so the whole database
                // is on disk; the reply is its bytes in Base64, e.g. a 3072-byte file becomes 4096
                // characters.
                using (FileStream fs = System.IO.File.Open(sqFile, FileMode.Open))
                {
                    Byte[] arybytes = new Byte[fs.Length];
                    fs.Read(arybytes, 0, (int)fs.Length);
                    retVal = Convert.ToBase64String(arybytes);
                    fs.Close();
                }
            }
            // The temporary file is removed whether or not it was sent; a failed delete is ignored
            // and leaves the reply unchanged.
            try
            {
                File.Delete(sqFile);
            }
            catch (Exception)
            { }
            SqlConn.Close();
            SqlConn.Dispose();
            return retVal;
        }
        #endregion

        #region AluSer_SetPedidoRead
        public String AluSer_SetPedidoRead(
            String pp,
            String s,
            String db,
            String u,
            String p,
            String tec,
            String idequip,
            String numregisto)
        {
            String retVal = "";
            SqlConnection SqlConn = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            try
            {
                SqlConn.Open();
                SqlCommand SqlCmd = new SqlCommand();
                // With this equipment's id stamped, its next AluSer_CheckPedidos skips the
                // request; a request stamped by equipment A still reaches equipment B, whose id
                // differs.
                SqlCmd.Parameters.Add("@NumRegisto", System.Data.SqlDbType.BigInt).Value = MainMod.drint(numregisto);
                SqlCmd.Parameters.Add("@LastEquipamento", System.Data.SqlDbType.VarChar, 30).Value = idequip;
                SqlCmd.CommandText = "Update MovOcorrencias set LastEquipamento=@LastEquipamento Where NumRegisto=@NumRegisto";
                SqlCmd.Connection = SqlConn;
                SqlCmd.ExecuteNonQuery();
                SqlCmd.Dispose();
                SqlConn.Close();
                SqlConn.Dispose();

            }
            catch (Exception exp)
            {
                // Only an open connection is closed, since the failure may have come from Open
                // itself.
                if (SqlConn.State == System.Data.ConnectionState.Open)
                {
                    SqlConn.Close();
                }
                SqlConn.Dispose();
                return "exp_" + exp.Message;
            }
            return "0";
        }
        #endregion

        #region AluSer_SetDatasPedido
        public String AluSer_SetDatasPedido(
            String pp,
            String s,
            String db,
            String u,
            String p,
            String field,
            String numregisto, // [numregisto]
            String dt,         // [data]
            String hr,         // [hora]
            String interv)
        {
            String retVal = "";
            SqlConnection SqlConn = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            try
            {
                SqlConn.Open();
            }
            catch (Exception exp)
            {
                return "exp_" + exp.Message;
            }
            // These checks run after Open, so the connection is closed before exp_EmptyDate or
            // exp_EmptyTime is returned and nothing is updated.
            if (dt.Equals(""))
            {
                SqlConn.Close();
                SqlConn.Dispose();
                return "exp_EmptyDate";
            }
            if (hr.Equals(""))
            {
                SqlConn.Close();
                SqlConn.Dispose();
                return "exp_EmptyTime";
            }

            try
            {
                DateTime curDtTm = DateTime.Now;
                String _dt = dt;
                String _hr = hr;
                String dd, hh;
                dd = "";
                hh = "";
                // The milestone name is matched ignoring case, e.g. "SaidaTecPolo" selects
                // DataSaidaTecPolo and HoraSaidaTecPolo. Any other value leaves dd and hh empty,
                // the built statement then cannot run, and the catch returns exp_ with the
                // server's message.
                field = field.ToLower();
                if (field.Equals("saidatecpolo"))
                {
                    dd = "DataSaidaTecPolo";
                    hh = "HoraSaidaTecPolo";
                }
                else if (field.Equals("chegadateccli"))
                {
                    dd = "DataChegadaTecCli";
                    hh = "HoraChegadaTecCli";
                }
                else if (field.Equals("saidateccli"))
                {
                    dd = "DataSaidaTecCli";
                    hh = "HoraSaidaTecCli";
                }
                else if (field.Equals("conclusao"))
                {
                    dd = "DataConclusao";
                    hh = "HoraConclusao";
                }
                SqlCommand SqlCmd = new SqlCommand();
                SqlCmd.Connection = SqlConn;
                SqlCmd.Parameters.Add("@Intervencao", System.Data.SqlDbType.VarChar, 5).Value = interv;
                SqlCmd.Parameters.Add("@Data", System.Data.SqlDbType.VarChar, 10).Value = _dt;
                SqlCmd.Parameters.Add("@Hora", System.Data.SqlDbType.VarChar, 5).Value = _hr;
                SqlCmd.Parameters.Add("@NumRegisto", System.Data.SqlDbType.BigInt).Value = MainMod.drint(numregisto);
                StringBuilder strB = new StringBuilder();
                strB.AppendLine("Update MovOcorrencias Set ");
                strB.AppendLine("Intervencao=@Intervencao, ");
                // Only the column names come from the fixed choices above; the values travel as
                // parameters sized 10 and 5 characters.
                strB.AppendFormat("{0}=@Data, {1}=@Hora\r\n", dd, hh);
                strB.AppendLine("Where NumRegisto=@NumRegisto");
                SqlCmd.CommandText = strB.ToString();
                SqlCmd.ExecuteNonQuery();
                SqlCmd.Dispose();
                // The reply echoes the stored text as "D:" plus the date and "H:" plus the time
                // with no separator, e.g. hr "10:30" ends it with "H:10:30".
                retVal = string.Format("D:{0}H:{1}", _dt, _hr);
            }
            catch (Exception exp)
            {
                SqlConn.Close();
                SqlConn.Dispose();
                return "exp_" + exp.Message;
            }
            SqlConn.Close();
            SqlConn.Dispose();
            return retVal;
        }
        #endregion
    }
}
