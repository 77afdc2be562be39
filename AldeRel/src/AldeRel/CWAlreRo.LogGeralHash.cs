/*
 * Assigns a shared barcode to stock movement rows, writes general audit log entries, reads batch
 * manufacturing and expiry dates, and RSA-signs stock documents into a per-type, per-year hash
 * chain. The barcode and log methods work through a caller-supplied SqlCommand (cmdBase), so the
 * caller decides the connection and transaction, while lookups run on a separate read connection
 * with NoLock. The signing path runs from LancMovProduto_Hash to GeraHash, which checks ordering
 * through ControloNumeroData, reads the previous document's hash, builds the text to sign and
 * calls Assina_Nova. LancMovProduto_Hash then stores the result in MovProduto_Hash, so each new
 * signature covers the hash stored before it.
 */
using System;
using System.Text;
using System.Data;
using System.Security.Cryptography;
using EncDec;
using System.Data.SqlClient;
namespace AldeRel
{
    public partial class CWAlreRo
    {
        /// <summary>
        /// Returns the barcode shared by all MovProduto rows of one product that match either its
        /// reference attributes or its batch, depending on how the product is set up. It returns ""
        /// when the ParamGeral.CodigoBarras setting is not "1" or the product is found with neither
        /// option. When blnApenasLeitura is true it only reads. Otherwise it can generate a new
        /// barcode and write it into the matching rows through cmdBase.
        /// </summary>
        public string CodigoBarras_Retorna_NovoCodigoBarras(SqlConnection connRead, SqlCommand cmdBase, string strCodigoProduto, String strEstacao, String strSexo, String strReferencia,
                       String strModelo, String strCor, String strTamanho, String strComprimento, String strFornece,
                       String strLote, String strPDataFabrico, String strPDataValidade, bool blnApenasLeitura)
        {
            SqlDataReader drRead;
            String strRET_CodBarritas = "";
            StringBuilder sb1 = new StringBuilder();
            String strCondTipo = "";
            int intControl = 0;

            // All barcode handling is skipped unless the general parameter comes back as exactly
            // "1"; any other value returns "".
            if (ResultaCampo("ParamGeral", "CodigoBarras", "", "", "", connRead).ToString().Equals("1"))
            {
                //Conditions to look = Lote or Referência
                strCondTipo = "N";

                // Only products flagged for batch (Lote=1) or reference (Referencia='1') matching
                // return a row here, so a missing row means neither option applies.
                sb1.Append("Select Lote,Referencia from Produtos With (NoLock) where codigo=@Codigo and (Lote=1 or Referencia='1') ");
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = connRead;
                cmd.CommandText = sb1.ToString();
                cmd.Parameters.AddWithValue("@Codigo", strCodigoProduto ?? "");
                SqlDataReader dr1 = cmd.ExecuteReader();
                if (dr1.Read())
                {
                    if (MainMod.drint(dr1["Lote"]) == 1)
                    {
                        strCondTipo = "L";
                    }
                    // This test runs after the Lote test, so a product with both flags uses
                    // reference matching ("R") and the batch fields are ignored.
                    if (dr1["Referencia"].ToString() == "1")
                    {
                        strCondTipo = "R";
                    }
                }
                else
                {
                    // The product does not use barcode grouping, so "" is returned before any
                    // MovProduto access.
                    dr1.Close();
                    return strRET_CodBarritas;
                }
                dr1.Close();
                dr1.Dispose();

                // The filter text begins with " and " because it is appended to queries that
                // already have a WHERE clause. In mode "N" it narrows by product code only.
                sb1 = new StringBuilder();
                sb1.Append(" and Codigo=@Codigo");

                if (strCondTipo.Equals("R"))
                {
                    sb1.Append(" and estacao=@Estacao");
                    sb1.Append(" and sexo=@Sexo");
                    sb1.Append(" and referencia=@Referencia");
                    sb1.Append(" and modelo=@Modelo");
                    sb1.Append(" and cor=@Cor");
                    sb1.Append(" and tamanho=@Tamanho");
                    sb1.Append(" and comprimento=@Comprimento");
                    sb1.Append(" and fornece=@Fornece");
                }

                if (strCondTipo.Equals("L"))
                {
                    sb1.Append(" and Lote=@Lote");
                    sb1.Append(" and DataFabrico=@DataFabrico");
                    sb1.Append(" and DataValidade=@DataValidade");
                }

                // Each command built below gets its own fresh set of parameters from this
                // delegate, because a SqlParameter cannot belong to two commands. The parameter
                // names and the branches here must stay in step with the filter text above. Null
                // arguments are sent as "", so they only match empty columns.
                Action<SqlCommand> adicionaFiltro = c =>
                {
                    c.Parameters.AddWithValue("@Codigo", strCodigoProduto ?? "");
                    if (strCondTipo.Equals("R"))
                    {
                        c.Parameters.AddWithValue("@Estacao", strEstacao ?? "");
                        c.Parameters.AddWithValue("@Sexo", strSexo ?? "");
                        c.Parameters.AddWithValue("@Referencia", strReferencia ?? "");
                        c.Parameters.AddWithValue("@Modelo", strModelo ?? "");
                        c.Parameters.AddWithValue("@Cor", strCor ?? "");
                        c.Parameters.AddWithValue("@Tamanho", strTamanho ?? "");
                        c.Parameters.AddWithValue("@Comprimento", strComprimento ?? "");
                        c.Parameters.AddWithValue("@Fornece", strFornece ?? "");
                    }
                    if (strCondTipo.Equals("L"))
                    {
                        c.Parameters.AddWithValue("@Lote", strLote ?? "");
                        c.Parameters.AddWithValue("@DataFabrico", strPDataFabrico ?? "");
                        c.Parameters.AddWithValue("@DataValidade", strPDataValidade ?? "");
                    }
                };

                // Read-only mode never generates or writes. It returns the first non-empty barcode
                // among the matching rows, or "" when none has been assigned yet.
                if (blnApenasLeitura)
                {
                    //Só queremos ler do SQL
                    SqlCommand cmd2 = new SqlCommand();
                    cmd2.Connection = connRead;
                    cmd2.CommandText = String.Format("select TOP 1 CodigoBarras from MovProduto with (NoLock) where CodigoBarras<>'' {0}", sb1.ToString());
                    adicionaFiltro(cmd2);
                    drRead = cmd2.ExecuteReader();
                    if (drRead.Read())
                    {
                        strRET_CodBarritas = drRead["CodigoBarras"].ToString();
                    }
                    drRead.Close();
                    drRead.Dispose();
                }
                else
                {
                    intControl = 0;
                    //Este processmento apenas se faz em Movimentação de Stocks
                    DataTable dt;
                    SqlDataAdapter da;
                    // At most two passes. The first pass finds an existing barcode or generates
                    // and writes one. The second pass reads it back and returns it. If the
                    // read-back still finds nothing, "" is returned instead of generating again.
                    while (true)
                    {
                        intControl++;
                        SqlCommand cmd2 = new SqlCommand();
                        cmd2.Connection = connRead;
                        cmd2.CommandText = String.Format("select TOP 1 CodigoBarras from MovProduto with (NoLock) where CodigoBarras<>'' {0}", sb1.ToString());
                        adicionaFiltro(cmd2);

                        dt = new DataTable();
                        da = new SqlDataAdapter(cmd2);
                        da.Fill(dt);

                        // An existing barcode in any matching row wins, so rows of the same
                        // product and reference or batch keep sharing one code.
                        if (dt.Rows.Count > 0)
                        {
                            strRET_CodBarritas = dt.Rows[0]["CodigoBarras"].ToString();
                            break;
                        }
                        else
                        {
                            if (intControl >= 2)
                            {
                                //Para Segurança...se naum devolver regista 1 vez o cod
                                dt.Dispose();
                                da.Dispose();
                                strRET_CodBarritas = "";
                                return strRET_CodBarritas;
                            }
                        }

                        cmd2 = new SqlCommand();
                        cmd2.Connection = connRead;
                        // The next code is based on the highest generated 654321 barcode in the whole
                        // MovProduto table, not just this product's rows. Its string maximum is
                        // used.
                        cmd2.CommandText = "select UltimoCodBarritas=max(CodigoBarras) from MovProduto with (NoLock) where CodigoBarras<>'' and CodigoBarras like '654321%'";
                        drRead = cmd2.ExecuteReader();
                        if (drRead.Read())
                        {
                            object dbobj = drRead["UltimoCodBarritas"];
                            if (!dbobj.Equals(DBNull.Value))
                            {
                                strRET_CodBarritas = drRead["UltimoCodBarritas"].ToString();
                            }
                        }
                        drRead.Close();
                        drRead.Dispose();



                        // The counter after the 654321 prefix is converted with MainMod.drint and incremented. When
                        // the result has fewer than 15 digits, it is padded by MainMod.Zerar to
                        // width 9 with "0" and placed after the fixed prefix 654321. A
                        // 15-character code of this form is then stored.
                        int intRETValor = MainMod.drint(strRET_CodBarritas.Length == 15 ? strRET_CodBarritas.Substring(6) : "0") + 1;
                        if (intRETValor.ToString().Length < 15)
                            strRET_CodBarritas = String.Format("654321{0}", MainMod.Zerar(intRETValor.ToString(), 9, "0"));


                        // The update touches only matching rows whose barcode is still empty or
                        // null, so rows that already have a code keep it. It runs through cmdBase
                        // so that it joins whatever connection and transaction the caller set up.
                        // The next pass reads it back with NoLock, which can see the change before
                        // it is committed.
                        cmdBase.Parameters.Clear();
                        cmdBase.CommandText = String.Format("Update MovProduto set CodigoBarras='{0}' Where (CodigoBarras='' or CodigoBarras is null) {1}",
                                                            strRET_CodBarritas, sb1.ToString());
                        adicionaFiltro(cmdBase);
                        cmdBase.ExecuteNonQuery();
                    }
                    dt.Dispose();
                    da.Dispose();
                }
            }


            return strRET_CodBarritas;
        }

