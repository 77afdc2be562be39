/*
 * Takes a SQLite database uploaded from a device, saves it under the server base folder, pushes
 * its Obras and MovObras rows into SQL Server, and then refills the same file with the open obras
 * and their lines read back from SQL Server. New obras are created through CWAlreRo.CriaObra. Each
 * device id is mapped to the number created for it in the AndroidImportIDCtrl table, which
 * CheckAndroidImportIDCtrl reads, so later movement lines and later uploads reuse that number
 * instead of creating another. The result of each row is written back into that row's SyncStatus
 * or Codigo column in the file. The table has to exist before the first lookup, so
 * CriaAndroidImportIDCtrl_Table runs early in every call. The caller gets either the file name
 * with the GetFileLength result, or an exp_-prefixed error text.
 */
namespace AldeRel
{
    using System.Web.Services;
    using System.Data;
    using System;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Text;
using System.IO;

    public partial class AldeRel : EN_IAndroidImport
    {
        /// <summary>
        /// On success it returns "name|length" for the rewritten file. When any step outside the
        /// per-line handlers throws, it returns exp_ followed by the exception message. s, db, u
        /// and p build both SQL Server connection strings through MainMod.ConnStrManual and are
        /// also passed to objws.Init together with utilizador. umasoapenas equal to 1 limits the
        /// refill to the single obra held in retObra; any other value refills every obra with an
        /// empty DataFim.
        /// </summary>
        public string AUtil_Obras_SendObras(string s, string db, string u, string p, string db_filename, byte[] db_data, string sl, string ul, string pl, string utilizador, string ultnumobra,  int umasoapenas)
        {
            // mErro holds the result of the latest GravaLinhaObras or GravaLinhaObras_Composicao
            // call; an empty or blank value means the line was saved.
            string mErro = "";
            // The uploaded name is joined to the server base path with a backslash, so a
            // db_filename that contains folder parts lands below that path or is rejected by the
            // check below.
            string filename = string.Format("{0}\\{1}", MainMod.GetServerBasePath(), db_filename);
            // The three connections are declared outside the try so the outer catch can dispose
            // whichever were created; each one stays null until it is built.
            SQLiteConnection conn = null;
            SqlConnection cn = null;
            SqlConnection ecn = null;
            try
            {
            byte[] buffer = db_data;
            // A name that fails IsInsideFolder throws before anything is written, and the outer
            // catch turns that into exp_Invalid file name followed by the name.
            if (!IsInsideFolder(MainMod.GetServerBasePath(), filename))
            {
                throw new ArgumentException("Invalid file name: " + db_filename);
            }
            // Write file to disk


            using (FileStream fsDestino = new FileStream(filename, FileMode.Create))
            {
                // FileMode.Create replaces any file with the same name, so the uploaded bytes
                // fully overwrite an earlier upload before SQLite opens the file.
                fsDestino.Write(buffer, 0, buffer.Length);
            }



            CWAlreRo objws = new CWAlreRo();

            // objws keeps this login and utilizador and is reused for every CriaObra,
            // GravaLinhaObras and GravaLinhaObras_Composicao call below.
            objws.Init(s, db, u, p, utilizador, "");
            // The same SQLite connection is used for reading the uploaded rows, writing their
            // status back and the final refill, so it stays open until the end.
            conn = new SQLiteConnection(MainMod.ConnStrDB(filename));
            conn.Open();
            SQLiteCommand cmdLite = new SQLiteCommand(conn);
            // Every Obras row is read, whatever its SyncStatus or Codigo, so rows sent on an
            // earlier upload are visited again and resolved through the mapping lookup instead of
            // being created again.
            cmdLite.CommandText = "Select * from Obras ";
            SQLiteDataAdapter da_adapter = new SQLiteDataAdapter(cmdLite);
            DataTable dt_datapa = new DataTable();
            da_adapter.Fill(dt_datapa);
            DateTime dt = DateTime.Now;

            // cn serves the mapping lookups, the table creation and the calls into objws. ecn is
            // opened with the same connection string and carries the per-row transactions and the
            // final Obras query.
            cn = new SqlConnection();
            cn.ConnectionString = MainMod.ConnStrManual(s, db, u, p);
            cn.Open();

            // This has to run before the first CheckAndroidImportIDCtrl call, because that method
            // queries the table it creates.
            this.CriaAndroidImportIDCtrl_Table(cn);


            ecn = new SqlConnection();
            ecn.ConnectionString = MainMod.ConnStrManual(s, db, u, p);
            ecn.Open();
            SqlCommand ecmd = new SqlCommand();
            ecmd.Connection = ecn;
            // retObra ends up holding the obra code of the last handled row. The Obras loop sets
            // it first, and every MovObras row then overwrites it. It stays empty when both tables
            // are empty or when every Obras row failed.
            string retObra = "";
            if (dt_datapa.Rows.Count > 0)
            {
                foreach (DataRow dr in dt_datapa.Rows)
                {
                    int numregisto = MainMod.drint(dr["numregisto"]);
                    // The device id is upper-cased, so inserts into and lookups in
                    // AndroidImportIDCtrl always use one case; the MovObras loop upper-cases its
                    // ids the same way.
                    string id = dr["id"].ToString().ToUpper();
                    string descricao = dr["descricao"].ToString();
                    string cliente = dr["Cliente"].ToString();
                    string descliente = dr["DesCliente"].ToString();
                    string datainicio = dr["DataInicio"].ToString();
                    string dataprevista = dr["DataPrevista"].ToString();
                    string vendedor = dr["Vendedor"].ToString();
                    string tipoobra = dr["TipoObra"].ToString();
                    string maquina = dr["Maquina"].ToString();
                    string maquinaano = dr["MaquinaAno"].ToString();
                    string observacoes = dr["Observacoes"].ToString();
                    string crecid = dr["Codigo"].ToString();

                    // A number already mapped to this id on the server wins. Otherwise a non-blank
                    // Codigo kept in the device row is used. Only when both are blank is a new
                    // obra created. Example: an id with no mapping and a blank Codigo goes to
                    // CriaObra; on the next upload the same id finds its mapping and only rewrites
                    // Codigo.
                    string ret=CheckAndroidImportIDCtrl(cn, id);

                    if (ret.Trim().Length == 0) {
                        if (crecid.Trim().Length > 0)
                        {
                            ret = crecid;
                        }
                    }

                    // Each obra row gets its own transaction on ecn, so the work CriaObra does
                    // through ecmd and the mapping insert commit or roll back together. The SQLite
                    // updates run outside it.
                    SqlTransaction transSql = ecn.BeginTransaction();
                    ecmd.Transaction = transSql;
                    try
                    {
                        if (ret.Trim().Length == 0)
                        {


                            // CriaObra returns either the new obra number or an error text
                            // starting with exp_; the branch below tells the two apart by that
                            // prefix.
                            string numobra = objws.CriaObra(cn, ecmd, ultnumobra, descricao, cliente, descliente, datainicio, dataprevista, vendedor, tipoobra, maquina, maquinaano, observacoes);


                            // On error, the text after the four-character exp_ prefix goes into
                            // SyncStatus, and neither Codigo nor the mapping is written. The
                            // transaction is still committed below.
                            if (numobra.StartsWith("exp_"))
                            {
                                cmdLite.CommandText = "Update Obras Set SyncStatus=@syncstatus where numregisto=@numregisto";
                                cmdLite.Parameters.Clear();
                                cmdLite.Parameters.Add("@numregisto", DbType.Int32).Value = numregisto;
                                cmdLite.Parameters.Add("@syncstatus", DbType.String).Value = numobra.Substring(4);
                                cmdLite.ExecuteNonQuery();
                            }
                            else
                            {
                                // On success the device row receives its server number, and the
                                // id-to-number pair is stored inside the transaction with origem
                                // OBRAS. With the unique index on id, a second insert of the same
                                // id throws, which rolls back this row and ends the whole call.
                                cmdLite.CommandText = "Update Obras Set Codigo=@codigo where numregisto=@numregisto";
                                cmdLite.Parameters.Clear();
                                cmdLite.Parameters.Add("@numregisto", DbType.Int32).Value = numregisto;
                                cmdLite.Parameters.Add("@codigo", DbType.String).Value = numobra;
                                cmdLite.ExecuteNonQuery();

                                ecmd.CommandText = "Insert into AndroidImportIDCtrl (id,ret,origem) VALUES (@id,@ret,'OBRAS')";
                                ecmd.Parameters.Clear();
                                ecmd.Parameters.Add("@id", SqlDbType.VarChar, 50).Value =   id;
                                ecmd.Parameters.Add("@ret", SqlDbType.VarChar, 50).Value = numobra;
                                ecmd.ExecuteNonQuery();

                                retObra = numobra;

                            }
                        }
                        else {
                    
                                // For an obra that is already known, only the device row's Codigo
                                // is refreshed, and nothing is written on the server through ecmd.
                                cmdLite.CommandText = "Update Obras Set Codigo=@codigo where numregisto=@numregisto";
                                cmdLite.Parameters.Clear();
                                cmdLite.Parameters.Add("@numregisto", DbType.Int32).Value = numregisto;
                                cmdLite.Parameters.Add("@codigo", DbType.String).Value = ret;
                                cmdLite.ExecuteNonQuery();
                            retObra = ret;
                        }

                        transSql.Commit();


                    }
                    catch (Exception e)
                    {
                        // The rollback undoes this row's server changes. The rethrow reaches the
                        // outer catch, so the later Obras rows and all MovObras rows are not
                        // processed, and the caller receives exp_ plus the message.
                        transSql.Rollback();
                        throw;
                    }

                }
            }

            // A fresh command replaces cmdLite, so the parameters left over from the Obras loop
            // are dropped before the MovObras read.
            cmdLite = new SQLiteCommand(conn);
            // Lines are sent to the server in ascending NumRegisto order.
            cmdLite.CommandText = "Select * from MovObras Order By NumRegisto";
            da_adapter = new SQLiteDataAdapter(cmdLite);
            DataTable dt_movobras = new DataTable();
            da_adapter.Fill(dt_movobras);

            if (dt_movobras.Rows.Count > 0)
            {
                foreach (DataRow dr in dt_movobras.Rows)
                {
                    int numregisto = MainMod.drint(dr["NumRegisto"]);
                    string id = dr["id"].ToString().ToUpper();
                    string recid = dr["recid"].ToString().ToUpper();
                    string numobra = dr["obra"].ToString();
                    string armazem = dr["armazem"].ToString();
                    string loc = dr["Localizacao"].ToString();
                    string tipolancamento = dr["TipoLancamento"].ToString();
                    string data = dr["Data"].ToString();
                    string produto = dr["Produto"].ToString();
                    string lote = dr["Lote"].ToString();
                    string estacao = dr["Estacao"].ToString();
                    string sexo = dr["Sexo"].ToString();
                    string referencia = dr["Referencia"].ToString();
                    string modelo = dr["Modelo"].ToString();
                    string cor = dr["Cor"].ToString();
                    string tamanho = dr["Tamanho"].ToString();
                    string comprimento = dr["Comprimento"].ToString();
                    string fornecedor = dr["Fornecedor"].ToString();
                    decimal quantidade = MainMod.drdecimal(dr["Quantidade"]);
                    string fase = dr["Fase"].ToString();
                    string auto = dr["Auto"].ToString();
                    string seccao = dr["Seccao"].ToString();
                    string observacoes = dr["Observacoes"].ToString();
                    int autofechado = MainMod.drint(dr["AutoFechado"]);
                    string utilizadorlinha = dr["Utilizador"].ToString();
                    string vendedor = dr["Vendedor"].ToString();
                    int rcomposicao = MainMod.drint(dr["Rcomposicao"]);
                    string tipoprecoaplicar = dr["TipoPrecoAplicar"].ToString();
                    decimal preco = MainMod.drdecimal(dr["preco"]);
                    string outunicod = dr["OutUniCod"].ToString();
                    decimal outuniquant = MainMod.drdecimal(dr["OutUniQuant"]);
                    decimal upcompra = MainMod.drdecimal(dr["UPCompra"]);
                    decimal upcusto = MainMod.drdecimal(dr["UPCusto"]);
                    decimal pvendadiv = MainMod.drdecimal(dr["PVendaDiv"]);
                    int actualizacustosdiversos = MainMod.drint(dr["ActualizaCustosDiversos"]);
                    int pdiversos = MainMod.drint(dr["PDiversos"]);
                    int prequisitado = MainMod.drint(dr["PRequisitado"]);
                    int poutuni = MainMod.drint(dr["POutUni"]);

                    // A line without an obra number takes the number mapped to its id, either
                    // stored by the Obras loop above or by an earlier upload. With no mapping it
                    // stays blank and is passed on that way.
                    if (numobra.Trim().Length == 0) {
                        numobra = CheckAndroidImportIDCtrl(cn, id);
                    }

                    // Each line overwrites retObra, so when umasoapenas is 1 the obra of the last
                    // line is the one refilled.
                    retObra = numobra;

                    // pbase_recid here is only the upper-cased recid, passed as the last key
                    // argument to both save calls.
                    string pbase_recid = string.Format("{0}", recid.ToUpper());


                    // RComposicao 0 sends the line to GravaLinhaObras. Any other value takes the
                    // path that first reads Tipo and Numero from the MovProduto row matching the
                    // line's own pbase_recid column.
                    if (rcomposicao == 0)
                    {
                        // Errors on one line are caught here and stored in that line's SyncStatus,
                        // so the remaining lines are still sent.
                        try
                        {


                            mErro = objws.GravaLinhaObras(cn, ecn, numobra, data, armazem, loc, tipolancamento, produto, lote, estacao, sexo, referencia, modelo, cor, tamanho, comprimento, fornecedor, quantidade, fase, auto, seccao, observacoes, utilizadorlinha, vendedor, outunicod, outuniquant, upcompra, upcusto, pvendadiv, actualizacustosdiversos, pdiversos, prequisitado, pbase_recid, "");

                            // A blank result means the line was saved: SyncStatus is cleared and
                            // Enviado is set to 1.
                            if (mErro.Trim().Length == 0)
                            {

                                cmdLite.CommandText = "Update MovObras Set SyncStatus=@syncstatus, Enviado=1  where numregisto=@numregisto";
                                cmdLite.Parameters.Clear();
                                cmdLite.Parameters.Add("@numregisto", DbType.Int32).Value = numregisto;
                                cmdLite.Parameters.Add("@syncstatus", DbType.String).Value = "";
                                cmdLite.ExecuteNonQuery();



                            }
                            else
                            {
                                // A returned error is stored without its exp_ prefix, and Enviado
                                // is left as it was.
                                if (mErro.StartsWith("exp_")) mErro = mErro.Substring(4);

                                cmdLite.CommandText = "Update MovObras Set SyncStatus=@syncstatus where numregisto=@numregisto";
                                cmdLite.Parameters.Clear();
                                cmdLite.Parameters.Add("@numregisto", DbType.Int32).Value = numregisto;
                                cmdLite.Parameters.Add("@syncstatus", DbType.String).Value = mErro;
                                cmdLite.ExecuteNonQuery();





                            }
                        }

                        catch (Exception e)
                        {
                            // Exception messages get the same prefix trimming before going into
                            // SyncStatus; the loop then moves on to the next line.
                            string erro = e.Message;


                            if (erro.StartsWith("exp_")) erro = erro.Substring(4);

                            cmdLite.CommandText = "Update MovObras Set SyncStatus=@syncstatus where numregisto=@numregisto";
                            cmdLite.Parameters.Clear();
                            cmdLite.Parameters.Add("@numregisto", DbType.Int32).Value = numregisto;
                            cmdLite.Parameters.Add("@syncstatus", DbType.String).Value = erro;
                            cmdLite.ExecuteNonQuery();


                        }

                    }
                    else
                    {
                        // The parent key comes from the device row's pbase_recid column, not from
                        // the recid-based variable of the same name above.
                        string recidpai = dr["pbase_recid"].ToString().ToUpper(); ;
                        string paiTipo = "";
                        string paiNumero = "";

                        ecmd.Parameters.Clear(); ;
                        ecmd.CommandType = CommandType.Text;
                        // ecmd is reused for this plain read. The lookup runs outside the per-line
                        // try, so a failure here ends the whole call through the outer catch
                        // instead of being stored in SyncStatus.
                        ecmd.CommandText = "Select Tipo,Numero from MovProduto Where identifica=@identifica";
                        ecmd.Parameters.Add("@identifica", DbType.String).Value = recidpai;
                        SqlDataReader rpais = ecmd.ExecuteReader();
                        // With no matching MovProduto row, paiTipo and paiNumero stay blank and
                        // are passed on blank.
                        if (rpais.Read())
                        {
                            paiTipo = rpais["Tipo"].ToString();
                            paiNumero = rpais["Numero"].ToString();
                        }
                        // The reader is closed at once so ecn can run its next command.
                        rpais.Close();

                        try
                        {



                            // The result is handled as on the ordinary path: blank marks the line
                            // as sent, and anything else becomes its SyncStatus without the exp_
                            // prefix.
                            mErro = objws.GravaLinhaObras_Composicao(cn, ecn, numobra, data, armazem, loc, tipolancamento, produto, lote, estacao, sexo, referencia, modelo, cor, tamanho, comprimento, fornecedor, quantidade, fase, auto, seccao, observacoes, utilizadorlinha, vendedor, tipoprecoaplicar, preco, paiTipo, paiNumero, pbase_recid);

                            if (mErro.Trim().Length == 0)
                            {

                                cmdLite.CommandText = "Update MovObras Set SyncStatus=@syncstatus, Enviado=1  where numregisto=@numregisto";
                                cmdLite.Parameters.Clear();
                                cmdLite.Parameters.Add("@numregisto", DbType.Int32).Value = numregisto;
                                cmdLite.Parameters.Add("@syncstatus", DbType.String).Value = "";
                                cmdLite.ExecuteNonQuery();



                            }
                            else
                            {
                                if (mErro.StartsWith("exp_")) mErro = mErro.Substring(4);

                                cmdLite.CommandText = "Update MovObras Set SyncStatus=@syncstatus where numregisto=@numregisto";
                                cmdLite.Parameters.Clear();
                                cmdLite.Parameters.Add("@numregisto", DbType.Int32).Value = numregisto;
                                cmdLite.Parameters.Add("@syncstatus", DbType.String).Value = mErro;
                                cmdLite.ExecuteNonQuery();
                            }
                        }

                        catch (Exception e)
                        {
                            string erro = e.Message;


                            if (erro.StartsWith("exp_")) erro = erro.Substring(4);

                            cmdLite.CommandText = "Update MovObras Set SyncStatus=@syncstatus where numregisto=@numregisto";
                            cmdLite.Parameters.Clear();
                            cmdLite.Parameters.Add("@numregisto", DbType.Int32).Value = numregisto;
                            cmdLite.Parameters.Add("@syncstatus", DbType.String).Value = erro;
                            cmdLite.ExecuteNonQuery();





                        }







                    }

                }
            
            }







    
                // From here on the file is refilled from SQL Server. ecmd loses the parameters
                // from the loops before it gets a query that keeps only obras with an empty
                // DataFim.
                ecmd.Parameters.Clear(); ;
             // With umasoapenas equal to 1, only the obra in retObra is read; for example, if the
             // last MovObras line had obra 120, only obra 120 comes back. Any other value reads
             // every open obra in NumRegisto order. The parameter size of 10 cuts a longer
             // retObra.
             if (umasoapenas == 1)
             {
                 ecmd.CommandText = "Select * from Obras Where DataFim='' and numobra=@numob";
                 ecmd.Parameters.Add("@numob", SqlDbType.VarChar, 10).Value = retObra;
             }
             else
             {
                 ecmd.CommandText = "Select * from Obras Where DataFim='' Order by Obras.NumRegisto ";
             }


            // The obra rows come through ecn, while the per-obra reads below use cn.
            DataTable dt_obras = new DataTable();
            SqlDataAdapter dats_adapter = new SqlDataAdapter(ecmd);
            dats_adapter.Fill(dt_obras);


            foreach (DataRow dr in dt_obras.Rows)
            {

                // A new GUID is created for each obra and reused as the id of every MovObras line
                // inserted for it below, which ties those lines to their obra in the file.
                string id = System.Guid.NewGuid().ToString();
                string codigo = dr["numobra"].ToString();
                string nrdoc = dr["NumeroDocOrcamento"].ToString();
                string anodoc = dr["AnoDocOrcamento"].ToString();
                string descricao = dr["descricao"].ToString();
                string cliente = dr["Cliente"].ToString();
                string descliente = dr["DesCliente"].ToString();
                string datainicio = dr["DataInicio"].ToString();
                string dataprevista = dr["DataPrevista"].ToString();
                string vendedor = dr["Vendedor"].ToString();
                string tipoobra = dr["TipoObra"].ToString();
                string maquina = dr["Maquina"].ToString();
                string maquinaano = dr["MaquinaAno"].ToString();
                string observacoes = dr["Observa"].ToString();

                StringBuilder strb = new StringBuilder();

                // There is one SQLite transaction per obra, so its header row, budget product rows
                // and movement rows commit together at the end of the iteration.
                SQLiteTransaction transLite = conn.BeginTransaction();

                strb.Append("Insert into Obras ");
                strb.Append(" (id,Codigo,NumeroDoc,AnoDoc,Descricao,Cliente,DesCliente,DataInicio,DataPrevista, Vendedor,TipoObra,Maquina,MaquinaAno,Observacoes,SyncStatus)");
                strb.Append(" VALUES ");
                strb.Append(" (@id,@Codigo,@NumeroDoc,@AnoDoc,@Descricao,@Cliente,@DesCliente,@DataInicio,@DataPrevista, @Vendedor,@TipoObra,@Maquina,@MaquinaAno,@Observacoes,@SyncStatus)");
                cmdLite.Parameters.Clear();
                // Assigning the transaction here also covers the later inserts of this iteration,
                // because they reuse cmdLite.
                cmdLite.Transaction = transLite;
                cmdLite.CommandText = strb.ToString();
                cmdLite.Parameters.Add("@id", DbType.String).Value = id;
                cmdLite.Parameters.Add("@Codigo", DbType.String).Value = codigo;
                cmdLite.Parameters.Add("@NumeroDoc", DbType.String).Value = nrdoc;
                cmdLite.Parameters.Add("@AnoDoc", DbType.String).Value = anodoc;
                cmdLite.Parameters.Add("@Descricao", DbType.String).Value = descricao;
                cmdLite.Parameters.Add("@Cliente", DbType.String).Value = cliente;
                cmdLite.Parameters.Add("@DesCliente", DbType.String).Value = descliente;
                cmdLite.Parameters.Add("@DataInicio", DbType.String).Value = datainicio;
                cmdLite.Parameters.Add("@DataPrevista", DbType.String).Value = dataprevista;
                cmdLite.Parameters.Add("@Vendedor", DbType.String).Value = vendedor;
                cmdLite.Parameters.Add("@TipoObra", DbType.String).Value = tipoobra;
                cmdLite.Parameters.Add("@Maquina", DbType.String).Value = maquina;
                cmdLite.Parameters.Add("@MaquinaAno", DbType.String).Value = maquinaano;
                cmdLite.Parameters.Add("@Observacoes", DbType.String).Value = observacoes;
                // SyncStatus is blank for rows that come from the server.
                cmdLite.Parameters.Add("@SyncStatus", DbType.String).Value = "";
                cmdLite.ExecuteNonQuery();



                DataTable dt_orcprod = new DataTable();
                SqlCommand cmo = new SqlCommand();
                cmo.Connection = cn;
                // Budget products are matched by the obra's NumeroDocOrcamento and
                // AnoDocOrcamento, read from the server row above.
                cmo.CommandText = "Select NumeroDoc,AnoDoc,Produto,Quantidade,CtrlQty from MovOrcamentoProdutos Where NumeroDoc=@numerodoc and AnoDoc=@anodoc";
                cmo.Parameters.Add("@numerodoc", SqlDbType.VarChar, 8).Value = nrdoc;
                cmo.Parameters.Add("@anodoc", SqlDbType.VarChar, 4).Value = anodoc;
                SqlDataAdapter damo = new SqlDataAdapter(cmo);
                damo.Fill(dt_orcprod);



                // Values go straight from the DataRow into the parameters, without conversion.
                foreach (DataRow mdr in dt_orcprod.Rows)
                {
                    strb = new StringBuilder();
                    strb.Append("Insert into MovOrcamentoProdutos ");
                    strb.Append(" (NumeroDoc,AnoDoc,Produto,Quantidade,CtrlQty)");
                    strb.Append(" VALUES ");
                    strb.Append(" (@NumeroDoc,@AnoDoc,@Produto,@Quantidade,@CtrlQty)");
                    cmdLite.Parameters.Clear();
                    cmdLite.CommandText = strb.ToString();
                    cmdLite.Parameters.Add("@NumeroDoc", DbType.String).Value = mdr["NumeroDoc"];
                    cmdLite.Parameters.Add("@AnoDoc", DbType.String).Value = mdr["AnoDoc"];
                    cmdLite.Parameters.Add("@Produto", DbType.String).Value = mdr["Produto"];
                    cmdLite.Parameters.Add("@Quantidade", DbType.Decimal).Value = mdr["Quantidade"];
                    cmdLite.Parameters.Add("@CtrlQty", DbType.Int32).Value = mdr["CtrlQty"];
                    cmdLite.ExecuteNonQuery();
                }



                DataTable dt_verPa = new DataTable();
                SqlCommand cma = new SqlCommand();
                cma.Connection = cn;
                // Only MovObra rows whose Identifica is non-blank and matches a MovProduto row are
                // copied. The join brings in Localizacao from MovProduto.
                cma.CommandText = "Select MovObra.*,MovProduto.Localizacao from MovObra Inner Join MovProduto on MovProduto.Identifica=MovObra.Identifica Where NumObra=@numobra and len(isnull(movobra.identifica,''))>0 ";
                cma.Parameters.Add("@numobra", SqlDbType.VarChar, 10).Value = codigo;
                SqlDataAdapter daa = new SqlDataAdapter(cma);
                daa.Fill(dt_verPa);



                foreach (DataRow mdr in dt_verPa.Rows)
                {
                    strb = new StringBuilder();
                    strb.Append("Insert into MovObras ");
                    strb.Append(" (id,	Obra, Armazem, Localizacao,TipoLancamento,Data,Produto,Lote,Estacao,Sexo,Referencia,Modelo,Cor,Tamanho,Comprimento,Fornecedor,Quantidade,Fase,Auto,Seccao,Observacoes,AutoFechado,Utilizador,SyncStatus,recid,RComposicao,TipoPrecoAplicar,Preco,OutUniCod,OutUniQuant,UPCompra,UPCusto,PVendaDiv,ActualizaCustosDiversos,PDiversos,PRequisitado,POutUni,Enviado)");
                    strb.Append(" VALUES ");
                    strb.Append(" (@id,@Obra, @Armazem, @Localizacao,@TipoLancamento,@Data,@Produto,@Lote,@Estacao,@Sexo,@Referencia,@Modelo,@Cor,@Tamanho,@Comprimento,@Fornecedor,@Quantidade,@Fase,@Auto,@Seccao,@Observacoes,@AutoFechado,@Utilizador,@SyncStatus,@recid,@RComposicao,@TipoPrecoAplicar,@Preco,@OutUniCod,@OutUniQuant,@UPCompra,@UPCusto,@PVendaDiv,@ActualizaCustosDiversos,@PDiversos,@PRequisitado,@POutUni,@Enviado)");
                    cmdLite.Parameters.Clear();
                    cmdLite.CommandText = strb.ToString();
                    string tipolancamento = "";
                    // A Sinal of 1 gives TipoLancamento S, and any other value gives D; for
                    // example, Sinal 0 or -1 gives D.
                    if (MainMod.drint(mdr["Sinal"]) == 1)
                    {
                        tipolancamento = "S";
                    }
                    else
                    {
                        tipolancamento = "D";
                    }

                    cmdLite.Parameters.Add("@id", DbType.String).Value = id;
                    cmdLite.Parameters.Add("@Obra", DbType.String).Value = codigo;
                    cmdLite.Parameters.Add("@Armazem", DbType.String).Value = mdr["Armazem"];
                    cmdLite.Parameters.Add("@Localizacao", DbType.String).Value = mdr["Localizacao"];
                    cmdLite.Parameters.Add("@TipoLancamento", DbType.String).Value = tipolancamento;
                    cmdLite.Parameters.Add("@Data", DbType.String).Value = mdr["Data"];
                    cmdLite.Parameters.Add("@Produto", DbType.String).Value = mdr["Produto"];
                    cmdLite.Parameters.Add("@Lote", DbType.String).Value = mdr["Lote"];
                    cmdLite.Parameters.Add("@Estacao", DbType.String).Value = mdr["Estacao"];
                    cmdLite.Parameters.Add("@Sexo", DbType.String).Value = mdr["Sexo"];
                    cmdLite.Parameters.Add("@Referencia", DbType.String).Value = mdr["Referencia"];
                    cmdLite.Parameters.Add("@Modelo", DbType.String).Value = mdr["Modelo"];
                    cmdLite.Parameters.Add("@Cor", DbType.String).Value = mdr["Cor"];
                    cmdLite.Parameters.Add("@Tamanho", DbType.String).Value = mdr["Tamanho"];
                    cmdLite.Parameters.Add("@Comprimento", DbType.String).Value = mdr["Comprimento"];
                    cmdLite.Parameters.Add("@Fornecedor", DbType.String).Value = mdr["Fornecedor"];
                    cmdLite.Parameters.Add("@Quantidade", DbType.Double).Value = mdr["Quantidade"];
                    cmdLite.Parameters.Add("@Fase", DbType.String).Value = mdr["Fase"];
                    cmdLite.Parameters.Add("@Auto", DbType.String).Value = mdr["Auto"];
                    cmdLite.Parameters.Add("@Seccao", DbType.String).Value = mdr["Seccao"];
                    cmdLite.Parameters.Add("@Observacoes", DbType.String).Value = mdr["Observa"];
                    cmdLite.Parameters.Add("@AutoFechado", DbType.Int32).Value = mdr["AutoFechado"];
                    cmdLite.Parameters.Add("@Utilizador", DbType.String).Value = mdr["Utilizador"];
                    cmdLite.Parameters.Add("@SyncStatus", DbType.String).Value = "";
                    // recid takes the server Identifica. Price and unit fields are zeroed, and
                    // Enviado is 1, the same flag the upload loop sets after a line is saved.
                    cmdLite.Parameters.Add("@recid", DbType.String).Value = mdr["Identifica"];
                    cmdLite.Parameters.Add("@RComposicao", DbType.Int32).Value = 0;
                    cmdLite.Parameters.Add("@TipoPrecoAplicar", DbType.String).Value = "";
                    cmdLite.Parameters.Add("@Preco", DbType.Double).Value = 0;
                    cmdLite.Parameters.Add("@OutUniCod", DbType.String).Value = "";
                    cmdLite.Parameters.Add("@OutUniQuant", DbType.Double).Value = 0;
                    cmdLite.Parameters.Add("@UPCompra", DbType.Double).Value = 0;
                    cmdLite.Parameters.Add("@UPCusto", DbType.Double).Value = 0;
                    cmdLite.Parameters.Add("@PVendaDiv", DbType.Double).Value = 0;
                    cmdLite.Parameters.Add("@ActualizaCustosDiversos", DbType.Int32).Value = 0;
                    cmdLite.Parameters.Add("@PDiversos", DbType.Int32).Value = 0;
                    cmdLite.Parameters.Add("@PRequisitado", DbType.Int32).Value = 0;
                    cmdLite.Parameters.Add("@POutUni", DbType.Int32).Value = 0;
                    cmdLite.Parameters.Add("@Enviado", DbType.Int32).Value = 1;
                    cmdLite.ExecuteNonQuery();

                }


                // Committing per obra means a failure in a later obra does not undo the obras
                // already written to the file.
                transLite.Commit();


            }

            // On this path the connections are closed and disposed here; on failure the catch
            // below disposes them instead.
            ecn.Close();
            ecn.Dispose();

            cn.Close();
            cn.Dispose();
            conn.Close();
            conn.Dispose();

            }
            catch (Exception e)
            {
               // Every failure that reaches this point is reported as text starting with exp_, the
               // same marker the callees use for their own errors.
               string  erro = "exp_" + e.Message;
               if (ecn != null) ecn.Dispose();
               if (cn != null) cn.Dispose();
               if (conn != null) conn.Dispose();
               return erro;
            }
// On success the caller gets the file name without its folder, a bar, and GetFileLength of the
// rewritten file.
string file = filename;

   return string.Format("{0}|{1}",Path.GetFileName(file), GetFileLength(file));
   

        }

