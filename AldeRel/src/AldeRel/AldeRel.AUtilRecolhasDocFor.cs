/*
 * Receives a SQLite database uploaded from a device, checks a licence, writes the bytes to a file
 * under the server base folder and copies the rows of its DocFor table into PDA_DocFor on SQL
 * Server inside one transaction. Before that copy, the first ';'-separated part of the Comando
 * text in the device's Configura table is compared with the one in PDA_Servico, and the server
 * value is replaced when the device's is greater. Two private helpers do the opposite direction:
 * they read one product, and its stock per dimension combination, from SQL Server and insert them
 * into a SQLite database. Every method reports through its return string, with "exp_" marking a
 * failure.
 */
using System;
using System.Data;
using System.IO;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Text;
using System.Security.Cryptography;

namespace AldeRel {
    public partial class AldeRel : EN_IAndroidImport {

        /// <summary>
        /// Copies every distinct dimension combination of one product (warehouse, location, season,
        /// sex, reference, model, colour, size, length, supplier) from MovProduto into the SQLite
        /// Referencias table, with its computed stock. Both connections must already be open.
        /// Returns "" on success and leaves both connections open for the caller. On any failure it
        /// closes and disposes both connections and returns "exp_Referencias " plus the message, so
        /// the caller must not use them afterwards.
        /// </summary>
        private string CopiaReferenciasAUtil(SqlConnection connSQL, SQLiteConnection connSQLite, string Produto) {
            StringBuilder sqlString1 = new StringBuilder();
            StringBuilder sqlString2 = new StringBuilder();
            sqlString1.Append(" select Distinct Movproduto.Armazem,MovProduto.Localizacao,Movproduto.Estacao,Movproduto.Sexo,Movproduto.Referencia,Movproduto.Modelo,Movproduto.Cor,Movproduto.Tamanho,Movproduto.Comprimento,Movproduto.Fornece  ");
            // Stock is the sum of QuantNormal over moves marked E+ or S-, minus the sum over moves
            // marked E- or S+, matched on the same product and all ten dimension columns. IsNull
            // turns a side with no moves into 0. Example: moves E+ 10, S- 1 and S+ 4 give (10 + 1)
            // - 4 = 7.
            sqlString1.Append(",Existencia=IsNull((Select sum(MP.QuantNormal) from MovProduto as MP With (NoLock) where Mp.Codigo=Movproduto.Codigo and Mp.Armazem=Movproduto.Armazem and (Mp.AfectaStk='E+' or Mp.AfectaStk='S-') and Mp.Localizacao=MovProduto.Localizacao and MP.Estacao=Movproduto.Estacao and MP.Sexo=Movproduto.Sexo and MP.Referencia=Movproduto.Referencia and MP.Modelo=Movproduto.Modelo and MP.Cor=Movproduto.Cor and MP.Tamanho=Movproduto.Tamanho and MP.Comprimento=Movproduto.Comprimento and MP.Fornece=Movproduto.Fornece ),0) ");
            sqlString1.Append("-IsNull((Select sum(MP.QuantNormal) from MovProduto as MP With (NoLock) where Mp.Codigo=Movproduto.Codigo  and Mp.Armazem=Movproduto.Armazem and (Mp.AfectaStk='E-' or Mp.AfectaStk='S+')and Mp.Localizacao=MovProduto.Localizacao and MP.Estacao=Movproduto.Estacao and MP.Sexo=Movproduto.Sexo and MP.Referencia=Movproduto.Referencia and MP.Modelo=Movproduto.Modelo and MP.Cor=Movproduto.Cor and MP.Tamanho=Movproduto.Tamanho and MP.Comprimento=Movproduto.Comprimento and MP.Fornece=Movproduto.Fornece  ),0) ");
            sqlString1.Append(" from Movproduto With (NoLock) ");
            // The inner join keeps rows only when the product exists in Produtos with Referencia
            // equal to '1'; for any other product the reader is empty and nothing is inserted, yet
            // the method still returns "".
            sqlString1.Append(" inner join Produtos on (Produtos.Codigo=MovProduto.Codigo and produtos.Referencia='1') ");
            sqlString1.Append(" where Movproduto.codigo=@Produto ");
            sqlString1.Append(" order by Movproduto.Armazem,MovProduto.Localizacao,Movproduto.Estacao,Movproduto.Sexo,Movproduto.Referencia,Movproduto.Modelo,Movproduto.Cor,Movproduto.Tamanho,Movproduto.Comprimento,Movproduto.Fornece   ");

            SqlCommand cmd = new SqlCommand();
            cmd.Connection = connSQL;
            cmd.Parameters.Add("@Produto", SqlDbType.VarChar, 15).Value = Produto;
            cmd.CommandText = sqlString1.ToString();

            // The insert command and its parameters are built once, and only the values change for
            // each source row.
            SQLiteCommand insert = new SQLiteCommand();
            insert.Connection = connSQLite;
            insert.Parameters.Clear();
            insert.Parameters.Add("@Armazem", DbType.String);
            insert.Parameters.Add("@Localizacao", DbType.String);
            insert.Parameters.Add("@Estacao", DbType.String);
            insert.Parameters.Add("@Sexo", DbType.String);
            insert.Parameters.Add("@Referencia", DbType.String);
            insert.Parameters.Add("@Modelo", DbType.String);
            insert.Parameters.Add("@Cor", DbType.String);
            insert.Parameters.Add("@Tamanho", DbType.String);
            insert.Parameters.Add("@Comprimento", DbType.String);
            insert.Parameters.Add("@Fornece", DbType.String);
            insert.Parameters.Add("@Existencia", DbType.Decimal);

            sqlString2.Append("Insert Into Referencias (");
            sqlString2.Append(" Armazem, Localizacao, Estacao, Sexo, Referencia, Modelo, Cor, Tamanho, Comprimento, Fornece, Existencia");
            sqlString2.Append(") Values (");
            sqlString2.Append(" @Armazem, @Localizacao, @Estacao, @Sexo, @Referencia, @Modelo, @Cor, @Tamanho, @Comprimento, @Fornece, @Existencia ");
            sqlString2.Append(")");

            insert.CommandText = sqlString2.ToString();
            try {
                // Each row read from SQL Server produces exactly one SQLite insert. The reader
                // stays open on connSQL during the loop, so connSQL can run no other reader until
                // it closes.
                SqlDataReader dr1 = cmd.ExecuteReader();
                while (dr1.Read()) {
                    insert.Parameters["@Armazem"].Value = dr1["Armazem"].ToString();
                    insert.Parameters["@Localizacao"].Value = dr1["Localizacao"].ToString();
                    insert.Parameters["@Estacao"].Value = dr1["Estacao"].ToString();
                    insert.Parameters["@Sexo"].Value = dr1["Sexo"].ToString();
                    insert.Parameters["@Referencia"].Value = dr1["Referencia"].ToString();
                    insert.Parameters["@Modelo"].Value = dr1["Modelo"].ToString();
                    insert.Parameters["@Cor"].Value = dr1["Cor"].ToString();
                    insert.Parameters["@Tamanho"].Value = dr1["Tamanho"].ToString();
                    insert.Parameters["@Comprimento"].Value = dr1["Comprimento"].ToString();
                    insert.Parameters["@Fornece"].Value = dr1["Fornece"].ToString();
                    // Existencia goes through MainMod.drdecimal instead of ToString, so it is
                    // bound to the DbType.Decimal parameter as a number, not as text.
                    insert.Parameters["@Existencia"].Value = MainMod.drdecimal(dr1["Existencia"]);
                    insert.ExecuteNonQuery();
                }
                dr1.Close();
                dr1.Dispose();
            } catch (Exception ex) {
                insert.Dispose();
                connSQLite.Close();
                connSQLite.Dispose();
                cmd.Dispose();
                connSQL.Close();
                connSQL.Dispose();
                return String.Format("exp_{0} {1}", "Referencias", ex.Message);
            }

            // Only the two commands are disposed on success; the connections belong to the caller.
            insert.Dispose();
            cmd.Dispose();
            return "";
        }
        /// <summary>
        /// Copies the row of one product from Produtos into the SQLite Produto table, together with
        /// its sale VAT rate and included flag. It uses the same open-connection, return-string and
        /// dispose-on-failure contract as CopiaReferenciasAUtil. The left outer join still returns
        /// a product whose IvaTabVenda matches no TabIva row, with Taxa and Incluido as NULL; those
        /// then pass through MainMod.drdecimal and MainMod.drint.
        /// </summary>
        private string CopiaProdutoAUtil(SqlConnection connSQL, SQLiteConnection connSQLite, string Produto) {
            StringBuilder sqlString1 = new StringBuilder();
            StringBuilder sqlString2 = new StringBuilder();
            sqlString1.Append(" Select Produtos.Foto,Produtos.Observa, Produtos.Codigo,Produtos.Descricao, Produtos.PrecoVenda1, Produtos.PrecoVenda2, Produtos.PrecoVenda3, Produtos.PrecoVenda4, ");
            sqlString1.Append(" Produtos.PrecoVenda5, Produtos.PrecoVenda6, Produtos.PrecoVenda7, Produtos.Lote, Produtos.Referencia, TabIva.Incluido, TabIva.Taxa, Produtos.FormulaLote, Produtos.ControlaDataValidade_Fabrico, Produtos.UnidadeVenda ");
            sqlString1.Append(" From Produtos with (nolock)  Left outer join TabIva on TabIva.Codigo=Produtos.IvaTabVenda  where Produtos.Codigo=@Produto ");

            SqlCommand cmd = new SqlCommand();
            cmd.Connection = connSQL;
            cmd.Parameters.Add("@Produto", SqlDbType.VarChar, 15).Value = Produto;
            cmd.CommandText = sqlString1.ToString();

            SQLiteCommand insert = new SQLiteCommand();
            insert.Connection = connSQLite;
            insert.Parameters.Clear();
            insert.Parameters.Add("@Codigo", DbType.String);
            insert.Parameters.Add("@Descricao", DbType.String);
            insert.Parameters.Add("@PrecoVenda1", DbType.Decimal);
            insert.Parameters.Add("@PrecoVenda2", DbType.Decimal);
            insert.Parameters.Add("@PrecoVenda3", DbType.Decimal);
            insert.Parameters.Add("@PrecoVenda4", DbType.Decimal);
            insert.Parameters.Add("@PrecoVenda5", DbType.Decimal);
            insert.Parameters.Add("@PrecoVenda6", DbType.Decimal);
            insert.Parameters.Add("@PrecoVenda7", DbType.Decimal);
            insert.Parameters.Add("@Lote", DbType.Int32);
            insert.Parameters.Add("@Referencia", DbType.String);
            insert.Parameters.Add("@IvaIncluido", DbType.Int32);
            insert.Parameters.Add("@TaxaIva", DbType.Decimal);
            insert.Parameters.Add("@UnidadeVenda", DbType.String);
            insert.Parameters.Add("@FormulaLote", DbType.Int32);
            insert.Parameters.Add("@ControlaDataValidade_Fabrico", DbType.Int32);
            insert.Parameters.Add("@Foto", DbType.Object);
            insert.Parameters.Add("@Observa", DbType.String);
            sqlString2.Append("Insert Into Produto (");
            sqlString2.Append(" Codigo, Descricao, PrecoVenda1, PrecoVenda2, PrecoVenda3, PrecoVenda4, PrecoVenda5, PrecoVenda6, PrecoVenda7, UnidadeVenda, Lote, Referencia, IvaIncluido, TaxaIva, FormulaLote, ControlaDataValidade_Fabrico, Foto, Observa");
            sqlString2.Append(") Values (");
            sqlString2.Append(" @Codigo, @Descricao, @PrecoVenda1, @PrecoVenda2, @PrecoVenda3, @PrecoVenda4, @PrecoVenda5, @PrecoVenda6, @PrecoVenda7, @UnidadeVenda, @Lote, @Referencia, @IvaIncluido, @TaxaIva, @FormulaLote, @ControlaDataValidade_Fabrico, @Foto, @Observa ");
            sqlString2.Append(")");

            insert.CommandText = sqlString2.ToString();
            try {
                SqlDataReader dr1 = cmd.ExecuteReader();
                while (dr1.Read()) {
                    insert.Parameters["@Codigo"].Value = dr1["Codigo"].ToString();
                    insert.Parameters["@Descricao"].Value = dr1["Descricao"].ToString();
                    insert.Parameters["@PrecoVenda1"].Value = MainMod.drdecimal(dr1["PrecoVenda1"]);
                    insert.Parameters["@PrecoVenda2"].Value = MainMod.drdecimal(dr1["PrecoVenda2"]);
                    insert.Parameters["@PrecoVenda3"].Value = MainMod.drdecimal(dr1["PrecoVenda3"]);
                    insert.Parameters["@PrecoVenda4"].Value = MainMod.drdecimal(dr1["PrecoVenda4"]);
                    insert.Parameters["@PrecoVenda5"].Value = MainMod.drdecimal(dr1["PrecoVenda5"]);
                    insert.Parameters["@PrecoVenda6"].Value = MainMod.drdecimal(dr1["PrecoVenda6"]);
                    insert.Parameters["@PrecoVenda7"].Value = MainMod.drdecimal(dr1["PrecoVenda7"]);
                    // UnidadeVenda, Foto and Observa are bound as the raw reader values, not
                    // through ToString, so a database NULL is passed on as DBNull. Foto goes
                    // through the DbType.Object parameter unchanged.
                    insert.Parameters["@UnidadeVenda"].Value = dr1["UnidadeVenda"];
                    insert.Parameters["@Lote"].Value = MainMod.drint(dr1["Lote"]);
                    insert.Parameters["@IvaIncluido"].Value = MainMod.drint(dr1["Incluido"]);
                    insert.Parameters["@Referencia"].Value = dr1["Referencia"].ToString();
                    insert.Parameters["@TaxaIva"].Value = MainMod.drdecimal(dr1["Taxa"]);
                    insert.Parameters["@FormulaLote"].Value = MainMod.drint(dr1["FormulaLote"]);
                    insert.Parameters["@ControlaDataValidade_Fabrico"].Value = MainMod.drint(dr1["ControlaDataValidade_Fabrico"]);
                    insert.Parameters["@Foto"].Value = dr1["Foto"];
                    insert.Parameters["@Observa"].Value = dr1["Observa"];
                    insert.ExecuteNonQuery();
                }
                dr1.Close();
                dr1.Dispose();
            } catch (Exception ex) {
                insert.Dispose();
                connSQLite.Close();
                connSQLite.Dispose();
                cmd.Dispose();
                connSQL.Close();
                connSQL.Dispose();
                // Only the table name in the message differs from the other helper, which lets the
                // caller tell which copy failed.
                return String.Format("exp_{0} {1}", "Produto", ex.Message);
            }

            insert.Dispose();
            cmd.Dispose();
            return "";
        }