        /// <summary>
        /// Writes one general log entry through the MeteNoLogGeral stored procedure. It uses
        /// cmdBase, so the entry is part of the caller's transaction. SqlExceptions are passed up
        /// to the caller unchanged.
        /// </summary>
        public void LancLogGeral(SqlConnection connRead, SqlCommand cmdBase, String strModulo, String strAccao, String strTipo, String strNum, String strAno,
                             String strProduto, String strTerceiro, String strObserva, String strCaption_Form, decimal curValor, String strUtilizadorConfirmacao)
        {
            //strAccao -> A = Acréscimo; D=Decréscimo


            cmdBase.Parameters.Clear();
            // cmdBase is left as a stored-procedure command after this call. Any later caller that
            // reuses it for plain SQL text must set CommandType back to Text.
            cmdBase.CommandType = CommandType.StoredProcedure;
            cmdBase.CommandText = "MeteNoLogGeral";

            SqlParameterCollection pcol = cmdBase.Parameters;
            pcol.Add("RETURN_VALUE", SqlDbType.Int);
            pcol["RETURN_VALUE"].Direction = ParameterDirection.ReturnValue;
            // Fixed sizes apply to string values. For example, a user code longer than 2
            // characters or a description longer than 100 is cut to that length when sent.
            pcol.Add("@Utilizador", SqlDbType.VarChar, 2);
            pcol.Add("@Modulo", SqlDbType.VarChar, 2);
            pcol.Add("@Accao", SqlDbType.VarChar, 1);
            pcol.Add("@Observa", SqlDbType.Text);
            pcol.Add("@Descricao", SqlDbType.VarChar, 100);
            pcol.Add("@Valor", SqlDbType.Money);
            pcol.Add("@Tipo", SqlDbType.VarChar, 3);
            pcol.Add("@Numero", SqlDbType.VarChar, 8);
            pcol.Add("@Ano", SqlDbType.VarChar, 4);
            pcol.Add("@Produto", SqlDbType.VarChar, 15);
            pcol.Add("@Terceiro", SqlDbType.VarChar, 10);
            pcol.Add("@DataSys", SqlDbType.VarChar, 50);

            // strUtilizadorConfirmacao must not be null because it is trimmed. A non-blank
            // confirming user is logged instead of the session user in m_gstrUtilizador.
            if (strUtilizadorConfirmacao.Trim().Length > 0)
                pcol["@Utilizador"].Value = strUtilizadorConfirmacao;
            else
                pcol["@Utilizador"].Value = m_gstrUtilizador;

            pcol["@Modulo"].Value = strModulo;
            pcol["@Accao"].Value = strAccao;
            pcol["@Observa"].Value = strObserva;
            pcol["@Descricao"].Value = strCaption_Form;
            pcol["@Valor"].Value = curValor;
            pcol["@Tipo"].Value = strTipo.Trim();
            pcol["@Numero"].Value = strNum;
            pcol["@Ano"].Value = strAno;
            pcol["@Produto"].Value = strProduto;
            pcol["@Terceiro"].Value = strTerceiro;
            // The timestamp comes from Get_DataSysServer on the read connection, not from the
            // local clock.
            pcol["@DataSys"].Value = Get_DataSysServer(connRead);

            try
            {
                cmdBase.ExecuteNonQuery();

            }
            catch (SqlException)
            {
                throw;
            }
        }

