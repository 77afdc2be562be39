/*
 * Copies records from a mobile device's SQLite database file into SQL Server tables, and provides
 * related helpers for counting pending documents, per-seller locking and event logging.
 * MobVetDeviceToSQL_new reads the uploaded file from the server base folder, deletes it, and
 * passes its bytes to MobVetDeviceToSQL. That method checks the licence, writes the bytes back to
 * disk, and then moves documents, lines, new semen and animal records, and animal owner changes
 * into Vet_ tables. This runs under one SQL Server transaction and one SQLite transaction, which
 * are committed together. It returns "0" on success, text starting with "exp_" for licence
 * problems, or an error message. ServerFilePath builds every file path and rejects names that
 * resolve outside the base folder; LockVendedor marks a seller as busy with a session temp table
 * and reports failures through WriteEventLog.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Data;
using System.Diagnostics;
using System.IO;

namespace AldeRel
{
    public partial class AldeRel : EN_IAndroidImport
    {


        /// <summary>
        /// Entry point for a file already uploaded to the server base folder. Exceptions from the
        /// path check or from the file calls are not caught here and reach the caller.
        /// </summary>
        public string MobVetDeviceToSQL_new(int pp,string Vendedor, string s, string db, string u, string p, string db_filename)
        {

            // Throws ArgumentException before any file is touched if db_filename resolves outside
            // the base folder.
            string fullpath = ServerFilePath(db_filename);
            FileStream fs = File.Open(fullpath, FileMode.Open);
            byte[] db_data = new byte[fs.Length];
            fs.Read(db_data, 0, (int)fs.Length);
            fs.Close();
            // The upload is removed as soon as its bytes are in memory. MobVetDeviceToSQL writes
            // the same bytes back to the same path, so the file exists on disk again while the
            // import runs.
            File.Delete(fullpath);
            // The result string comes straight from MobVetDeviceToSQL: "0", an "exp_" message, or
            // an error text.
            return MobVetDeviceToSQL(pp, Vendedor, s, db, u, p, db_filename, db_data);
        }

        /// <summary>
        /// Imports one device database given as bytes. The s, db, u and p arguments both build the
        /// SQL Server connection string and feed the licence lookup. The Vendedor argument is not
        /// read here; each row's own Vendedor column is used instead. Licence failures return early
        /// with an "exp_" prefix, before any file or connection is created.
        /// </summary>
        public string MobVetDeviceToSQL(int pp, string Vendedor, string s, string db, string u, string p, string db_filename, byte[] db_data)
        {
            // Stays "0" on success; it is only replaced by a file-write error message.
            string ret = "0";
            
            try
            {
                CWEuroLic l = new CWEuroLic();
                // Any exception in the licence lookup, or in the checks below, is caught and
                // returned as "exp_" plus its message, so the caller gets a string rather than an
                // exception.
                LicencasMan.Licenca_File lf = l.LicInfo(154826, s, u, p);
                LicencasMan.Aplicacao a = null;

                // An application entry is only looked up for this one pp value. For any other pp,
                // a stays null and the call ends with "exp_Unsupported application!".
                if(pp==451263)
                 a = lf.Lic.GetAplicacao("VAC123");

                if (a != null)
                {
                    // Both sides are compared as text. With the zero-padded yyyy-MM-dd form, text
                    // order matches calendar order, so a contract end earlier than today sorts
                    // lower and is reported as expired. An end date equal to today still passes.
                    if (a.DataFimContrato.CompareTo(DateTime.Now.ToString("yyyy-MM-dd")) < 0)
                    {
                        return string.Format("exp_Expired agreement at {0}",a.DataFimContrato);
                    }
                }
                else 
                {
                    return "exp_Unsupported application!";
                }
   
            }
            catch (Exception ex)
            {
                return string.Format("exp_{0}",ex.Message);
            }


              



                byte[] db1 = db_data;



            // ServerFilePath runs outside any try block, so an invalid name throws to the caller
            // instead of being returned as text.
            string filename = ServerFilePath(db_filename);
            FileStream fsSQLite;



            try
            {
                // FileMode.Create overwrites any existing file at that path. A write failure
                // returns the exception message without the "exp_" prefix.
                using (fsSQLite = new FileStream(filename, FileMode.Create))
                {
                fsSQLite.Write(db1, 0, db1.Length);
                fsSQLite.Close();
                }
            }
            catch (Exception ex)
            {
                ret = ex.Message;
                return ret;
            }

            // Both connections are created here but opened only inside the pp block below.
            SqlConnection cn_sql = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            SQLiteConnection cn_sqlite = new SQLiteConnection(MainMod.ConnStrDB(filename));



            DateTime dt_start = DateTime.Now;
            
            
            // The licence check has already returned for any other pp value, so this block runs on
            // every call that reaches this line.
            if (pp == 451263)
            {

                cn_sql.Open();
                cn_sqlite.Open();

                #region Vet_docs

                    // armazem and the ultagenda values come from the single Config row on the
                    // device and the single PDA_Servico row on the server. Only the first row of
                    // each is read.
                    string armazem = "";
                    string ultagenda1 = "";
                    string ultagenda2 = "";
                    string ultagendaServer1 = "";
                    string ultagendaServer2 = "";

                    SQLiteCommand cmd = new SQLiteCommand();
                    cmd.CommandText = "Select * from Config";
                    cmd.Connection = cn_sqlite;
                    SQLiteDataReader reader = cmd.ExecuteReader();
                    // If Config has no rows, all three device values stay empty strings.
                    if(reader.Read())
                    {
                        armazem = reader["armazem"].ToString();
                        ultagenda1 = reader["Comando"].ToString();
                        if (ultagenda1.Trim().Length > 0)
                        {
                            // Only the text before the first ';' is compared. For example,
                            // "0005;A;B" gives "0005". A Comando with no ';' is used whole.
                            string[] serv = ultagenda1.Split(';');
                            ultagenda2 = serv[0];
                        }
                    }

                    reader.Close();

                    

                    // This server-side command is read and written outside the transactions
                    // started below. A later rollback does not undo it.
                    SqlCommand cmd2 = new SqlCommand();
                    cmd2.Connection = cn_sql;
                    cmd2.CommandText = "Select Comando from PDA_Servico";
                    SqlDataReader reader2 = cmd2.ExecuteReader();
                    if (reader2.Read())
                    {
                        ultagendaServer1 = reader2["Comando"].ToString();
                        if (ultagendaServer1.Trim().Length > 0)
                        {
                            string[] serv = ultagendaServer1.Split(';');
                            ultagendaServer2 = serv[0];
                        }
                    }
                    reader2.Close();
                    reader2.Dispose();

                    // The server row is replaced only when the device's first field sorts after
                    // the server's. For example, device "0005" against server "0003" compares
                    // greater, so the device text replaces the server row. If the server table is
                    // empty, its field is "" and any non-empty device value wins. Equal values
                    // change nothing.
                    if (ultagenda2.CompareTo(ultagendaServer2) > 0)
                    {
                        if (ultagenda1.Trim().Length > 0)
                        {
                            //delete and insert
                            cmd2.CommandText = "Delete from PDA_Servico";
                            // The whole table is cleared, so PDA_Servico holds at most the one row
                            // inserted next.
                            cmd2.ExecuteNonQuery();
                            // The full device text, including everything after the first ';', is
                            // stored.
                            cmd2.Parameters.Add("@Comando", SqlDbType.Text).Value = ultagenda1;
                            cmd2.CommandText = "Insert Into PDA_Servico (Comando) Values (@Comando)";
                            cmd2.ExecuteNonQuery();
                        }
                    }

                    cmd2.Dispose();
                    //Start transaction
                    
                    SQLiteTransaction t = cn_sqlite.BeginTransaction();
                    // From here on, every SQLite read and delete uses t and every SQL Server write
                    // uses t2. Nothing is kept on either side until both Commit calls at the end.
                    SqlTransaction t2 = cn_sql.BeginTransaction();

                    // The whole MovCliente table is loaded into memory before any insert. Each row
                    // is then inserted into Vet_movcliente with a new command.
                    cmd = new SQLiteCommand();
                    StringBuilder strSelDoc = new StringBuilder();
                    strSelDoc.Append(" Select * ");
                    strSelDoc.Append(" from MovCliente ");
                    cmd.CommandText = strSelDoc.ToString();
                    cmd.Connection = cn_sqlite;
                    cmd.Transaction = t;

                    DataTable dt = new DataTable();
                    SQLiteDataAdapter da = new SQLiteDataAdapter(cmd);
                    da.Fill(dt);

                    foreach (DataRow dr in dt.Rows)
                    {
                        SqlCommand cmdIns = new SqlCommand();
                        cmdIns.Connection = cn_sql;
                        cmdIns.Transaction = t2;
                        StringBuilder strIns = new StringBuilder();
                        strIns.Append("INSERT INTO Vet_movcliente ");
                        strIns.Append("( Tipo, Numero, Ano, Data, Cliente, ClienteDescricao, Contribuinte, Deferencia, Morada, Localidade, CodigoPostal, Vendedor, Armazem, TabIva1, TabIva2, TabIva3, TabIva4, TaxaIva1, TaxaIva2, TaxaIva3, TaxaIva4, Iliquido1, Iliquido2, Iliquido3, Iliquido4, Desconto1, Desconto2, Desconto3, Desconto4, Iva1, Iva2, Iva3, Iva4, TotalIliquido, TotalDesconto, TotalIva, TotalGeral, Hash, HashControl, NotaCertificacao, Integrado, Utilizador, DataSys, CondPag, PagaComo ) ");
                        strIns.Append(" VALUES ");
                        strIns.Append("( @Tipo, @Numero, @Ano, @Data, @Cliente, @ClienteDescricao, @Contribuinte, @Deferencia, @Morada, @Localidade, @CodigoPostal, @Vendedor, @Armazem, @TabIva1, @TabIva2, @TabIva3, @TabIva4, @TaxaIva1, @TaxaIva2, @TaxaIva3, @TaxaIva4, @Iliquido1, @Iliquido2, @Iliquido3, @Iliquido4, @Desconto1, @Desconto2, @Desconto3, @Desconto4, @Iva1, @Iva2, @Iva3, @Iva4, @TotalIliquido, @TotalDesconto, @TotalIva, @TotalGeral, @Hash, @HashControl, @NotaCertificacao, @Integrado, @Utilizador, @DataSys, @CondPag, @PagaComo )");

                        cmdIns.CommandText = strIns.ToString();
                        cmdIns.Parameters.Clear();
                        // DBNull values from the device become SQL NULL. Strings longer than a
                        // parameter's declared size are cut to that size by SqlClient before they
                        // are sent.
                        cmdIns.Parameters.Add("@Tipo", SqlDbType.NVarChar, 3).Value = dr["Tipo"];
                        cmdIns.Parameters.Add("@Numero", SqlDbType.NVarChar, 8).Value = dr["Numero"];
                        cmdIns.Parameters.Add("@Ano", SqlDbType.NVarChar, 4).Value = dr["Ano"];
                        cmdIns.Parameters.Add("@Data", SqlDbType.NVarChar, 10).Value = dr["Data"];
                        cmdIns.Parameters.Add("@Cliente", SqlDbType.NVarChar, 10).Value = dr["Cliente"];
                        cmdIns.Parameters.Add("@ClienteDescricao", SqlDbType.NVarChar, 50).Value = dr["ClienteDescricao"];
                        cmdIns.Parameters.Add("@Contribuinte", SqlDbType.NVarChar, 15).Value = dr["Contribuinte"];
                        cmdIns.Parameters.Add("@Deferencia", SqlDbType.NVarChar, 20).Value = dr["Deferencia"];
                        cmdIns.Parameters.Add("@Morada", SqlDbType.NVarChar, 50).Value = dr["Morada"];
                        cmdIns.Parameters.Add("@Localidade", SqlDbType.NVarChar, 50).Value = dr["Localidade"];
                        cmdIns.Parameters.Add("@CodigoPostal", SqlDbType.NVarChar, 10).Value = dr["CodigoPostal"];
                        cmdIns.Parameters.Add("@Vendedor", SqlDbType.NVarChar, 2).Value = dr["Vendedor"];
                        cmdIns.Parameters.Add("@Armazem", SqlDbType.NVarChar, 3).Value = dr["Armazem"];
                        cmdIns.Parameters.Add("@TabIva1", SqlDbType.NVarChar, 2).Value = dr["TabIva1"];
                        cmdIns.Parameters.Add("@TabIva2", SqlDbType.NVarChar, 2).Value = dr["TabIva2"];
                        cmdIns.Parameters.Add("@TabIva3", SqlDbType.NVarChar, 2).Value = dr["TabIva3"];
                        cmdIns.Parameters.Add("@TabIva4", SqlDbType.NVarChar, 2).Value = dr["TabIva4"];
                        cmdIns.Parameters.Add("@TaxaIva1", SqlDbType.Money).Value = dr["TaxaIva1"];
                        cmdIns.Parameters.Add("@TaxaIva2", SqlDbType.Money).Value = dr["TaxaIva2"];
                        cmdIns.Parameters.Add("@TaxaIva3", SqlDbType.Money).Value = dr["TaxaIva3"];
                        cmdIns.Parameters.Add("@TaxaIva4", SqlDbType.Money).Value = dr["TaxaIva4"];
                        cmdIns.Parameters.Add("@Iliquido1", SqlDbType.Money).Value = dr["Iliquido1"];
                        cmdIns.Parameters.Add("@Iliquido2", SqlDbType.Money).Value = dr["Iliquido2"];
                        cmdIns.Parameters.Add("@Iliquido3", SqlDbType.Money).Value = dr["Iliquido3"];
                        cmdIns.Parameters.Add("@Iliquido4", SqlDbType.Money).Value = dr["Iliquido4"];
                        // The four per-rate discount columns are always stored as 0, while
                        // TotalDesconto further down is copied from the device row.
                        cmdIns.Parameters.Add("@Desconto1", SqlDbType.Money).Value = 0;
                        cmdIns.Parameters.Add("@Desconto2", SqlDbType.Money).Value = 0;
                        cmdIns.Parameters.Add("@Desconto3", SqlDbType.Money).Value = 0;
                        cmdIns.Parameters.Add("@Desconto4", SqlDbType.Money).Value = 0;
                        cmdIns.Parameters.Add("@Iva1", SqlDbType.Money).Value = dr["Iva1"];
                        cmdIns.Parameters.Add("@Iva2", SqlDbType.Money).Value = dr["Iva2"];
                        cmdIns.Parameters.Add("@Iva3", SqlDbType.Money).Value = dr["Iva3"];
                        cmdIns.Parameters.Add("@Iva4", SqlDbType.Money).Value = dr["Iva4"];
                        cmdIns.Parameters.Add("@TotalIliquido", SqlDbType.Money).Value = dr["TotalIliquido"];
                        cmdIns.Parameters.Add("@TotalDesconto", SqlDbType.Money).Value = dr["TotalDesconto"];
                        cmdIns.Parameters.Add("@TotalIva", SqlDbType.Money).Value = dr["TotalIva"];
                        cmdIns.Parameters.Add("@TotalGeral", SqlDbType.Money).Value = dr["TotalGeral"];
                        cmdIns.Parameters.Add("@Hash", SqlDbType.NText).Value = dr["Hash"];
                        cmdIns.Parameters.Add("@HashControl", SqlDbType.SmallInt).Value = dr["HashControl"];
                        cmdIns.Parameters.Add("@NotaCertificacao", SqlDbType.NVarChar, 100).Value = dr["NotaCertificacao"];
                        // Every imported document starts as not integrated ("N").
                        // MobVetTemDocumentosPorProcessar counts exactly these rows.
                        cmdIns.Parameters.Add("@Integrado", SqlDbType.NVarChar, 1).Value ="N";
                        cmdIns.Parameters.Add("@Utilizador", SqlDbType.NVarChar, 2).Value = dr["Utilizador"];
                        cmdIns.Parameters.Add("@DataSys", SqlDbType.DateTime).Value = dr["DataSys"];
                        cmdIns.Parameters.Add("@CondPag", SqlDbType.SmallInt).Value = dr["CondPag"];
                        cmdIns.Parameters.Add("@PagaComo", SqlDbType.NVarChar, 1).Value = dr["PagaComo"];


                        
                        try
                        {
                            cmdIns.ExecuteNonQuery();
                        }
                        catch (SqlException es)
                        {
                            // A refused document fails the whole import: nothing is committed and its message goes back.
                            t2.Rollback();
                            t.Rollback();
                            cn_sqlite.Close();
                            cn_sql.Close();
                            return es.Message;
                        }

                    }
                    // Delete all dados
                    SQLiteCommand c2 = new SQLiteCommand();
                    // The local delete joins transaction t, so the device rows disappear only if t
                    // is committed.
                    c2.Transaction = t;
                    c2.Connection = cn_sqlite;
                    c2.CommandText = "Delete from movcliente";
                    // This runs only after every MovCliente row has been inserted. An insert
                    // failure has already rolled back and returned before reaching this line.
                    c2.ExecuteNonQuery();

                    // Document lines follow the same pattern: load all MovProduto rows, insert
                    // each into Vet_movproduto, then clear the local table.
                    cmd = new SQLiteCommand();
                    strSelDoc = new StringBuilder();
                    strSelDoc.Append(" Select * ");
                    strSelDoc.Append(" from MovProduto ");
                    cmd.CommandText = strSelDoc.ToString();
                    cmd.Connection = cn_sqlite;
                    cmd.Transaction = t;
                    dt = new DataTable();
                    da = new SQLiteDataAdapter(cmd);
                    da.Fill(dt);

                    foreach (DataRow dr in dt.Rows)
                    {


                        SqlCommand cmdIns = new SqlCommand();
                        cmdIns.Transaction = t2;

                        cmdIns.Connection = cn_sql;
                        StringBuilder strIns = new StringBuilder();
                        strIns.Append(" INSERT INTO Vet_movproduto ");
                        strIns.Append("(Tipo, Numero, Ano, Data, Cliente, Vendedor, Armazem, Movimento, NumSanitario_ANIMAl, NumSanitario_SEMEN, Patologia, Produto, ProdutoDescricao, Quantidade, PVP, Preco, DescontoPer1, DescontoPer2, DescontoPer3, DescontoVal1, DescontoVal2, DescontoVal3, IvaTabela, IvaTaxa, Iliquido, Desconto, Iva, Total, ObsLinha, Integrado, Utilizador, DataSys, Unidade, GuiaRef) ");
                        strIns.Append(" VALUES ");
                        strIns.Append("(@Tipo, @Numero, @Ano, @Data, @Cliente, @Vendedor, @Armazem, @Movimento, @NumSanitario_ANIMAl, @NumSanitario_SEMEN, @Patologia, @Produto, @ProdutoDescricao, @Quantidade, @PVP, @Preco, @DescontoPer1, @DescontoPer2, @DescontoPer3, @DescontoVal1, @DescontoVal2, @DescontoVal3, @IvaTabela, @IvaTaxa, @Iliquido, @Desconto, @Iva, @Total, @ObsLinha, @Integrado, @Utilizador, @DataSys, @Unidade, @GuiaRef )");

                        cmdIns.CommandText = strIns.ToString();

                        cmdIns.Parameters.Add("@Tipo", SqlDbType.NVarChar, 3).Value = dr["Tipo"];
                        cmdIns.Parameters.Add("@Numero", SqlDbType.NVarChar, 8).Value = dr["Numero"];
                        cmdIns.Parameters.Add("@Ano", SqlDbType.NVarChar, 4).Value = dr["Ano"];
                        cmdIns.Parameters.Add("@Data", SqlDbType.NVarChar, 10).Value = dr["Data"];
                        cmdIns.Parameters.Add("@Cliente", SqlDbType.NVarChar, 10).Value = dr["Cliente"];
                        cmdIns.Parameters.Add("@Vendedor", SqlDbType.NVarChar, 2).Value = dr["Vendedor"];
                        cmdIns.Parameters.Add("@Armazem", SqlDbType.NVarChar, 3).Value = dr["Armazem"];
                        cmdIns.Parameters.Add("@Movimento", SqlDbType.NVarChar, 3).Value = dr["Movimento"];
                        cmdIns.Parameters.Add("@NumSanitario_ANIMAl", SqlDbType.NVarChar, 11).Value = dr["NumSanitario_ANIMAl"];
                        cmdIns.Parameters.Add("@NumSanitario_SEMEN", SqlDbType.NVarChar, 11).Value = dr["NumSanitario_Semen"];
                        cmdIns.Parameters.Add("@Patologia", SqlDbType.NVarChar, 50).Value = dr["Patologia"];
                        cmdIns.Parameters.Add("@Produto", SqlDbType.NVarChar, 15).Value = dr["Produto"];
                        cmdIns.Parameters.Add("@ProdutoDescricao", SqlDbType.NVarChar, 50).Value = dr["ProdutoDescricao"];
                        cmdIns.Parameters.Add("@Quantidade", SqlDbType.Money).Value = dr["Quantidade"];
                        cmdIns.Parameters.Add("@PVP", SqlDbType.NVarChar, 1).Value = dr["Pvp"];
                        cmdIns.Parameters.Add("@Preco", SqlDbType.Money).Value = dr["Preco"];
                        cmdIns.Parameters.Add("@DescontoPer1", SqlDbType.Money).Value = dr["DescontoPer1"];
                        cmdIns.Parameters.Add("@DescontoPer2", SqlDbType.Money).Value = dr["DescontoPer2"];
                        cmdIns.Parameters.Add("@DescontoPer3", SqlDbType.Money).Value = dr["DescontoPer3"];
                        cmdIns.Parameters.Add("@DescontoVal1", SqlDbType.Money).Value = dr["DescontoVal1"];
                        cmdIns.Parameters.Add("@DescontoVal2", SqlDbType.Money).Value = dr["DescontoVal2"];
                        cmdIns.Parameters.Add("@DescontoVal3", SqlDbType.Money).Value = dr["DescontoVal3"];
                        cmdIns.Parameters.Add("@IvaTabela", SqlDbType.NVarChar, 2).Value = dr["IvaTabela"];
                        cmdIns.Parameters.Add("@IvaTaxa", SqlDbType.Money).Value = dr["IvaTaxa"];
                        cmdIns.Parameters.Add("@Iliquido", SqlDbType.Money).Value = dr["Iliquido"];
                        cmdIns.Parameters.Add("@Desconto", SqlDbType.Money).Value = dr["Desconto"];
                        cmdIns.Parameters.Add("@Iva", SqlDbType.Money).Value = dr["Iva"];
                        cmdIns.Parameters.Add("@Total", SqlDbType.Money).Value = dr["Total"];
                        cmdIns.Parameters.Add("@ObsLinha", SqlDbType.NText).Value = dr["ObsLinha"];
                        // The device's own Integrado value is used, unless the check below
                        // overrides it.
                        cmdIns.Parameters.Add("@Integrado", SqlDbType.NVarChar, 1).Value = dr["Integrado"];
                        cmdIns.Parameters.Add("@Utilizador", SqlDbType.NVarChar, 2).Value = dr["Utilizador"];
                        cmdIns.Parameters.Add("@DataSys", SqlDbType.DateTime).Value = dr["DataSys"];
                        cmdIns.Parameters.Add("@Unidade", SqlDbType.NVarChar, 3).Value = dr["Unidade"];
                        cmdIns.Parameters.Add("@GuiaRef", SqlDbType.NVarChar, 20).Value = dr["GuiaRef"];


                        // Lines whose Movimento is CIO, DIA, PAR or ABO are stored as already
                        // integrated ("S"). Any other code keeps the device value. The comparison
                        // is exact and case-sensitive.
                        if ((dr["Movimento"].ToString() == "CIO") || (dr["Movimento"].ToString() == "DIA") || (dr["Movimento"].ToString() == "PAR") || (dr["Movimento"].ToString() == "ABO"))
                        {
                            cmdIns.Parameters["@Integrado"].Value = "S";
                        }
                        
                       
                        
                            // Unlike the document inserts, this call has no try block. An
                            // SqlException here leaves the method by exception before either
                            // Commit.
                            cmdIns.ExecuteNonQuery();

                        

                    }

                    // Delete all dados

                    SQLiteCommand cc = new SQLiteCommand();
                    // MovProduto is cleared inside transaction t, in the same way as MovCliente.
                    cc.Connection = cn_sqlite;
                    cc.Transaction = t;
                    cc.CommandText = "Delete from MovProduto";
                    cc.ExecuteNonQuery();


                    // Only semen rows flagged ParaCriar=1 are sent. These rows are not deleted or
                    // unflagged on the device.
                    cmd = new SQLiteCommand();
                    strSelDoc = new StringBuilder();
                    strSelDoc.Append(" Select * ");
                    strSelDoc.Append(" from Semen where ParaCriar=1 ");
                    cmd.CommandText = strSelDoc.ToString();
                    cmd.Connection = cn_sqlite;
                    cmd.Transaction = t;
                    dt = new DataTable();
                    da = new SQLiteDataAdapter(cmd);
                    da.Fill(dt);

                    foreach (DataRow dr in dt.Rows)
                    {


                        SqlCommand cmdIns = new SqlCommand();
                        cmdIns.Transaction = t2;

                        cmdIns.Connection = cn_sql;
                        StringBuilder strIns = new StringBuilder();
                        strIns.Append("INSERT INTO Vet_TabSemen (NumSanitario, Descricao, Tipo, Raca, Activo, Fornecedor,Produto, utilizador,datasys) ");
                        // The utilizador column is fixed to '00' and datasys to the server's
                        // current time, instead of being taken from the device.
                        strIns.Append("VALUES (@NumSanitario, @Descricao, @Tipo, @Raca, @Activo, @Fornecedor,@Produto, '00',getdate() ) ");


                        cmdIns.CommandText = strIns.ToString();

                        cmdIns.Parameters.Add("@NumSanitario", SqlDbType.NVarChar, 11).Value = dr["NumSanitario"];
                        cmdIns.Parameters.Add("@Descricao", SqlDbType.NVarChar, 50).Value = dr["Descricao"];
                        cmdIns.Parameters.Add("@Tipo", SqlDbType.NVarChar, 50).Value = dr["Tipo"];
                        cmdIns.Parameters.Add("@Raca", SqlDbType.NVarChar, 50).Value = dr["Raca"];
                        cmdIns.Parameters.Add("@Activo", SqlDbType.NVarChar, 3).Value = dr["Activo"];
                        cmdIns.Parameters.Add("@Fornecedor", SqlDbType.NVarChar, 10).Value = dr["Fornecedor"];
                        cmdIns.Parameters.Add("@Produto", SqlDbType.NVarChar, 15).Value = dr["Produto"];


                        
                            // An SqlException on one semen row is caught and ignored. That row is
                            // skipped and the loop goes on with the next.
                            try
                            {
                                cmdIns.ExecuteNonQuery();
                            }
                            catch(SqlException ex)
                            {

                            }
                        


                    }

                    //Animais 

                    

                    cmd = new SQLiteCommand();
                    // New animals are taken from rows with ParaCriar=1 and inserted with the same
                    // fixed utilizador and server time as semen.
                    strSelDoc = new StringBuilder();
                    strSelDoc.Append(" Select * ");
                    strSelDoc.Append(" from Animais where ParaCriar=1 ");
                    cmd.CommandText = strSelDoc.ToString();
                    cmd.Connection = cn_sqlite;
                    cmd.Transaction = t;
                    dt = new DataTable();
                    da = new SQLiteDataAdapter(cmd);
                    da.Fill(dt);

                    foreach (DataRow dr in dt.Rows)
                    {


                        SqlCommand cmdIns = new SqlCommand();
                        cmdIns.Transaction = t2;

                        cmdIns.Connection = cn_sql;
                        StringBuilder strIns = new StringBuilder();
                        strIns.Append("INSERT INTO Vet_TabAnimais (NumSanitario, Descricao, Tipo, Raca, Activo, ProprietarioActual,DiasQuebraParto, DiasGestacao,utilizador,datasys) ");
                        strIns.Append("VALUES (@NumSanitario, @Descricao, @Tipo, @Raca, @Activo, @ProprietarioActual,@DiasQuebraParto, @DiasGestacao,'00',getdate() ) ");


                        cmdIns.CommandText = strIns.ToString();

                        cmdIns.Parameters.Add("@NumSanitario", SqlDbType.NVarChar, 11).Value = dr["NumSanitario"];
                        cmdIns.Parameters.Add("@Descricao", SqlDbType.NVarChar, 50).Value = dr["Descricao"];
                        cmdIns.Parameters.Add("@Tipo", SqlDbType.NVarChar, 50).Value = dr["Tipo"];
                        cmdIns.Parameters.Add("@Raca", SqlDbType.NVarChar, 50).Value = dr["Raca"];
                        cmdIns.Parameters.Add("@Activo", SqlDbType.NVarChar, 3).Value = dr["Activo"];
                        cmdIns.Parameters.Add("@DiasQuebraParto", SqlDbType.SmallInt).Value = dr["DiasQuebraParto"];
                        cmdIns.Parameters.Add("@DiasGestacao", SqlDbType.SmallInt).Value = dr["DiasGestacao"];
                        cmdIns.Parameters.Add("@ProprietarioActual", SqlDbType.NVarChar, 10).Value = dr["ProprietarioActual"];


                        // A failed animal insert is ignored in the same way as a semen insert.
                        try
                        {
                            cmdIns.ExecuteNonQuery();
                        }
                        catch (SqlException ex)
                        {

                        }
                    }

                    // Rows with ParaActualizar=1 only push their current owner to the server. Each
                    // row is matched on NumSanitario.
                    cmd = new SQLiteCommand();
                    strSelDoc = new StringBuilder();
                    strSelDoc.Append(" Select * ");
                    strSelDoc.Append(" from Animais where ParaActualizar=1 ");
                    cmd.CommandText = strSelDoc.ToString();
                    cmd.Connection = cn_sqlite;
                    cmd.Transaction = t;
                    dt = new DataTable();
                    da = new SQLiteDataAdapter(cmd);
                    da.Fill(dt);

                    foreach (DataRow dr in dt.Rows)
                    {


                        SqlCommand cmdIns = new SqlCommand();
                        cmdIns.Transaction = t2;

                        cmdIns.Connection = cn_sql;
                        StringBuilder strIns = new StringBuilder();
                        // An update that matches no server animal affects zero rows and raises no
                        // error.
                        strIns.Append("UPDATE Vet_TabAnimais Set ProprietarioActual=@ProprietarioActual Where NumSanitario=@NumSanitario ");


                        cmdIns.CommandText = strIns.ToString();

                        cmdIns.Parameters.Add("@NumSanitario", SqlDbType.NVarChar, 11).Value = dr["NumSanitario"];
                        cmdIns.Parameters.Add("@ProprietarioActual", SqlDbType.NVarChar, 10).Value = dr["ProprietarioActual"];

                        cmdIns.ExecuteNonQuery();
                    }

                    // SQL Server is committed before SQLite. If the SQLite commit then fails, the
                    // server data is already kept.
                    t2.Commit();
                    t.Commit();


                    // Connections are closed and disposed only on this success path and in the
                    // document-insert catch.
                    da.Dispose();
                    cn_sqlite.Close();
                    cn_sql.Close();
                    cn_sqlite.Dispose();
                    cn_sql.Dispose();

                    // The device file is removed after a successful import. A failed delete is
                    // ignored and the call still returns "0".
                    try
                    {
                        File.Delete(filename);
                    }
                    catch
                    {
                        
                    }

               #endregion

            }

            return ret;
        }

   

      

    

        /// <summary>
        /// Returns how many documents for one user on the server are not yet integrated. It opens
        /// and closes its own connection on every call.
        /// </summary>
        public int MobVetTemDocumentosPorProcessar(string Utilizador, string s, string db, string u, string p)
        {
            SqlConnection conn = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            conn.Open();

            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            // with(nolock) lets the count see rows that other transactions have not committed.
            // Rows whose integrado is NULL are not counted, because NULL<>'S' is not true in SQL.
            cmd.CommandText = "Select count(*) from Vet_MovCliente with(nolock) Where utilizador=@utilizador and integrado<>'S' ";
            cmd.Parameters.Add("@utilizador", SqlDbType.NVarChar, 2).Value = Utilizador;

            // count(*) comes back from SQL Server as int, so the direct cast holds.
            int count = (int)cmd.ExecuteScalar();
            cmd.Dispose();
            conn.Close();
            conn.Dispose();

            return count;
        }



        #region LOCKVENDEDOR

        /// <summary>
        /// Uses the existence of a session temp table as a per-seller lock. With RemoveLock false,
        /// it returns true only when no such table exists yet and this call creates one. With
        /// RemoveLock true, it drops the table. The lock belongs to the conn session and ends when
        /// that session ends, if it has not been dropped before.
        /// </summary>
        private bool LockVendedor(SqlConnection conn, string DBName, string Vendedor, bool RemoveLock)
        {
             
            //Transferência de dados 
            //É feito o Lock do Vendedor na BD para que os processos possam ser tratados de um em um

            bool ret = false;

            if (!RemoveLock)
            {
                // Temp tables of every session are listed in tempdb, and SQL Server pads local
                // temp table names there. That is why the name is matched with LIKE and wildcards
                // on both sides.
                string selectTempDB = "Select count(*) as Contagem from tempdb..sysobjects where name like @LockName";

                SqlCommand cmdSelLock = new SqlCommand();
                cmdSelLock.Connection = conn;
                cmdSelLock.CommandText = selectTempDB;
                // For example, DBName "Db1" and Vendedor "07" give the pattern "%Db1vendedor07%".
                cmdSelLock.Parameters.Add("@LockName", SqlDbType.NVarChar).Value = string.Format("%{0}vendedor{1}%", DBName, Vendedor);
                try
                {
                    int contLock = MainMod.drint(cmdSelLock.ExecuteScalar());
                    cmdSelLock.Dispose();
                    // A match means another session already holds the lock, so a warning is logged
                    // and false is returned without creating anything.
                    if (contLock > 0)
                    {
                        WriteEventLog(null, "LockVendedor", "Lock Seller Lock already exists", EventLogEntryType.Warning);
                        return false;
                    }

                }
                catch (SqlException ex)
                {

                    WriteEventLog(ex, "LockVendedor", "Can't Lock seller", EventLogEntryType.Error);
                    return false;
                }

                StringBuilder strLock = new StringBuilder();
                // The table built from the same example is [#Db1vendedor07] with a single identity
                // column; its contents are never used.
                strLock.AppendFormat("Create Table {0} (\r\n", LockTableName(DBName, Vendedor));
                strLock.Append("NumRegisto numeric (18,0) identity (1,1) not null)");



                cmdSelLock = new SqlCommand();
                cmdSelLock.Connection = conn;
                cmdSelLock.CommandText = strLock.ToString();
                try
                {
                    cmdSelLock.ExecuteNonQuery();
                    ret = true;
                }
                catch (SqlException ex)
                {
                    WriteEventLog(ex, "LockVendedor", "Seller lock is not locked", EventLogEntryType.Error);
                    ret = false;
                }
            }

            else
            {
                // unlock

                try
                {
                    // The drop must run on the same connection that created the table, because a
                    // local temp table is visible only to its own session.
                    SqlCommand cmdDrop = new SqlCommand();
                    cmdDrop.Connection = conn;
                    cmdDrop.CommandText = string.Format("drop table {0} ", LockTableName(DBName, Vendedor));
                    cmdDrop.ExecuteNonQuery();

                }
                catch (SqlException ex)
                {
                    ret = false;
                    WriteEventLog(ex, "LockVendedor", "Unlock Vendedor", EventLogEntryType.Error);
                }
            }


            return ret;
        }

        /// <summary>
        /// Joins the base folder and db_filename, and throws ArgumentException if the resolved path
        /// is not strictly inside that folder.
        /// </summary>
        private static string ServerFilePath(string db_filename)
        {
            string basePath = MainMod.GetServerBasePath();
            string fullpath = string.Format("{0}\\{1}", basePath, db_filename);
            // The trailing separator is trimmed and then added back once, so a base given with or
            // without a final slash becomes the same prefix.
            string baseFull = Path.GetFullPath(string.Format("{0}\\", basePath)).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string target = Path.GetFullPath(fullpath);
            // For example, with base folder B, "x.db" resolves to B\x.db and passes, while
            // "..\x.db" resolves outside B and throws. An empty name resolves to the folder
            // itself, fails the length test and also throws.
            if (!target.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase) || target.Length <= baseFull.Length)
            {
                throw new ArgumentException("Invalid database file name.", "db_filename");
            }
            // The joined path is returned as built, not the resolved one used for the check.
            return fullpath;
        }

        /// <summary>
        /// Builds the lock table name used by both the create and the drop in LockVendedor.
        /// </summary>
        private static string LockTableName(string DBName, string Vendedor)
        {
            string name = string.Format("#{0}vendedor{1}", DBName, Vendedor);
            // Wraps the name in brackets and doubles any "]" so the result stays a single quoted
            // identifier. For example, "#Db1vendedor07" becomes "[#Db1vendedor07]".
            return "[" + name.Replace("]", "]]") + "]";
        }

        #endregion




        /// <summary>
        /// Writes one entry to the Windows Application log under the EAndroidTransfer source. The
        /// entry has the procedure and operation text, plus exception details when ex is not null.
        /// </summary>
        private void WriteEventLog(Exception ex, string Proc, string Operation, EventLogEntryType tipo)
        {
            EventLog log = new EventLog("Application", ".", "EAndroidTransfer");
            // Defines message to send to Event Viewer
            StringBuilder str = new StringBuilder();
            str.AppendFormat("Proc: {0}\r\n", Proc);
            str.AppendFormat("Operation: {0}\r\n", Operation);


            if (ex != null)
            {
                str.AppendFormat("Exception Message: {0}\r\n", ex.Message);
                // When there is an inner exception, its message and stack trace are added. The
                // outer exception contributes only its message.
                if (ex.InnerException != null)
                {
                    if (ex.InnerException.Message != null)
                    {
                        str.AppendFormat("Inner Exception Message: {0}\r\n", ex.InnerException.Message);
                    }

                    if (ex.InnerException.StackTrace != null)
                    {
                        str.AppendFormat("Exception StackTrace: {0}\r\n", ex.InnerException.StackTrace);

                    }

                }
            }

            // tipo sets the entry level, such as Warning for a lock already held or Error for a
            // failed SQL call.
            log.WriteEntry(str.ToString(), tipo);
        }
    }
}