        /// <summary>
        /// Tells whether a file path lies strictly inside a folder. Both paths are made absolute
        /// with Path.GetFullPath, which also resolves ".." segments, and a backslash is appended to
        /// the folder first. Without that backslash a folder C:\srv would match C:\srv2\a.db.
        /// Example: with folder C:\srv, the file C:\srv\..\x.db resolves to C:\x.db, which does not
        /// start with C:\srv\, so the result is false. The length test rejects a target that is the
        /// folder itself, and the comparison ignores case.
        /// </summary>
        private static bool FicheiroDentroDaPasta(string pastaBase, string ficheiro) {
            string baseFull = Path.GetFullPath(pastaBase + "\\");
            string alvoFull = Path.GetFullPath(ficheiro);
            return alvoFull.Length > baseFull.Length && alvoFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns "" when pp does not match, "exp_..." on a licence or processing failure, "0"
        /// when the transaction committed with nothing inserted or skipped as processed, and
        /// otherwise an "inf_" summary. s, db, u and p build the SQL Server connection string;
        /// db_filename and db_data are the device database; sl, ul and pl go only to the licence
        /// lookup.
        /// </summary>
        public string AUtil_RecolhasDocFor(int pp, string Data, string AssemblyKeyp, string s, string db, string u, string p, string db_filename, byte[] db_data, string sl, string ul, string pl) {
            // devolve o resultado da operação efectuada
            string result = "";
            // Any other value of pp ends the call with an empty result before anything is read or
            // written.
            if (pp != 451263) {
                return "";
            }

            // verifica se o utilizador possue licença válida ou se esta licença ainda está dentro do prazo
            try {
                CWEuroLic objLic = new CWEuroLic();
                LicencasMan.Licenca_File lic_File_Rec = objLic.LicInfo(154826, sl, ul, pl);
                LicencasMan.Aplicacao l_rec = null;
                l_rec = lic_File_Rec.Lic.GetAplicacao("GES123");
                if (l_rec != null) {
                    // The end date is compared as text with today formatted as yyyy-MM-dd, so text
                    // order matches date order only when DataFimContrato uses the same format.
                    // Only an earlier end date is rejected; an end date equal to today still
                    // passes.
                    if (l_rec.DataFimContrato.CompareTo(DateTime.Now.ToString("yyyy-MM-dd")) < 0) {
                        return String.Format("exp_Expired agreement on {0}", l_rec.DataFimContrato);
                    }
                } else {
                    // A licence without an entry for that application code is refused.
                    return "exp_Unsupported application!";
                }
            } catch (Exception exLic) {
                // Any exception while reading the licence becomes the result, and no file or
                // database is touched.
                return String.Format("exp_{0}", exLic.Message);
            }



            // cria-se o nome base para o ficheiro da base de dados anexada
            string sBasePath = MainMod.GetServerBasePath();
            // The file name comes from the caller, so the path is checked against the base folder
            // before anything is written.
            string sTargetFile = String.Format("{0}\\{1}", sBasePath, db_filename);
            // iTotal counts rows inserted into PDA_DocFor, replaced rows included;
            // iTotalProcessados counts device rows skipped because the server already holds them
            // with Processado 'S'. Both feed the summary at the end.
            int iTotal = 0;
            int iTotalProcessados = 0;
            // The connections are declared outside the try so the outer catch can dispose
            // whichever of them was already created.
            SQLiteConnection connecti = null;
            SqlConnection conn1 = null;
            SqlConnection conn2 = null;

            try {
                // Throwing here sends control to the outer catch, which returns "exp_Invalid
                // database file name."
                if (!FicheiroDentroDaPasta(sBasePath, sTargetFile)) {
                    throw new UnauthorizedAccessException("Invalid database file name.");
                }

                // le-se a base de dados do campo da apk e guarda-se num ficheiro na pasta de trabalho
                byte[] arrDb = db_data;
                // FileMode.Create replaces any existing file with the same name. A null db_data
                // throws and ends up as an "exp_" result.
                using (FileStream fsDestino = new FileStream(sTargetFile, FileMode.Create)) {
                    fsDestino.Write(arrDb, 0, arrDb.Length);
                }

                // abre-se a ligação sqlite ao ficheiro da base de dados do dispositivo
                connecti = new SQLiteConnection(MainMod.ConnStrDB(sTargetFile));
                connecti.Open();

                SQLiteCommand cmdDocFor = new SQLiteCommand(connecti);
                // Every device row is loaded into memory at once, ordered by Tipo and Fornecedor,
                // which is also the order of the server inserts. Each of the columns read in the
                // loop must exist, or the row access throws and the transaction is rolled back.
                cmdDocFor.CommandText = "Select * from " + "DocFor" + " Order by Tipo,Fornecedor";
                SQLiteDataAdapter daDocFor = new SQLiteDataAdapter(cmdDocFor);
                DataTable dtDocFor = new DataTable();
                daDocFor.Fill(dtDocFor);

                DateTime dataJuncao = DateTime.Now;
                // abre as ligações à base de dados principal
                conn1 = new SqlConnection();
                conn1.ConnectionString = MainMod.ConnStrManual(s, db, u, p);
                conn1.Open();
                conn2 = new SqlConnection();
                conn2.ConnectionString = MainMod.ConnStrManual(s, db, u, p);
                conn2.Open();

                string dataLocal = "";
                string dataLocalSQLite = "";
                string dataRemota = "";
                string dataRemotaSQLite = "";

                // data da sqlite
                SQLiteCommand cmdConfigura = new SQLiteCommand();
                cmdConfigura.CommandText = "Select Comando from Configura";
                cmdConfigura.Connection = connecti;
                SQLiteDataReader drConfigura = cmdConfigura.ExecuteReader();
                // Only the first Configura row is used, and its date is the text before the first
                // ';'. Example: "A;B;C" gives "A". An empty or blank Comando leaves dataLocal
                // empty.
                if (drConfigura.Read()) {
                    dataLocalSQLite = drConfigura["Comando"].ToString();
                    if (dataLocalSQLite.Trim().Length > 0) {
                        string[] partesComando = dataLocalSQLite.Split(';');
                        dataLocal = partesComando[0];
                    }
                }

                drConfigura.Close();

                // data da sqlserver
                SqlCommand cmd1 = new SqlCommand();
                cmd1.Connection = conn2;
                cmd1.CommandText = "Select Comando from PDA_Servico";
                SqlDataReader dr1 = cmd1.ExecuteReader();

                if (dr1.Read()) {
                    dataRemotaSQLite = dr1["Comando"].ToString();
                    if (dataRemotaSQLite.Trim().Length > 0) {
                        string[] data1 = dataRemotaSQLite.Split(';');
                        dataRemota = data1[0];
                    }
                }

                dr1.Close();
                dr1.Dispose();

                // se a data da sqlite existente for superior à da remota faz update
                if (dataLocal.CompareTo(dataRemota) > 0) {
                    if (dataLocalSQLite.Trim().Length != 0) {
                        // The server table is emptied and then given one row holding the device's
                        // whole Comando text, not just its first part.
                        cmd1.CommandText = "Delete from PDA_Servico";
                        cmd1.ExecuteNonQuery();
                        // The parameter is added only after the delete has run, since the delete
                        // needs none.
                        cmd1.Parameters.Add("@Comando", SqlDbType.Text).Value = dataLocalSQLite;
                        cmd1.CommandText = "Insert Into PDA_Servico (Comando) Values (@Comando)";
                        cmd1.ExecuteNonQuery();
                    }
                }

                cmd1.Dispose();


                // fim data sqlserver

                SqlCommand cmdi = new SqlCommand();
                cmdi.Connection = conn2;
                // Every delete and insert into PDA_DocFor goes through cmdi on this transaction,
                // so the whole batch is committed or rolled back together.
                SqlTransaction trans1 = conn2.BeginTransaction();
                cmdi.Transaction = trans1;
                try {
                    SqlCommand cmd1i = new SqlCommand();
                    cmd1i.Connection = conn1;
                    // The lookup runs on conn1 without the transaction, and its single parameter
                    // is reused with a new value for each device row.
                    cmd1i.CommandText = "Select NumRegisto,Processado from PDA_DocFor with (nolock) Where identifica=@identifica";
                    cmd1i.Parameters.Add("@identifica", SqlDbType.VarChar, 50);

                    foreach (DataRow rowi in dtDocFor.Rows) {

                        string Utilizador = rowi["Utilizador"].ToString();
                        string Vendedor = rowi["Vendedor"].ToString();
                        string Fornecedor = rowi["Fornecedor"].ToString();
                        string Tipo = rowi["Tipo"].ToString();
                        string Armazem = rowi["Armazem"].ToString();
                        string Localizacao = rowi["Localizacao"].ToString();
                        string Produto = rowi["Produto"].ToString();
                        string Descricao = rowi["Descricao"].ToString();
                        // The quantity goes through text before MainMod.drdecimal converts it, so
                        // it depends on how that helper parses the string form of the SQLite
                        // value.
                        decimal Quantidade = MainMod.drdecimal(rowi["Quantidade"].ToString());
                        string LoteC = rowi["LoteC"].ToString();
                        string LoteD = rowi["LoteD"].ToString();
                        string LoteDataFabrico = rowi["LoteDataFabrico"].ToString();
                        string LoteDataValidade = rowi["LoteDataValidade"].ToString();
                        string EstacaoC = rowi["EstacaoC"].ToString();
                        string EstacaoD = rowi["EstacaoD"].ToString();
                        string SexoC = rowi["SexoC"].ToString();
                        string SexoD = rowi["SexoD"].ToString();
                        string ReferenciaC = rowi["ReferenciaC"].ToString();
                        string ReferenciaD = rowi["ReferenciaD"].ToString();
                        string ModeloC = rowi["ModeloC"].ToString();
                        string ModeloD = rowi["ModeloD"].ToString();
                        string CorC = rowi["CorC"].ToString();
                        string CorD = rowi["CorD"].ToString();
                        string TamanhoC = rowi["TamanhoC"].ToString();
                        string TamanhoD = rowi["TamanhoD"].ToString();
                        string ComprimentoC = rowi["ComprimentoC"].ToString();
                        string ComprimentoD = rowi["ComprimentoD"].ToString();
                        string Fornece = rowi["Fornece"].ToString();
                        string identifica = rowi["identifica"].ToString();


                        cmd1i.Parameters["@identifica"].Value = identifica;
                        string gravar = "";
                        // Only the first matching server row is examined. Processado 'N' marks the
                        // row for replacement ("A"), 'S' counts it as already processed and skips
                        // it, and no match marks it for insert ("N"). Any other Processado value
                        // leaves gravar empty, so the row is skipped and not counted.
                        SqlDataReader dr1i = cmd1i.ExecuteReader();
                        if (dr1i.Read()) {
                            if (dr1i["Processado"].ToString().Equals("N")) {
                                gravar = "A";
                            } else if (dr1i["Processado"].ToString().Equals("S")) {
                                iTotalProcessados = iTotalProcessados + 1;
                            }
                        } else {
                            gravar = "N";
                        }
                        // The reader must be closed before the next row's ExecuteReader on conn1.
                        dr1i.Close();
                        if (gravar.Equals("A")) {
                            // The delete removes every server row with this identifica, not just
                            // the one that was read, and then the row falls through to the insert
                            // below as a new one.
                            cmdi.CommandText = "Delete from pda_docfor where identifica=@identifica";
                            cmdi.Parameters.Clear();
                            cmdi.Parameters.Add("@identifica", SqlDbType.VarChar, 50).Value = identifica;
                            cmdi.ExecuteNonQuery();
                            gravar = "N";
                        }

                        StringBuilder sqlString = new StringBuilder();
                        if (gravar.Equals("N")) {
                            iTotal = iTotal + 1;
                            sqlString.Append("Insert into PDA_DocFor (Utilizador,Vendedor,Fornecedor,Tipo,Armazem,Localizacao,Produto,Descricao,Quantidade,LoteC,LoteD,LoteDataFabrico,LoteDataValidade,EstacaoC,EstacaoD,SexoC,SexoD,ReferenciaC,ReferenciaD,ModeloC,ModeloD,CorC,CorD,TamanhoC,TamanhoD,ComprimentoC,ComprimentoD,Fornece,Identifica,Processado) ");
                            // Inserted rows always start with Processado 'N', so a later upload of
                            // the same identifica replaces them until the server marks them 'S'.
                            sqlString.Append(" VALUES (@Utilizador,@Vendedor,@Fornecedor,@Tipo,@Armazem,@Localizacao,@Produto,@Descricao,@Quantidade,@LoteC,@LoteD,@LoteDataFabrico,@LoteDataValidade,@EstacaoC,@EstacaoD,@SexoC,@SexoD,@ReferenciaC,@ReferenciaD,@ModeloC,@ModeloD,@CorC,@CorD,@TamanhoC, @TamanhoD, @ComprimentoC, @ComprimentoD, @Fornece, @Identifica,'N')");

                            cmdi.CommandText = sqlString.ToString();
                            cmdi.Parameters.Clear();

                            // Each value is bound with a fixed SqlDbType and size, and the
                            // quantity is bound as Money.
                            cmdi.Parameters.Add("@Utilizador", SqlDbType.VarChar, 2).Value = Utilizador;
                            cmdi.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = Vendedor;
                            cmdi.Parameters.Add("@Fornecedor", SqlDbType.VarChar, 10).Value = Fornecedor;
                            cmdi.Parameters.Add("@Tipo", SqlDbType.VarChar, 3).Value = Tipo;
                            cmdi.Parameters.Add("@Armazem", SqlDbType.VarChar, 3).Value = Armazem;
                            cmdi.Parameters.Add("@Localizacao", SqlDbType.VarChar, 5).Value = Localizacao;
                            cmdi.Parameters.Add("@Produto", SqlDbType.VarChar, 15).Value = Produto;
                            cmdi.Parameters.Add("@Descricao", SqlDbType.VarChar, 50).Value = Descricao;
                            cmdi.Parameters.Add("@Quantidade", SqlDbType.Money).Value = Quantidade;
                            cmdi.Parameters.Add("@LoteC", SqlDbType.VarChar, 10).Value = LoteC;
                            cmdi.Parameters.Add("@LoteD", SqlDbType.VarChar, 30).Value = LoteD;
                            cmdi.Parameters.Add("@LoteDataFabrico", SqlDbType.VarChar, 10).Value = LoteDataFabrico;
                            cmdi.Parameters.Add("@LoteDataValidade", SqlDbType.VarChar, 10).Value = LoteDataValidade;
                            cmdi.Parameters.Add("@EstacaoC", SqlDbType.VarChar, 1).Value = EstacaoC;
                            cmdi.Parameters.Add("@EstacaoD", SqlDbType.VarChar, 15).Value = EstacaoD;
                            cmdi.Parameters.Add("@SexoC", SqlDbType.VarChar, 1).Value = SexoC;
                            cmdi.Parameters.Add("@SexoD", SqlDbType.VarChar, 15).Value = SexoD;
                            cmdi.Parameters.Add("@ReferenciaC", SqlDbType.VarChar, 20).Value = ReferenciaC;
                            cmdi.Parameters.Add("@ReferenciaD", SqlDbType.VarChar, 20).Value = ReferenciaD;
                            cmdi.Parameters.Add("@ModeloC", SqlDbType.VarChar, 10).Value = ModeloC;
                            cmdi.Parameters.Add("@ModeloD", SqlDbType.VarChar, 15).Value = ModeloD;
                            cmdi.Parameters.Add("@CorC", SqlDbType.VarChar, 10).Value = CorC;
                            cmdi.Parameters.Add("@CorD", SqlDbType.VarChar, 15).Value = CorD;
                            cmdi.Parameters.Add("@TamanhoC", SqlDbType.VarChar, 5).Value = TamanhoC;
                            cmdi.Parameters.Add("@TamanhoD", SqlDbType.VarChar, 15).Value = TamanhoD;
                            cmdi.Parameters.Add("@ComprimentoC", SqlDbType.VarChar, 5).Value = ComprimentoC;
                            cmdi.Parameters.Add("@ComprimentoD", SqlDbType.VarChar, 15).Value = ComprimentoD;
                            cmdi.Parameters.Add("@Fornece", SqlDbType.VarChar, 10).Value = Fornece;
                            cmdi.Parameters.Add("@identifica", SqlDbType.VarChar, 50).Value = identifica;

                            cmdi.ExecuteNonQuery();
                        }

                    }
                    // result is set before Commit; if Commit throws, the catch below overwrites
                    // it.
                    result = "0";
                    trans1.Commit();

                } catch (Exception exi) {
                    result = String.Format("exp_{0}", exi.Message);
                    trans1.Rollback();
                    throw;
                }

                // These closes run only when the whole batch committed.
                conn2.Close();
                conn2.Dispose();
                conn1.Close();
                conn1.Dispose();
                connecti.Close();
                connecti.Dispose();

            }
            catch (Exception ex) {
                // Any failure above, including a rethrown transaction error, ends here. The device
                // file written earlier is left in place.
                result = String.Format("exp_{0}", ex.Message);
                if (conn2 != null) conn2.Dispose();
                if (conn1 != null) conn1.Dispose();
                if (connecti != null) connecti.Dispose();
            }

            // Example: five device rows, where two already have Processado 'S' on the server and
            // three are inserted, give "There are 2 already processed products ... The remaining 3
            // were successfully processed." When both counters are 0, result keeps "0" from the
            // commit.
            if (!result.StartsWith("exp_")) {
            if (iTotalProcessados > 0 && iTotal > 0) {
                result = String.Format("inf_There are {0} already processed products in the transfer which were ignored.\nThe remaining {1} were successfully processed.", iTotalProcessados, iTotal);
            } else if (iTotalProcessados > 0 && iTotal == 0) {
                result = String.Format("inf_{0} Products ignored because they were already processed!", iTotalProcessados);
            } else if (iTotal > 0) {
                result = String.Format("inf_{0} Products sent and successfully processed!", iTotal);
            }
            }

            return result;
        }
    }
}
