/*
 * Copies one product's stock rows, product record, components, lots and every alternative unit
 * from SQL Server into a newly created SQLite file. It then returns the file as Base64 text, or a
 * string starting with "exp_" on failure. Three SQL Server connections share the work: Conn does
 * all reads, Conn_tosave is reopened only around each stock-exception lookup, and a third holds a
 * transaction that zeroes QuantNormal for identifica while the copy runs. The sections run in that
 * fixed order, each rebinding one reused SQLite insert command. The file is then closed, read,
 * encoded and deleted.
 */
namespace AldeRel {
    
    
    public partial class AldeRel : EN_IAndroidImport {
        /// <summary>
        /// The caller tells success from failure by the prefix. The Base64 alphabet has no
        /// underscore, so "exp_" can never start a good result. An exception raised outside the
        /// section handlers, such as one from the File.Open at the end, reaches the caller as an
        /// exception rather than as an "exp_" text.
        /// </summary>
        public string AUTIL_Obras_Mov_Ins1_OL(string s, string db, string u, string p, string sl, string ul, string pl, string produto, string numobra, string utilizador, string vendedor, string data, string armazem, string identifica) {
            string result = "";
            // Conn carries every read from the business database: the stock union, ParamGeral, the
            // product, components, lots and alternative units. It must open before anything else,
            // so a failure here returns at once and no SQLite file is created.
            System.Data.SqlClient.SqlConnection Conn = new System.Data.SqlClient.SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            try {
                Conn.Open();
            } catch (System.Exception excepcao) {
                result = string.Format("exp_{0}", excepcao.Message);
                return result;
            }
            System.Data.SqlClient.SqlConnection Conn_tosave;
            // Conn_tosave is opened and closed once here only to prove that a second connection
            // can be made. It stays closed until the product section reopens it for each
            // ListaCtrlExistenciaProduto call, so that lookup does not have to share Conn while
            // the product reader keeps Conn busy.
            Conn_tosave = new System.Data.SqlClient.SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            try {
                Conn_tosave.Open();
                Conn_tosave.Close();
            } catch (System.Exception excepcao) {
                result = string.Format("exp_{0}", excepcao.Message);
                return result;
            }
            // The loop serves as a block that every exit leaves through break, with result already
            // set. Only the "exp_exists" answer from the file creator uses continue to try again,
            // and the per-row handlers further down return directly instead.
            while (true) {
                // cria a bd sqlite
                string path_toFile = "";
                string sql_s = "";
                // CriaDBAutil_OL_Tables returns either a SQLite connection string or an "exp_"
                // error text. It also writes the file's location into path_toFile through ref, and
                // that path is what gets read and deleted at the end.
                sql_s = CriaDBAutil_OL_Tables("recolha_obras_mov_ins1_ol", db, u, ref path_toFile);
                if (sql_s.StartsWith("exp_")) {
                    // The comparison is case-insensitive, so "EXP_EXISTS" also retries. Any other
                    // error text closes Conn and becomes the method's result unchanged.
                    if (sql_s.ToLower() == "exp_exists") {
                        continue;
                    }
                    Conn.Close();
                    Conn.Dispose();
                    result = sql_s;
                    break;
                }
                // Abre as bds
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
                cmd.Connection = Conn;
                System.Data.SQLite.SQLiteConnection Conn_s = new System.Data.SQLite.SQLiteConnection(sql_s);
                try {
                    Conn_s.Open();
                } catch (System.Exception excepcao) {
                    result = string.Format("exp_{0}", excepcao.Message);
                    break;
                }
                System.Data.SQLite.SQLiteCommand cmd_s = new System.Data.SQLite.SQLiteCommand();
                cmd_s.Connection = Conn_s;
                try {
                    // Journaling and synchronous writes are switched off because the file is
                    // rebuilt on every call and deleted after sending, which makes the many
                    // single-row inserts below much faster. A failure here disposes both sides
                    // before leaving.
                    cmd_s.CommandText = "PRAGMA journal_mode = OFF";
                    cmd_s.ExecuteNonQuery();
                    cmd_s.CommandText = "PRAGMA synchronous = 0";
                    cmd_s.ExecuteNonQuery();
                } catch (System.Exception excepcao) {
                    cmd_s.Dispose();
                    Conn_s.Close();
                    Conn_s.Dispose();
                    cmd.Dispose();
                    Conn.Close();
                    Conn.Dispose();
                    result = string.Format("exp_{0}", excepcao.Message);
                    break;
                }
                System.Data.SqlClient.SqlTransaction oTrans = null;
                // A third connection holds the transaction around the QuantNormal update, keeping
                // that change apart from the reading connection. It is rolled back on every later
                // exit, including the successful one, so the update is never committed in this
                // method. Its Open is outside any try, so a failure there escapes as an exception.
                System.Data.SqlClient.SqlConnection guarda_stock_connection = new System.Data.SqlClient.SqlConnection();
                guarda_stock_connection.ConnectionString = MainMod.ConnStrManual(s, db, u, p);
                guarda_stock_connection.Open();
                // With a blank identifica no transaction starts and oTrans stays null, which is
                // why every rollback below checks both identifica and oTrans. The reads below use
                // NOLOCK, so the row locks held by this uncommitted update do not hold them up.
                if (identifica.Trim().Length > 0) {
                    System.Data.SqlClient.SqlCommand cmd_guarda_stock = new System.Data.SqlClient.SqlCommand();
                    cmd_guarda_stock.CommandText = "Update MovProduto Set QuantNormal=0 Where identifica=@identifica";
                    cmd_guarda_stock.Parameters.Add("@identifica", System.Data.SqlDbType.VarChar, 50).Value = identifica;
                    cmd_guarda_stock.Connection = guarda_stock_connection;
                    oTrans = guarda_stock_connection.BeginTransaction();
                    cmd_guarda_stock.Transaction = oTrans;
                    cmd_guarda_stock.ExecuteNonQuery();
                }
                CWAlreRo cwalrero = new CWAlreRo();
                // cwalrero is initialised with the same credentials plus utilizador. Below it
                // serves SaldoProduto_STR_PRC and CtrlExistenciaProduto_semsql for each stock row
                // and ListaCtrlExistenciaProduto for the product row.
                cwalrero.Init(s, db, u, p, utilizador, "");
                string prodFam = "";
                string prodSubFam = "";
                string prdtcorteCod = "";
                string prdtcoruniCod = "";
                string prdtdetalhCod = "";
                string prdtpesoCod = "";
                string prdttamanhoCod = "";
                string prdtspecVar = "";
                string prdtextraCod = "";
                bool CodigoNaoExiste = false;
                // A blank produto is left as it is. Otherwise it is replaced by what
                // ConverteCodigoProduto654321 returns, and every query below filters on that
                // value, including the product-missing check.
                if (produto.Trim().Length > 0) {
                    produto = CWAlreRo.ConverteCodigoProduto654321(s, db, u, p, produto, ref prodFam, ref prodSubFam, ref prdtcorteCod, ref prdtcoruniCod, ref prdtdetalhCod, ref prdtpesoCod, ref prdttamanhoCod, ref prdtspecVar, ref prdtextraCod, ref CodigoNaoExiste);
                }
                System.Text.StringBuilder stringBuilder1 = new System.Text.StringBuilder();
                System.Text.StringBuilder sqlInsere = new System.Text.StringBuilder();
                // A ';' is appended before splitting, so a single warehouse also yields a list and
                // Length is always at least 2. Example: "A1;B2" becomes "A1;B2;" and splits into
                // "A1", "B2" and "".
                string armazem_s = string.Format("{0};", armazem);
                char[] delimiterChars = { ';' };
                string[] list_armazens = armazem_s.Split(delimiterChars);
                System.Text.StringBuilder conditionArm = new System.Text.StringBuilder();
                if (list_armazens.Length > 0) {
                    conditionArm.Append(" and (");
                    // Blank entries are skipped, but the loop index still names the parameter. So
                    // "A1;B2;" gives " and ( MovProduto.Armazem=@armazem0 or
                    // MovProduto.Armazem=@armazem1 ) ". The binding loop further down must use the
                    // same indexes and the same skip rule.
                    bool first = true;
                    for (int i = 0; i < list_armazens.Length; i++) {
                        if (list_armazens[i].Trim().Length > 0) {
                            if (!first) {
                                conditionArm.Append(" or ");
                            }
                            first = false;
                            conditionArm.AppendFormat(" MovProduto.Armazem=@armazem{0}", i);
                        }
                    }
                    conditionArm.Append(" ) ");
                    if (first) {
                        conditionArm.Length = 0;
                    }
                }
                // First union branch: products with neither lots nor structure (PRDT.Lote=0,
                // Referencia='0'), one row per warehouse and location, with TipoProduto and all
                // variant columns blank. All three branches must keep the same column count and
                // order for UNION ALL to line up.
                stringBuilder1.Append(" Select distinct Arm.IgnoraCtrlExistencia ,PRDT.OutUnidades, PRDT.ctrlexistencia ,PRDT.servico,PRDT.portes,PRDT.Lote as prdt_lote,PRDT.Codigo,PRDT.Descricao,PRDT.IvaTabVenda,PRDT.IvaTabCompra,PRDT.Grupo,PRDT.Familia,PRDT.SubFamilia,'' as TipoProduto,MovProduto.Armazem,MovProduto.Localizacao,'' as Lote,'' as Estacao,'' as Sexo,'' as Referencia,'' as Modelo,'' as Cor,'' as Tamanho,'' as Comprimento,'' as Fornecedor ");
                // MCodigoBarras takes a non-empty barcode found on any movement of the same
                // product, or '' when none has one. Top 1 without ORDER BY means the chosen
                // barcode is not fixed when several differ.
                stringBuilder1.Append(",MCodigoBarras=IsNull((Select Top 1 MP.CodigoBarras from MovProduto as MP With (NoLock) where MP.Codigo=Movproduto.Codigo and IsNull(MP.CodigoBarras,'')<>''  ),'')");
                stringBuilder1.Append(" From MovProduto with (nolock) ");
                stringBuilder1.Append(" Inner Join Produtos as PRDT on PRDT.Codigo=MovProduto.Codigo ");
                stringBuilder1.Append(" Inner Join Armazens as Arm on Arm.Codigo=MovProduto.Armazem   ");
                stringBuilder1.Append(" Where MovProduto.Codigo=@produto and MovProduto.AfectaSTK<>'NA' and PRDT.Lote=0 and PRDT.Referencia='0'");
                stringBuilder1.Append(conditionArm.ToString());
                // Lotes
                stringBuilder1.Append(" union all");
                // Lot branch, marked 'L': lot-managed products (PRDT.Lote=1), one row per
                // warehouse, location and non-empty lot, with the barcode search narrowed to the
                // same lot.
                stringBuilder1.Append(" Select distinct Arm.IgnoraCtrlExistencia ,PRDT.OutUnidades, PRDT.ctrlexistencia ,PRDT.servico,PRDT.portes,PRDT.Lote as prdt_lote,PRDT.Codigo,PRDT.Descricao,PRDT.IvaTabVenda,PRDT.IvaTabCompra,PRDT.Grupo,PRDT.Familia,PRDT.SubFamilia,'L' as TipoProduto,MovProduto.Armazem,MovProduto.Localizacao,MovProduto.Lote,'' as Estacao,'' as Sexo,'' as Referencia,'' as Modelo,'' as Cor,'' as Tamanho,'' as Comprimento,'' as Fornecedor ");
                stringBuilder1.Append(",MCodigoBarras=IsNull((Select Top 1 MP.CodigoBarras from MovProduto as MP With (NoLock) where MP.Codigo=Movproduto.Codigo and MP.Lote=Movproduto.Lote and IsNull(MP.CodigoBarras,'')<>'' ),'')");
                stringBuilder1.Append(" From MovProduto with (nolock) ");
                stringBuilder1.Append(" Inner Join Produtos as PRDT on PRDT.Codigo=MovProduto.Codigo ");
                stringBuilder1.Append(" Inner Join Armazens as Arm on Arm.Codigo=MovProduto.Armazem   ");
                stringBuilder1.Append(" Where MovProduto.Codigo=@produto and MovProduto.AfectaSTK<>'NA'  and MovProduto.Lote<>'' and PRDT.Lote=1");
                stringBuilder1.Append(conditionArm.ToString());
                // Estruturados
                stringBuilder1.Append(" union all");
                // Structured branch, marked 'R': products with Referencia='1' and a non-empty
                // Chave, carrying the variant columns. Column names come from the first branch, so
                // the unnamed '' is read as Lote and Fornece as Fornecedor. The barcode must match
                // every variant column.
                stringBuilder1.Append(" Select distinct Arm.IgnoraCtrlExistencia ,PRDT.OutUnidades, PRDT.ctrlexistencia ,PRDT.servico,PRDT.portes,PRDT.Lote as prdt_lote,PRDT.Codigo,PRDT.Descricao,PRDT.IvaTabVenda,PRDT.IvaTabCompra,PRDT.Grupo,PRDT.Familia,PRDT.SubFamilia,'R' as TipoProduto,MovProduto.Armazem,MovProduto.Localizacao,'',MovProduto.Estacao,MovProduto.Sexo,MovProduto.Referencia,MovProduto.Modelo,MovProduto.Cor,MovProduto.Tamanho,MovProduto.Comprimento,MovProduto.Fornece ");
                stringBuilder1.Append(",MCodigoBarras=IsNull((Select Top 1 MP.CodigoBarras from MovProduto as MP With (NoLock) where MP.Codigo=Movproduto.Codigo and  MP.Estacao=MovProduto.Estacao and MP.Sexo=MovProduto.Sexo and MP.Referencia=MovProduto.Referencia and MP.Modelo=MovProduto.Modelo and MP.Cor=MovProduto.Cor and MP.Tamanho=MovProduto.Tamanho and MP.Comprimento=MovProduto.Comprimento and MP.Fornece=MovProduto.Fornece and IsNull(MP.CodigoBarras,'')<>''  ),'')");
                stringBuilder1.Append(" From MovProduto with (nolock) ");
                stringBuilder1.Append(" Inner Join Produtos as PRDT on PRDT.Codigo=MovProduto.Codigo ");
                stringBuilder1.Append(" Inner Join Armazens as Arm on Arm.Codigo=MovProduto.Armazem   ");
                stringBuilder1.Append(" Where MovProduto.Codigo=@produto and MovProduto.AfectaSTK<>'NA' and MovProduto.Chave<>'' and PRDT.Referencia='1'");
                stringBuilder1.Append(conditionArm.ToString());
                // SQL para ordenar por todos os campos ...
                stringBuilder1.Append(" order by PRDT.Codigo,PRDT.Descricao,PRDT.Grupo,PRDT.Familia,PRDT.SubFamilia, TipoProduto");
                // parametros em tabela
                System.Data.DataTable dt_def = new System.Data.DataTable();
                System.Data.SqlClient.SqlCommand cmd_def = new System.Data.SqlClient.SqlCommand();
                cmd_def.Connection = Conn;
                // ParamGeral supplies the general flags passed with every stock row to
                // CtrlExistenciaProduto_semsql. Only Rows[0] is read, so an empty table makes that
                // call throw inside the stock try and ends with an "exp_ProdutosInventario"
                // result.
                cmd_def.CommandText = "Select proddiversos,proddiversos2,ControlaQuant,controlaQuant_Diversos,controlaQuant_Servicos,controlaQuant_Portes from ParamGeral With (NoLock)";
                System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter(cmd_def);
                adapter.Fill(dt_def);
                System.Data.DataTable dtProduto = new System.Data.DataTable();
                cmd_def = new System.Data.SqlClient.SqlCommand();
                cmd_def.Connection = Conn;
                // dtProduto is fetched before the stock copy for two uses: to check that the code
                // exists, and to fill the placeholder row when no stock rows come back.
                cmd_def.CommandText = "Select FormulaLote, ControlaDataValidade_Fabrico, descricao, TaxaIRS, Servico, OutUnidades, IvaTabVenda, IvaTaxaVenda, IvaTabCompra, DescontoVenda1, DescontoVenda2, DescontoVenda3, PrecoVenda1,PrecoVenda2,PrecoVenda3, PrecoVenda4, PrecoVenda5, PrecoVenda6, PrecoVenda7, UnidadeVenda, VendedorHabitual, CtrlExistencia from Produtos with(nolock) Where Codigo=@codigo";
                cmd_def.Parameters.Add("@codigo", System.Data.SqlDbType.VarChar, 15).Value = produto;
                adapter = new System.Data.SqlClient.SqlDataAdapter(cmd_def);
                adapter.Fill(dtProduto);
                // An unknown product ends with "exp_Produto Inexistente" after the QuantNormal
                // update is undone and before anything is written to the SQLite file.
                if (dtProduto.Rows.Count == 0) {
                    if (identifica.Trim().Length > 0) {
                        if (oTrans != null) {
                            oTrans.Rollback();
                        }
                    }
                    guarda_stock_connection.Close();
                    guarda_stock_connection.Dispose();
                    cmd_s.Dispose();
                    Conn_s.Close();
                    Conn_s.Dispose();
                    cmd.Dispose();
                    Conn.Close();
                    Conn.Dispose();
                    result = "exp_Produto Inexistente";
                    break;
                }
                cmd = new System.Data.SqlClient.SqlCommand();
                cmd.Connection = Conn;
                cmd.CommandText = stringBuilder1.ToString();
                cmd.Parameters.Add("@produto", System.Data.SqlDbType.VarChar, 15).Value = produto;
                // This uses the same indexes and the same blank test as the condition builder, so
                // every @armazemN in the SQL gets a value.
                for (int i = 0; i < list_armazens.Length; i++) {
                    if (list_armazens[i].Trim().Length > 0) {
                        cmd.Parameters.Add(string.Format("@armazem{0}", i), System.Data.SqlDbType.VarChar).Value = list_armazens[i];
                    }
                }
                cmd.CommandTimeout = cmdTimeout;
                // cmd_s is recreated here and then reused by every section: its parameters are
                // cleared and redeclared and its CommandText replaced. Each section's parameter
                // names must therefore match its own INSERT text.
                cmd_s = new System.Data.SQLite.SQLiteCommand();
                cmd_s.Connection = Conn_s;
                cmd_s.Parameters.Clear();
                cmd_s.Parameters.Add("@Grupo", System.Data.DbType.String);
                cmd_s.Parameters.Add("@Familia", System.Data.DbType.String);
                cmd_s.Parameters.Add("@SubFamilia", System.Data.DbType.String);
                cmd_s.Parameters.Add("@TipoProduto", System.Data.DbType.String);
                cmd_s.Parameters.Add("@Codigo", System.Data.DbType.String);
                cmd_s.Parameters.Add("@CodigoBarras", System.Data.DbType.String);
                cmd_s.Parameters.Add("@Descricao", System.Data.DbType.String);
                cmd_s.Parameters.Add("@IvaTabVenda", System.Data.DbType.String);
                cmd_s.Parameters.Add("@IvaTabCompra", System.Data.DbType.String);
                cmd_s.Parameters.Add("@Armazem", System.Data.DbType.String);
                cmd_s.Parameters.Add("@Localizacao", System.Data.DbType.String);
                cmd_s.Parameters.Add("@Lote", System.Data.DbType.String);
                cmd_s.Parameters.Add("@Estacao", System.Data.DbType.String);
                cmd_s.Parameters.Add("@Sexo", System.Data.DbType.String);
                cmd_s.Parameters.Add("@Referencia", System.Data.DbType.String);
                cmd_s.Parameters.Add("@Modelo", System.Data.DbType.String);
                cmd_s.Parameters.Add("@Cor", System.Data.DbType.String);
                cmd_s.Parameters.Add("@Tamanho", System.Data.DbType.String);
                cmd_s.Parameters.Add("@Comprimento", System.Data.DbType.String);
                cmd_s.Parameters.Add("@Fornecedor", System.Data.DbType.String);
                cmd_s.Parameters.Add("@Existencia", System.Data.DbType.Decimal);
                cmd_s.Parameters.Add("@Identifica", System.Data.DbType.String);
                cmd_s.Parameters.Add("@CtrlExist", System.Data.DbType.Int32);
                cmd_s.Parameters.Add("@OutUnidades", System.Data.DbType.Int32);
                // Inventariado is always written as 0, and Identifica gets a new braced GUID for
                // each row.
                sqlInsere.Append("Insert Into ProdutosInventario (");
                sqlInsere.Append("  OutUnidades, CtrlExist, IvaTabVenda, IvaTabCompra, Grupo, Familia, SubFamilia, TipoProduto, Codigo,Descricao, Armazem, Localizacao, Lote, Estacao, Sexo, Referencia, Modelo, Cor, Tamanho, Comprimento, Fornecedor,CodigoBarras,Existencia,Identifica,Inventariado ");
                sqlInsere.Append(") Values (");
                sqlInsere.Append("  @OutUnidades, @CtrlExist, @IvaTabVenda, @IvaTabCompra, @Grupo, @Familia, @SubFamilia, @TipoProduto, @Codigo, @Descricao, @Armazem, @Localizacao, @Lote, @Estacao, @Sexo, @Referencia, @Modelo, @Cor, @Tamanho, @Comprimento, @Fornecedor, @CodigoBarras, @Existencia,@Identifica,0 ");
                sqlInsere.Append(")");
                cmd_s.CommandText = sqlInsere.ToString();
                // existeProd records whether the union returned any row at all. controlaExistencia
                // ends up holding the control flag of the last row inserted.
                bool existeProd = false;
                int controlaExistencia = 0;
                try {
                    var dr = cmd.ExecuteReader();
                    while (dr.Read()) {
                        existeProd = true;
                        // The decimal that SaldoProduto_STR_PRC returns for this row's full key
                        // (code, warehouse, location, lot and variant columns) becomes Existencia.
                        // Key columns that a branch leaves blank are passed as empty strings.
                        decimal existencia = cwalrero.SaldoProduto_STR_PRC(dr["Codigo"].ToString(), dr["Armazem"].ToString(), dr["Localizacao"].ToString(), dr["Lote"].ToString(), dr["Estacao"].ToString(), dr["Sexo"].ToString(), dr["Referencia"].ToString(), dr["Modelo"].ToString(), dr["Cor"].ToString(), dr["Tamanho"].ToString(), dr["Comprimento"].ToString(), dr["Fornecedor"].ToString(), "", "", true);
                        cmd_s.Parameters["@Codigo"].Value = dr["Codigo"].ToString();
                        cmd_s.Parameters["@CodigoBarras"].Value = dr["MCodigoBarras"].ToString();
                        cmd_s.Parameters["@Descricao"].Value = dr["Descricao"].ToString();
                        cmd_s.Parameters["@IvaTabVenda"].Value = dr["IvaTabVenda"].ToString();
                        cmd_s.Parameters["@IvaTabCompra"].Value = dr["IvaTabCompra"].ToString();
                        cmd_s.Parameters["@Grupo"].Value = dr["Grupo"].ToString();
                        cmd_s.Parameters["@Familia"].Value = dr["Familia"].ToString();
                        cmd_s.Parameters["@SubFamilia"].Value = dr["SubFamilia"].ToString();
                        cmd_s.Parameters["@TipoProduto"].Value = dr["TipoProduto"].ToString();
                        cmd_s.Parameters["@Lote"].Value = dr["Lote"].ToString();
                        cmd_s.Parameters["@Estacao"].Value = dr["Estacao"].ToString();
                        cmd_s.Parameters["@Sexo"].Value = dr["Sexo"].ToString();
                        cmd_s.Parameters["@Referencia"].Value = dr["Referencia"].ToString();
                        cmd_s.Parameters["@Modelo"].Value = dr["Modelo"].ToString();
                        cmd_s.Parameters["@Cor"].Value = dr["Cor"].ToString();
                        cmd_s.Parameters["@Tamanho"].Value = dr["Tamanho"].ToString();
                        cmd_s.Parameters["@Comprimento"].Value = dr["Comprimento"].ToString();
                        cmd_s.Parameters["@Fornecedor"].Value = dr["Fornecedor"].ToString();
                        cmd_s.Parameters["@Armazem"].Value = dr["Armazem"].ToString();
                        cmd_s.Parameters["@Localizacao"].Value = dr["Localizacao"].ToString();
                        cmd_s.Parameters["@OutUnidades"].Value = dr["OutUnidades"].ToString();
                        cmd_s.Parameters["@Existencia"].Value = existencia;
                        // Each row gets its own key: a 38-character upper-case text of the form
                        // {XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX}.
                        cmd_s.Parameters["@Identifica"].Value = "{" + System.Guid.NewGuid().ToString().ToUpper() + "}";
                        // The decision combines the row's warehouse flag, product flags and lot
                        // with the ParamGeral flags. True writes CtrlExist 1 and false writes 0.
                        bool ctrlQuant = cwalrero.CtrlExistenciaProduto_semsql(dr["Codigo"].ToString(), dr["IgnoraCtrlExistencia"], dt_def.Rows[0]["proddiversos"], dt_def.Rows[0]["proddiversos2"], dt_def.Rows[0]["ControlaQuant"], dt_def.Rows[0]["controlaQuant_Diversos"], dt_def.Rows[0]["controlaQuant_Servicos"], dt_def.Rows[0]["controlaQuant_Portes"], dr["ctrlexistencia"], dr["servico"], dr["portes"], dr["Lote"]);
                        if (ctrlQuant) {
                            controlaExistencia = 1;
                            cmd_s.Parameters["@CtrlExist"].Value = 1;
                        }
                        else {
                            controlaExistencia = 0;
                            cmd_s.Parameters["@CtrlExist"].Value = 0;
                        }
                        cmd_s.ExecuteNonQuery();
                    }
                    dr.Close();
                    dr.Dispose();
                    // Verifica se o produto existe em Stocks
                    if (!existeProd) {
                        if (controlaExistencia == 0) {
                            cmd_s.Parameters["@Codigo"].Value = produto;
                            cmd_s.Parameters["@CodigoBarras"].Value = "";
                            cmd_s.Parameters["@Descricao"].Value = dtProduto.Rows[0]["Descricao"];
                            cmd_s.Parameters["@IvaTabVenda"].Value = dtProduto.Rows[0]["IvaTabVenda"];
                            cmd_s.Parameters["@IvaTabCompra"].Value = dtProduto.Rows[0]["IvaTabCompra"];
                            cmd_s.Parameters["@Grupo"].Value = "";
                            cmd_s.Parameters["@Familia"].Value = "";
                            cmd_s.Parameters["@SubFamilia"].Value = "";
                            cmd_s.Parameters["@TipoProduto"].Value = "";
                            cmd_s.Parameters["@Lote"].Value = "";
                            cmd_s.Parameters["@Estacao"].Value = "";
                            cmd_s.Parameters["@Sexo"].Value = "";
                            cmd_s.Parameters["@Referencia"].Value = "";
                            cmd_s.Parameters["@Modelo"].Value = "";
                            cmd_s.Parameters["@Cor"].Value = "";
                            cmd_s.Parameters["@Tamanho"].Value = "";
                            cmd_s.Parameters["@Comprimento"].Value = "";
                            cmd_s.Parameters["@Fornecedor"].Value = "";
                            // The whole warehouse argument is stored here, so a request for
                            // "A1;B2" produces a row whose Armazem is "A1;B2".
                            cmd_s.Parameters["@Armazem"].Value = armazem;
                            cmd_s.Parameters["@Localizacao"].Value = "0";
                            cmd_s.Parameters["@OutUnidades"].Value = dtProduto.Rows[0]["OutUnidades"];
                            cmd_s.Parameters["@Existencia"].Value = 0;
                            cmd_s.Parameters["@Identifica"].Value = "{" + System.Guid.NewGuid().ToString().ToUpper() + "}";
                            cmd_s.Parameters["@CtrlExist"].Value = 0;
                            cmd_s.ExecuteNonQuery();
                        }
                    }
                    // Obtem as ultimas unidades de outras unidades ... 
                    System.Data.SQLite.SQLiteCommand cmdOut = new System.Data.SQLite.SQLiteCommand();
                    cmdOut.Connection = Conn_s;
                    // A second pass over the rows just written: every code and warehouse pair
                    // whose OutUnidades is 1 gets its OutUniCod filled in.
                    cmdOut.CommandText = "Select Distinct Codigo,Armazem from ProdutosInventario where OutUnidades=1 ";
                    System.Data.SQLite.SQLiteDataAdapter adapterOut = new System.Data.SQLite.SQLiteDataAdapter(cmdOut);
                    System.Data.DataTable dtOut = new System.Data.DataTable();
                    adapterOut.Fill(dtOut);
                    foreach (System.Data.DataRow drprod in dtOut.Rows) {
                        string outUniCod = "";
                        System.Data.SqlClient.SqlCommand cmdprod = new System.Data.SqlClient.SqlCommand();
                        cmdprod.Connection = Conn;
                        cmdprod.Parameters.Clear();
                        // The unit code comes from the movement with the highest NumRegisto for
                        // that code and warehouse. No movement, or a blank value, leaves OutUniCod
                        // untouched.
                        cmdprod.CommandText = "select top 1 OutUniCod from movproduto With (NoLock) where codigo=@codigo and armazem=@armazem order by NumRegisto desc";
                        cmdprod.Parameters.Add("@codigo", System.Data.SqlDbType.VarChar, 15).Value = drprod["Codigo"];
                        cmdprod.Parameters.Add("@armazem", System.Data.SqlDbType.VarChar, 3).Value = drprod["Armazem"];
                        var drprodLinha = cmdprod.ExecuteReader();
                        if (drprodLinha.Read()) {
                            outUniCod = drprodLinha["OutUniCod"].ToString();
                        }
                        drprodLinha.Close();
                        if (outUniCod.Trim().Length > 0) {
                            // cmdOut switches from the select to the update only after the adapter
                            // has filled dtOut. The loop therefore walks a detached copy and can
                            // update the same table freely.
                            cmdOut.Parameters.Clear();
                            cmdOut.CommandText = "Update ProdutosInventario set OutUniCod=@outunicod where Codigo=@codigo and Armazem=@armazem";
                            cmdOut.Parameters.Add("@codigo", System.Data.DbType.String).Value = drprod["Codigo"];
                            cmdOut.Parameters.Add("@armazem", System.Data.DbType.String).Value = drprod["Armazem"];
                            cmdOut.Parameters.Add("@outunicod", System.Data.DbType.String).Value = outUniCod;
                            cmdOut.ExecuteNonQuery();
                        }
                    }
                }
                catch (System.Exception excepcao) {
                    if (identifica.Trim().Length > 0) {
                        if (oTrans != null) {
                            oTrans.Rollback();
                        }
                    }
                    guarda_stock_connection.Close();
                    guarda_stock_connection.Dispose();
                    cmd_s.Dispose();
                    Conn_s.Close();
                    Conn_s.Dispose();
                    cmd.Dispose();
                    Conn.Close();
                    Conn.Dispose();
                    result = string.Format("exp_{0} {1}", "ProdutosInventario", excepcao.Message);
                    break;
                }
                // --------------------------------------------------------
                // Produtos
                // --------------------------------------------------------
                stringBuilder1 = new System.Text.StringBuilder();
                sqlInsere = new System.Text.StringBuilder();
                // Product section: one row for the code, with the VAT-included flag taken from
                // TabIva through a left join. A VAT table with no TabIva row still copies the
                // product, with a null IvaIncluido.
                stringBuilder1.Append("Select Produtos.Foto,Produtos.Observa, Produtos.Codigo, Produtos.Descricao, Produtos.Situacao, Grupo, Familia, SubFamilia, ");
                stringBuilder1.Append("UnidadeCompra, ");
                stringBuilder1.Append("UnidadeVenda, PrecoVenda1, PrecoVenda2, PrecoVenda3, PrecoVenda4,PrecoVenda5,PrecoVenda6,PrecoVenda7, ");
                stringBuilder1.Append("IvaTaxaVenda, IvaTaxaCompra,Lote,Referencia,CodigoProForneceExterno,CodigoProForneceLocal, Medic, FormulaLote,ControlaDataValidade_Fabrico,TabIva.Incluido ");
                stringBuilder1.Append(" From Produtos with (nolock) ");
                stringBuilder1.Append(" Left outer join TabIva on TabIva.Codigo=Produtos.IvaTabVenda ");
                stringBuilder1.Append("Where Produtos.Codigo=@produto ");
                // The same cmd is reused, and clearing first means only @produto is sent, not the
                // stock query's @armazemN values.
                cmd.Parameters.Clear();
                cmd.CommandText = stringBuilder1.ToString();
                cmd.Parameters.Add("@produto", System.Data.SqlDbType.VarChar, 15).Value = produto;
                cmd.CommandTimeout = cmdTimeout;
                cmd_s.Parameters.Clear();
                cmd_s.Parameters.Add("@Codigo", System.Data.DbType.String);
                cmd_s.Parameters.Add("@Descricao", System.Data.DbType.String);
                cmd_s.Parameters.Add("@Situacao", System.Data.DbType.String);
                cmd_s.Parameters.Add("@Grupo", System.Data.DbType.String);
                cmd_s.Parameters.Add("@Familia", System.Data.DbType.String);
                cmd_s.Parameters.Add("@SubFamilia", System.Data.DbType.String);
                cmd_s.Parameters.Add("@UnidadeCompra", System.Data.DbType.String);
                cmd_s.Parameters.Add("@UnidadeVenda", System.Data.DbType.String);
                cmd_s.Parameters.Add("@PrecoVenda1", System.Data.DbType.Decimal);
                cmd_s.Parameters.Add("@PrecoVenda2", System.Data.DbType.Decimal);
                cmd_s.Parameters.Add("@PrecoVenda3", System.Data.DbType.Decimal);
                cmd_s.Parameters.Add("@PrecoVenda4", System.Data.DbType.Decimal);
                cmd_s.Parameters.Add("@PrecoVenda5", System.Data.DbType.Decimal);
                cmd_s.Parameters.Add("@PrecoVenda6", System.Data.DbType.Decimal);
                cmd_s.Parameters.Add("@PrecoVenda7", System.Data.DbType.Decimal);
                cmd_s.Parameters.Add("@IvaTaxaVenda", System.Data.DbType.Decimal);
                cmd_s.Parameters.Add("@IvaTaxaCompra", System.Data.DbType.Decimal);
                cmd_s.Parameters.Add("@Lote", System.Data.DbType.Int32);
                cmd_s.Parameters.Add("@Referencia", System.Data.DbType.Int32);
                cmd_s.Parameters.Add("@CodigoProForneceExterno", System.Data.DbType.String);
                cmd_s.Parameters.Add("@CodigoProForneceLocal", System.Data.DbType.String);
                cmd_s.Parameters.Add("@Medic", System.Data.DbType.Int32);
                cmd_s.Parameters.Add("@FormulaLote", System.Data.DbType.Int32);
                cmd_s.Parameters.Add("@ControlaDataValidade_Fabrico", System.Data.DbType.Int32);
                cmd_s.Parameters.Add("@IvaIncluido", System.Data.DbType.Int32);
                cmd_s.Parameters.Add("@ListaCtrlExistencia", System.Data.DbType.String);
                // Foto
                cmd_s.Parameters.Add("@Foto", System.Data.DbType.Object);
                // Observações
                cmd_s.Parameters.Add("@Observa", System.Data.DbType.String);
                sqlInsere.Append("Insert Into Produtos (");
                sqlInsere.Append("Codigo, Descricao, Situacao, Grupo, Familia, SubFamilia, ");
                sqlInsere.Append("UnidadeCompra, ");
                sqlInsere.Append("UnidadeVenda, PrecoVenda1, PrecoVenda2, PrecoVenda3, PrecoVenda4, PrecoVenda5, PrecoVenda6, PrecoVenda7, ");
                sqlInsere.Append("IvaTaxaVenda, IvaTaxaCompra,Lote,Referencia,CodigoProForneceExterno,CodigoProForneceLocal,Medic,FormulaLote,ControlaDataValidade_Fabrico,IvaIncluido,ListaCtrlExistencia, Foto, Observa ");
                sqlInsere.Append(") Values (");
                sqlInsere.Append("@Codigo, @Descricao, @Situacao,@Grupo, @Familia, @SubFamilia, ");
                sqlInsere.Append("@UnidadeCompra, ");
                sqlInsere.Append("@UnidadeVenda, @PrecoVenda1, @PrecoVenda2, @PrecoVenda3, @PrecoVenda4, @PrecoVenda5, @PrecoVenda6, @PrecoVenda7, ");
                sqlInsere.Append("@IvaTaxaVenda,  @IvaTaxaCompra, @Lote, @Referencia,@CodigoProForneceExterno,@CodigoProForneceLocal, @Medic,@FormulaLote,@ControlaDataValidade_Fabrico,@IvaIncluido, @ListaCtrlExistencia, @Foto, @Observa ");
                sqlInsere.Append(")");
                cmd_s.CommandText = sqlInsere.ToString();
                try {
                    var drProduto = cmd.ExecuteReader();
                    while (drProduto.Read()) {
                        try { 
                        cmd_s.Parameters["@Codigo"].Value = drProduto["Codigo"].ToString();
                        cmd_s.Parameters["@Descricao"].Value = drProduto["Descricao"].ToString();
                        cmd_s.Parameters["@Situacao"].Value = drProduto["Situacao"].ToString();
                        cmd_s.Parameters["@Grupo"].Value = drProduto["Grupo"].ToString();
                        cmd_s.Parameters["@Familia"].Value = drProduto["Familia"].ToString();
                        cmd_s.Parameters["@SubFamilia"].Value = drProduto["SubFamilia"].ToString();
                        cmd_s.Parameters["@UnidadeCompra"].Value = drProduto["UnidadeCompra"].ToString();
                        cmd_s.Parameters["@UnidadeVenda"].Value = drProduto["UnidadeVenda"].ToString();
                        // Prices, VAT rates, Lote and Referencia pass through MainMod.drdecimal
                        // and drint before binding. FormulaLote, ControlaDataValidade_Fabrico and
                        // Incluido are bound raw, so a database null there is stored as NULL in
                        // SQLite.
                        cmd_s.Parameters["@PrecoVenda1"].Value = MainMod.drdecimal(drProduto["PrecoVenda1"]);
                        cmd_s.Parameters["@PrecoVenda2"].Value = MainMod.drdecimal(drProduto["PrecoVenda2"]);
                        cmd_s.Parameters["@PrecoVenda3"].Value = MainMod.drdecimal(drProduto["PrecoVenda3"]);
                        cmd_s.Parameters["@PrecoVenda4"].Value = MainMod.drdecimal(drProduto["PrecoVenda4"]);
                        cmd_s.Parameters["@PrecoVenda5"].Value = MainMod.drdecimal(drProduto["PrecoVenda5"]);
                        cmd_s.Parameters["@PrecoVenda6"].Value = MainMod.drdecimal(drProduto["PrecoVenda6"]);
                        cmd_s.Parameters["@PrecoVenda7"].Value = MainMod.drdecimal(drProduto["PrecoVenda7"]);
                        cmd_s.Parameters["@IvaTaxaVenda"].Value = MainMod.drdecimal(drProduto["IvaTaxaVenda"]);
                        cmd_s.Parameters["@IvaTaxaCompra"].Value = MainMod.drdecimal(drProduto["IvaTaxaCompra"]);
                        cmd_s.Parameters["@Lote"].Value = MainMod.drint(drProduto["Lote"]);
                        cmd_s.Parameters["@Referencia"].Value = MainMod.drint(drProduto["Referencia"]);
                        cmd_s.Parameters["@CodigoProForneceExterno"].Value = drProduto["CodigoProForneceExterno"].ToString();
                        cmd_s.Parameters["@CodigoProForneceLocal"].Value = drProduto["CodigoProForneceLocal"].ToString();
                        cmd_s.Parameters["@Medic"].Value = drProduto["Medic"].ToString();
                        cmd_s.Parameters["@FormulaLote"].Value = drProduto["FormulaLote"];
                        cmd_s.Parameters["@ControlaDataValidade_Fabrico"].Value = drProduto["ControlaDataValidade_Fabrico"];
                        cmd_s.Parameters["@IvaIncluido"].Value = drProduto["Incluido"];
                            
                            cmd_s.Parameters["@Foto"].Value = drProduto["Foto"];
                            cmd_s.Parameters["@Observa"].Value = drProduto["Observa"];

                            // Guarda a lista de excepções de controlo de stock
                            Conn_tosave.Open();
                            cmd_s.Parameters["@ListaCtrlExistencia"].Value = cwalrero.ListaCtrlExistenciaProduto(Conn_tosave, drProduto["Codigo"].ToString());
                            Conn_tosave.Close();
                            cmd_s.ExecuteNonQuery();
                        } catch (System.Exception excepcao) {
                            drProduto.Close();
                            if (identifica.Trim().Length > 0) {
                                if (oTrans != null) {
                                    oTrans.Rollback();
                                }
                            }
                            cmd_s.Dispose();
                            Conn_s.Close();
                            Conn_s.Dispose();
                            cmd.Dispose();
                            Conn.Close();
                            Conn.Dispose();
                            guarda_stock_connection.Close();
                            guarda_stock_connection.Dispose();
                            if (Conn_tosave.State == System.Data.ConnectionState.Open) Conn_tosave.Close();
                            Conn_tosave.Dispose();
                            result = string.Format("exp_{0} {1}", "Produtos", excepcao.Message);
                            return result;
                        }
                    }
                    drProduto.Close();
                } catch (System.Exception excepcao) {
                    if (identifica.Trim().Length > 0) {
                        if (oTrans != null) {
                            oTrans.Rollback();
                        }
                    }
                    cmd_s.Dispose();
                    Conn_s.Close();
                    Conn_s.Dispose();
                    cmd.Dispose();
                    Conn.Close();
                    Conn.Dispose();
                    guarda_stock_connection.Close();
                    guarda_stock_connection.Dispose();
                    result = string.Format("exp_{0} {1}", "Produtos", excepcao.Message);
                    break;
                }
                // --------------------------------------------------------
                // Composição
                // --------------------------------------------------------
                stringBuilder1 = new System.Text.StringBuilder();
                sqlInsere = new System.Text.StringBuilder();
                // Composition section: every component row of the product, with the parent's
                // FormulaLote and ControlaDataValidade_Fabrico joined in. Since all rows share the
                // same Produto, those two values are the same on every row.
                stringBuilder1.Append("Select Produtos.FormulaLote, Produtos.ControlaDataValidade_Fabrico, Composicao.* ");
                stringBuilder1.Append(" From Composicao with (nolock) ");
                stringBuilder1.Append(" left outer join Produtos on Produtos.Codigo=Composicao.Produto");
                stringBuilder1.Append(" Where Composicao.Produto=@produto  ");
                cmd.Parameters.Clear();
                cmd.Parameters.Add("@produto", System.Data.SqlDbType.VarChar, 15).Value = produto;
                cmd.CommandText = stringBuilder1.ToString();
                cmd.CommandTimeout = cmdTimeout;
                cmd_s.Parameters.Clear();
                cmd_s.Parameters.Add("@Produto", System.Data.DbType.String);
                cmd_s.Parameters.Add("@ProdutoComp", System.Data.DbType.String);
                cmd_s.Parameters.Add("@Armazem", System.Data.DbType.String);
                cmd_s.Parameters.Add("@Quantidade", System.Data.DbType.Double);
                cmd_s.Parameters.Add("@Preco", System.Data.DbType.String);
                cmd_s.Parameters.Add("@PrecoValor", System.Data.DbType.Double);
                cmd_s.Parameters.Add("@ValorFinal", System.Data.DbType.Double);
                cmd_s.Parameters.Add("@Controla", System.Data.DbType.String);
                cmd_s.Parameters.Add("@Observa", System.Data.DbType.String);
                cmd_s.Parameters.Add("@PrecoVigora", System.Data.DbType.Int32);
                cmd_s.Parameters.Add("@InibirMensagemAviso", System.Data.DbType.Int32);
                cmd_s.Parameters.Add("@PrecoVigora_Comp", System.Data.DbType.Int32);
                cmd_s.Parameters.Add("@ArmazensConsiderar", System.Data.DbType.String);
                cmd_s.Parameters.Add("@DataInicial", System.Data.DbType.String);
                cmd_s.Parameters.Add("@DataFinal", System.Data.DbType.String);
                cmd_s.Parameters.Add("@QtyCtrl", System.Data.DbType.Double);
                cmd_s.Parameters.Add("@FormulaLote", System.Data.DbType.Int32);
                cmd_s.Parameters.Add("@ControlaDataValidade_Fabrico", System.Data.DbType.Int32);

                sqlInsere.Append("Insert Into Composicao (");
                sqlInsere.Append("Produto, ProdutoComp, FormulaLote, ControlaDataValidade_Fabrico, Armazem, Quantidade, Preco, PrecoValor, ValorFinal, Controla, Observa, PrecoVigora, InibirMensagemAviso, PrecoVigora_Comp, ArmazensConsiderar, DataInicial, DataFinal, QtyCtrl");
                sqlInsere.Append(") Values (");
                sqlInsere.Append("@Produto, @ProdutoComp, @FormulaLote, @ControlaDataValidade_Fabrico, @Armazem, @Quantidade, @Preco, @PrecoValor, @ValorFinal, @Controla, @Observa, @PrecoVigora, @InibirMensagemAviso, @PrecoVigora_Comp, @ArmazensConsiderar, @DataInicial, @DataFinal, @QtyCtrl ");
                sqlInsere.Append(")");
                cmd_s.CommandText = sqlInsere.ToString();
                try {
                    var drProduto = cmd.ExecuteReader();
                    while (drProduto.Read()) {
                        try { 
                            // Values are bound exactly as read, without conversion, so database
                            // nulls become SQLite NULLs.
                            cmd_s.Parameters["@Produto"].Value = drProduto["Produto"];
                            cmd_s.Parameters["@ProdutoComp"].Value = drProduto["ProdutoComp"];
                            cmd_s.Parameters["@Armazem"].Value = drProduto["Armazem"];
                            cmd_s.Parameters["@Quantidade"].Value = drProduto["Quantidade"];
                            cmd_s.Parameters["@Preco"].Value = drProduto["Preco"];
                            cmd_s.Parameters["@PrecoValor"].Value = drProduto["PrecoValor"];
                            cmd_s.Parameters["@ValorFinal"].Value = drProduto["ValorFinal"];
                            cmd_s.Parameters["@Controla"].Value = drProduto["Controla"];
                            cmd_s.Parameters["@Observa"].Value = drProduto["Observa"];
                            cmd_s.Parameters["@PrecoVigora"].Value = drProduto["PrecoVigora"];
                            cmd_s.Parameters["@InibirMensagemAviso"].Value = drProduto["InibirMensagemAviso"];
                            cmd_s.Parameters["@PrecoVigora_Comp"].Value = drProduto["PrecoVigora_Comp"];
                            cmd_s.Parameters["@ArmazensConsiderar"].Value = drProduto["ArmazensConsiderar"];
                            cmd_s.Parameters["@DataInicial"].Value = drProduto["DataInicial"];
                            cmd_s.Parameters["@DataFinal"].Value = drProduto["DataFinal"];
                            cmd_s.Parameters["@QtyCtrl"].Value = drProduto["QtyCtrl"];
                            cmd_s.Parameters["@FormulaLote"].Value = drProduto["FormulaLote"];
                            cmd_s.Parameters["@ControlaDataValidade_Fabrico"].Value = drProduto["ControlaDataValidade_Fabrico"];
                            cmd_s.ExecuteNonQuery();
                            // The component's own warehouse is used when it is set; otherwise the
                            // request's armazem is used. Example: a blank Armazem with a request
                            // of "A1" passes "A1;", while a component in "C3" passes "C3;". The
                            // trailing ';' matches the form armazem_s has above.
                            string aCtrlStockArmazem = drProduto["Armazem"].ToString();
                            if (aCtrlStockArmazem.Trim().Length == 0) aCtrlStockArmazem = armazem;
                            // Each component is handed to
                            // AUTIL_Obras_Mov_Ins1_OL_ProdutosInventario together with the open
                            // SQLite connection and cwalrero. An exception from that call lands
                            // in the handler below and ends the whole method.
                            AUTIL_Obras_Mov_Ins1_OL_ProdutosInventario(cwalrero, s, db, u, p, Conn_s, drProduto["produtoComp"].ToString(), string.Format("{0};", aCtrlStockArmazem));
                        }
                        catch(System.Exception excepcao) { 
                            drProduto.Close();
                            if (identifica.Trim().Length > 0) {
                                if (oTrans != null) {
                                    oTrans.Rollback();
                                }
                            }
                            cmd_s.Dispose();
                            Conn_s.Close();
                            Conn_s.Dispose();
                            cmd.Dispose();
                            Conn.Close();
                            Conn.Dispose();
                            guarda_stock_connection.Close();
                            guarda_stock_connection.Dispose();
                            result = string.Format("exp_{0} {1}", "Composicao", excepcao.Message);
                            return result;
                        }
                    }
                    drProduto.Close();
                }
                catch (System.Exception excepcao) {
                    if (identifica.Trim().Length > 0) {
                        if (oTrans != null) {
                            oTrans.Rollback();
                        }
                    }
                    cmd_s.Dispose();
                    Conn_s.Close();
                    Conn_s.Dispose();
                    cmd.Dispose();
                    Conn.Close();
                    Conn.Dispose();
                    guarda_stock_connection.Close();
                    guarda_stock_connection.Dispose();
                    result = string.Format("exp_{0} {1}", "Composicao", excepcao.Message);
                    break;
                }
                // --------------------------------------------------------
                // Lotes
                // --------------------------------------------------------
                stringBuilder1 = new System.Text.StringBuilder();
                sqlInsere = new System.Text.StringBuilder();
                // Lots section: every TabLotes row for the product, copied column for column.
                stringBuilder1.Append("Select Codigo,Descricao,DataValidade,DataFabrico,Observa,Produto ");
                stringBuilder1.Append("From TabLotes with (nolock) ");
                stringBuilder1.Append("Where Produto=@produto  ");
                cmd.Parameters.Clear();
                cmd.Parameters.Add("@produto", System.Data.SqlDbType.VarChar, 15).Value = produto;
                cmd.CommandText = stringBuilder1.ToString();
                cmd.CommandTimeout = cmdTimeout;
                cmd_s.Parameters.Clear();
		cmd_s.Parameters.Add("@Codigo", System.Data.DbType.String);
		cmd_s.Parameters.Add("@Descricao", System.Data.DbType.String);
		cmd_s.Parameters.Add("@DataValidade", System.Data.DbType.String);
		cmd_s.Parameters.Add("@DataFabrico", System.Data.DbType.String);
		cmd_s.Parameters.Add("@Observa", System.Data.DbType.String);
		cmd_s.Parameters.Add("@Produto", System.Data.DbType.String);
                sqlInsere.Append("Insert Into TabLotes (");
		sqlInsere.Append("Codigo, Descricao,DataValidade, DataFabrico, Observa, Produto ");
                sqlInsere.Append(") Values (");
		sqlInsere.Append("@Codigo, @Descricao, @DataValidade, @DataFabrico, @Observa, @Produto ");
                sqlInsere.Append(")");
                cmd_s.CommandText = sqlInsere.ToString();
                try {
                    var drProduto = cmd.ExecuteReader();
                    while (drProduto.Read()) {
                        try { 
                            cmd_s.Parameters["@Codigo"].Value = drProduto["Codigo"].ToString();
                            cmd_s.Parameters["@Descricao"].Value = drProduto["Descricao"].ToString();
                            // Dates go across as text from ToString, so their format follows the
                            // service's current culture, and a null date becomes an empty string.
                            cmd_s.Parameters["@DataValidade"].Value = drProduto["DataValidade"].ToString();
                            cmd_s.Parameters["@DataFabrico"].Value = drProduto["DataFabrico"].ToString();
                            cmd_s.Parameters["@Observa"].Value = drProduto["Observa"].ToString();
                            cmd_s.Parameters["@Produto"].Value = drProduto["Produto"].ToString();
                            cmd_s.ExecuteNonQuery();
                        }
                        catch(System.Exception excepcao) { 
                            drProduto.Close();
                            if (identifica.Trim().Length > 0) {
                                if (oTrans != null) {
                                    oTrans.Rollback();
                                }
                            }
                            cmd_s.Dispose();
                            Conn_s.Close();
                            Conn_s.Dispose();
                            cmd.Dispose();
                            Conn.Close();
                            Conn.Dispose();
                            guarda_stock_connection.Close();
                            guarda_stock_connection.Dispose();
                            result = string.Format("exp_{0} {1}", "TabLotes", excepcao.Message);
                            return result;
                        }
                    }
                    drProduto.Close();
                }
                catch (System.Exception excepcao) {
                    if (identifica.Trim().Length > 0) {
                        if (oTrans != null) {
                            oTrans.Rollback();
                        }
                    }
                    cmd_s.Dispose();
                    Conn_s.Close();
                    Conn_s.Dispose();
                    cmd.Dispose();
                    Conn.Close();
                    Conn.Dispose();
                    guarda_stock_connection.Close();
                    guarda_stock_connection.Dispose();
                    result = string.Format("exp_{0} {1}", "TabLotes", excepcao.Message);
                    break;
                }
                // --------------------------------------------------------
                // Out Unidades
                // --------------------------------------------------------
                stringBuilder1 = new System.Text.StringBuilder();
                sqlInsere = new System.Text.StringBuilder();
                // Alternative units are copied in full, not filtered by product: every OutUnidades
                // row with NumRegisto above 0.
                stringBuilder1.Append("Select Codigo, Descricao ");
                stringBuilder1.Append("From OutUnidades with (nolock) ");
                stringBuilder1.Append("Where NumRegisto>0 ");
                cmd.Parameters.Clear();
                cmd.Parameters.Clear();
                cmd.CommandText = stringBuilder1.ToString();
                cmd.CommandTimeout = cmdTimeout;
                cmd_s.Parameters.Clear();
		cmd_s.Parameters.Add("@Codigo", System.Data.DbType.String);
		cmd_s.Parameters.Add("@Descricao", System.Data.DbType.String);
                sqlInsere.Append("Insert Into OutUnidades (");
		sqlInsere.Append("Codigo, Descricao ");
                sqlInsere.Append(") Values (");
		sqlInsere.Append("@Codigo, @Descricao ");
                sqlInsere.Append(")");
                cmd_s.CommandText = sqlInsere.ToString();
                try {
                    var drProduto = cmd.ExecuteReader();
                    while (drProduto.Read()) {
                        try { 
                            cmd_s.Parameters["@Codigo"].Value = drProduto["Codigo"].ToString();
                            cmd_s.Parameters["@Descricao"].Value = drProduto["Descricao"].ToString();
                            cmd_s.ExecuteNonQuery();
                        }
                        catch(System.Exception excepcao) { 
                            drProduto.Close();
                            if (identifica.Trim().Length > 0) {
                                if (oTrans != null) {
                                    oTrans.Rollback();
                                }
                            }
                            guarda_stock_connection.Close();
                            guarda_stock_connection.Dispose();
                            cmd_s.Dispose();
                            Conn_s.Close();
                            Conn_s.Dispose();
                            cmd.Dispose();
                            Conn.Close();
                            Conn.Dispose();
                            result = string.Format("exp_{0} {1}", "OutUnidades", excepcao.Message);
                            return result;
                        }
                    }
                    drProduto.Close();
                }
                catch (System.Exception excepcao) {
                    if (identifica.Trim().Length > 0) {
                        if (oTrans != null) {
                            oTrans.Rollback();
                        }
                    }
                    cmd_s.Dispose();
                    Conn_s.Close();
                    Conn_s.Dispose();
                    cmd.Dispose();
                    Conn.Close();
                    Conn.Dispose();
                    guarda_stock_connection.Close();
                    guarda_stock_connection.Dispose();
                    result = string.Format("exp_{0} {1}", "OutUnidades", excepcao.Message);
                    break;
                }
                // The successful path ends the same way as the failures: the QuantNormal update is
                // rolled back, so that change is not kept.
                if (identifica.Trim().Length > 0) {
                    if (oTrans != null) {
                        oTrans.Rollback();
                    }
                }
                // Conn_s must be closed before the file is opened below. File.Open with only a
                // mode asks for exclusive access, which would fail while SQLite still held the
                // file.
                Conn.Close();
                Conn.Dispose();
                Conn_s.Close();
                Conn_s.Dispose();
                guarda_stock_connection.Close();
                guarda_stock_connection.Dispose();
                // ----
                string strBase64 = "";
                // try copiar bd
                System.IO.FileStream file = System.IO.File.Open(path_toFile, System.IO.FileMode.Open);
                byte[] bytes = new byte[file.Length];
                file.Read(bytes, 0, (int)file.Length);
                // Base64 turns the bytes into text for the web response, with every 3 bytes
                // becoming 4 characters. A 30,000-byte file therefore yields 40,000 characters.
                strBase64 = System.Convert.ToBase64String(bytes);
                file.Close();
                try {
                    // A failed delete is ignored so the encoded data is still returned, and the
                    // file may then stay on disk.
                    System.IO.File.Delete(path_toFile);
                } catch (System.Exception) {
                }
                // On success result holds only the Base64 text, and break leads to the single
                // return below.
                result = strBase64;
                break;
            }
            // Every exit that used break arrives here with result set either to the Base64 data or
            // to an "exp_" text.
            return result;
        }
    }
}
