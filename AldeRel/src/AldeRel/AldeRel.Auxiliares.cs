/*
 * Builds the temporary SQLite databases sent to devices and fills them from SQL Server. Each
 * creator makes the file first and returns its connection string or "exp_" plus a message, handing
 * the path back through a ref argument; callers then open that string and add or fill tables.
 * AluSer_CreateDBTransf and AluSer_InsertTablesMovimentos serve the technician requests,
 * CriaDatabaseInventario and CriaDBAutil_Obras_Sync_Tables lay out inventory and works files,
 * GetBonus reads promotion tiers from an open device file, and the ProdutosInventario filler
 * copies one product's stock rows. Server query timeouts come from the shared cmdTimeout field.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;
using System.Text;

namespace AldeRel
{
    public partial class AldeRel : EN_IAndroidImport
    {
        /// <summary>
        /// Size in bytes of the file at fullPath; FileInfo.Length throws FileNotFoundException when
        /// no file is there.
        /// </summary>
        private long GetFileLength(string fullPath)
        {
            return new FileInfo(fullPath).Length;
        }

        // The ECN hub password is kept in elsifcomnet_config in the form the connection uses; this
        // decodes nothing and hands it back as it is.
        private string Decrip(string s)
        {
            return s;
        }

        // The inventory lists' tables (ProdutosInventario, ProdutosInventarioTabelas), filled by
        // SQLToDevice and SQLToDeviceInv.
        private static void CriaTabelasInventario(SQLiteCommand myCommand)
        {
            StringBuilder myBuilder = new StringBuilder();
            myBuilder.Append("create table ProdutosInventario (");
            myBuilder.Append("NumRegisto integer primary key autoincrement");
            // Every listed column is nullable text with NOCASE collation, so equality and ordering
            // on them ignore ASCII case; NumRegisto, as integer primary key, is SQLite's row id.
            foreach (string col in new string[] { "grupo", "familia", "subfamilia", "tipoproduto", "produto", "produtodescricao", "armazem", "localizacao", "lote", "estacao", "sexo", "referencia", "modelo", "cor", "tamanho", "comprimento", "fornecedor" })
            {
                myBuilder.AppendFormat(",{0} text null COLLATE NOCASE", col);
            }
            myBuilder.Append(");");
            myCommand.CommandText = myBuilder.ToString();
            myCommand.ExecuteNonQuery();

            // Holds code and description pairs, grouped by the Tabela they belong to.
            myCommand.CommandText = "create table ProdutosInventarioTabelas (NumRegisto integer primary key autoincrement,Tabela text null COLLATE NOCASE,Codigo text null COLLATE NOCASE,Descricao text null COLLATE NOCASE);";
            myCommand.ExecuteNonQuery();
        }

        private string CriaDatabaseInventario(string v, string s, string db, ref string filecreated)
        {
            // filecreated gets the path before the file exists, so the caller learns it even if
            // CreateFile or a later step throws; only index errors are caught here and anything
            // else propagates.
            string path = CaminhoDatabase(db, v);
            filecreated = path;
            string connectionString = string.Format("Data Source={0};", path);

            SQLiteConnection.CreateFile(path);
            SQLiteConnection myConnection = new SQLiteConnection(connectionString);
            myConnection.Open();
            SQLiteCommand myCommand = new SQLiteCommand(myConnection);

            myCommand.CommandText = "PRAGMA journal_mode = OFF";
            myCommand.ExecuteNonQuery();
            myCommand.CommandText = "PRAGMA synchronous = 0";
            myCommand.ExecuteNonQuery();

            CriaTabelasInventario(myCommand);

            // Both indexes go in one command text; a SQLiteException from it is swallowed, so the
            // file is returned with its tables even when an index is missing.
            myCommand.CommandText = "CREATE INDEX idx_ProdutosInventarioTabelas0 ON ProdutosInventarioTabelas (Tabela, Codigo);CREATE INDEX idx_ProdutosInventarioTabelas1 ON ProdutosInventarioTabelas (Tabela,descricao);";
            try
            {
                myCommand.ExecuteNonQuery();
            }
            catch (SQLiteException)
            {
            }

            myConnection.Close();
            myConnection.Dispose();

            // Returns the connection string, not the path, which the caller has in filecreated.
            return connectionString;
        }

        // The file of CriaDBAutil_OL_Tables("recolha_obras_ol1") (MovObras) plus the Obras and
        // MovOrcamentoProdutos tables that AUtil_Obras_SendObras reads and writes.
        private string CriaDBAutil_Obras_Sync_Tables(string db, string uid, ref string filecreated)
        {
            // The base file and its MovObras table come from CriaDBAutil_OL_Tables; an exp_ result
            // from it passes straight through before any connection is opened here.
            string SourceSQLite = CriaDBAutil_OL_Tables("recolha_obras_ol1", db, uid, ref filecreated);
            if (SourceSQLite.StartsWith("exp_"))
            {
                return SourceSQLite;
            }

            SQLiteConnection conn = new SQLiteConnection(SourceSQLite);
            conn.Open();
            SQLiteCommand cmd = new SQLiteCommand(conn);

            StringBuilder str_probs = new StringBuilder();
            str_probs.Append("Create Table Obras (");
            str_probs.Append("NumRegisto integer primary key autoincrement");
            // Every Obras column, dates and year included, is NOCASE text; only
            // MovOrcamentoProdutos has numeric columns (Quantidade real, CtrlQty integer).
            foreach (string col in new string[] { "id", "Codigo", "NumeroDoc", "AnoDoc", "Descricao", "Cliente", "DesCliente", "DataInicio", "DataPrevista", "Vendedor", "TipoObra", "Maquina", "MaquinaAno", "Observacoes", "SyncStatus" })
            {
                str_probs.AppendFormat(", {0} text null COLLATE NOCASE", col);
            }
            str_probs.Append(")");

            try
            {
                cmd.CommandText = str_probs.ToString();
                cmd.ExecuteNonQuery();

                cmd.CommandText = "Create Table MovOrcamentoProdutos (NumRegisto integer primary key autoincrement, NumeroDoc text null COLLATE NOCASE, AnoDoc text null COLLATE NOCASE, Produto text null COLLATE NOCASE, Quantidade real null, CtrlQty integer null)";
                cmd.ExecuteNonQuery();
            }
            catch (SQLiteException e)
            {
                // A failed create returns exp_ with SQLite's message; Obras may already be in the
                // file when MovOrcamentoProdutos fails, and filecreated still names the file.
                cmd.Dispose();
                conn.Close();
                conn.Dispose();
                return string.Format("exp_{0}", e.Message);
            }

            cmd.Dispose();
            conn.Close();
            conn.Dispose();

            return SourceSQLite;
        }

        // Free quantity of the device's Bonus/BonusPatamares for qtd: the tier whose limits hold qtd
        // (LimiteMaximo 0 = no upper limit); when FormulaAcumulativa is set ("S"/"1") the tier's bonus
        // counts once per LimiteMinimo in qtd. A blank Armazem or date matches anything.
        private decimal GetBonus(SQLiteConnection cn, string cliente, string produto, string armazem, string data, decimal qtd, ref string codpromo)
        {
            // Rules are read in NumRegisto order and tried one by one, and the first whose tier
            // gives a positive bonus decides. Dates are compared as text, so Data must use the
            // same sortable format as DataInicial and DataFinal.
            SQLiteCommand cmd = new SQLiteCommand(cn);
            cmd.CommandText = "Select Codigo, FormulaAcumulativa from Bonus Where Cliente=@Cliente and Produto=@Produto and (ifnull(Armazem,'')='' or Armazem=@Armazem) and (ifnull(DataInicial,'')='' or DataInicial<=@Data) and (ifnull(DataFinal,'')='' or DataFinal>=@Data) Order By NumRegisto";
            cmd.Parameters.Add("@Cliente", DbType.String).Value = cliente;
            cmd.Parameters.Add("@Produto", DbType.String).Value = produto;
            cmd.Parameters.Add("@Armazem", DbType.String).Value = armazem;
            cmd.Parameters.Add("@Data", DbType.String).Value = data;
            DataTable dtBonus = new DataTable();
            new SQLiteDataAdapter(cmd).Fill(dtBonus);

            foreach (DataRow dr in dtBonus.Rows)
            {
                SQLiteCommand cmdP = new SQLiteCommand(cn);
                // Takes the tier with the highest LimiteMinimo at or below qtd whose LimiteMaximo
                // is 0, NULL or at least qtd. Tiers 10 (bonus 1) and 20 (bonus 3, no maximum) with
                // qtd 45 give tier 20 and bonus 3; when cumulative, 3 * Floor(45 / 20) = 3 * 2 =
                // 6.
                cmdP.CommandText = "Select LimiteMinimo, BonusQuantidade from BonusPatamares Where Codigo=@Codigo and LimiteMinimo<=@Qtd and (ifnull(LimiteMaximo,0)=0 or LimiteMaximo>=@Qtd) Order By LimiteMinimo Desc Limit 1";
                cmdP.Parameters.Add("@Codigo", DbType.String).Value = dr["Codigo"].ToString();
                cmdP.Parameters.Add("@Qtd", DbType.Double).Value = (double)qtd;
                decimal bonus = 0;
                SQLiteDataReader rp = cmdP.ExecuteReader();
                if (rp.Read())
                {
                    bonus = MainMod.drdecimal(rp["BonusQuantidade"]);
                    decimal minimo = MainMod.drdecimal(rp["LimiteMinimo"]);
                    string acumula = dr["FormulaAcumulativa"].ToString().Trim().ToUpper();
                    if ((acumula == "S" || acumula == "1") && minimo > 0)
                    {
                        bonus = bonus * Math.Floor(qtd / minimo);
                    }
                }
                rp.Close();
                cmdP.Dispose();
                // A rule giving 0 is passed over; codpromo is written only when a bonus is
                // returned and otherwise keeps the caller's value.
                if (bonus > 0)
                {
                    codpromo = dr["Codigo"].ToString();
                    cmd.Dispose();
                    return bonus;
                }
            }
            cmd.Dispose();
            return 0;
        }

        // The stock block of AUTIL_Obras_Mov_Ins1_OL (AldeRel.ObrasMovIns1OL.cs) for one component product,
        // on its own connection, into the SQLite ProdutosInventario. Failures throw.
        private void AUTIL_Obras_Mov_Ins1_OL_ProdutosInventario(CWAlreRo cwalrero, string s, string db, string u, string p, SQLiteConnection lite, string produto, string armazens)
        {
            // Blank entries are skipped but keep their position in the parameter name, e.g.
            // "A1;;B2;" gives " and ( MovProduto.Armazem=@armazem0 or
            // MovProduto.Armazem=@armazem2 ) "; an empty or all-blank list adds no warehouse
            // filter.
            string[] list_armazens = armazens.Split(';');
            StringBuilder conditionArm = new StringBuilder();
            for (int i = 0; i < list_armazens.Length; i++)
            {
                if (list_armazens[i].Trim().Length > 0)
                {
                    conditionArm.Append(conditionArm.Length == 0 ? " and (" : " or ");
                    conditionArm.AppendFormat(" MovProduto.Armazem=@armazem{0}", i);
                }
            }
            if (conditionArm.Length > 0)
            {
                conditionArm.Append(" ) ");
            }

            // Three UNION ALL branches cover each product kind among movements that affect stock:
            // plain products (Lote=0, Referencia '0') with type '' and blank lot and variant
            // columns, lot products with type 'L' and one row per non-empty lot, and reference
            // products with type 'R' carrying the variant columns. campos ends with a comma so
            // each branch appends its own tail, and each branch takes a barcode from one movement
            // of the same product, lot or variant that has one.
            string campos = " Select distinct Arm.IgnoraCtrlExistencia ,PRDT.OutUnidades, PRDT.ctrlexistencia ,PRDT.servico,PRDT.portes,PRDT.Lote as prdt_lote,PRDT.Codigo,PRDT.Descricao,PRDT.IvaTabVenda,PRDT.IvaTabCompra,PRDT.Grupo,PRDT.Familia,PRDT.SubFamilia,";
            string origem = " From MovProduto with (nolock) Inner Join Produtos as PRDT on PRDT.Codigo=MovProduto.Codigo Inner Join Armazens as Arm on Arm.Codigo=MovProduto.Armazem Where MovProduto.Codigo=@produto and MovProduto.AfectaSTK<>'NA' ";
            StringBuilder sql = new StringBuilder();
            sql.Append(campos);
            sql.Append("'' as TipoProduto,MovProduto.Armazem,MovProduto.Localizacao,'' as Lote,'' as Estacao,'' as Sexo,'' as Referencia,'' as Modelo,'' as Cor,'' as Tamanho,'' as Comprimento,'' as Fornecedor ");
            sql.Append(",MCodigoBarras=IsNull((Select Top 1 MP.CodigoBarras from MovProduto as MP With (NoLock) where MP.Codigo=Movproduto.Codigo and IsNull(MP.CodigoBarras,'')<>''  ),'')");
            sql.Append(origem).Append(" and PRDT.Lote=0 and PRDT.Referencia='0'").Append(conditionArm);
            sql.Append(" union all").Append(campos);
            sql.Append("'L' as TipoProduto,MovProduto.Armazem,MovProduto.Localizacao,MovProduto.Lote,'' as Estacao,'' as Sexo,'' as Referencia,'' as Modelo,'' as Cor,'' as Tamanho,'' as Comprimento,'' as Fornecedor ");
            sql.Append(",MCodigoBarras=IsNull((Select Top 1 MP.CodigoBarras from MovProduto as MP With (NoLock) where MP.Codigo=Movproduto.Codigo and MP.Lote=Movproduto.Lote and IsNull(MP.CodigoBarras,'')<>'' ),'')");
            sql.Append(origem).Append(" and MovProduto.Lote<>'' and PRDT.Lote=1").Append(conditionArm);
            sql.Append(" union all").Append(campos);
            sql.Append("'R' as TipoProduto,MovProduto.Armazem,MovProduto.Localizacao,'',MovProduto.Estacao,MovProduto.Sexo,MovProduto.Referencia,MovProduto.Modelo,MovProduto.Cor,MovProduto.Tamanho,MovProduto.Comprimento,MovProduto.Fornece ");
            sql.Append(",MCodigoBarras=IsNull((Select Top 1 MP.CodigoBarras from MovProduto as MP With (NoLock) where MP.Codigo=Movproduto.Codigo and  MP.Estacao=MovProduto.Estacao and MP.Sexo=MovProduto.Sexo and MP.Referencia=MovProduto.Referencia and MP.Modelo=MovProduto.Modelo and MP.Cor=MovProduto.Cor and MP.Tamanho=MovProduto.Tamanho and MP.Comprimento=MovProduto.Comprimento and MP.Fornece=MovProduto.Fornece and IsNull(MP.CodigoBarras,'')<>''  ),'')");
            sql.Append(origem).Append(" and MovProduto.Chave<>'' and PRDT.Referencia='1'").Append(conditionArm);
            sql.Append(" order by PRDT.Codigo,PRDT.Descricao,PRDT.Grupo,PRDT.Familia,PRDT.SubFamilia, TipoProduto");

            SQLiteCommand cmd_s = new SQLiteCommand(lite);
            // One insert is prepared and reused: its parameters are created once and their values
            // replaced per row, and Inventariado always starts at 0.
            cmd_s.CommandText = "Insert Into ProdutosInventario (OutUnidades, CtrlExist, IvaTabVenda, IvaTabCompra, Grupo, Familia, SubFamilia, TipoProduto, Codigo, Descricao, Armazem, Localizacao, Lote, Estacao, Sexo, Referencia, Modelo, Cor, Tamanho, Comprimento, Fornecedor, CodigoBarras, Existencia, Identifica, Inventariado) Values (@OutUnidades, @CtrlExist, @IvaTabVenda, @IvaTabCompra, @Grupo, @Familia, @SubFamilia, @TipoProduto, @Codigo, @Descricao, @Armazem, @Localizacao, @Lote, @Estacao, @Sexo, @Referencia, @Modelo, @Cor, @Tamanho, @Comprimento, @Fornecedor, @CodigoBarras, @Existencia, @Identifica, 0)";
            string[] textos = { "IvaTabVenda", "IvaTabCompra", "Grupo", "Familia", "SubFamilia", "TipoProduto", "Codigo", "Descricao", "Armazem", "Localizacao", "Lote", "Estacao", "Sexo", "Referencia", "Modelo", "Cor", "Tamanho", "Comprimento", "Fornecedor" };
            foreach (string col in textos)
            {
                cmd_s.Parameters.Add("@" + col, DbType.String);
            }
            cmd_s.Parameters.Add("@CodigoBarras", DbType.String);
            cmd_s.Parameters.Add("@Identifica", DbType.String);
            cmd_s.Parameters.Add("@Existencia", DbType.Decimal);
            cmd_s.Parameters.Add("@CtrlExist", DbType.Int32);
            cmd_s.Parameters.Add("@OutUnidades", DbType.Int32);

            using (SqlConnection conn = new SqlConnection(MainMod.ConnStrManual(s, db, u, p)))
            {
                conn.Open();
                DataTable dt_def = new DataTable();
                // Only the first ParamGeral row is read, for every stock row below; an empty
                // ParamGeral makes Rows[0] throw.
                new SqlDataAdapter(new SqlCommand("Select proddiversos,proddiversos2,ControlaQuant,controlaQuant_Diversos,controlaQuant_Servicos,controlaQuant_Portes from ParamGeral With (NoLock)", conn)).Fill(dt_def);
                SqlCommand cmdPro = new SqlCommand("Select descricao, OutUnidades, IvaTabVenda, IvaTabCompra from Produtos with(nolock) Where Codigo=@codigo", conn);
                cmdPro.Parameters.Add("@codigo", SqlDbType.VarChar, 15).Value = produto;
                DataTable dtProduto = new DataTable();
                new SqlDataAdapter(cmdPro).Fill(dtProduto);

                SqlCommand cmd = new SqlCommand(sql.ToString(), conn);
                cmd.CommandTimeout = cmdTimeout;
                cmd.Parameters.Add("@produto", SqlDbType.VarChar, 15).Value = produto;
                // Parameters are added at exactly the positions the condition used, so the
                // @armazemN names match even with blanks between entries.
                for (int i = 0; i < list_armazens.Length; i++)
                {
                    if (list_armazens[i].Trim().Length > 0)
                    {
                        cmd.Parameters.Add(string.Format("@armazem{0}", i), SqlDbType.VarChar).Value = list_armazens[i];
                    }
                }
                DataTable dtStock = new DataTable();
                new SqlDataAdapter(cmd).Fill(dtStock);

                // Each stock row fills the 19 text parameters from the result columns of the same
                // names, with the barcode from MCodigoBarras.
                foreach (DataRow dr in dtStock.Rows)
                {
                    foreach (string col in textos)
                    {
                        cmd_s.Parameters["@" + col].Value = dr[col].ToString();
                    }
                    cmd_s.Parameters["@CodigoBarras"].Value = dr["MCodigoBarras"].ToString();
                    cmd_s.Parameters["@OutUnidades"].Value = MainMod.drint(dr["OutUnidades"]);
                    cmd_s.Parameters["@Existencia"].Value = cwalrero.SaldoProduto_STR_PRC(dr["Codigo"].ToString(), dr["Armazem"].ToString(), dr["Localizacao"].ToString(), dr["Lote"].ToString(), dr["Estacao"].ToString(), dr["Sexo"].ToString(), dr["Referencia"].ToString(), dr["Modelo"].ToString(), dr["Cor"].ToString(), dr["Tamanho"].ToString(), dr["Comprimento"].ToString(), dr["Fornecedor"].ToString(), "", "", true);
                    // Each row gets a fresh upper-case GUID in braces as its Identifica.
                    cmd_s.Parameters["@Identifica"].Value = "{" + Guid.NewGuid().ToString().ToUpper() + "}";
                    bool ctrlQuant = cwalrero.CtrlExistenciaProduto_semsql(dr["Codigo"].ToString(), dr["IgnoraCtrlExistencia"], dt_def.Rows[0]["proddiversos"], dt_def.Rows[0]["proddiversos2"], dt_def.Rows[0]["ControlaQuant"], dt_def.Rows[0]["controlaQuant_Diversos"], dt_def.Rows[0]["controlaQuant_Servicos"], dt_def.Rows[0]["controlaQuant_Portes"], dr["ctrlexistencia"], dr["servico"], dr["portes"], dr["Lote"]);
                    cmd_s.Parameters["@CtrlExist"].Value = ctrlQuant ? 1 : 0;
                    cmd_s.ExecuteNonQuery();
                }

                // No stock rows: one placeholder row for the product, as the caller's own block does.
                if (dtStock.Rows.Count == 0 && dtProduto.Rows.Count > 0)
                {
                    foreach (string col in textos)
                    {
                        cmd_s.Parameters["@" + col].Value = "";
                    }
                    cmd_s.Parameters["@Codigo"].Value = produto;
                    cmd_s.Parameters["@Descricao"].Value = dtProduto.Rows[0]["Descricao"];
                    cmd_s.Parameters["@IvaTabVenda"].Value = dtProduto.Rows[0]["IvaTabVenda"];
                    cmd_s.Parameters["@IvaTabCompra"].Value = dtProduto.Rows[0]["IvaTabCompra"];
                    // The warehouse list is stored as one value without trailing semicolons, e.g.
                    // "A1;B2;" becomes "A1;B2"; Localizacao is "0" and stock and CtrlExist are 0.
                    // The placeholder needs the product to exist in Produtos.
                    cmd_s.Parameters["@Armazem"].Value = armazens.TrimEnd(';');
                    cmd_s.Parameters["@Localizacao"].Value = "0";
                    cmd_s.Parameters["@CodigoBarras"].Value = "";
                    cmd_s.Parameters["@OutUnidades"].Value = MainMod.drint(dtProduto.Rows[0]["OutUnidades"]);
                    cmd_s.Parameters["@Existencia"].Value = 0;
                    cmd_s.Parameters["@Identifica"].Value = "{" + Guid.NewGuid().ToString().ToUpper() + "}";
                    cmd_s.Parameters["@CtrlExist"].Value = 0;
                    cmd_s.ExecuteNonQuery();
                }

                // OutUniCod of the last movement per warehouse, for the product's rows with OutUnidades=1.
                SQLiteCommand cmdOut = new SQLiteCommand(lite);
                cmdOut.CommandText = "Select Distinct Codigo,Armazem from ProdutosInventario where OutUnidades=1 and Codigo=@codigo";
                cmdOut.Parameters.Add("@codigo", DbType.String).Value = produto;
                DataTable dtOut = new DataTable();
                new SQLiteDataAdapter(cmdOut).Fill(dtOut);
                foreach (DataRow drprod in dtOut.Rows)
                {
                    // Top 1 by descending NumRegisto is the latest movement for that code and
                    // warehouse. A missing or NULL OutUniCod converts to an empty string and
                    // leaves the rows as they are; otherwise every row of that code and warehouse
                    // gets it.
                    SqlCommand cmdprod = new SqlCommand("select top 1 OutUniCod from movproduto With (NoLock) where codigo=@codigo and armazem=@armazem order by NumRegisto desc", conn);
                    cmdprod.Parameters.Add("@codigo", SqlDbType.VarChar, 15).Value = drprod["Codigo"];
                    cmdprod.Parameters.Add("@armazem", SqlDbType.VarChar, 3).Value = drprod["Armazem"];
                    string outUniCod = Convert.ToString(cmdprod.ExecuteScalar());
                    if (outUniCod.Trim().Length > 0)
                    {
                        // cmdOut is reused for the update; its earlier select is already held in
                        // dtOut, so changing its text and parameters does not touch the rows being
                        // looped.
                        cmdOut.Parameters.Clear();
                        cmdOut.CommandText = "Update ProdutosInventario set OutUniCod=@outunicod where Codigo=@codigo and Armazem=@armazem";
                        cmdOut.Parameters.Add("@codigo", DbType.String).Value = drprod["Codigo"];
                        cmdOut.Parameters.Add("@armazem", DbType.String).Value = drprod["Armazem"];
                        cmdOut.Parameters.Add("@outunicod", DbType.String).Value = outUniCod;
                        cmdOut.ExecuteNonQuery();
                    }
                }
                conn.Close();
            }
            cmd_s.Dispose();
        }

        // The empty SQLite file for BrivaTro/AluSer requests; AluSer_InsertTablesMovimentos adds
        // the tables it fills.
        private string AluSer_CreateDBTransf(string db, string uid, string tec, ref string file)
        {
            // The name joins the server base path, db, uid and the current time to the second,
            // e.g. db "X" and uid "u1" give "X_u1_yyyy_MM_dd_HH_mm_ss.db3" with the digits filled
            // in.
            string path = string.Format("{0}\\{1}_{2}_{3}.db3", MainMod.GetServerBasePath(), db, uid, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"));
            // Two requests for the same db and uid within one second map to one name; the existing
            // file is left alone and, after MainMod.Espera(1000), exp_exists tells
            // AluSer_CheckPedidos to ask again.
            if (File.Exists(path))
            {
                MainMod.Espera(1000);
                return "exp_exists";
            }
            try
            {
                SQLiteConnection.CreateFile(path);
            }
            catch (Exception e)
            {
                return string.Format("exp_{0}", e.Message);
            }
            // file is set only once the file exists; on any exp_ return the caller's value is
            // unchanged.
            file = path;
            return string.Format("Data Source={0};", path);
        }

        // Copies the technician's MovOcorrencias requests, with all their columns, into a SQLite
        // table of the same name. soNaoLidos: only those this equipment has not marked read
        // (LastEquipamento, set by AluSer_SetPedidoRead); numregisto: one request, 0 = all.
        // Returns "0" when there is none, else the number of rows copied.
        private string AluSer_InsertTablesMovimentos(SqlConnection sqlConn, SQLiteConnection lite, string tec, string idequip, bool soNaoLidos, int numregisto, string uid)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = sqlConn;
            cmd.CommandTimeout = cmdTimeout;
            // Tecnico is sent as VarChar(5); every filter value travels as a parameter.
            StringBuilder sb = new StringBuilder("Select * from MovOcorrencias With (NoLock) Where Tecnico=@Tecnico");
            cmd.Parameters.Add("@Tecnico", SqlDbType.VarChar, 5).Value = tec;
            if (soNaoLidos)
            {
                // IsNull makes a request never marked by any equipment (NULL LastEquipamento)
                // count as unread.
                sb.Append(" and IsNull(LastEquipamento,'')<>@LastEquipamento");
                cmd.Parameters.Add("@LastEquipamento", SqlDbType.VarChar, 30).Value = idequip;
            }
            // numregisto of 0 or less adds no filter, so every matching request is copied.
            if (numregisto > 0)
            {
                sb.Append(" and NumRegisto=@NumRegisto");
                cmd.Parameters.Add("@NumRegisto", SqlDbType.BigInt).Value = numregisto;
            }
            sb.Append(" Order By NumRegisto");
            cmd.CommandText = sb.ToString();

            DataTable dt = new DataTable();
            SQLiteCommand cmd_s = new SQLiteCommand(lite);
            try
            {
                new SqlDataAdapter(cmd).Fill(dt);

                StringBuilder create = new StringBuilder();
                StringBuilder cols = new StringBuilder();
                StringBuilder vals = new StringBuilder();
                // Each server column type maps to a SQLite column type: decimal, double and float
                // become real; int, short, long, byte and bool become integer; byte[] becomes
                // blob; anything else, such as strings and dates, becomes NOCASE text.
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    Type t = dt.Columns[i].DataType;
                    string tipo = "text null COLLATE NOCASE";
                    if (t == typeof(decimal) || t == typeof(double) || t == typeof(float)) tipo = "real null";
                    if (t == typeof(int) || t == typeof(short) || t == typeof(long) || t == typeof(byte) || t == typeof(bool)) tipo = "integer null";
                    if (t == typeof(byte[])) tipo = "blob null";
                    string sep = i > 0 ? ", " : "";
                    // Names are bracket-quoted, which SQLite accepts, so names that are keywords
                    // or hold spaces still work; values become @p0, @p1 and so on by position,
                    // e.g. three columns give "@p0, @p1, @p2".
                    create.AppendFormat("{0}[{1}] {2}", sep, dt.Columns[i].ColumnName, tipo);
                    cols.AppendFormat("{0}[{1}]", sep, dt.Columns[i].ColumnName);
                    vals.AppendFormat("{0}@p{1}", sep, i);
                }
                // The table is created even when no rows came back, so the file always holds
                // MovOcorrencias with the server's columns.
                cmd_s.CommandText = string.Format("Create Table MovOcorrencias ({0})", create);
                cmd_s.ExecuteNonQuery();

                cmd_s.CommandText = string.Format("Insert Into MovOcorrencias ({0}) Values ({1})", cols, vals);
                foreach (DataRow dr in dt.Rows)
                {
                    // Parameters are rebuilt for every row from its values in column order,
                    // matching the @pN placeholders.
                    cmd_s.Parameters.Clear();
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        cmd_s.Parameters.AddWithValue(string.Format("@p{0}", i), dr[i]);
                    }
                    cmd_s.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                // A failure returns exp_ with the message; by then the SQLite table may already
                // exist and hold part of the rows.
                cmd_s.Dispose();
                cmd.Dispose();
                return string.Format("exp_{0}", e.Message);
            }
            cmd_s.Dispose();
            cmd.Dispose();
            // e.g. 12 copied rows return "12", and none returns "0".
            return dt.Rows.Count == 0 ? "0" : dt.Rows.Count.ToString();
        }
    }
}
