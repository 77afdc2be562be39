/*
 * Posts one product line against a work, writing a stock movement through LancLinhasMovPro and a
 * matching movObra row inside one transaction on conn. The work, product, report, units, date,
 * customer, returnable quantity and budget quantity are validated first, mostly with reads on
 * connRead. The unit price is then built from a chain of sources (price list, campaign, provision,
 * budget document, composition), and each later source replaces the earlier one. Discounts, VAT
 * and withholding are derived from that price, the document number is taken and advanced, and
 * taxes are applied to the new movement record. Every rejection rolls back and returns a message
 * that starts with "exp_".
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web.Services;

namespace AldeRel
{
    public partial class CWAlreRo
    {
        // Grava Linha de Obra
        public string GravaLinhaObras(SqlConnection connRead, SqlConnection conn, string obra, string data, string armazem, string localizacao, string tipolancamento, string produto, string lote, string estacao, string sexo, string referencia, string modelo, string cor, string tamanho, string comprimento, string fornecedor, decimal quantidade, string fase, string auto, string seccao, string observacoes, string utilizador, string vendedor, string outunicod, decimal outuniquant, decimal UPCompra, decimal UPCusto, decimal PReqPVenda, int atualizacustospdiversos, int produtodiversos, int produtoreq, string recid,
                                    string identifica)
        {
            // Returns a blank string on success and an "exp_" message on a rejection. A recid that
            // was already posted also yields a blank string, so callers can't tell it apart from a
            // fresh post. The two connections have separate roles: conn carries the write
            // transaction and connRead does lookups outside it.
            string functionReturnValue = "";
            bool noWork = false;
            bool shutDown = false;

            //Vai verificar se o trabalho existe 
            SqlCommand cmInfo = new SqlCommand();
            // Reads go through connRead because no transaction exists yet; a work counts as closed
            // when DataFim holds any non-blank text.
            cmInfo.Connection = connRead;
            cmInfo.CommandText = "Select DataFim from Obras With (NoLock) Where numobra=@numobra";
            cmInfo.Parameters.Add("@numobra", SqlDbType.VarChar, 10).Value = obra;

            SqlDataReader drObra = cmInfo.ExecuteReader();

            // No row means the work doesn't exist, and a row with blank DataFim means it is open;
            // at most one of the two flags can end up true.
            if (drObra.Read())
            {
                //se ja tem data de fim entao esta fechado
                if (drObra["DataFim"].ToString().Trim().Length > 0)
                {
                    shutDown = true;
                }
            }
            else { noWork = true; }

            // The reader is closed before cmInfo runs again, because a SqlConnection allows one
            // open reader at a time unless multiple active result sets are enabled.
            drObra.Close();

            if (shutDown == true)
            {
                functionReturnValue = "exp_This work is closed\nCan't post any more records.";
                return functionReturnValue;
            }

            if (noWork == true)
            {
                functionReturnValue = "exp_Work not found!";
                return functionReturnValue;
            }

            //Vai verificar se o produto existe 
            decimal curStockAtual = new decimal();
            string strTipoVenda = "";
            string strTipoDevolucao = "";

            // TiposMov_Obras supplies this work's sale and return movement types. They later
            // decide which document type the line is posted under and which type VerTabDescontos
            // searches campaigns for.
            TiposMov_Obras(conn, obra, out strTipoVenda, out strTipoDevolucao);


            cmInfo.Parameters.Clear();

            DataTable dtProd = new DataTable();

            cmInfo = new SqlCommand();
            // The product is read on conn before BeginTransaction. Once a transaction exists on
            // conn, every command on that connection must join it, which is why the lookups after
            // this point switch to connRead. dtProd stays in use to the end for description, VAT,
            // IRS, sale unit and costs.
            cmInfo.Connection = conn;
            SqlDataAdapter daProduto = new SqlDataAdapter(cmInfo);

            cmInfo.CommandText = "Select * from Produtos Where Codigo=@codigo";
            cmInfo.Parameters.Add("@codigo", SqlDbType.VarChar, 15).Value = produto;
            daProduto.Fill(dtProd);


            if (dtProd.Rows.Count == 0)
            {
                functionReturnValue = "exp_Product not found";
                return functionReturnValue;
            }

            //Comeca a transacaco
            SqlTransaction Transmovprod = conn.BeginTransaction();
            SqlCommand cmmovprod = new SqlCommand();
            cmmovprod.Connection = conn;
            cmmovprod.Transaction = Transmovprod;

            // A non-blank identifica means the line replaces an existing one. EliminaLinhaObra
            // deletes it inside this transaction, so any later rejection also undoes the deletion.
            // The command type is set back to text because cmmovprod is shared with the SQL
            // strings run further down.
            if (identifica.Trim().Length > 0)
            {
                string r = EliminaLinhaObra(connRead, cmmovprod, obra, identifica, false);
                if (r.Length > 0) { Transmovprod.Rollback(); return r.StartsWith("exp_") ? r : "exp_" + r; }
                cmmovprod.CommandType = CommandType.Text;
            }

            //Verifica se ha stock suficiente
            decimal curStockArmazem = SaldoProduto_STR_PRC(produto, armazem, localizacao, lote, estacao, sexo, referencia, modelo, cor, tamanho, comprimento, fornecedor, "", "", true);

            // Only sales ("S") are checked against stock, and only when CtrlExistenciaProduto
            // returns true for this product and warehouse. For example, a balance of 5 with a
            // quantity of 8 rejects the post.
            if (tipolancamento.Equals("S"))
            {
                if (CtrlExistenciaProduto(connRead, produto, armazem))
                {
                    if (quantidade > curStockArmazem)
                    {
                        if (Transmovprod != null) { Transmovprod.Rollback(); }
                        functionReturnValue = "exp_ATTENTION! Product count under input quantity.";
                        return functionReturnValue;
                    }
                }
            }

            //Vai verificar se o auto esta fechado
            DataTable dtAuto = new DataTable();

            // The report is closed if the first movObra row returned for this work and auto has
            // AutoFechado 1; with no rows the check passes.
            cmInfo = new SqlCommand();
            cmInfo.Connection = connRead;
            daProduto = new SqlDataAdapter(cmInfo);

            cmInfo.CommandText = "select AutoFechado from movobra With (NoLock) where NumObra=@numobra and Auto=@auto";
            cmInfo.Parameters.Add("@numobra", SqlDbType.VarChar, 10).Value = obra;
            cmInfo.Parameters.Add("@auto", SqlDbType.VarChar, 10).Value = auto;
            daProduto.Fill(dtAuto);

            if (dtAuto.Rows.Count > 0)
            {
                if (MainMod.drint(dtAuto.Rows[0]["AutoFechado"]) == 1)
                {
                    if (Transmovprod != null) { Transmovprod.Rollback(); }

                    functionReturnValue = "exp_This report is closed.";
                    return functionReturnValue;
                }
            }

            //Vai verificar se o linha ja foi inserida na Obra, isto nao e preciso ver no lancamento de SO 
            //porque o transaccional ja faz a verificacao antes de lançar

            //Verifica se as unidades podem ser diferentes

            if (ControlaUnidades(connRead, "", quantidade, produto, "V", "", false) == false)
            {
                // The post ends when ControlaUnidades returns false for this quantity and product
                // with type "V".
                if (Transmovprod != null) { Transmovprod.Rollback(); }

                functionReturnValue = "exp_This unit type allows ony unity quantities.";
                return functionReturnValue;
            }

            //Verifica a data do documento
            functionReturnValue = VerDatas(data, armazem, connRead);
            // VerDatas returns blank for an acceptable date and message text otherwise. The text
            // has no prefix, so "exp_" is added here. On success functionReturnValue keeps this
            // blank value, and it is what the method finally returns.
            if (functionReturnValue.Trim().Length > 0)
            {
                string strErro = functionReturnValue;
                Transmovprod.Rollback();
                return "exp_" + strErro;
            }

            // The assembly price per unit comes first from TabPrecoMonta, and a MovObraProvisao
            // row for this work then overrides it. With neither row it stays 0. For example, 5 in
            // TabPrecoMonta and 3 in the provision give 3.
            decimal curPrecoMonta = new decimal(0);


            //Ve se ha precos de Montagem agregados ao produto
            cmInfo.Parameters.Clear();

            cmInfo.CommandText = " Select PrecoMonta from TabPrecoMonta With (NoLock) where Produto=@produto";

            cmInfo.Parameters.Add("@produto", SqlDbType.VarChar, 15).Value = produto;

            SqlDataReader dr1 = cmInfo.ExecuteReader();

            if (dr1.Read())
            {
                curPrecoMonta = MainMod.drdecimal(dr1["PrecoMonta"]);
            }

            dr1.Close();

            cmInfo.Parameters.Clear();
            cmInfo.CommandText = " Select PrecoMonta from MovObraProvisao With (NoLock) where numobra=@obra and produto=@produto";

            cmInfo.Parameters.Add("@obra", SqlDbType.VarChar, 10).Value = obra;
            cmInfo.Parameters.Add("@produto", SqlDbType.VarChar, 15).Value = produto;

            dr1 = cmInfo.ExecuteReader();

            if (dr1.Read())
            {
                curPrecoMonta = MainMod.drdecimal(dr1["PrecoMonta"]);
            }

            dr1.Close();


            // A non-blank recid that already exists as MovProduto.identifica means this line was
            // posted before. The transaction is rolled back, which also undoes any deletion done
            // for identifica, and a blank string is returned as if the post succeeded.
            if (recid.Trim().Length > 0)
            {
                cmInfo.Parameters.Clear();
                cmInfo.CommandText = " Select NumRegisto from MovProduto With (NoLock) where identifica=@identifica";

                cmInfo.Parameters.Add("@identifica", SqlDbType.VarChar, 50).Value = recid;

                dr1 = cmInfo.ExecuteReader();

                if (dr1.Read())
                {
                    dr1.Close();

                    if (Transmovprod != null) { Transmovprod.Rollback(); }

                    functionReturnValue = "";
                    return functionReturnValue;
                }

                dr1.Close();
            }

            cmInfo.Parameters.Clear();

            int ControlaDevol = default(int);
            int TipoControlo = default(int);
            int ControlaValExecucao = default(int);
            int PrecoProvisao = default(int);
            int PrecoDescontoOrc = default(int);

            string PapelAutos = "";
            string produto1 = "";
            string produto2 = "";

            cmInfo = new SqlCommand();
            cmInfo.Connection = connRead;
            cmInfo.CommandText = "Select * from ConfigObras";

            // Only the first ConfigObras row is read. With no row, every switch stays 0 and
            // produto1 and produto2 stay blank.
            SqlDataReader drConfigObras = cmInfo.ExecuteReader();

            if (drConfigObras.Read())
            {
                ControlaDevol = MainMod.drint(drConfigObras["ControlaDevol"]);
                TipoControlo = MainMod.drint(drConfigObras["TipoControlo"]);
                ControlaValExecucao = MainMod.drint(drConfigObras["ControlaValExecucao"]);
                PrecoProvisao = MainMod.drint(drConfigObras["PrecoProvisao"]);
                PrecoDescontoOrc = MainMod.drint(drConfigObras["PrecoDescontoOrcamento"]);

                PapelAutos = drConfigObras["PapelAutos"].ToString();
                produto1 = drConfigObras["produto1"].ToString();
                produto2 = drConfigObras["produto2"].ToString();
            }


            drConfigObras.Close();

            string cliente = "";
            string tipoPrevisto = "";
            decimal curOrcamentado = new decimal(0);
            decimal curValorDebitado = new decimal(0);
            decimal curValDebitar = new decimal(0);
            // CalculoValObra gives the value already on the work; the budget value checks below
            // add the new line to it.
            decimal curValorTotalDocOrc = CalculoValObra(connRead, obra, "Preco", "");

            cmInfo = new SqlCommand();
            cmInfo.Connection = connRead;
            cmInfo.CommandText = "Select * from Obras With (NoLock) Where numobra=@numobra";
            cmInfo.Parameters.Add("@numobra", SqlDbType.VarChar, 10).Value = obra;

            SqlDataReader drObras = cmInfo.ExecuteReader();

            if (drObras.Read())
            {
                cliente = drObras["Cliente"].ToString();
                // The budget is orcamentado plus revisao; for example, 1000 and 200 give the 1200
                // that the value control later compares against.
                curOrcamentado = MainMod.drdecimal(drObras["orcamentado"]) + MainMod.drdecimal(drObras["revisao"]);
                curValorDebitado = MainMod.drdecimal(drObras["ValorDebitado"]);

                if (curOrcamentado > 0)
                {
                    curValDebitar = curOrcamentado - curValorDebitado;
                }
                else
                {
                    curValDebitar = curValorTotalDocOrc - curValorDebitado;
                }

                tipoPrevisto = drObras["TipoPrevisto"].ToString();
            }
            else
            {
                drObras.Close();

                // The work row can be missing here even though the first check found it, and the
                // same rejection is returned.
                if (Transmovprod != null) { Transmovprod.Rollback(); }

                functionReturnValue = "exp_Work not found!";
                return functionReturnValue;
            }

            drObras.Close();

            //Verifica o cliente

            DataTable dtCliente = new DataTable();

            cmInfo = new SqlCommand();
            cmInfo.Connection = connRead;
            daProduto = new SqlDataAdapter(cmInfo);

            cmInfo.CommandText = "Select * from Clientes With (NoLock) Where Codigo=@codigo";
            // cliente comes from the work row. dtCliente is kept because its clienteirs flag
            // decides withholding further down.
            cmInfo.Parameters.Add("@codigo", SqlDbType.VarChar, 10).Value = cliente;
            daProduto.Fill(dtCliente);


            if (dtCliente.Rows.Count == 0)
            {
                if (Transmovprod != null) { Transmovprod.Rollback(); }
                functionReturnValue = "exp_Customer not found!";
                return functionReturnValue;
            }

            DataTable dtEmp = new DataTable();

            //Caso as devolucoes de clientes estejam activas
            if (ControlaDevol == 1 && tipolancamento.Equals("D"))
            {
                //Calcula o que foi fornecido
                dtEmp = new DataTable();

                cmInfo = new SqlCommand();
                cmInfo.Connection = connRead;
                daProduto = new SqlDataAdapter(cmInfo);

                // With return control on, a return ("D") cannot exceed the net quantity this work
                // has moved for the same product and lot. Rows with Sinal 1 add to the total and
                // any other sign subtracts. For example, 10 sold and 4 already returned leave 6,
                // so a return of 7 is refused. No rows at all means the product was never posted
                // on this work.
                cmInfo.CommandText = "select Produto,tipo,Quantidade,Sinal from MovObra With (NoLock) where produto=@produto and NumObra=@numobra and Lote=@lote ";
                cmInfo.Parameters.Add("@numobra", SqlDbType.VarChar, 10).Value = obra;
                cmInfo.Parameters.Add("@produto", SqlDbType.VarChar, 15).Value = produto;
                cmInfo.Parameters.Add("@lote", SqlDbType.VarChar, 10).Value = lote;
                daProduto.Fill(dtEmp);

                if (dtEmp.Rows.Count > 0)
                {
                    foreach (DataRow dr in dtEmp.Rows)
                    {
                        if (MainMod.drint(dr["Sinal"]) == 1)
                        {
                            curStockAtual = curStockAtual + MainMod.drdecimal(dr["Quantidade"]);
                        }
                        else
                        {
                            curStockAtual = curStockAtual - MainMod.drdecimal(dr["Quantidade"]);
                        }
                    }

                    if (curStockAtual < quantidade)
                    {
                        if (Transmovprod != null) { Transmovprod.Rollback(); }
                        functionReturnValue = "exp_Can't post this quantity because it has exceeded the original quantity (" + MainMod.FDNum(curStockAtual, m_gintCasaDecQuant) + ")";
                        return functionReturnValue;
                    }
                }
                else
                {
                    if (Transmovprod != null) { Transmovprod.Rollback(); }
                    functionReturnValue = "exp_This product was not registered on the original document!";
                    return functionReturnValue;
                }
            }

            //Verifica a quantidade constante do orçamento
            if (Ver_Produto_no_Orcamento(connRead, obra, produto, quantidade, tipolancamento, 0) == false)
            {
                if (Transmovprod != null) { Transmovprod.Rollback(); }

                functionReturnValue = "exp_Budget quantity was exceeded!";
                return functionReturnValue;
            }

            // The blank-date rejection comes only after VerDatas and several lookups have already
            // received the date.
            if (data.Trim().Length == 0)
            {
                if (Transmovprod != null) { Transmovprod.Rollback(); }

                functionReturnValue = "exp_The posting date was not defined!";
                return functionReturnValue;
            }


            //Pvp que tem o IVA incluido se aplicavel
            decimal curPreco = new decimal();

            //Pvp que nao tem o IVA incluido
            decimal curPrecoSIVA = new decimal();

            // The starting VAT table and rate come from the product's sale fields. The table's
            // incluido flag says whether prices in it carry VAT.
            string tabIVANormal = dtProd.Rows[0]["IvaTabVenda"].ToString();
            decimal taxaIVA = MainMod.drdecimal(dtProd.Rows[0]["IvaTaxaVenda"]);

            int IVAincluido = MainMod.drint(MainMod.GetFieldValue(connRead, "Select incluido from tabiva With (NoLock) where codigo='" + tabIVANormal.Replace("'", "''") + "'"));
            string tabIVA = "";

            // A non-blank table from ClientesTabIva replaces the product's table. Its rate and
            // incluido flag are both reloaded so that all three values describe the same table.
            tabIVA = ClientesTabIva(connRead, cliente, tabIVANormal, armazem);
            if (tabIVA.Trim().Length > 0)
            {
                taxaIVA = MainMod.drdecimal(MainMod.GetFieldValue(connRead, "Select taxa from tabiva With (NoLock) where codigo='" + tabIVA.Replace("'", "''") + "'"));
                tabIVANormal = tabIVA;
                IVAincluido = MainMod.drint(MainMod.GetFieldValue(connRead, "Select incluido from tabiva With (NoLock) where codigo='" + tabIVANormal.Replace("'", "''") + "'"));
            }

            string strRefPreco = "";
            // The two configured products and any diversos product take the caller's PReqPVenda as
            // price, and strRefPreco stays blank for them. Other products get the work's price
            // from GET_PrecosProdutos_OBRAS_cur, which also fills strRefPreco for the price tag
            // further down.
            if (produto.Equals(produto1) || produto.Equals(produto2) || produtodiversos == 1)
            {
                curPrecoSIVA = PReqPVenda;
            }
            else
            {
                curPrecoSIVA = GET_PrecosProdutos_OBRAS_cur(connRead, obra, produto, false, ref strRefPreco);
            }

            // curPreco holds the price before VAT is removed and before rounding; it goes to
            // LancLinhasMovPro as a separate argument. Every override below resets both variables.
            curPreco = curPrecoSIVA;

            //Vai ver os descontos do produto
            decimal curDesconto1 = 0;
            decimal curDesconto2 = 0;
            decimal curDesconto3 = 0;
            decimal curPrecoCampanha = 0;
            decimal curDescQuant = new decimal(0);
            decimal curDescEsp = new decimal(0);
            decimal curDescGeral = new decimal(0);

            // Customer-level discounts are written by reference into the three discount fields; a
            // campaign below can replace them.
            GET_DescontosProdutos("C", cliente, produto, tipoPrevisto, curPrecoSIVA, ref curDescQuant, ref curDescGeral, ref curDescEsp, connRead);

            string strOferta = "";
            string strGrupoCampanha = "";
            string strCampanha = "";
            int intOrdem = 0;

            // Sales look up campaigns under the sale movement type; every other launch type uses
            // the return type.
            if (tipolancamento.Equals("S"))
            {
                VerTabDescontos(connRead, cliente, produto, data, out strOferta, out curPrecoCampanha, out curDesconto1, out curDesconto2, out curDesconto3, out strGrupoCampanha, out strCampanha, strTipoVenda, "", out intOrdem);
            }
            else
            {
                VerTabDescontos(connRead, cliente, produto, data, out strOferta, out curPrecoCampanha, out curDesconto1, out curDesconto2, out curDesconto3, out strGrupoCampanha, out strCampanha, strTipoDevolucao, "", out intOrdem);
            }

            // The campaign group decides what is replaced: "P" replaces the price, "D" the three
            // discounts, and "T" both. Desconto1 goes to curDescEsp, Desconto2 to curDescQuant and
            // Desconto3 to curDescGeral.
            if (strGrupoCampanha.Equals("P") || strGrupoCampanha.Equals("T"))
            {
                curPrecoSIVA = curPrecoCampanha;
                curPreco = curPrecoSIVA;
            }

            if (strGrupoCampanha.Equals("D") || strGrupoCampanha.Equals("T"))
            {
                curDescEsp = curDesconto1;
                curDescQuant = curDesconto2;
                curDescGeral = curDesconto3;
            }

            //BASE
            //Ve um produto novo adquirido em PROVISOES que esta servir de base para varios produtos
            if (PrecoProvisao == 1)
            {
                // With PrecoProvisao on, a provision row for this work and product sets the price
                // to Preco minus PrecoMonta. That value is grossed up by IvaTaxa when the
                // provision's VAT table is marked Incluido. For example, Preco 140, PrecoMonta 40
                // and IvaTaxa 23 give 100 × 1.23 = 123 with Incluido and 100 without.
                cmInfo.Parameters.Clear();
                cmInfo.Connection = connRead;
                cmInfo.CommandText = "Select Preco,precoMonta,IvaTab,ValorIva,IvaTaxa from MovObraProvisao With (NoLock) where NumObra=@obra and Produto=@produto";
                cmInfo.Parameters.Add("@obra", SqlDbType.VarChar, 10).Value = obra;
                cmInfo.Parameters.Add("@produto", SqlDbType.VarChar, 15).Value = produto;

                DataTable dtProvisoes = new DataTable();
                daProduto = new SqlDataAdapter(cmInfo);
                daProduto.Fill(dtProvisoes);

                if (dtProvisoes.Rows.Count > 0)
                {
                    if (ResultaCampo("TabIva", "Incluido", "Codigo", dtProvisoes.Rows[0]["IvaTab"].ToString(), "", connRead).ToString().Equals("1"))
                    {
                        curPrecoSIVA = (MainMod.drdecimal(dtProvisoes.Rows[0]["Preco"]) - MainMod.drdecimal(dtProvisoes.Rows[0]["PrecoMonta"])) * (1 + (MainMod.drdecimal(dtProvisoes.Rows[0]["IvaTaxa"]) / 100));
                    }
                    else
                    {
                        curPrecoSIVA = MainMod.drdecimal(dtProvisoes.Rows[0]["Preco"]) - MainMod.drdecimal(dtProvisoes.Rows[0]["PrecoMonta"]);
                    }
                    curPreco = curPrecoSIVA;
                }
            }

            //Eu ja dei desconto aos produtos antes de mandar os orçamentos para o movel


            if (PrecoDescontoOrc == 1)
            {

                // With PrecoDescontoOrc on, the price and three discounts come from this product's
                // line on the work's budget document, identified by NumeroDocOrcamento and
                // AnoDocOrcamento. They override all earlier sources; without a matching line
                // nothing changes.
                cmInfo.Parameters.Clear();
                cmInfo.Connection = connRead;
                cmInfo.CommandText = "Select NumeroDocOrcamento,AnoDocOrcamento from Obras With (NoLock) where NumObra=@obra ";

                cmInfo.Parameters.Add("@obra", SqlDbType.VarChar, 10).Value = obra;

                DataTable dtObraOrc = new DataTable();
                daProduto = new SqlDataAdapter(cmInfo);
                daProduto.Fill(dtObraOrc);

                if (dtObraOrc.Rows.Count > 0)
                {
                    cmInfo.Parameters.Clear();
                    cmInfo.CommandText = "Select Preco,Desconto1,Desconto2,Desconto3 from MovOrcamentoProdutos With (NoLock) where NumeroDoc=@numerodoc and AnoDoc=@anodoc  and Produto=@produto";
                    cmInfo.Parameters.Add("@numerodoc", SqlDbType.VarChar, 8).Value = dtObraOrc.Rows[0]["NumeroDocOrcamento"];
                    cmInfo.Parameters.Add("@anodoc", SqlDbType.VarChar, 4).Value = dtObraOrc.Rows[0]["AnoDocOrcamento"];
                    cmInfo.Parameters.Add("@produto", SqlDbType.VarChar, 15).Value = produto;

                    drObras = cmInfo.ExecuteReader();

                    if (drObras.Read())
                    {
                        // The budget price is grossed up when the active VAT table includes VAT,
                        // so the division further down brings it back. For example, 100 at 23%
                        // becomes 123 here and 100 again later.
                        if (IVAincluido == 1)
                        {
                            curPrecoSIVA = MainMod.drdecimal(drObras["Preco"]) * (1 + (taxaIVA / 100));
                        }
                        else
                        {
                            curPrecoSIVA = MainMod.drdecimal(drObras["Preco"]);
                        }

                        curPreco = curPrecoSIVA;

                        curDescEsp = MainMod.drdecimal(drObras["Desconto1"]);
                        curDescQuant = MainMod.drdecimal(drObras["Desconto2"]);
                        curDescGeral = MainMod.drdecimal(drObras["Desconto3"]);
                    }

                    drObras.Close();
                }
            }

            //Em vez de 1 é em obras para efeitos de campanhas
            bool blnExisteCampanha = default(bool);

            cmInfo.Parameters.Clear();

            // A composition row for the product applies when its DataInicial to Datafinal range
            // contains data, or when both are blank, meaning no limit. The dates are compared
            // through a VarChar parameter, so the comparison is on text.
            cmInfo.CommandText = "select valorfinal,PrecoVigora,InibirMensagemAviso,ArmazensConsiderar from composicao with (nolock) where produto=@produto and ((DataInicial<=@data and Datafinal>=@data) or (DataInicial='' and Datafinal=''))";
            cmInfo.Parameters.Add("@produto", SqlDbType.VarChar, 15).Value = produto;
            cmInfo.Parameters.Add("@data", SqlDbType.VarChar, 10).Value = data;

            SqlDataReader dr2 = cmInfo.ExecuteReader();

            if (dr2.Read())
            {
                bool blnArmazemValido = true;
                // A blank ArmazensConsiderar covers every warehouse; otherwise the current
                // warehouse code must appear in it as a substring. With PrecoVigora 0, the
                // composition's valorfinal becomes the price.
                if (dr2["ArmazensConsiderar"].ToString().Length > 0)
                {
                    if (dr2["ArmazensConsiderar"].ToString().Contains(armazem) == false)
                    {
                        blnArmazemValido = false;
                    }
                }
                if (blnArmazemValido && MainMod.drint(dr2["PrecoVigora"]) == 0)
                {
                    curPrecoSIVA = MainMod.drdecimal(dr2["valorfinal"]);
                    curPreco = curPrecoSIVA;

                    blnExisteCampanha = true;
                }
            }

            dr2.Close();

            // TaxaAgravamento_cur adjusts the price only when the composition price was applied.
            if (blnExisteCampanha == true)
            {
                //Ve se era necessario alterar o preco devido a taxa de agravamento
                curPrecoSIVA = TaxaAgravamento_cur(connRead, cliente, curPrecoSIVA);
                curPreco = curPrecoSIVA;
            }


            //Ve o valor de IVA e adiciona ao valor caso esteja incluido
            decimal curValorIva_teste = new decimal(0);
            // When the VAT table includes VAT, the price is reduced to net; for example, 123 at
            // 23% gives 123 / 1.23 = 100. Otherwise the price is already treated as net.
            if (IVAincluido == 1)
            {
                curPrecoSIVA = curPrecoSIVA / (1 + (taxaIVA / 100));
            }
            else
            {
                curValorIva_teste = curPrecoSIVA;
            }

            //Faz os arrendondamentos
            curPrecoSIVA = MainMod.ArredondaVal(curPrecoSIVA, m_gintCasaDecPreco);
            quantidade = Math.Abs(quantidade);
            curPrecoMonta = Math.Abs(curPrecoMonta);

            decimal curValorLiq = default(decimal);
            decimal curValDesc1 = default(decimal);
            decimal curValDesc2 = default(decimal);
            decimal curValDesc3 = default(decimal);
            decimal curValorDesc = default(decimal);
            decimal curValorIVA = default(decimal);
            decimal curValTotal = default(decimal);

            // Gross value example: quantity 3, net price 10 and assembly 2 give 3 × 12 = 36. It is
            // then rounded under the customer's rules by Arredonda_Valores.
            curValorLiq = quantidade * (curPrecoSIVA + curPrecoMonta);
            curValorLiq = Arredonda_Valores(connRead, "C", cliente, curValorLiq, TipoArredondamento.ValorProdutos_Iliquido);

            // Discounts cascade, each applied to what the previous ones left, and all are computed
            // from the unrounded quantity × price. For example, 10% of 36 = 3.6, then 5% of 32.4 =
            // 1.62, then 0% of 30.78 = 0, for a total of 5.22 before rounding.
            curValDesc1 = (quantidade * (curPrecoSIVA + curPrecoMonta) * curDescEsp / 100);
            curValDesc2 = ((quantidade * (curPrecoSIVA + curPrecoMonta) - curValDesc1) * curDescQuant / 100);
            curValDesc3 = (quantidade * (curPrecoSIVA + curPrecoMonta) - (curValDesc1 + curValDesc2)) * curDescGeral / 100;
            curValorDesc = Arredonda_Valores(connRead, "C", cliente, (curValDesc1 + curValDesc2 + curValDesc3), TipoArredondamento.ValorProdutos_Desconto);

            // VAT is charged on the value after discounts: 23% of (36 − 5.22) = 7.0794 before
            // rounding. The line total is then 36 − 5.22 + 7.0794 ≈ 37.86.
            curValorIVA = taxaIVA * (curValorLiq - curValorDesc) / 100;
            curValorIVA = Arredonda_Valores(connRead, "C", cliente, curValorIVA, TipoArredondamento.ValorProdutos_IVA);

            curValTotal = curValorLiq - curValorDesc + curValorIVA;

            //Comeca a Facturar
            if (ControlaValExecucao == 1)
            {
                // Value control applies to sales only. Types 0 and 1 compare with VAT included and
                // type 2 without. For example, with a budget of 1000, an existing 950 and a line
                // of 50 + 11.5 VAT, type 1 gives 1011.5 and rejects, while type 2 gives exactly
                // 1000 and passes because the test is strictly greater.
                if (TipoControlo == 1 || TipoControlo == 0)
                {
                    if (tipolancamento.Equals("S"))
                    {
                        if (curValorTotalDocOrc + curValTotal > curOrcamentado)
                        {
                            if (Transmovprod != null) { Transmovprod.Rollback(); }
                            functionReturnValue = "exp_Budget has been exceeded!\nCan't post anything more.";
                            return functionReturnValue;
                        }
                    }
                }

                if (TipoControlo == 2)
                {
                    if (tipolancamento.Equals("S"))
                    {
                        if (curValorTotalDocOrc + (curValTotal - curValorIVA) > curOrcamentado)
                        {
                            if (Transmovprod != null) { Transmovprod.Rollback(); }
                            functionReturnValue = "exp_Budget has been exceeded!\nCan't post anything more.";
                            return functionReturnValue;
                        }
                    }
                }
            }

            //Ve se esta dentro das margens do preco de custo
            if (VerificaPrecos_bln(connRead, produto, curPrecoSIVA, curDescEsp, curDescQuant, curDescGeral, strTipoVenda, cliente, armazem) == false)
            {
                // VerificaPrecos_bln receives the rounded net unit price, without assembly,
                // together with the three discounts. A false result means the net price is under
                // cost and ends the post.
                if (Transmovprod != null) { Transmovprod.Rollback(); }

                functionReturnValue = "exp_Net price is under cost price.";
                return functionReturnValue;
            }


            string strTipoContrario = "";

            // The posting document type is the sale type for "S" and the return type for every
            // other tipolancamento, including values other than "D".
            if (tipolancamento.Equals("S"))
            {
                strTipoContrario = strTipoVenda;
            }
            else { strTipoContrario = strTipoDevolucao; }

            //Verifica se o tipo de mov esta bem
            string blnStkAuto = "";

            cmInfo.Parameters.Clear();

            // The afectastk value for that type is passed to LancLinhasMovPro as blnStkAuto. A
            // type missing from tabtipomov rejects the post.
            cmInfo.CommandText = "select afectastk from tabtipomov With (NoLock) where codigo=@codigo";
            cmInfo.Parameters.Add("@codigo", SqlDbType.VarChar, 3).Value = strTipoContrario;
            SqlDataReader dr3 = cmInfo.ExecuteReader();

            bool blnInfo = false;

            if (dr3.Read())
            {
                blnInfo = true;
                blnStkAuto = dr3["afectastk"].ToString();
            }

            dr3.Close();

            if (blnInfo == false)
            {

                if (Transmovprod != null) { Transmovprod.Rollback(); }

                functionReturnValue = "exp_ATTENTION! Check the document type settings!";
                return functionReturnValue;
            }


            // The eight characteristics are kept in a fixed order, and strRefPrincipalStr is their
            // plain concatenation. For example, "A" and "M" followed by six blanks give "AM".
            string[] strCarac = new string[8];
            strCarac[0] = estacao;
            strCarac[1] = sexo;
            strCarac[2] = referencia;
            strCarac[3] = modelo;
            strCarac[4] = cor;
            strCarac[5] = tamanho;
            strCarac[6] = comprimento;
            strCarac[7] = fornecedor;

            string strRefPrincipalStr = "" + "" + strCarac[0] + strCarac[1] + strCarac[2] + strCarac[3] + strCarac[4] + strCarac[5] + strCarac[6] + strCarac[7] + "";


            // For products whose referencia flag isn't "1", the supplier slot takes the product's
            // ForneceExterno and the concatenated reference is cleared. The replaced supplier is
            // also what goes into movObra.
            if (dtProd.Rows[0]["referencia"].ToString().Equals("1") == false)
            {
                strCarac[7] = dtProd.Rows[0]["ForneceExterno"].ToString();
                strRefPrincipalStr = "";
            }


            string ref_preco_adicional = "";
            // The price reference tag is "P" for an offer, otherwise the trailing digit 1 to 7 of
            // strRefPreco, otherwise "D". For example, a strRefPreco ending in "3" gives "3" and a
            // blank one gives "D".
            if (strOferta.Equals("S"))
            {
                ref_preco_adicional = "P";
            }
            else
            {
                if (strRefPreco.EndsWith("1")) ref_preco_adicional = "1";
                if (strRefPreco.EndsWith("2")) ref_preco_adicional = "2";
                if (strRefPreco.EndsWith("3")) ref_preco_adicional = "3";
                if (strRefPreco.EndsWith("4")) ref_preco_adicional = "4";
                if (strRefPreco.EndsWith("5")) ref_preco_adicional = "5";
                if (strRefPreco.EndsWith("6")) ref_preco_adicional = "6";
                if (strRefPreco.EndsWith("7")) ref_preco_adicional = "7";

                if (ref_preco_adicional.Trim().Length == 0) ref_preco_adicional = "D";
            }

            // Assembly is added to the unit price only after all value and price checks. The
            // stored Preco therefore includes it, and PrecoMonta is also stored on its own. For
            // example, 10 + 2 gives 12.
            if (curPrecoMonta > 0) { curPrecoSIVA = curPrecoSIVA + curPrecoMonta; };

            string strProxDoc = "";
            decimal curIRS = new decimal(0);

            cmInfo.Parameters.Clear();
            // The lot's manufacture and expiry dates stay blank when TabLotes has no row for this
            // lot and product.
            cmInfo.CommandText = "Select DataValidade,DataFabrico from TabLotes With (NoLock) Where Codigo=@codigo and produto=@produto";
            cmInfo.Parameters.Add("@codigo", SqlDbType.VarChar, 10).Value = lote;
            cmInfo.Parameters.Add("@produto", SqlDbType.VarChar, 15).Value = produto;

            SqlDataReader dr4 = cmInfo.ExecuteReader();

            string strDatafab = "";
            string strDataval = "";

            if (dr4.Read())
            {
                strDatafab = dr4["DataFabrico"].ToString();
                strDataval = dr4["DataValidade"].ToString();
            }

            dr4.Close();

            curIRS = new decimal(0);

            // The next document number for the type is read outside the transaction. It is written
            // back to TabTipoMov only after the movement line has been posted.
            strProxDoc = ProximoNumTabTipoMov(connRead, null, strTipoContrario, data);

            TAjudaMovPro objAjuda;
            try
            {
                objAjuda = new TAjudaMovPro();

                curIRS = MainMod.drdecimal(dtProd.Rows[0]["TaxaIRS"]);

                //Eh preciso ver se tem servico ou se esta marcado para ter tratamento de imposto retencao na fonte
                if (dtProd.Rows[0]["Servico"].ToString().Equals("1") && MainMod.drint(dtCliente.Rows[0]["clienteirs"]) == 1)
                {
                    // Withholding applies only to service products for customers flagged
                    // clienteirs. Its base is the value after discounts; for example, 30.78 at 25%
                    // gives 7.695, rounded to m_gintCasaDec decimals. Otherwise all three fields
                    // are zero.
                    objAjuda.curTaxaIRS = curIRS;
                    objAjuda.curIncidIRS = curValorLiq - curValorDesc;
                    objAjuda.curValorIRS = MainMod.ArredondaVal((curValorLiq - curValorDesc) * curIRS / 100, m_gintCasaDec, 1);
                }
                else
                {
                    objAjuda.curTaxaIRS = new decimal(0);
                    objAjuda.curIncidIRS = new decimal(0);
                    objAjuda.curValorIRS = new decimal(0);
                }

                objAjuda.strLote = lote;
                objAjuda.strPDataFabrico = MainMod.PData(strDatafab);
                objAjuda.strPDataValidade = MainMod.PData(strDataval);
                objAjuda.curValorIliq = curValorLiq;
                objAjuda.strNumControlo = "";
                objAjuda.strRotura = "";
                objAjuda.intOrdem_EDI = 0;
                objAjuda.curPaletes = new decimal(0);
                objAjuda.curPecas = new decimal(0);
                objAjuda.blnBonus = false;
                objAjuda.strPromocao = strGrupoCampanha;
                // recid becomes the identifica of the new records, which is the value the earlier
                // duplicate check searches for in MovProduto.
                objAjuda.Identifica = recid;
                objAjuda.strUtilizador = m_gstrUtilizador;

                // The work reference is added only once. Observations that already start with it
                // are left as they are, so posting the same text again doesn't repeat the prefix.
                if (observacoes.StartsWith("Ref. à Obra nº") == false)
                {
                    observacoes = "Ref. à Obra nº " + obra + " " + observacoes;
                }

                // The stock movement is written through cmmovprod inside the transaction.
                // data.Substring(0, 4) takes the first four characters as the year, so data must
                // be at least four characters long. On success objAjuda carries back the new
                // MovProduto record number that the cost update and the tax step both need, so
                // this call has to run first.
                if (LancLinhasMovPro(connRead, cmmovprod, "Obras", produto, dtProd.Rows[0]["Descricao"].ToString(), strTipoContrario, strProxDoc,
                    data.Substring(0, 4), data, curPrecoSIVA, quantidade, new decimal(0), new decimal(0), new decimal(0), new decimal(0), new decimal(0), tabIVANormal, taxaIVA, curValorIVA,
                    curDescEsp, curDescQuant, curDescGeral, curValDesc1, curValDesc2, curValDesc3, new decimal(0), curValorDesc, new decimal(0), new decimal(0), ref_preco_adicional, curPreco, new decimal(0), cliente,
                    "C", dtProd.Rows[0]["UnidadeVenda"].ToString(), vendedor, armazem, "NA", "NA", blnStkAuto, "NA", "ST", "", "",
                    0, "", "", "", strCarac, observacoes, strRefPrincipalStr, "S", (produtodiversos == 1 ? "S" : "N"),
                    localizacao, outunicod, outuniquant, "", m_gstrCambio, new decimal(1), "", ref objAjuda) == false)
                {
                    Transmovprod.Rollback();
                    functionReturnValue = "exp_Can't post (Check available quantity) !";
                    return functionReturnValue;
                }

                //Grava o número
                cmmovprod.Parameters.Clear();
                cmmovprod.CommandType = CommandType.Text;
                // The type's last number is advanced only when the new one is higher, so a larger
                // number already stored is never moved back.
                cmmovprod.CommandText = "Update TabTipoMov set UltNumero=@numero where Codigo=@tipo and UltNumero<@numero";

                cmmovprod.Parameters.Add("@numero", SqlDbType.VarChar, 8).Value = strProxDoc;
                cmmovprod.Parameters.Add("@tipo", SqlDbType.VarChar, 3).Value = strTipoContrario;

                cmmovprod.ExecuteNonQuery();


                // For diversos products with cost update on, the movement just written receives
                // the caller's purchase and cost prices. It is found by the record number
                // LancLinhasMovPro returned, and PMCusto is set to the cost price.
                if (produtodiversos == 1 && atualizacustospdiversos == 1)
                {
                    cmmovprod.Parameters.Clear();
                    cmmovprod.CommandType = CommandType.Text;

                    cmmovprod.Parameters.Add("@pcusto", SqlDbType.Money).Value = UPCusto;
                    cmmovprod.Parameters.Add("@pcompra", SqlDbType.Money).Value = UPCompra;
                    cmmovprod.Parameters.Add("@pmcusto", SqlDbType.Money).Value = UPCusto;
                    cmmovprod.Parameters.Add("@numregisto", SqlDbType.Int).Value = objAjuda.lngRetornaNumRegistoMovProduto;
                    
                    cmmovprod.CommandText = "Update MovProduto set UPCompra=@pcompra,UPCusto=@pcusto,PMCusto=@pcusto where NumRegisto=@numregisto";

                    cmmovprod.ExecuteNonQuery();
                }

                // The work line is inserted with the same type, number, prices, discounts and VAT
                // as the movement; DataSys comes from the server's getdate().
                StringBuilder sb = new StringBuilder();
                sb.Append("INSERT INTO movObra (");
                sb.Append(" NumObra, Produto, DescProduto, Armazem, Data, Tipo, Numero, Quantidade, Preco, Desc1, ValorDesc1, Desc2, ValorDesc2, Desc3, ValorDesc3, IvaTab, IvaTaxa, ValorIva, Observa, Imprimir, ");
                sb.Append(" ProdutoServico, ProdutoReq, ObsReq, Estacao, Sexo, Referencia, Modelo, Cor, Tamanho, Comprimento, Fornecedor, PrecoMCusto, UltPrecoCusto, Utilizador, DataSys, HorarioEmp,");
                sb.Append(" TaxaIRS, IncidIRS, ValorIRS, Fase, [Auto], PrecoMonta, AutoFechado, Vendedor, Identifica, Lote, DataValidade, DataFabrico, NumGuiaTransp, Seccao, TrabalhoRealizar, Sinal, WUsados,");
                sb.Append(" GarantiaFornecedorOK, Armazem_PMCusto, Armazem_UPCompra, Armazem_UPCusto, GuiaRef, ObservaFC, NumNotaServico");

                sb.Append(")");
                sb.Append(" VALUES (");
                sb.Append(" @NumObra, @Produto, @DescProduto, @Armazem, @Data, @Tipo, @Numero, @Quantidade, @Preco, @Desc1, @ValorDesc1, @Desc2, @ValorDesc2, @Desc3, @ValorDesc3, @IvaTab, @IvaTaxa, @ValorIva, @Observa, @Imprimir,");
                sb.Append(" @ProdutoServico, @ProdutoReq, @ObsReq, @Estacao, @Sexo, @Referencia, @Modelo, @Cor, @Tamanho, @Comprimento, @Fornecedor, @PrecoMCusto, @UltPrecoCusto, @Utilizador, getdate(), @HorarioEmp,");
                sb.Append(" @TaxaIRS, @IncidIRS, @ValorIRS, @Fase, @Auto, @PrecoMonta, @AutoFechado, @Vendedor, @Identifica, @Lote, @DataValidade, @DataFabrico, @NumGuiaTransp, @Seccao, @TrabalhoRealizar, @Sinal, @WUsados,");
                sb.Append(" @GarantiaFornecedorOK, @Armazem_PMCusto, @Armazem_UPCompra, @Armazem_UPCusto, @GuiaRef, @ObservaFC, @NumNotaServico");
                sb.Append(")");

                cmmovprod.CommandType = CommandType.Text;
                cmmovprod.CommandText = sb.ToString();

                cmmovprod.Parameters.Clear();
                cmmovprod.Parameters.Add("@NumObra", SqlDbType.VarChar, 10).Value = obra;
                cmmovprod.Parameters.Add("@Produto", SqlDbType.VarChar, 15).Value = produto;
                cmmovprod.Parameters.Add("@DescProduto", SqlDbType.VarChar, 50).Value = dtProd.Rows[0]["Descricao"];
                cmmovprod.Parameters.Add("@Armazem", SqlDbType.VarChar, 3).Value = armazem;
                cmmovprod.Parameters.Add("@Data", SqlDbType.VarChar, 10).Value = data;
                cmmovprod.Parameters.Add("@Tipo", SqlDbType.VarChar, 3).Value = strTipoContrario;
                cmmovprod.Parameters.Add("@Numero", SqlDbType.VarChar, 8).Value = strProxDoc;
                cmmovprod.Parameters.Add("@Quantidade", SqlDbType.Money).Value = quantidade;
                cmmovprod.Parameters.Add("@Preco", SqlDbType.Money).Value = curPrecoSIVA;
                cmmovprod.Parameters.Add("@Desc1", SqlDbType.Money).Value = curDescEsp;
                cmmovprod.Parameters.Add("@ValorDesc1", SqlDbType.Money).Value = curValDesc1;
                cmmovprod.Parameters.Add("@Desc2", SqlDbType.Money).Value = curDescQuant;
                cmmovprod.Parameters.Add("@ValorDesc2", SqlDbType.Money).Value = curValDesc2;
                cmmovprod.Parameters.Add("@Desc3", SqlDbType.Money).Value = curDescGeral;
                cmmovprod.Parameters.Add("@ValorDesc3", SqlDbType.Money).Value = curValDesc3;
                cmmovprod.Parameters.Add("@IvaTab", SqlDbType.VarChar, 2).Value = tabIVANormal;
                cmmovprod.Parameters.Add("@IvaTaxa", SqlDbType.Money).Value = taxaIVA;
                cmmovprod.Parameters.Add("@ValorIva", SqlDbType.Money).Value = curValorIVA;
                cmmovprod.Parameters.Add("@Observa", SqlDbType.Text).Value = observacoes;
                cmmovprod.Parameters.Add("@Imprimir", SqlDbType.SmallInt).Value = 1;
                cmmovprod.Parameters.Add("@ProdutoServico", SqlDbType.SmallInt).Value = MainMod.drint(dtProd.Rows[0]["servico"]);
                cmmovprod.Parameters.Add("@ProdutoReq", SqlDbType.SmallInt).Value = produtoreq;
                cmmovprod.Parameters.Add("@ObsReq", SqlDbType.VarChar, 50).Value = "";
                cmmovprod.Parameters.Add("@Estacao", SqlDbType.VarChar, 1).Value = estacao;
                cmmovprod.Parameters.Add("@Sexo", SqlDbType.VarChar, 1).Value = sexo;
                cmmovprod.Parameters.Add("@Referencia", SqlDbType.VarChar, 20).Value = referencia;
                cmmovprod.Parameters.Add("@Modelo", SqlDbType.VarChar, 10).Value = modelo;
                cmmovprod.Parameters.Add("@Cor", SqlDbType.VarChar, 10).Value = cor;
                cmmovprod.Parameters.Add("@Tamanho", SqlDbType.VarChar, 5).Value = tamanho;
                cmmovprod.Parameters.Add("@Comprimento", SqlDbType.VarChar, 5).Value = comprimento;
                cmmovprod.Parameters.Add("@Fornecedor", SqlDbType.VarChar, 10).Value = strCarac[7];

                // The cost columns take the caller's UPCusto when atualizacustospdiversos is 1,
                // otherwise the product's average and last cost.
                if (atualizacustospdiversos == 1)
                {
                    cmmovprod.Parameters.Add("@PrecoMCusto", SqlDbType.Money).Value = UPCusto;
                    cmmovprod.Parameters.Add("@UltPrecoCusto", SqlDbType.Money).Value = UPCusto;
                }
                else
                {
                    cmmovprod.Parameters.Add("@PrecoMCusto", SqlDbType.Money).Value = dtProd.Rows[0]["precoMedioCusto"];
                    cmmovprod.Parameters.Add("@UltPrecoCusto", SqlDbType.Money).Value = dtProd.Rows[0]["ultprecoCusto"];
                }
                cmmovprod.Parameters.Add("@Utilizador", SqlDbType.VarChar, 2).Value = m_gstrUtilizador;
                cmmovprod.Parameters.Add("@HorarioEmp", SqlDbType.VarChar, 11).Value = "";
                cmmovprod.Parameters.Add("@TaxaIRS", SqlDbType.Money).Value = objAjuda.curTaxaIRS;
                cmmovprod.Parameters.Add("@IncidIRS", SqlDbType.Money).Value = objAjuda.curIncidIRS;
                cmmovprod.Parameters.Add("@ValorIRS", SqlDbType.Money).Value = objAjuda.curValorIRS;
                cmmovprod.Parameters.Add("@Fase", SqlDbType.VarChar, 4).Value = fase;
                cmmovprod.Parameters.Add("@Auto", SqlDbType.VarChar, 4).Value = auto;
                cmmovprod.Parameters.Add("@PrecoMonta", SqlDbType.Money).Value = curPrecoMonta;
                cmmovprod.Parameters.Add("@AutoFechado", SqlDbType.SmallInt).Value = 0;
                cmmovprod.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = vendedor;
                cmmovprod.Parameters.Add("@Identifica", SqlDbType.VarChar, 50).Value = objAjuda.Identifica;
                cmmovprod.Parameters.Add("@Lote", SqlDbType.VarChar, 10).Value = lote;
                cmmovprod.Parameters.Add("@DataValidade", SqlDbType.VarChar, 10).Value = strDataval;
                cmmovprod.Parameters.Add("@DataFabrico", SqlDbType.VarChar, 10).Value = strDatafab;
                cmmovprod.Parameters.Add("@NumGuiaTransp", SqlDbType.VarChar, 10).Value = "";
                cmmovprod.Parameters.Add("@Seccao", SqlDbType.VarChar, 4).Value = seccao;
                cmmovprod.Parameters.Add("@TrabalhoRealizar", SqlDbType.VarChar, 10).Value = "";

                // Sinal is 1 for sales and −1 for every other type; the return check above sums
                // quantities with this sign.
                if (tipolancamento.Equals("S"))
                {
                    cmmovprod.Parameters.Add("@Sinal", SqlDbType.SmallInt).Value = 1;
                }
                else
                {
                    cmmovprod.Parameters.Add("@Sinal", SqlDbType.SmallInt).Value = -1;
                }
                cmmovprod.Parameters.Add("@WUsados", SqlDbType.VarChar, 1).Value = 0;
                cmmovprod.Parameters.Add("@GarantiaFornecedorOK", SqlDbType.SmallInt).Value = 0;
                // Each call picks one per-warehouse price by which of its first three flags is
                // true: purchase price, cost price or average cost, one per column.
                cmmovprod.Parameters.Add("@Armazem_UPCompra", SqlDbType.Money).Value = UltimoPrecoPorArmazem_cur(connRead, produto, armazem, "", true, false, false, false);
                cmmovprod.Parameters.Add("@Armazem_UPCusto", SqlDbType.Money).Value = UltimoPrecoPorArmazem_cur(connRead, produto, armazem, "", false, true, false, false);
                cmmovprod.Parameters.Add("@Armazem_PMCusto", SqlDbType.Money).Value = UltimoPrecoPorArmazem_cur(connRead, produto, armazem, "", false, false, true, false);
                cmmovprod.Parameters.Add("@GuiaRef", SqlDbType.VarChar, 20).Value = "";
                cmmovprod.Parameters.Add("@ObservaFC", SqlDbType.Text).Value = "";
                cmmovprod.Parameters.Add("@NumNotaServico", SqlDbType.VarChar, 10).Value = "";

                // After the insert, CalculaImpostosMovProduto applies taxes to the movement record
                // and the transaction commits; nothing is committed before that point.
                cmmovprod.ExecuteNonQuery();

                //Aplica os impostos ao produto na movprodutos
                CalculaImpostosMovProduto(connRead, cmmovprod, "C", cliente, produto,
                    objAjuda.lngRetornaNumRegistoMovProduto, strTipoContrario, strProxDoc, data.Substring(0, 4), utilizador, MainMod.drDateTime(Get_DataSysServer(connRead)));

                //fim
                Transmovprod.Commit();
            }
            catch (SqlException)
            {
                // A SqlException undoes the deletion, the movement, the number update and the
                // insert together, and is rethrown to the caller.
                Transmovprod.Rollback();
                throw;
            }

            // Reached only after the commit; the value returned is VerDatas' blank result.
            return functionReturnValue;
        }
    }
}