        /// <summary>
        /// Fills both dates from the most recent MovProduto row, by NumRegisto, for this product
        /// and batch. It does so only when the product's Lote field reads "1". Otherwise, or when
        /// no row matches, the ref arguments keep whatever values the caller passed in.
        /// </summary>
        public void DataFabricoValidade_Produto_Lote_str(SqlConnection conn, string strProduto, string strLote, ref string DataValidade, ref string DataFabrico)
        {
            String Lote = ResultaCampo("Produtos", "Lote", "Codigo", strProduto, "", conn).ToString();
            if (Lote.Equals("1"))
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                // Ordering by NumRegisto DESC takes the latest recorded movement of the batch.
                // Dates entered later for the same batch therefore replace earlier ones.
                cmd.CommandText = "Select Top 1 DataFabrico,DataValidade from movproduto with (NoLock) where codigo=@Codigo and Lote=@Lote order By NumRegisto DESC";
                cmd.Parameters.Add("@Codigo", SqlDbType.VarChar, 15).Value = strProduto;
                cmd.Parameters.Add("@Lote", SqlDbType.VarChar, 10).Value = strLote;
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    DataFabrico = dr["DataFabrico"].ToString();
                    DataValidade = dr["DataValidade"].ToString();
                }
                dr.Close();
            }

        }
        /// <summary>
        /// Same lookup as DataFabricoValidade_Produto_Lote_str, but it returns only the
        /// manufacturing date, or "" when the product does not use batches or no row matches.
        /// </summary>
        public string DataFabrico_Produto_Lote_str(SqlConnection conn, string strProduto, string strLote)
        {
            string res = "";
            String Lote = ResultaCampo("Produtos", "Lote", "Codigo", strProduto, "", conn).ToString();
            if (Lote.Equals("1"))
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = "Select Top 1 DataFabrico,DataValidade from movproduto with (NoLock) where codigo=@Codigo and Lote=@Lote order By NumRegisto DESC";
                cmd.Parameters.Add("@Codigo", SqlDbType.VarChar, 15).Value = strProduto;
                cmd.Parameters.Add("@Lote", SqlDbType.VarChar, 10).Value = strLote;
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    res = dr["DataFabrico"].ToString();
                }
                dr.Close();
            }
            return res;
        }
        /// <summary>
        /// Same lookup again, returning only the expiry date, or "" when the product does not use
        /// batches or no row matches.
        /// </summary>
        public string DataValidade_Produto_Lote_str(SqlConnection conn, string strProduto, string strLote)
        {
            string res = "";
            String Lote = ResultaCampo("Produtos", "Lote", "Codigo", strProduto, "", conn).ToString();
            if (Lote.Equals("1"))
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = "Select Top 1 DataFabrico,DataValidade from movproduto with (NoLock) where codigo=@Codigo and Lote=@Lote order By NumRegisto DESC";
                cmd.Parameters.Add("@Codigo", SqlDbType.VarChar, 15).Value = strProduto;
                cmd.Parameters.Add("@Lote", SqlDbType.VarChar, 10).Value = strLote;
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    res = dr["DataValidade"].ToString();
                }
                dr.Close();
            }
            return res;
        }


        #region Métodos relacionados com Hash


        /// <summary>
        /// Signs one stock document identified by type, number and date, and records the signature
        /// in MovProduto_Hash. It returns true at once when the document type has ControloHash 0.
        /// It returns false with a message when a signature already exists for the document, or
        /// when signing or inserting throws. The signature is generated before the existence check,
        /// so a duplicate still costs a full signing pass but writes nothing.
        /// </summary>
        public bool LancMovProduto_Hash(SqlConnection connRead, SqlConnection conn, SqlCommand cmdBase, string strTipo, String strNumero, String strPData,
                    decimal curTotalDoc, out String strRET_MensagemErro)
        {
            bool blnRET_OK = false;
            strRET_MensagemErro = "";
            // A ControloHash of 0 means this document type is not signed, and the call counts as
            // success without any database writes.
            if (MainMod.drint(ResultaCampo("TabTipoMov", "ControloHash", "Codigo", strTipo, "", connRead)) == 0)
            {
                //Sistema não gere Hash
                blnRET_OK = true;
                return blnRET_OK;
            }

            // The curTotalDoc argument is always discarded. The total is recomputed from the
            // document's rows, so a caller cannot pass a different amount into the signature.
            curTotalDoc = 0;
            SqlCommand cmd1 = new SqlCommand();
            cmd1.Connection = connRead;
            cmd1.CommandText = "Select MValorIliq=Sum(ValorIliq) from MovProduto With (NoLock) where Tipo=@Tipo and Numero=@Numero and Data=@Data";
            cmd1.Parameters.Add("@Tipo", SqlDbType.VarChar, 3).Value = strTipo;
            cmd1.Parameters.Add("@Numero", SqlDbType.VarChar, 8).Value = strNumero;
            cmd1.Parameters.Add("@Data", SqlDbType.VarChar, 10).Value = strPData;
            SqlDataReader dr1 = cmd1.ExecuteReader();
            if (dr1.Read())
            {
                // The summed ValorIliq is halved and then rounded by MainMod.ArredondaVal to 2
                // decimals. For example, rows summing to 24.50 give 12.25. If the read returns no
                // row, the total stays 0.
                curTotalDoc = MainMod.drdecimal(dr1["MValorIliq"]) / 2;
                curTotalDoc = MainMod.ArredondaVal(curTotalDoc, 2, 1);
            }
            dr1.Close();
            dr1.Dispose();

            // The same server timestamp goes into the signed text and into the stored DataSys
            // column, so the stored row can be checked against its hash.
            String DataSys = Get_DataSysServer(connRead);

            String strHash = ""; String strNota = "";
            int intHashControl = 0;
            try
            {
                // GeraHash runs on conn with cmdBase's transaction, so its ordering checks and its
                // previous-hash lookup see rows written earlier in the same transaction. "P"
                // selects MovProduto_Hash as the chain table.
                GeraHash(conn, cmdBase.Transaction, this.m_AssemblyKeyP,
                                strTipo, strNumero, strPData, DataSys,
                                curTotalDoc,
                                "P", "", "",
                                out strHash, out intHashControl, out strNota);

                cmd1 = new SqlCommand();
                cmd1.Connection = connRead;
                cmd1.Parameters.Add("@Tipo", SqlDbType.VarChar, 3).Value = strTipo;
                cmd1.Parameters.Add("@Numero", SqlDbType.VarChar, 8).Value = strNumero;
                cmd1.Parameters.Add("@Data", SqlDbType.VarChar, 10).Value = strPData;
                // Only one signature row is allowed per type, number and date. An existing row
                // returns false here before the insert.
                cmd1.CommandText = "Select * from MovProduto_Hash Where Tipo=@Tipo and Numero=@Numero and Data=@Data";
                dr1 = cmd1.ExecuteReader();
                if (dr1.Read())
                {
                    dr1.Close();
                    dr1.Dispose();
                    strRET_MensagemErro = "Registo já existente (Assinatura no Mov. do Produto)";
                    return false;
                }

                dr1.Close();
                dr1.Dispose();
                cmdBase.Parameters.Clear();
                cmdBase.Parameters.Add("@Tipo", SqlDbType.VarChar, 3).Value = strTipo;
                cmdBase.Parameters.Add("@Numero", SqlDbType.VarChar, 8).Value = strNumero;
                cmdBase.Parameters.Add("@Data", SqlDbType.VarChar, 10).Value = strPData;
                // strPData must start with a four-digit year. The same first four characters are
                // used by GeraHash to scope the chain, so the stored Ano must match them for the
                // next document to find this hash.
                cmdBase.Parameters.Add("@Ano", SqlDbType.VarChar, 4).Value = strPData.Substring(0, 4);
                cmdBase.Parameters.Add("@DataSys", SqlDbType.DateTime).Value = MainMod.drDateTime(DataSys);
                cmdBase.Parameters.Add("@TotalDoc", SqlDbType.Money).Value = curTotalDoc;
                cmdBase.Parameters.Add("@Hash", SqlDbType.Text).Value = strHash;
                cmdBase.Parameters.Add("@HashControl", SqlDbType.SmallInt).Value = intHashControl;
                cmdBase.Parameters.Add("@NotaCertificacao", SqlDbType.VarChar, 100).Value = strNota;
                // The application version stored with each signature is read from the Actualiza
                // table at signing time.
                cmdBase.Parameters.Add("@VersaoApp", SqlDbType.VarChar, 50).Value = ResultaCampo("Actualiza", "Versao", "", "", "", connRead);
                cmdBase.CommandText = "Insert into MovProduto_Hash (Tipo,Numero,Data,Ano,DataSys,TotalDoc,Hash,HashControl,NotaCertificacao,VersaoApp)" +
                                       " Values (@Tipo,@Numero,@Data,@Ano,@DataSys,@TotalDoc,@Hash,@HashControl,@NotaCertificacao,@VersaoApp)";
                cmdBase.ExecuteNonQuery();
                blnRET_OK = true;
            }
            catch (Exception)
            {
                // Every failure, including GeraHash's type-not-found and ordering exceptions, ends
                // up as this message and a false return. strNota is an out argument, so it holds
                // whatever note GeraHash had already set before failing.
                strRET_MensagemErro = "Não foi possível Gerar a Assinatura. \n" + strNota;
            }
            return blnRET_OK;
        }



        /// <summary>
        /// Builds an RSA private key from eight Base64-encoded components and signs sToHash with
        /// SHA-1, returning the signature as Base64. Any Base64 or key-import error is thrown back
        /// to the caller.
        /// </summary>
        public static string Assina_Nova(string sToHash, string Modulus, string Exponent, string P, string Q, string DP, string DQ, string InverseQ, string D)
        {
            string strReturn = "";
            try
            {


                // The key is rebuilt on every call from the passed components. No key is kept
                // between calls.
                RSACryptoServiceProvider rsaholder = new RSACryptoServiceProvider();
                RSAParameters p;
                p = new RSAParameters();
                p.Modulus = Convert.FromBase64String(Modulus);
                p.Exponent = Convert.FromBase64String(Exponent);
                p.P = Convert.FromBase64String(P);
                p.Q = Convert.FromBase64String(Q);
                p.DP = Convert.FromBase64String(DP);
                p.DQ = Convert.FromBase64String(DQ);
                p.InverseQ = Convert.FromBase64String(InverseQ);
                p.D = Convert.FromBase64String(D);

                rsaholder.ImportParameters(p);

                // The text is turned into bytes with code page 1252 before signing. Anything that
                // verifies the signature must encode the same text the same way, and characters
                // outside that code page do not survive the conversion.
                byte[] baChave = Encoding.GetEncoding("Windows-1252").GetBytes(sToHash);

                // SignData hashes the bytes with SHA-1 and signs the digest, so the Base64 result
                // has a fixed length set by the key size.
                byte[] baAssinado = rsaholder.SignData(baChave, "SHA1");
                strReturn = Convert.ToBase64String(baAssinado);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return strReturn;
        }


        /// <summary>
        /// Computes the chained signature for one document without writing it anywhere. Results
        /// come back through the out arguments: the Base64 hash, a control flag of 1 when signing
        /// ran, and a certification note. It throws when the type is unknown or when a later number
        /// or date exists. For a copy-of-original type (CopiaDocumentoOriginal 1), signing is
        /// forced even when ControloHash is 0, and the note names the recovered series and number.
        /// </summary>
        public static void GeraHash(SqlConnection conn, SqlTransaction trans,
                                    string Keyp, string Tipo, string Numero, string Data,
                                    string DataSys, decimal TotalDoc,
                                    string TipoEntidade, string NumeroRecuperado, string SerieRecuperada,
                                    out string refHash, out int refHashControl, out string refNotaCertificacao)
        {
            refHash = ""; refHashControl = 0; refNotaCertificacao = "";

            //Vê se o sistema está preparado para fazer Hash.
            int intMovStocks = 0; int intRecuperaChave = 0; string strTipoMovClassifica = "";
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            // Every command here is attached to the caller's transaction when one is given.
            // SqlClient requires this for a connection that has an open transaction.
            if (trans != null) { cmd.Transaction = trans; }
            try
            {
                cmd.Parameters.Add("@Tipo", SqlDbType.VarChar, 3).Value = Tipo;
                cmd.CommandText = "Select ControloHash, CopiaDocumentoOriginal, TipoMovClassifica from TabTipoMov Where Codigo=@Tipo";
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    intMovStocks = MainMod.drint(dr["ControloHash"]);
                    intRecuperaChave = MainMod.drint(dr["CopiaDocumentoOriginal"]);
                    strTipoMovClassifica = dr["TipoMovClassifica"].ToString();
                }
                else
                {
                    dr.Close(); dr.Dispose(); cmd.Dispose();
                    throw new Exception("Document type not found!");
                }
                dr.Close(); dr.Dispose(); cmd.Dispose();

                // When the type is a copy of an original document, the note starts as the copy
                // text and signing is switched on.
                if (intRecuperaChave == 1)
                {
                    refNotaCertificacao = String.Format("Cópia do documento original-{0} M {1}/{2}", strTipoMovClassifica, SerieRecuperada, NumeroRecuperado);
                    intMovStocks = 1;
                }
                else
                {
                    refNotaCertificacao = "Processado por Programa Certificado nº 0365/AT";
                }

                //Se está a fazer Hash
                if (intMovStocks == 1)
                {
                    ///veriffica se nao existem documentos com numero ou data superior
                    if (!ControloNumeroData(conn, trans, Tipo, Numero, Data))
                    {
                        // Signing refuses to run when a document of the same type and year already
                        // has a later date or a higher number. This keeps the chain in order.
                        throw new Exception(String.Format("There are documents with greater number or date for document type {0}", Tipo));
                    }

                    // DataSys is parsed with the current culture and rewritten as
                    // yyyy-MM-ddTHH:mm:ss, so the signed timestamp has one fixed format whatever
                    // the server string looked like.
                    string DataHoraForm = DateTime.Parse(DataSys).ToString("yyyy-MM-ddTHH:mm:ss");
                    string anoDoc = Data.Substring(0, 4);
                    // TotalDoc is formatted by MainMod.FDNum1 with 2 and then by
                    // MainMod.AlteraSepValorParaPonto. Any change to these helpers changes every
                    // signature produced from now on.
                    string TotalDocForm = MainMod.FDNum1(TotalDoc, 2);
                    TotalDocForm = MainMod.AlteraSepValorParaPonto(TotalDocForm);

                    refHashControl = 1;
                    //Recupera a Hash do último Documento
                    string Hashlast = "";
                    cmd = new SqlCommand();
                    cmd.Connection = conn;
                    if (trans != null) { cmd.Transaction = trans; }

                    cmd.Parameters.Add("@Tipo", SqlDbType.VarChar, 3).Value = Tipo;
                    cmd.Parameters.Add("@Numero", SqlDbType.VarChar, 8).Value = Numero;
                    cmd.Parameters.Add("@Ano", SqlDbType.VarChar, 4).Value = anoDoc;
                    StringBuilder sb1 = new StringBuilder();
                    // The previous hash is the one on the highest-numbered document of the same
                    // type and year below this number. It is read from MovCliente for "C",
                    // MovFornece for "F", or MovProduto_Hash for anything else. For the first
                    // document of the year none is found, and an empty previous hash is used.
                    sb1.Append("Select Top 1 isnull([Hash],'') as LastHash ");
                    if (TipoEntidade == "C") { sb1.AppendFormat("from MovCliente "); }
                    else if (TipoEntidade == "F") { sb1.AppendFormat("from MovFornece "); }
                    else { sb1.AppendFormat("from MovProduto_Hash "); }
                    sb1.Append("Where Tipo = @Tipo ");
                    // Numero is compared as text here, so the chain order follows string ordering
                    // of the stored numbers.
                    sb1.Append(" and Numero < @Numero ");
                    sb1.Append(" and Ano=@Ano ");
                    sb1.Append(" Order By Numero Desc ");
                    cmd.CommandText = sb1.ToString();
                    SqlDataReader dr1 = cmd.ExecuteReader();
                    if (dr1.Read()) { Hashlast = dr1["LastHash"].ToString(); }
                    dr1.Close(); dr1.Dispose();

                    // The signed text is date;timestamp;type year/number;total;previous hash. For
                    // example, type GR number 00000012 with total 12.25 gives "...;GR
                    // <year>/00000012;12.25;<previous hash>". Changing this layout breaks
                    // verification of the chain.
                    string Texto = "{0};{1};{2} {3}/{4};{5};{6}";
                    Texto = string.Format(Texto, Data, DataHoraForm, Tipo, anoDoc, Numero, TotalDocForm, Hashlast);

                    // Each RSA component is stored encrypted in a static field and decrypted with
                    // Keyp before use. The same trailing constant is passed to every call.
                    clsEncripta objEnc = new clsEncriptaClass();
                    string modulus = objEnc.Desencripta(EncDec.TipoEnc.Primavera, Keyp, CWAlreRo.modulus, 475869);
                    string exponent = objEnc.Desencripta(EncDec.TipoEnc.Primavera, Keyp, CWAlreRo.exponent, 475869);
                    string p = objEnc.Desencripta(EncDec.TipoEnc.Primavera, Keyp, CWAlreRo.p, 475869);
                    string q = objEnc.Desencripta(EncDec.TipoEnc.Primavera, Keyp, CWAlreRo.q, 475869);
                    string dp = objEnc.Desencripta(EncDec.TipoEnc.Primavera, Keyp, CWAlreRo.dp, 475869);
                    string dq = objEnc.Desencripta(EncDec.TipoEnc.Primavera, Keyp, CWAlreRo.dq, 475869);
                    string inverseQ = objEnc.Desencripta(EncDec.TipoEnc.Primavera, Keyp, CWAlreRo.inverseQ, 475869);
                    string d = objEnc.Desencripta(EncDec.TipoEnc.Primavera, Keyp, CWAlreRo.d, 475869);
                    refHash = Assina_Nova(Texto, modulus, exponent, p, q, dp, dq, inverseQ, d);

                    if (refHash.Trim().Length != 0)
                    {
                        // The note takes the characters at positions 0, 10, 21 and 30 of the
                        // Base64 signature, followed by the fixed certification text. For a copy,
                        // the copy text is appended. The signature must therefore be at least 31
                        // characters long.
                        refNotaCertificacao = String.Format("{0}{1}{2}{3}-Processado por Programa Certificado nº 0365/AT", refHash.Substring(0, 1), refHash.Substring(10, 1), refHash.Substring(21, 1), refHash.Substring(30, 1));
                        if (intRecuperaChave == 1)
                        {
                            refNotaCertificacao = String.Format("{0} Cópia do documento original-{1} M{2}/{3}", refNotaCertificacao, strTipoMovClassifica, SerieRecuperada, NumeroRecuperado);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns false when the same document type in the same year already has a document dated
        /// after Data or numbered above Numero. It returns true when neither exists or when the
        /// type's module has no mapped table. It throws when the type is missing from TabTipoMov.
        /// </summary>
        public static bool ControloNumeroData(SqlConnection conn, SqlTransaction trans, string Tipo, string Numero, string Data)
        {
            bool RETORNO = true;
            try
            {

                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                if (trans != null) { cmd.Transaction = trans; }

                String strModulo = "";
                cmd.CommandText = "Select Modulo from TabTipoMov Where Codigo=@Tipo";
                cmd.Parameters.Add("@Tipo", SqlDbType.VarChar, 3).Value = Tipo;
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read()) { strModulo = dr["Modulo"].ToString(); }
                else
                {
                    dr.Close(); dr.Dispose(); cmd.Dispose();
                    throw new Exception("Document type not found!");
                }
                dr.Close(); dr.Dispose();

                string TablePesq = "";
                // Modules CL/FC use MovCliente, FO/FF use MovFornece and ST uses MovProduto_HASH.
                // Any other module leaves the table empty, so the checks are skipped and the
                // result is true.
                if (strModulo == "CL" || strModulo == "FC") { TablePesq = "MovCliente"; }
                if (strModulo == "FO" || strModulo == "FF") { TablePesq = "MovFornece"; }
                if (strModulo == "ST") { TablePesq = "MovProduto_HASH"; }
                if (TablePesq.Trim() != "")
                {
                    // The same command is reused after its reader is closed. The parameters are
                    // rebuilt once and shared by both checks.
                    cmd.Parameters.Clear();
                    if (trans != null) { cmd.Transaction = trans; }
                    cmd.Parameters.Add("@Tipo", SqlDbType.VarChar, 3).Value = Tipo;
                    cmd.Parameters.Add("@Ano", SqlDbType.VarChar, 4).Value = Data.Substring(0, 4);
                    cmd.Parameters.Add("@Numero", SqlDbType.VarChar, 8).Value = Numero;
                    cmd.Parameters.Add("@Data", SqlDbType.VarChar, 10).Value = Data;

                    StringBuilder sb1 = new StringBuilder();
                    sb1.Append("Select Top 1 Numero, Data ");
                    sb1.AppendFormat("from {0} with (NoLock) ", TablePesq);
                    sb1.Append("Where Tipo=@Tipo ");
                    sb1.Append(" and Ano=@Ano ");
                    sb1.Append(" and Data > @Data ");
                    sb1.Append(" Order By Data Desc ");
                    cmd.CommandText = sb1.ToString();
                    SqlDataReader dr1 = cmd.ExecuteReader();
                    if (dr1.Read())
                    {
                        // The database already filters to later dates. The text comparison on the
                        // returned latest date then turns a found row into a false result.
                        if (Data.CompareTo(dr1["Data"].ToString()) < 0) { RETORNO = false; }
                    }
                    dr1.Close(); dr1.Dispose();

                    sb1 = new StringBuilder();
                    sb1.Append("Select Top 1 Numero, Data ");
                    sb1.AppendFormat("from {0} with (NoLock) ", TablePesq);
                    sb1.Append("Where Tipo=@Tipo ");
                    sb1.Append(" and Ano=@Ano ");
                    sb1.Append(" and Numero > @Numero ");
                    sb1.Append("Order By Numero Desc ");
                    cmd.CommandText = sb1.ToString();
                    SqlDataReader dr2 = cmd.ExecuteReader();
                    if (dr2.Read())
                    {
                        // The same rule is applied to numbers: any stored number above Numero in
                        // this type and year makes the result false, even when the date check
                        // passed.
                        if (Numero.CompareTo(dr2["Numero"].ToString()) < 0) { RETORNO = false; }
                    }
                    dr2.Close(); dr2.Dispose();


                }

                // Both checks run before returning, so a single false from either one is enough to
                // block signing in GeraHash.
                return RETORNO;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
