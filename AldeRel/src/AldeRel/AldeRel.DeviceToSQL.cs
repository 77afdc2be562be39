/*
 * Imports a mobile device's SQLite database, uploaded as bytes, into SQL Server tables for one
 * seller. DeviceToSQL rejects a zero pp, resolves the SQL Server credentials and checks an
 * application licence. It then writes the bytes to a file under the server base folder, after
 * IsInsideFolder confirms the target resolves inside that folder. It prepares the schema on both
 * sides, exchanges the device command text with PDA_Servico, and copies orders, competitor prices,
 * visits, receipt lines and marked products into PDA_ tables, skipping rows an earlier upload
 * already stored. The copy runs in one SQL Server transaction paired with one SQLite transaction,
 * and a finally block closes the connections and deletes the file.
 */
using System;
using System.Linq;
using System.Text;
using System.ServiceModel;


using System.Data.SqlClient;
using System.Data.SQLite;

namespace AldeRel
{    
    public partial class AldeRel:EN_IAndroidImport
    {     
        /// <summary>
        /// Returns true only when path resolves to an entry strictly below basePath, so a name
        /// whose .. segments or rooted form lands outside the folder is rejected. Both paths are
        /// normalised with Path.GetFullPath and compared case-insensitively. Example: base C:\srv
        /// with path C:\srv\..\x.db resolves to C:\x.db and gives false, C:\srv\dev.db gives true,
        /// and C:\srvold\dev.db gives false because the prefix tested is C:\srv\ with its trailing
        /// separator.
        /// </summary>
        private static bool IsInsideFolder(string basePath, string path)
        {
            try
            {
                // The appended backslash makes GetFullPath keep a trailing separator on Windows,
                // so the prefix test cannot match a sibling folder whose name merely begins with
                // the same text.
                string baseFull = System.IO.Path.GetFullPath(basePath + "\\");
                // Guarantees the base ends with the platform separator even when GetFullPath
                // returned it without one, keeping the same prefix rule on every platform.
                if (!baseFull.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                {
                    baseFull += System.IO.Path.DirectorySeparatorChar;
                }
                // The candidate is normalised the same way, so relative segments are resolved
                // before the comparison rather than compared as raw text.
                string full = System.IO.Path.GetFullPath(path);
                // The length test rejects the base folder itself, so only an entry inside it
                // passes; StartsWith then requires the whole base path, separator included, as a
                // prefix.
                return full.Length > baseFull.Length && full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Any failure to resolve either path, such as null input or characters GetFullPath
                // refuses, counts as outside the folder.
                return false;
            }
        }

        /// <summary>
        /// Returns "0" on success. Early rejections (zero pp, licence problems, a file name outside
        /// the base folder) return text starting with exp_, while a failed file write or a failed
        /// copy returns the bare exception message. Exceptions raised while opening connections or
        /// preparing the schema are not caught here and reach the caller after the finally cleanup.
        /// The lic arguments fall back to the resolved SQL Server values when null.
        /// </summary>
        public String DeviceToSQL(int pp, String Vendedor, String s, String db, String u, String p, int DiasHistObjectivos
            , String db_filename, Byte[] db_data
            , String licSrv, String licUid, String licPwd)
        {            
            // Stays "0" unless the copy fails; apart from the early returns, it is the only value
            // this method returns.
            string retorno = "0";
            string ficheiro;
            System.Data.SqlClient.SqlCommand cmd;
            System.Data.SqlClient.SqlCommand cmdsql;
            System.Data.Common.DbDataReader rdr;
            System.Data.SQLite.SQLiteCommand cmdsqlite;
            string[] words;
            System.Text.StringBuilder sql;
            //
            if (pp == 0)
            {
                // A zero pp is refused before any credential lookup, licence query or file access.
                return "exp_Unauthorized";
            }
            //
            CWEuroLic objlic;
            LicencasMan.Licenca_File f;
            LicencasMan.Aplicacao app = null;
            // A blank database or login means only a key was passed in s: the remaining connection
            // values come from the walreroservers entry stored under that key, and s itself is
            // replaced by the entry's Server.
            if (db.Trim().Length == 0 || u.Trim().Length == 0)
            {
                WAlreRoServer wesrv = MainMod.walreroservers[s];
                s = wesrv.Server;
                // The database name is AlreRo followed by the entry's CodEmpresa, e.g. CodEmpresa
                // 3 gives AlreRo3.
                db = string.Format("AlreRo{0}",wesrv.CodEmpresa);
                u = wesrv.Login;
                p = wesrv.Pwd;
                // The stored Pwd is decrypted with MainMod.P before use; this overwrites any p the
                // caller passed.
                p = MainMod.DecryptData(p, MainMod.P.ToString());
            }
            //
            if (licSrv == null)
            {
                // Each licence setting left null falls back to the SQL Server value resolved
                // above, so one set of credentials serves both unless the caller overrides them
                // individually.
                licSrv = s;
            }
            if (licUid == null)
            {
                licUid = u;
            }
            if (licPwd == null)
            {
                licPwd = p;
            }
            //
            try
            {
                objlic = new CWEuroLic();
                // The licence is read first. pp then picks which application entry must exist in
                // it, and any pp other than 451263 or 784512 leaves app null.
                f = objlic.LicInfo(154826, licSrv, licUid, licPwd);
                //Mor.Vendas.Mobile
                if (pp == 451263)
                {
                    app = f.Lic.GetAplicacao("MOR123");                    
                }
                //Enc.Vendas.Mobile
                else if (pp == 784512) 
                {
                    app = f.Lic.GetAplicacao("ENC123");                    
                }
                //
                if (app != null)
                {
                    // The contract end is compared as text with today's date written yyyy-MM-dd,
                    // so this is a string ordering. It matches calendar order only when
                    // DataFimContrato uses the same zero-padded layout, and an end equal to today
                    // still passes.
                    if (app.DataFimContrato.CompareTo(DateTime.Now.ToString("yyyy-MM-dd")) < 0)
                    {
                        return string.Format("exp_Expired agreement at {0}", app.DataFimContrato);
                    }
                }
                else
                {
                    // Reached when the licence has no entry for the requested application, or when
                    // pp matched neither known value.
                    return "exp_Unsupported application!";
                }              
            }
            catch (Exception ErrObj)
            {
                // Any exception from the licence lookup or the checks above becomes an exp_
                // message instead of propagating.
                return "exp_" + ErrObj.Message;
            }           
            //
            Byte[] filebytes;
            filebytes = db_data;    
            string basePath = MainMod.GetServerBasePath();
            // The device file name is joined to the base folder. IsInsideFolder resolves the
            // combined path, so a name such as ..\x.db is refused before anything is written.
            ficheiro = string.Format("{0}\\{1}", basePath, db_filename);
            if (!IsInsideFolder(basePath, ficheiro))
            {
                return "exp_Invalid file name";
            }
            try
            {
                // FileMode.Create truncates any existing file with this name rather than failing.
                using (System.IO.FileStream fileStream = new System.IO.FileStream(ficheiro , System.IO.FileMode.Create))
                {
                fileStream.Write(filebytes, 0, filebytes.Length);
                fileStream.Close();
                }
            }
            catch (Exception ErrObj)
            {
                // Unlike the other early returns, a write failure returns the raw exception
                // message without the exp_ prefix.
                retorno = ErrObj.Message;
                return retorno;
            }
            //
            System.Data.SqlClient.SqlConnection cn = new System.Data.SqlClient.SqlConnection(MainMod.ConnStrManual(s,
            db, u, p));
            // cn and cnsql point at the same database. cn carries transSql for every insert, while
            // cnsql runs the duplicate-count queries with no transaction. SqlClient refuses a
            // command on a connection with a pending local transaction unless that transaction is
            // assigned, so the counts need a connection of their own.
            System.Data.SqlClient.SqlConnection cnsql = new System.Data.SqlClient.SqlConnection(MainMod.ConnStrManual(s,
            db, u, p));
            // ConnStrDB builds the SQLite connection string for the file just written, so every
            // device read below comes from that uploaded copy.
            System.Data.SQLite.SQLiteConnection cnsqlite = new System.Data.SQLite.SQLiteConnection(MainMod.ConnStrDB(ficheiro));
            //
            if (pp == 451263 || pp == 784512)
            {

                // This try has no catch. Errors from opening connections, reading Config, the
                // uncaught schema steps or the PDA_Servico exchange propagate to the caller, while
                // the finally still closes everything and removes the file. The enclosing pp test
                // always holds here, because any other pp has already returned.
                try
                {
                // If any of these opens throws, the finally block still closes and disposes all
                // three connections and deletes the file.
                cn.Open();
                cnsqlite.Open();                
                cnsql.Open();
                //
                string pdafiltro = "";
                // pdafiltro receives the device's armazem value and is passed to GetBonus. The two
                // command strings and their first fields decide below whether PDA_Servico is
                // replaced.
                string pdacmdfiltro = "";
                string pdacmd = "";
                string cientefiltro = "";
                string cientecmd = "";
                //
                //Le comando do dispositivo
                cmdsqlite = new SQLiteCommand();
                cmdsqlite.CommandText = "Select * from Config";
                cmdsqlite.Connection = cnsqlite;
                rdr = cmdsqlite.ExecuteReader();
                // Only the first Config row is read. With no row, every filter and command stays
                // empty, so the PDA_Servico replacement below cannot happen.
                if (rdr.Read())
                {
                    pdafiltro = rdr["armazem"].ToString();
                    pdacmd=rdr["Comando"].ToString();
                    if (pdacmd.Trim().Length!=0)
                    {
                        // Only the text before the first semicolon is kept as the comparison key,
                        // e.g. a command 0007;ABC gives 0007; a command without a semicolon is
                        // used whole.
                        words=pdacmd.Split(';');
                        pdacmdfiltro=words[0];
                    }
                }
                rdr.Close();
                //
                try
                {
                    // Adds ParaCriar to the device Produtos table when it is missing. When the
                    // column already exists SQLite raises an error, which the empty catch
                    // discards.
                    cmdsqlite = new SQLiteCommand();
                    cmdsqlite.Connection = cnsqlite;
                    cmdsqlite.CommandText = "Alter table Produtos add ParaCriar integer null";
                    cmdsqlite.ExecuteNonQuery();
                }
                catch (Exception ErrObj)
                {
                }
                //
                try
                {
                    // Existing rows get 0 instead of null, so only rows the device set to 1 are
                    // picked up by the product copy and later deleted from the file.
                    cmdsqlite.CommandText = "Update Produtos set ParaCriar=0 Where ParaCriar is null";
                    cmdsqlite.ExecuteNonQuery();
                }
                catch (Exception ErrObj)
                {
                }
                cmdsqlite.Dispose();
                //
                //Cria Tabela de Artigos a Adicionar
                sql = new System.Text.StringBuilder();
                // Creates the server table for products sent from devices. If the table already
                // exists the CREATE fails and the error is discarded, so the same statement can
                // run on every upload.
                sql.AppendLine("Create Table PDA_ProdutosEnviar (");
                sql.AppendLine("NumRegisto numeric (18,0) identity (1,1),");
                sql.AppendLine("Vendedor varchar (2) null ,");
                sql.AppendLine("Codigo varchar(15) null, ");
                sql.AppendLine("Descricao varchar(50) null,");
                sql.AppendLine("Situacao varchar(1) null,");
                sql.AppendLine("Grupo varchar(35) null,");
                sql.AppendLine("Familia varchar(35) null,");
                sql.AppendLine("SubFamilia varchar(35) null,");
                sql.AppendLine("Unidade varchar(3) null,");
                sql.AppendLine("IvaIncluido varchar(1) null,");
                sql.AppendLine("TaxaIva money null,");
                sql.AppendLine("PrecoVenda1 money null,");
                sql.AppendLine("PrecoVenda2 money null,");
                sql.AppendLine("PrecoVenda3 money null,");
                sql.AppendLine("PrecoVenda4 money null,");
                sql.AppendLine("PrecoVenda5 money null,");
                sql.AppendLine("PrecoVenda6 money null,");
                sql.AppendLine("PrecoVenda7 money null,");
                sql.AppendLine("UltPrecoCompra money null,");
                sql.AppendLine("UltPrecoCusto money null,");
                sql.AppendLine("PrecoMedioCusto money null,");
                sql.AppendLine("Desconto1 money null,");
                sql.AppendLine("Desconto2 money null,");
                sql.AppendLine("Desconto3 money null,");
                sql.AppendLine("Lote varchar(1) null,");
                sql.AppendLine("QtyConverteEtiquetas money null,");
                sql.AppendLine("Existencia money null,");
                sql.AppendLine("ValorImposto money null,");
                sql.AppendLine("ParaCriar smallint null,");
                sql.AppendLine("DataSys datetime null,");
                sql.AppendLine("Utilizador varchar (128) null)");
                cmdsql = new SqlCommand();
                cmdsql.Connection = cn;
                cmdsql.CommandText = sql.ToString();
                try
                {
                    // cmdsql is reused for the three schema statements on cn. Each failure is
                    // swallowed separately, so a failing CREATE does not stop the key and column
                    // steps.
                    cmdsql.ExecuteNonQuery();
                }
                catch (Exception ErrObj)
                {
                }
                sql = new System.Text.StringBuilder();
                sql.AppendLine("Alter Table PDA_ProdutosEnviar ");
                // The primary key is added in its own statement, so an existing table without one
                // still gets it. When the key is already present the error is ignored.
                sql.AppendLine("add constraint PK_PDA_ProdutosEnviar primary key clustered (NumRegisto) ");
                cmdsql.CommandText = sql.ToString();
                try
                {
                    cmdsql.ExecuteNonQuery();
                }
                catch (Exception ErrObj)
                {
                }
                //
                sql = new System.Text.StringBuilder();                
                // Adds Vendedor where an existing table lacks it. When the column is present the
                // error is discarded.
                sql.AppendLine("Alter Table PDA_ProdutosEnviar add Vendedor varchar (2) null");
                cmdsql.CommandText = sql.ToString();
                try
                {
                    cmdsql.ExecuteNonQuery();
                }
                catch (Exception ErrObj)
                {
                }
                //
                cmdsql.Dispose();
                //
                cmdsql = new System.Data.SqlClient.SqlCommand();
                cmdsql.Connection = cn;
                // Only the first PDA_Servico row is compared. With an empty table cientefiltro
                // stays empty, so any non-empty device key sorts after it and replaces the server
                // row.
                cmdsql.CommandText = "Select Comando from PDA_Servico";
                rdr = cmdsql.ExecuteReader();
                if (rdr.Read())
                {
                    cientecmd = rdr["Comando"].ToString();
                    if (cientecmd.Trim().Length != 0)
                    {
                        words = cientecmd.Split(';');
                        cientefiltro = words[0];
                    }
                }
                rdr.Close();
                rdr.Dispose();
                // String.CompareTo compares text, not numbers: a device key 0010 sorts after a
                // server key 0009, but 10 sorts before 9. Numeric order therefore holds only when
                // both keys have the same width.
                if (pdacmdfiltro.CompareTo(cientefiltro) > 0)
                {
                    if (pdacmd.Trim().Length != 0)
                    {
                        // The delete and insert run on cn before transSql begins, so they take
                        // effect at once and a later rollback of the copy does not undo them.
                        // Emptying the table first leaves it with a single command row.
                        cmdsql.CommandText = "Delete from PDA_Servico";
                        cmdsql.ExecuteNonQuery();
                        cmdsql.Parameters.Add("@Comando", System.Data.SqlDbType.Text).Value = pdacmd;
                        cmdsql.CommandText = "Insert Into PDA_Servico (Comando) Values (@Comando)";
                        cmdsql.ExecuteNonQuery();
                    }
                    
                }
                cmdsql.Dispose();
                //
                    SQLiteTransaction transLite = cnsqlite.BeginTransaction();
                    // From here each SQL Server insert is bound to transSql on cn, and the receipt
                    // flag updates are bound to transLite. The catch below rolls both back.
                    SqlTransaction transSql = cn.BeginTransaction();
                    try
                    {
                        //
                        //Lê Encomendas/Orçamentos/Reservas
                        cmdsqlite = new System.Data.SQLite.SQLiteCommand();
                        //
                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        // The inner joins mean a movement whose client or product code is missing
                        // from the device's clientes or produtos table is not copied. Lines with
                        // zero quantity are also left out, and rows arrive in date then client
                        // order.
                        sb.Append(" Select movimentos.*,clientes.Descricao as NomeCliente,produtos.Descricao as NomeProduto");
                        sb.Append(" from movimentos");
                        sb.Append(" inner join clientes on movimentos.cliente=clientes.codigo");
                        sb.Append(" inner join produtos on movimentos.produto=produtos.codigo");
                        sb.Append(" Where movimentos.quantidade<>0 ");                        
                        sb.Append(" order by movimentos.data,movimentos.cliente");
                        cmdsqlite.CommandText = sb.ToString(); 
                        cmdsqlite.Connection = cnsqlite;
                        System.Data.DataTable dttemp =new System.Data.DataTable();
                        System.Data.SQLite.SQLiteDataAdapter da = new System.Data.SQLite.SQLiteDataAdapter(cmdsqlite);
                        da.Fill(dttemp);
                        // dttemp holds the whole result in memory, so the SQLite read is finished
                        // before any SQL Server command runs for these rows.
                        foreach (System.Data.DataRow dr in dttemp.Rows)
                        {
                            //
                            string enviado = dr["enviadoecn"].ToString().Trim();
                            string cliente = dr["cliente"].ToString().Trim();
                            string produto = dr["produto"].ToString().Trim();
                            string nomecliente = dr["NomeCliente"].ToString().Trim();
                            string nomeproduto = dr["NomeProduto"].ToString().Trim();
                            string data = dr["data"].ToString().Trim();
                            string hora = dr["hora"].ToString().Trim();
                            string obslin = dr["obs"].ToString().Trim();
                            string unidade = dr["unidade"].ToString().Trim();
                            string obsgeral = dr["obsgeral"].ToString().Trim();
                            decimal qtd = MainMod.drdecimal(dr["quantidade"]);
                            decimal preco = MainMod.drdecimal(dr["preco"]);
                            decimal desc1 = MainMod.drdecimal(dr["desconto1"]);
                            decimal desc2 = MainMod.drdecimal(dr["desconto2"]);
                            decimal desc3 = MainMod.drdecimal(dr["desconto3"]);
                            string dataentrega = dr["dataentrega"].ToString();
                            string promocao = dr["promocao"].ToString();
                            // The line note becomes unit, space, original note. Unit CX with note
                            // urgente gives "CX urgente", and an empty note leaves "CX " with a
                            // trailing space, because both parts were trimmed before joining.
                            obslin = string.Format("{0} {1}",unidade.Trim(),obslin.Trim());
                            //
                            //Contagem
                            cmdsql = new System.Data.SqlClient.SqlCommand();
                            cmdsql.Connection = cnsql;
                            // Counts earlier rows with the same seller, client, product, date and
                            // order time. Quantity and price are not in the key, so a second line
                            // that shares those five values counts as already sent and is skipped.
                            // NOLOCK lets the count read rows transSql has inserted but not yet
                            // committed, so repeats within the same file are caught too.
                            cmdsql.CommandText = "Select IsNull(Count(NumRegisto),0) as Contagem from PDA_Encomendas With (NoLock) Where Vendedor=@Vendedor and Cliente=@Cliente and Produto=@Produto and Data=@Data and HoraPedido=@Hora";
                            cmdsql.Parameters.Add("@Vendedor",System.Data.SqlDbType.VarChar,2).Value = Vendedor;
                            cmdsql.Parameters.Add("@Cliente",System.Data.SqlDbType.VarChar,10).Value = cliente;
                            cmdsql.Parameters.Add("@Produto",System.Data.SqlDbType.VarChar,15).Value = produto;
                            cmdsql.Parameters.Add("@Data",System.Data.SqlDbType.VarChar,10).Value = data;
                            cmdsql.Parameters.Add("@Hora",System.Data.SqlDbType.VarChar,8).Value = hora;
                            // drint turns the scalar into an Int32, and only a zero count leads to
                            // an insert.
                            Int32 contar=MainMod.drint(cmdsql.ExecuteScalar());
                            cmdsql.Dispose();
                            //
                            if (contar == 0)
                            {
                                //Verifica Se existe Ação Promocional
                                string codpromo = "";
                                // The value GetBonus computes from the device database for this
                                // client, product, pdafiltro, date and quantity is stored as
                                // quantidadebonus.
                                decimal qtypromo = GetBonus(cnsqlite,cliente, produto, pdafiltro,data, qtd,ref codpromo);
                                //
                                cmdsql=new System.Data.SqlClient.SqlCommand();
                                cmdsql.Connection=cn;
                                // Commands on cn must carry transSql while it is pending; without
                                // it SqlClient throws and the whole copy rolls back.
                                cmdsql.Transaction=transSql;
                                sb=new System.Text.StringBuilder();
                                sb.Append("INSERT INTO PDA_Encomendas ");                                
                                sb.Append("(enviadoecn,vendedor,data,horapedido,cliente,produto,produtodescricao,quantidade,preco,desconto1,desconto2,desconto3,quantidadebonus,obslinha,obsgeral,dataparaentrega,promocao)");
                                sb.Append("VALUES (@enviadoecn,@vendedor,@data,@hora,@cliente,@produto,@produtodescricao,@quantidade,@preco,@desconto1,@desconto2,@desconto3,@quantidadebonus,@obslinha,@obsgeral,@dataparaentrega,@promocao)");
                                cmdsql.CommandText=sb.ToString();
                                cmdsql.Parameters.Clear();
                                cmdsql.Parameters.Add("@enviadoecn",System.Data.SqlDbType.VarChar,1).Value = enviado;
                                // The seller code comes from the Vendedor argument, not from the
                                // file, so every row in this upload is attributed to the calling
                                // seller.
                                cmdsql.Parameters.Add("@vendedor",System.Data.SqlDbType.VarChar,2).Value = Vendedor;
                                cmdsql.Parameters.Add("@data",System.Data.SqlDbType.VarChar,10).Value = data;
                                cmdsql.Parameters.Add("@hora",System.Data.SqlDbType.VarChar,8).Value = hora;
                                cmdsql.Parameters.Add("@cliente",System.Data.SqlDbType.VarChar,10).Value = cliente;
                                cmdsql.Parameters.Add("@produto", System.Data.SqlDbType.VarChar, 15).Value = produto;
                                cmdsql.Parameters.Add("@produtodescricao", System.Data.SqlDbType.VarChar,50).Value = nomeproduto;
                                cmdsql.Parameters.Add("@quantidade", System.Data.SqlDbType.Money).Value = qtd;
                                cmdsql.Parameters.Add("@preco", System.Data.SqlDbType.Money).Value = preco;
                                cmdsql.Parameters.Add("@desconto1", System.Data.SqlDbType.Money).Value = desc1;
                                cmdsql.Parameters.Add("@desconto2", System.Data.SqlDbType.Money).Value = desc2;
                                cmdsql.Parameters.Add("@desconto3", System.Data.SqlDbType.Money).Value = desc3;
                                cmdsql.Parameters.Add("@quantidadebonus", System.Data.SqlDbType.Money).Value = qtypromo;
                                cmdsql.Parameters.Add("@obslinha", System.Data.SqlDbType.Text).Value = obslin;
                                cmdsql.Parameters.Add("@obsgeral", System.Data.SqlDbType.Text).Value = obsgeral;
                                cmdsql.Parameters.Add("@dataparaentrega", System.Data.SqlDbType.VarChar, 10).Value = dataentrega;
                                cmdsql.Parameters.Add("@promocao", System.Data.SqlDbType.VarChar, 2).Value = promocao.Trim();
                                // Only reached when no matching line was found, so sending the
                                // same file twice stores each order line once.
                                cmdsql.ExecuteNonQuery();
                            }
                        }
                        //
                        cmdsqlite = new System.Data.SQLite.SQLiteCommand();
                        cmdsqlite.Connection = cnsqlite;
                        //
                        //Lê Concorrência
                        sb = new System.Text.StringBuilder();
                        // Competitor price rows are read in full with no filter. Once every row
                        // has been checked or inserted, the device table is emptied in the
                        // uploaded copy.
                        sb.Append(" Select * from concorrencia ");
                        cmdsqlite.CommandText = sb.ToString(); 
                        cmdsqlite.Connection = cnsqlite;
                        dttemp = new System.Data.DataTable();
                        da = new System.Data.SQLite.SQLiteDataAdapter(cmdsqlite);
                        da.Fill(dttemp);
                        foreach (System.Data.DataRow dr in dttemp.Rows)
                        {
                            cmdsql = new System.Data.SqlClient.SqlCommand();
                            cmdsql.Connection = cnsql;
                            cmdsql.Parameters.Add("@Vendedor", System.Data.SqlDbType.VarChar, 2).Value = Vendedor;
                            cmdsql.Parameters.Add("@Data", System.Data.SqlDbType.VarChar, 10).Value = dr["data"].ToString().Trim();
                            cmdsql.Parameters.Add("@Produto", System.Data.SqlDbType.VarChar, 15).Value = dr["produto"].ToString().Trim();
                            cmdsql.Parameters.Add("@guid", System.Data.SqlDbType.VarChar, 40).Value = dr["guid"].ToString().Trim();
                            sb = new System.Text.StringBuilder();
                            // A competitor row counts as already present when seller, date,
                            // product and the row's guid all match. The count runs on cnsql
                            // outside transSql.
                            sb.Append("Select IsNull(Count(NumRegisto),0) as Contagem from PDA_Concorrencia With (NoLock) ");
                            sb.Append("Where Vendedor=@Vendedor ");
                            sb.Append("And Data=@Data ");
                            sb.Append("And Produto=@Produto ");
                            sb.Append("And Guid=@guid");
                            cmdsql.CommandText = sb.ToString();
                            //
                            Int32 contar = MainMod.drint(cmdsql.ExecuteScalar());
                            cmdsql.Dispose();
                            if (contar == 0)
                            {
                                cmdsql = new System.Data.SqlClient.SqlCommand();
                                cmdsql.Connection = cn;
                                cmdsql.Transaction = transSql;
                                sb = new System.Text.StringBuilder();
                                sb.Append("INSERT INTO PDA_concorrencia ");
                                sb.Append("(vendedor,data,produto,concorrente,preco,observa,guid,utilizador,datasys)");
                                // utilizador is fixed to 00 and datasys comes from the server
                                // clock through getdate(), not from the device.
                                sb.Append("VALUES (@vendedor,@data,@produto,@concorrente,@preco,@observa,@guid,'00',getdate())");
                                cmdsql.CommandText = sb.ToString();
                                cmdsql.Parameters.Clear();
                                cmdsql.Parameters.Add("@vendedor", System.Data.SqlDbType.VarChar, 2).Value = Vendedor;
                                cmdsql.Parameters.Add("@data", System.Data.SqlDbType.VarChar, 10).Value = dr["data"].ToString().Trim();
                                cmdsql.Parameters.Add("@produto", System.Data.SqlDbType.VarChar, 15).Value = dr["produto"].ToString().Trim();
                                cmdsql.Parameters.Add("@concorrente", System.Data.SqlDbType.VarChar, 50).Value = dr["concorrente"].ToString().Trim();
                                cmdsql.Parameters.Add("@preco", System.Data.SqlDbType.Money).Value = dr["preco"];
                                cmdsql.Parameters.Add("@observa", System.Data.SqlDbType.VarChar, 50).Value = dr["observa"].ToString().Trim();
                                cmdsql.Parameters.Add("@guid", System.Data.SqlDbType.VarChar, 40).Value = dr["guid"].ToString().Trim();
                                //
                                cmdsql.ExecuteNonQuery();
                            }
                        }
                        //
                        cmdsqlite.CommandText = "Delete from concorrencia";
                        cmdsqlite.ExecuteNonQuery();
                        //
                        //Lê Visitas
                        sb = new System.Text.StringBuilder();
                        sb.Append(" Select * from visitas ");
                        cmdsqlite.CommandText = sb.ToString();
                        cmdsqlite.Connection = cnsqlite;
                        dttemp = new System.Data.DataTable();
                        da = new System.Data.SQLite.SQLiteDataAdapter(cmdsqlite);
                        da.Fill(dttemp);
                        foreach (System.Data.DataRow dr in dttemp.Rows)
                        {
                            cmdsql = new System.Data.SqlClient.SqlCommand();
                            cmdsql.Connection = cnsql;
                            cmdsql.Parameters.Add("@Vendedor", System.Data.SqlDbType.VarChar, 2).Value = Vendedor;
                            cmdsql.Parameters.Add("@Cliente", System.Data.SqlDbType.VarChar, 10).Value = dr["Cliente"].ToString().Trim();
                            cmdsql.Parameters.Add("@Data", System.Data.SqlDbType.VarChar, 10).Value = dr["data"].ToString().Trim();
                            cmdsql.Parameters.Add("@Hora", System.Data.SqlDbType.VarChar, 10).Value = dr["Hora"].ToString().Trim();
                            sb = new System.Text.StringBuilder();
                            // A visit counts as already present when seller, client, date and time
                            // all match.
                            sb.Append("Select IsNull(Count(NumRegisto),0) as Contagem from PDA_Visitas With (NoLock) ");
                            sb.Append("Where Vendedor=@Vendedor ");
                            sb.Append("And Cliente=@Cliente ");
                            sb.Append("And Data=@Data ");
                            sb.Append("And Hora=@Hora ");
                            cmdsql.CommandText = sb.ToString();
                            //
                            Int32 contar = MainMod.drint(cmdsql.ExecuteScalar());
                            cmdsql.Dispose();
                            if (contar == 0)
                            {
                                cmdsql = new System.Data.SqlClient.SqlCommand();
                                cmdsql.Connection = cn;
                                cmdsql.Transaction = transSql;
                                sb = new System.Text.StringBuilder();
                                sb.Append("INSERT INTO PDA_visitas ");
                                sb.Append("(vendedor,cliente,data,hora,utilizador,datasys)");
                                // As with competitor rows, the user column is fixed and the
                                // timestamp is set by the server.
                                sb.Append("VALUES (@vendedor,@cliente,@data,@hora,'00',getdate()) ");
                                cmdsql.CommandText = sb.ToString();
                                cmdsql.Parameters.Clear();
                                cmdsql.Parameters.Add("@vendedor", System.Data.SqlDbType.VarChar, 2).Value = Vendedor;
                                cmdsql.Parameters.Add("@cliente", System.Data.SqlDbType.VarChar, 10).Value = dr["cliente"].ToString().Trim();
                                cmdsql.Parameters.Add("@data", System.Data.SqlDbType.VarChar, 10).Value = dr["data"].ToString().Trim();
                                cmdsql.Parameters.Add("@hora", System.Data.SqlDbType.VarChar, 5).Value = dr["hora"].ToString().Trim();
                                //
                                cmdsql.ExecuteNonQuery();
                            }
                        }
                        //
                        cmdsqlite.CommandText = "Delete from visitas";
                        cmdsqlite.ExecuteNonQuery();
                        //
                        //Lê Recibos
                        cmdsqlite = new System.Data.SQLite.SQLiteCommand();
                        //
                        sb = new System.Text.StringBuilder();
                        // Each row is one receipt line with its header's type, number, payment
                        // mode, sent flag, client and date, plus the client name. The header join
                        // uses client, type and number together, so a line matches only the header
                        // of its own client.
                        sb.Append(" Select reciboslin.*,Recibos.Tipo,Recibos.Numero,Recibos.PagaComo,Recibos.EnviadoECN,Recibos.Cliente,Recibos.Data,clientes.Descricao as NomeCliente ");
                        sb.Append(" from reciboslin");
                        sb.Append(" inner join Recibos on Reciboslin.Cliente=Recibos.Cliente and RecibosLin.ReciboTipo=Recibos.Tipo and RecibosLin.ReciboNum=Recibos.Numero ");
                        sb.Append(" inner join clientes on Recibos.cliente=clientes.codigo");
                        // Only receipts whose header still has EnviadoSQL N are read. Inserting a
                        // line sets its header to S below, inside transLite.
                        sb.Append(" Where Recibos.EnviadoSQL='N' ");
                        sb.Append(" order by recibos.data,recibos.cliente");
                        cmdsqlite.CommandText = sb.ToString();
                        cmdsqlite.Connection = cnsqlite;
                        dttemp = new System.Data.DataTable();
                        da = new System.Data.SQLite.SQLiteDataAdapter(cmdsqlite);
                        da.Fill(dttemp);
                        foreach (System.Data.DataRow dr in dttemp.Rows)
                        {
                            
                            // Convert.ToInt32 throws on a null or non-numeric numregisto. That
                            // ends the copy in the catch and rolls back everything done so far in
                            // this call.
                            int numregisto = System.Convert.ToInt32(dr["numregisto"]);
                            //
                            string enviado = dr["enviadoecn"].ToString().Trim();
                            string cliente = dr["cliente"].ToString().Trim();
                            string nomecliente = dr["NomeCliente"].ToString().Trim();
                            string data = dr["data"].ToString().Trim();
                            string recTipo = dr["Tipo"].ToString();
                            string recNumero = dr["Numero"].ToString() ; 
                            string docTipo = dr["doctipo"].ToString(); 
                            string docNumero = dr["docnum"].ToString();
                            string docdata = dr["docdata"].ToString();
                            decimal docvalor = MainMod.drdecimal(dr["docvalor"]);
                            string pagacomo = dr["pagacomo"].ToString();
                            string CreditoTipo = dr["creditotipo"].ToString().Trim();
                            string CreditoNumero = dr["creditonum"].ToString().Trim();
                            string CreditoData = dr["creditodata"].ToString().Trim();
                            //
                            //Contagem
                            cmdsql = new System.Data.SqlClient.SqlCommand();
                            cmdsql.Connection = cnsql;
                            cmdsql.Parameters.Add("@Tipo", System.Data.SqlDbType.VarChar, 3).Value =recTipo;
                            cmdsql.Parameters.Add("@Numero", System.Data.SqlDbType.VarChar, 8).Value = recNumero;
                            cmdsql.Parameters.Add("@Data", System.Data.SqlDbType.VarChar, 10).Value = data;
                            cmdsql.Parameters.Add("@DocTipo", System.Data.SqlDbType.VarChar, 3).Value = docTipo;
                            cmdsql.Parameters.Add("@DocNumero", System.Data.SqlDbType.VarChar, 8).Value = docNumero;
                            cmdsql.Parameters.Add("@DocData", System.Data.SqlDbType.VarChar, 10).Value = docdata;
                            cmdsql.Parameters.Add("@CreditoTipo", System.Data.SqlDbType.VarChar, 3).Value = CreditoTipo;
                            cmdsql.Parameters.Add("@CreditoNumero", System.Data.SqlDbType.VarChar, 8).Value = CreditoNumero;
                            cmdsql.Parameters.Add("@CreditoData", System.Data.SqlDbType.VarChar, 10).Value = CreditoData;
                            sb = new System.Text.StringBuilder();
                            // A receipt line counts as already present only when all nine receipt,
                            // document and credit fields match. The seller and client are not part
                            // of this key.
                            sb.Append("Select IsNull(Count(NumRegisto),0) as Contagem from PDA_Recibos With (NoLock) ");
                            sb.Append("Where RecTipo=@Tipo ");
                            sb.Append("and RecNumero=@Numero ");
                            sb.Append("and RecData=@Data ");
                            sb.Append("and DocTipo=@DocTipo ");
                            sb.Append("and DocNumero=@DocNumero ");
                            sb.Append("and DocData=@DocData ");
                            sb.Append("and CreditoTipo=@CreditoTipo ");
                            sb.Append("and CreditoNumero=@CreditoNumero ");
                            sb.Append("and CreditoData=@CreditoData ");
                            cmdsql.CommandText = sb.ToString();
                            Int32 contar = MainMod.drint(cmdsql.ExecuteScalar());
                            cmdsql.Dispose();
                            if (contar == 0)
                            {
                                cmdsql = new System.Data.SqlClient.SqlCommand();
                                cmdsql.Connection = cn;
                                cmdsql.Transaction = transSql;
                                sb = new System.Text.StringBuilder();
                                sb.Append("INSERT INTO PDA_Recibos ");
                                sb.Append("(enviadoecn,vendedor,cliente,rectipo,recnumero,recdata,doctipo,docnumero,docdata,docvalor,pagacomo,creditotipo,creditonumero,creditodata)");
                                sb.Append("VALUES (@enviadoecn,@vendedor,@cliente,@rectipo,@recnumero,@recdata,@doctipo,@docnumero,@docdata,@docvalor,@pagacomo,@creditotipo,@creditonumero,@creditodata)");
                                cmdsql.CommandText = sb.ToString();
                                cmdsql.Parameters.Clear();
                                cmdsql.Parameters.Add("@enviadoecn", System.Data.SqlDbType.VarChar, 1).Value = enviado;
                                cmdsql.Parameters.Add("@vendedor", System.Data.SqlDbType.VarChar, 2).Value = Vendedor;
                                cmdsql.Parameters.Add("@cliente", System.Data.SqlDbType.VarChar, 10).Value = cliente;
                                cmdsql.Parameters.Add("@rectipo", System.Data.SqlDbType.VarChar, 3).Value = recTipo;
                                cmdsql.Parameters.Add("@recnumero", System.Data.SqlDbType.VarChar, 8).Value = recNumero;
                                cmdsql.Parameters.Add("@recdata", System.Data.SqlDbType.VarChar, 10).Value = data;
                                cmdsql.Parameters.Add("@doctipo", System.Data.SqlDbType.VarChar, 3).Value = docTipo;
                                cmdsql.Parameters.Add("@docnumero", System.Data.SqlDbType.VarChar, 8).Value = docNumero;
                                cmdsql.Parameters.Add("@docdata", System.Data.SqlDbType.VarChar, 10).Value = docdata;
                                cmdsql.Parameters.Add("@docvalor", System.Data.SqlDbType.Money).Value = docvalor;
                                cmdsql.Parameters.Add("@pagacomo", System.Data.SqlDbType.VarChar, 1).Value = pagacomo;
                                cmdsql.Parameters.Add("@creditotipo", System.Data.SqlDbType.VarChar, 3).Value = CreditoTipo;
                                cmdsql.Parameters.Add("@creditonumero", System.Data.SqlDbType.VarChar, 8).Value = CreditoNumero;
                                cmdsql.Parameters.Add("@creditodata", System.Data.SqlDbType.VarChar, 10).Value = CreditoData;
                                cmdsql.ExecuteNonQuery();
                                cmdsql.Dispose();
                                //
                                SQLiteCommand cmdup = new SQLiteCommand();
                                cmdup.Connection = cnsqlite;
                                cmdup.Parameters.Clear();
                                // The flag update is bound to transLite, so if a later section
                                // fails, the header returns to N together with the rollback of the
                                // SQL Server rows.
                                cmdup.Transaction = transLite;
                                cmdup.Parameters.Add("@cliente", System.Data.DbType.String).Value = cliente;
                                cmdup.Parameters.Add("@rectipo", System.Data.DbType.String).Value = recTipo;
                                cmdup.Parameters.Add("@recnumero", System.Data.DbType.String).Value = recNumero;
                                // The header is updated once per inserted line, so a receipt with
                                // three new lines sets S three times; the repeats change nothing
                                // further.
                                cmdup.CommandText = "Update Recibos Set EnviadoSQL='S' Where tipo=@rectipo and numero=@recnumero and cliente=@cliente";
                                cmdup.ExecuteNonQuery();
                                cmdup.Dispose();
                                //
                                sb = null;
                            }
                        }
                        //
                        //Adiciona novos artigos
                        sb = new System.Text.StringBuilder();
                        // Only products the device marked with ParaCriar 1 are copied. Rows set to
                        // 0 by the earlier update are ignored.
                        sb.Append(" Select * from produtos where paracriar=1 ");
                        System.Data.SQLite.SQLiteCommand cmdprod = new System.Data.SQLite.SQLiteCommand();
                        cmdprod.CommandText = sb.ToString();
                        cmdprod.Connection = cnsqlite;
                        dttemp = new System.Data.DataTable();
                        da = new System.Data.SQLite.SQLiteDataAdapter(cmdprod);
                        da.Fill(dttemp);
                        foreach (System.Data.DataRow dr in dttemp.Rows)
                        {
                            System.Data.SqlClient.SqlCommand cmdprodsql = new System.Data.SqlClient.SqlCommand();
                            cmdprodsql.Connection = cn;
                            cmdprodsql.Transaction = transSql;
                            cmdsql = new System.Data.SqlClient.SqlCommand();
                            cmdsql.Connection = cnsql;
                            //
                            //Verifica se produto já existe
                            cmdsql.Parameters.Add("@Vendedor",System.Data.SqlDbType.VarChar,2).Value=Vendedor;
                            cmdsql.Parameters.Add("@Codigo", System.Data.SqlDbType.VarChar, 15).Value = dr["Codigo"].ToString().Trim();
                            // The existence test counts only rows for this seller that still have
                            // ParaCriar 1, so the same code sent by two sellers is stored once for
                            // each.
                            cmdsql.CommandText = "Select IsNull(Count(NumRegisto),0) as Contagem from PDA_ProdutosEnviar with (NoLock) Where Vendedor=@Vendedor and Codigo=@Codigo and ParaCriar=1";
                            Int32 contar = MainMod.drint(cmdsql.ExecuteScalar());
                            cmdsql.Dispose();
                            if (contar == 0)
                            {
                                //
                                sb = new System.Text.StringBuilder();
                                //
                                sb.Append("INSERT INTO PDA_ProdutosEnviar ");
                                sb.Append("(Codigo, Descricao, Situacao, Grupo, Familia, SubFamilia, Unidade, IvaIncluido, TaxaIva, PrecoVenda1, ");
                                sb.Append("PrecoVenda2, PrecoVenda3, PrecoVenda4, PrecoVenda5, PrecoVenda6, PrecoVenda7, UltPrecoCompra, UltPrecoCusto, ");
                                sb.Append("PrecoMedioCusto, Desconto1, Desconto2, Desconto3, Lote, QtyConverteEtiquetas, Existencia, ValorImposto, ");
                                sb.Append("ParaCriar, DataSys, Utilizador, Vendedor) ");
                                sb.Append("VALUES ");
                                sb.Append("(@Codigo, @Descricao, @Situacao, @Grupo, @Familia, @SubFamilia, @Unidade, @IvaIncluido, @TaxaIva, @PrecoVenda1, ");
                                sb.Append("@PrecoVenda2, @PrecoVenda3, @PrecoVenda4, @PrecoVenda5, @PrecoVenda6, @PrecoVenda7, @UltPrecoCompra, @UltPrecoCusto, ");
                                sb.Append("@PrecoMedioCusto, @Desconto1, @Desconto2, @Desconto3, @Lote, @QtyConverteEtiquetas, @Existencia, @ValorImposto, ");
                                // DataSys comes from the server clock and Utilizador is stored as
                                // an empty string.
                                sb.Append("@ParaCriar, getDate(), '', @Vendedor) ");
                                cmdprodsql.CommandText = sb.ToString();
                                cmdprodsql.Parameters.Clear();
                                //
                                cmdprodsql.Parameters.Add("@Codigo", System.Data.SqlDbType.VarChar, 15).Value = dr["Codigo"].ToString().Trim();
                                cmdprodsql.Parameters.Add("@Descricao", System.Data.SqlDbType.VarChar, 50).Value = dr["Descricao"].ToString().Trim();
                                cmdprodsql.Parameters.Add("@Situacao", System.Data.SqlDbType.VarChar, 1).Value = dr["Situacao"].ToString().Trim();
                                cmdprodsql.Parameters.Add("@Grupo", System.Data.SqlDbType.VarChar, 35).Value = dr["Grupo"].ToString().Trim();
                                cmdprodsql.Parameters.Add("@Familia", System.Data.SqlDbType.VarChar, 35).Value = dr["Familia"].ToString().Trim();
                                cmdprodsql.Parameters.Add("@SubFamilia", System.Data.SqlDbType.VarChar, 35).Value = dr["SubFamilia"].ToString().Trim();
                                cmdprodsql.Parameters.Add("@Unidade", System.Data.SqlDbType.VarChar, 3).Value = dr["Unidade"].ToString().Trim();
                                cmdprodsql.Parameters.Add("@IvaIncluido", System.Data.SqlDbType.VarChar, 1).Value = dr["IvaIncluido"].ToString().Trim();
                                cmdprodsql.Parameters.Add("@TaxaIva", System.Data.SqlDbType.Money).Value = MainMod.drdecimal(dr["TaxaIva"]);
                                cmdprodsql.Parameters.Add("@PrecoVenda1", System.Data.SqlDbType.Money).Value = MainMod.drdecimal(dr["PrecoVenda1"]);
                                cmdprodsql.Parameters.Add("@PrecoVenda2", System.Data.SqlDbType.Money).Value = MainMod.drdecimal(dr["PrecoVenda2"]);
                                cmdprodsql.Parameters.Add("@PrecoVenda3", System.Data.SqlDbType.Money).Value = MainMod.drdecimal(dr["PrecoVenda3"]);
                                cmdprodsql.Parameters.Add("@PrecoVenda4", System.Data.SqlDbType.Money).Value = MainMod.drdecimal(dr["PrecoVenda4"]);
                                cmdprodsql.Parameters.Add("@PrecoVenda5", System.Data.SqlDbType.Money).Value = MainMod.drdecimal(dr["PrecoVenda5"]);
                                cmdprodsql.Parameters.Add("@PrecoVenda6", System.Data.SqlDbType.Money).Value = MainMod.drdecimal(dr["PrecoVenda6"]);
                                cmdprodsql.Parameters.Add("@PrecoVenda7", System.Data.SqlDbType.Money).Value = MainMod.drdecimal(dr["PrecoVenda7"]);
                                cmdprodsql.Parameters.Add("@UltPrecoCompra", System.Data.SqlDbType.Money).Value = MainMod.drdecimal(dr["UltPrecoCompra"]);
                                cmdprodsql.Parameters.Add("@UltPrecoCusto", System.Data.SqlDbType.Money).Value = MainMod.drdecimal(dr["UltPrecoCusto"]);
                                cmdprodsql.Parameters.Add("@PrecoMedioCusto", System.Data.SqlDbType.Money).Value = MainMod.drdecimal(dr["PrecoMedioCusto"]);
                                cmdprodsql.Parameters.Add("@Desconto1", System.Data.SqlDbType.Money).Value = MainMod.drdecimal(dr["Desconto1"]);
                                cmdprodsql.Parameters.Add("@Desconto2", System.Data.SqlDbType.Money).Value = MainMod.drdecimal(dr["Desconto2"]);
                                cmdprodsql.Parameters.Add("@Desconto3", System.Data.SqlDbType.Money).Value = MainMod.drdecimal(dr["Desconto3"]);
                                cmdprodsql.Parameters.Add("@Lote", System.Data.SqlDbType.VarChar, 1).Value = dr["Lote"].ToString().Trim();
                                cmdprodsql.Parameters.Add("@QtyConverteEtiquetas", System.Data.SqlDbType.Money).Value = MainMod.drdecimal(dr["QtyConverteEtiquetas"]);
                                cmdprodsql.Parameters.Add("@Existencia", System.Data.SqlDbType.Money).Value = MainMod.drdecimal(dr["Existencia"]);
                                cmdprodsql.Parameters.Add("@ValorImposto", System.Data.SqlDbType.Money).Value = MainMod.drdecimal(dr["ValorImposto"]);
                                // ParaCriar is copied from the device row, which the query limits
                                // to 1, and is bound as SmallInt.
                                cmdprodsql.Parameters.Add("@ParaCriar", System.Data.SqlDbType.SmallInt).Value = MainMod.drdecimal(dr["ParaCriar"]);
                                cmdprodsql.Parameters.Add("@Vendedor", System.Data.SqlDbType.VarChar, 2).Value = Vendedor;
                                //
                                cmdprodsql.ExecuteNonQuery();
                            }
                        }
                        //
                        cmdsqlite.CommandText = "Delete from Produtos Where ParaCriar=1";
                        // Removes the marked products from the uploaded copy after each one was
                        // either inserted or found already present.
                        cmdsqlite.ExecuteNonQuery();
                        //
                        transSql.Commit();
                        // transSql commits first, so the device-side changes are committed only
                        // after the SQL Server commit has returned without error.
                        transLite.Commit();
                        da.Dispose();
                        dttemp.Dispose();
                        //
                    }
                    catch (Exception ErrObj)
                    {
                        // Rolling back discards the EnviadoSQL flags along with every PDA_ insert
                        // made in this call. The PDA_Servico exchange and the schema changes were
                        // made before the transactions and stay in place.
                        transLite.Rollback();
                        transSql.Rollback();
                        // The message is returned without the exp_ prefix, so a failed copy
                        // reaches the caller as bare text rather than "0".
                        retorno = ErrObj.Message;
                    }
                    //
                }
                finally
                {
                // Runs whether the copy succeeded, failed into the catch, or threw earlier in the
                // outer try, so the three connections are released in every case once they were
                // created.
                cnsqlite.Close();
                cn.Close();
                cnsql.Close();
                cnsqlite.Dispose();
                cn.Dispose();
                cnsql.Dispose();
                //
                try
                {
                    // The uploaded file serves only as a working copy for this call. Any error
                    // while deleting it is discarded, so it cannot replace retorno.
                    System.IO.File.Delete(ficheiro);
                }
                catch { }
                //
                }
            }
            // This is either "0" or the message recorded by the catch above.
            return retorno;
        }
    }
}