        /// <summary>
        /// Returns the ret stored for id in AndroidImportIDCtrl, or an empty string when no row
        /// matches. While the unique index on id exists, at most one row can match.
        /// </summary>
        private string CheckAndroidImportIDCtrl(SqlConnection conn, string id)
        {
            string ret = "";
            SqlCommand cm = new SqlCommand();

            cm.Connection = conn;
            cm.CommandText = "Select ret from AndroidImportIDCtrl Where id=@id";
            cm.Parameters.Add("@id", SqlDbType.VarChar, 50).Value = id;
            SqlDataReader rp = cm.ExecuteReader();
            if (rp.Read())
            {
                ret = rp["ret"].ToString();
            }
            // Closing the reader frees conn for the next command the caller sends on it.
            rp.Close();
            return ret;


        }




        /// <summary>
        /// Creates AndroidImportIDCtrl with an identity NumRegisto, then adds id, ret and origem,
        /// and a unique index on id, in that order. Any error stops the remaining steps and is
        /// ignored. Where the table already exists, the first statement fails and nothing changes,
        /// so the method can run on every upload.
        /// </summary>
        private void CriaAndroidImportIDCtrl_Table(SqlConnection conn)
        {
            try
            {
                SqlCommand cm = new SqlCommand();
                cm.Connection = conn;
                cm.CommandText = " create table AndroidImportIDCtrl ( NumRegisto numeric (18,0) identity (1,1) not null )";
                cm.ExecuteNonQuery();

                cm.CommandText = " alter table AndroidImportIDCtrl add id varchar(50) null";
                cm.ExecuteNonQuery();


                cm.CommandText = " alter table AndroidImportIDCtrl add ret varchar(50) null";
                cm.ExecuteNonQuery();


                cm.CommandText = " alter table AndroidImportIDCtrl add origem varchar(10) null";
                cm.ExecuteNonQuery();


                // The unique index allows only one mapping per device id, so each id leads to a
                // single obra number.
                cm.CommandText = "CREATE UNIQUE INDEX [AndroidImportIDCtrl0] on [dbo].[AndroidImportIDCtrl] ( id ) ON [PRIMARY]";
                cm.ExecuteNonQuery();
            }
            catch (Exception e)
            {
            }
        }
       

    }
}
