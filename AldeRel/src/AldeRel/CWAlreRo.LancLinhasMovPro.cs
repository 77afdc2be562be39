 /*
  * Builds one product movement line and saves it, together with its follow-up updates. It checks
  * the product, stock and lot data, works out cost prices, and fills a TMovPro from the arguments,
  * the Produtos master row and the TAjudaMovPro helper passed by reference. MeteNoMovPro inserts
  * the line. The new record number then drives the bar code and state updates, the extra tax
  * calculation for FC and FF lines, the log entry and, for entries, the updates of cost prices on
  * Produtos. The helper carries inputs such as ValorIliq, lot and MC values, and carries outputs
  * back to the caller: the record number and Identifica. Several of its fields are cleared once
  * consumed.
  */
 using System;
using System.Data;
using System.Data.SqlClient;
using System.IO.Ports;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Drawing.Printing;
using System.Runtime.CompilerServices;
namespace AldeRel{
    public partial class CWAlreRo
    {
        /// <summary>
        /// Returns false when Pro is blank, the product does not exist, a product with lots has no
        /// lot, or an output lacks stock. It returns true once the line is written. AfStk is read
        /// by its first letter (S or E) and last sign (+ or -). Arm holds the warehouse in its
        /// first three characters and optionally a destination in the next three. Referenc must
        /// have at least eight entries.
        /// </summary>
        public bool LancLinhasMovPro(SqlConnection connRead, SqlCommand cmdBase, string MFormCaption, string Pro, string Desc, string Tip, string Num, string Ano, string PData, decimal Preco, decimal QuantN, decimal QuantC, decimal Cub1, decimal Cub2, decimal Cub3, decimal QCub, string IvaTab, decimal IvaTax, decimal ValIva, decimal Desc1P, decimal Desc2P, decimal Desc3P, decimal Desc1V, decimal Desc2V, decimal Desc3V, decimal DescGTot, decimal DescTot, decimal DespV, decimal DespP, string PVP, decimal PrecoAplic, decimal Portes, string Terc, string CliFor, string Uni, string Vend, string Arm, string AfCli, string AfFor, string AfStk, string Caixa, string Aplic, string TipEnc, string NumEnc, int RegEnc, string TipGuia, string NumGuia, string DataGuia, string[] Referenc, string ObsLin, string Chave, string Fechado, string ProdDiv, string Loc, string OutUniCod, decimal OutUniQuant, string ImpTrans, string Cambio, decimal ValCambio, string strVendFixo, ref TAjudaMovPro TAjudasMovPro)
        {
            bool functionReturnValue = false;
            decimal PCompraSemIva = 0;
            decimal PMC = 0;
            decimal UPCompra = 0;
            decimal UPCusto = 0;
            int Linha = 0;
            string strLote = null;
            string strDataValidade = null;
            string strDataFabrico = null;
            TMovPro rstMovPro = new TMovPro();
            string MCODIGOBARRAS = null;
            string strMHORA = null;
            // The record number is reset first, so the caller sees 0 when the method returns
            // early.
            TAjudasMovPro.lngRetornaNumRegistoMovProduto = 0;
            // The net value comes from the helper, not from Preco × QuantN. It is stored as
            // ValorIliq and is the base for the cost IVA below.
            PCompraSemIva = TAjudasMovPro.curValorIliq;
            if (Pro.Trim() == "")
            {
                functionReturnValue = false;
                return functionReturnValue;
            }
            strLote = "";
            strDataValidade = "";
            strDataFabrico = "";
            strLote = TAjudasMovPro.strLote;
            strDataValidade = TAjudasMovPro.strPDataValidade;
            strDataFabrico = TAjudasMovPro.strPDataFabrico;
            // Lot data is all or nothing. If any of lot, manufacture date or validity date is
            // blank, all three are cleared.
            if (strLote.Trim() == "" || strDataFabrico.Trim() == "" || strDataValidade.Trim() == "")
            {
                strLote = "";
                strDataFabrico = "";
                strDataValidade = "";
            }
            PMC = 0;
            functionReturnValue = true;
            SqlConnection conn = new SqlConnection();
            conn.ConnectionString = m_connstrDB;
            conn.Open();
            try
            {
            cmdBase.CommandType = CommandType.Text;
            cmdBase.Parameters.Clear();
            // The master row is loaded into a DataTable through cmdBase, so no reader stays open
            // while the other queries run.
            cmdBase.CommandText = "select descricao,vendedorhabitual,ctrlexistencia,precomediocusto,ultprecocompra,ultprecocompraCIva,ultprecocusto,DataUltCompra,DiasDevolucao,UnidadeVenda,Lote,Referencia,PrecoVendaArmPVPMax,PrecoVendaArm,IvaTaxaCompra from produtos where codigo=@Produto";
            cmdBase.Parameters.Add("@Produto", SqlDbType.VarChar, 15).Value = Pro;
            SqlDataAdapter adoRecordset = new SqlDataAdapter(cmdBase);
            DataTable rstGenerico = new DataTable();
            adoRecordset.Fill(rstGenerico);
            if (rstGenerico.Rows.Count == 0)
            {
                conn.Close();
                conn.Dispose();
                functionReturnValue = false;
                return functionReturnValue;
            }
            if (rstGenerico.Rows.Count > 0)
            {
                // Stock is checked only for S+ and E- movements that are not AC+, AC-, TL+ or TL-,
                // and only when the product controls stock in that warehouse.
                if (AfStk == "S+" || AfStk == "E-")
                {
                    if (Tip == "AC+" || Tip == "AC-" || Tip == "TL+" || Tip == "TL-")
                    {
                        //não é preciso ver stock
                    }
                    else
                    {
                        if (CtrlExistenciaProduto(connRead, Pro, Arm.Substring(0, 3)))
                        {
                            if (MainMod.drint(rstGenerico.Rows[0]["Lote"]) == 1 && strLote.Trim() == "")
                            {
                                conn.Close();
                                conn.Dispose();
                                functionReturnValue = false;
                                return functionReturnValue;
                            }
                            // UPCusto briefly holds the available balance here. For S+ and E- it
                            // is always overwritten further on with a real cost.
                            UPCusto = SaldoProduto_STR_PRC(Pro, Arm.Substring(0, 3), Loc, strLote, "", "", "", "", "", "", "", "", "", "", false);
                            if (QuantN > 0)
                            {
                                // For example, a balance of 3 against QuantN 5 rejects the line,
                                // unless the form is one of the two opening balance captions. A
                                // quantity of zero or less skips the check.
                                if (UPCusto <= 0 || UPCusto < QuantN)
                                {
                                    if (MFormCaption.ToUpper() != "SALDOS INICIAIS(FECHO ANO)" && MFormCaption.ToUpper() != "ENTRADA DE SALDOS INICIAIS")
                                    {
                                        conn.Close();
                                        conn.Dispose();
                                        functionReturnValue = false;
                                        return functionReturnValue;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Outputs, and non-stock lines for clients, take their costs straight from the product
            // master.
            if (AfStk.Substring(0, 1) == "S")
            {
                PMC = MainMod.drdecimal(rstGenerico.Rows[0]["precoMedioCusto"]);
                UPCompra = MainMod.drdecimal(rstGenerico.Rows[0]["ultprecoCompra"]);
                UPCusto = MainMod.drdecimal(rstGenerico.Rows[0]["ultprecoCusto"]);
            }
            if (AfStk == "NA" && CliFor == "C")
            {
                PMC = MainMod.drdecimal(rstGenerico.Rows[0]["precoMedioCusto"]);
                UPCompra = MainMod.drdecimal(rstGenerico.Rows[0]["ultprecoCompra"]);
                UPCusto = MainMod.drdecimal(rstGenerico.Rows[0]["ultprecoCusto"]);
            }
            rstMovPro.curIvaCustos_Taxa = 0;
            rstMovPro.curIvaCustos_Valor = 0;
            // For entries, the IVA rate for costs of table IvaTab is charged as an expense on the
            // net value minus discount. For example, ValorIliq 100, DescTot 10 and TaxaCustos 5
            // add 4.50 to DespV and 5 to DespP.
            if (AfStk.Substring(0, 1) == "E")
            {
                rstMovPro.curIvaCustos_Taxa = MainMod.drdecimal(ResultaCampo("TabIva", "TaxaCustos", "Codigo", IvaTab, "", connRead));
                if (rstMovPro.curIvaCustos_Taxa > 0)
                {
                    rstMovPro.curIvaCustos_Valor = (PCompraSemIva - DescTot) * (rstMovPro.curIvaCustos_Taxa / 100);
                    DespP = DespP + rstMovPro.curIvaCustos_Taxa;
                    DespV = DespV + rstMovPro.curIvaCustos_Valor;
                }
                if (MFormCaption.ToUpper() == "SALDOS INICIAIS(FECHO ANO)" || MFormCaption.ToUpper() == "ENTRADA DE SALDOS INICIAIS")
                {
                    UPCompra = Preco;
                    UPCusto = Preco;
                    PMC = Preco;
                }
                else
                {
                    UPCompra = Preco;
                    // Unit cost is the line value minus discount plus expenses, divided by
                    // quantity. For example, Preco 10, QuantN 10, DescTot 10 and DespV 4.5 give
                    // 94.5 / 10 = 9.45. A zero quantity gives 0 instead of dividing.
                    UPCusto = QuantN == 0 ? 0 : (Preco * QuantN - DescTot + DespV) / QuantN;
                    PMC = CalcPMC(connRead, Pro, AfStk, UPCusto, QuantN, "", 0, PCompraSemIva, "", "");
                }
            }
            // For transfers and adjustments, the ParamGeral setting PRECOMEDIOCUSTO replaces the
            // costs computed above with the master's costs.
            if (Tip == "TRA" || Tip == "AC+" || Tip == "AC-" || Tip == "TL+" || Tip == "TL-")
            {
                if (ResultaCampo("ParamGeral", "PrecoTranfAcertos", "", "", "", connRead).ToString().ToUpper() == "PRECOMEDIOCUSTO")
                {
                    PMC = MainMod.drdecimal(rstGenerico.Rows[0]["precoMedioCusto"]);
                    UPCompra = MainMod.drdecimal(rstGenerico.Rows[0]["ultprecoCompra"]);
                    UPCusto = MainMod.drdecimal(rstGenerico.Rows[0]["ultprecoCusto"]);
                }
            }
            string MArmUnid = "";
            // When Arm is longer than three characters after trimming, Substring(3, 3) needs it to
            // be at least six characters long.
            if (Arm.Trim().Length > 3)
            {
                MArmUnid = Arm.Substring(3, 3);
            }
            // The sign comes from the last character of AfStk: "-" gives -1 and "+" gives 1. Any
            // other ending, such as "NA", leaves 0.
            int MSinal = 0;
            if (AfStk.EndsWith("-"))
            {
                MSinal = -1;
            }
            if (AfStk.EndsWith("+"))
            {
                MSinal = 1;
            }
            // An empty currency falls back to the default currency at rate 1, and any ValCambio
            // passed in is replaced.
            if (Cambio == "")
            {
                Cambio = m_gstrCambio;
                ValCambio = 1;
            }
            // A zero applied price becomes the last purchase price for entries and the sale price
            // for outputs. Other movement types keep 0.
            if (PrecoAplic == 0)
            {
                if (AfStk.StartsWith("E"))
                {
                    PrecoAplic = UPCompra;
                }
                if (AfStk.StartsWith("S"))
                {
                    PrecoAplic = Preco;
                }
            }
            // The caller's Desc is replaced by the master description, and the log entry further
            // on uses this value.
            Desc = rstGenerico.Rows[0]["descricao"].ToString();
            rstMovPro.Codigo = Pro;
            rstMovPro.Descricao = Desc;
            rstMovPro.Tipo = Tip.Trim();
            rstMovPro.Numero = Num;
            // A blank year is taken from the first four characters of PData.
            if (Ano.Trim() == "")
            {
                Ano = PData.Substring(0, 4);
            }
            rstMovPro.Ano = Ano;
            rstMovPro.Data = PData;
            rstMovPro.Preco = Preco;
            rstMovPro.QuantNormal = QuantN;
            rstMovPro.QuantConvert = QuantC;
            rstMovPro.Cubicagem1 = Cub1;
            rstMovPro.Cubicagem2 = Cub2;
            rstMovPro.Cubicagem3 = Cub3;
            rstMovPro.QuantCubicagem = QCub;
            rstMovPro.IvaTabela = IvaTab;
            rstMovPro.IvaTaxa = IvaTax;
            rstMovPro.ValorIva = ValIva;
            rstMovPro.DescontoPer1 = Desc1P;
            rstMovPro.DescontoPer2 = Desc2P;
            rstMovPro.DescontoPer3 = Desc3P;
            rstMovPro.DescontoPerGeral = 0;
            // With a unit discount in the helper, the caller's discount values are kept. Otherwise
            // the discounts are computed in cascade and rounded to four decimals. For example,
            // Preco 10, QuantN 10, Desc1P 10 and Desc2P 5 give Desc1V 10, then Desc2V (100 − 10) ×
            // 5% = 4.5, and Desc3V is taken on 85.5. TotalDesconto is still taken as DescTot from
            // the caller.
            if (TAjudasMovPro.curValorDescontoUnitario > 0)
            {
                rstMovPro.ValDesconto1 = Desc1V;
                rstMovPro.ValDesconto2 = Desc2V;
                rstMovPro.ValDesconto3 = Desc3V;
            }
            else
            {
                Desc1V = MainMod.ArredondaVal(Preco * QuantN * Desc1P / 100, 4, 1);
                Desc2V = MainMod.ArredondaVal((Preco * QuantN - Desc1V) * Desc2P / 100, 4, 1);
                Desc3V = MainMod.ArredondaVal((Preco * QuantN - (Desc1V + Desc2V)) * Desc3P / 100, 4, 1);
                rstMovPro.ValDesconto1 = Desc1V;
                rstMovPro.ValDesconto2 = Desc2V;
                rstMovPro.ValDesconto3 = Desc3V;
            }
            rstMovPro.ValDescontoGeral = DescGTot;
            rstMovPro.TotalDesconto = DescTot;
            rstMovPro.ValDespesa = DespV;
            rstMovPro.DespesaPer = DespP;
            rstMovPro.ValorIliq = PCompraSemIva;
            rstMovPro.PVPAplicado = PVP;
            rstMovPro.PrecoAplicado = PrecoAplic;
            rstMovPro.PMCusto = PMC;
            rstMovPro.UPCusto = UPCusto;
            rstMovPro.UPCompra = UPCompra;
            rstMovPro.Portes = Portes;
            rstMovPro.Terceiro = Terc;
            rstMovPro.CliFor = CliFor;
            if (Uni.Trim() == "")
            {
                Uni = rstGenerico.Rows[0]["UnidadeVenda"].ToString();
            }
            rstMovPro.Unidade = Uni;
            rstMovPro.Vendedor = Vend;
            rstMovPro.Armazem = Arm.Substring(0, 3);
            rstMovPro.ArmazemDest = MArmUnid;
            rstMovPro.AfectaCli = AfCli;
            rstMovPro.AfectaFor = AfFor;
            rstMovPro.AfectaStk = AfStk;
            rstMovPro.Sinal = MSinal;
            rstMovPro.Caixa = Caixa;
            rstMovPro.Aplic = Aplic;
            rstMovPro.TipoEncomenda = TipEnc;
            rstMovPro.NumEncomenda = NumEnc;
            rstMovPro.RegiEncomenda = RegEnc;
            rstMovPro.TipoGuia = TipGuia;
            rstMovPro.NumGuia = NumGuia;
            rstMovPro.DataGuia = DataGuia;
            rstMovPro.Estacao = Referenc[0];
            rstMovPro.Sexo = Referenc[1];
            rstMovPro.Referencia = Referenc[2];
            rstMovPro.Modelo = Referenc[3];
            rstMovPro.Cor = Referenc[4];
            rstMovPro.Tamanho = Referenc[5];
            rstMovPro.Comprimento = Referenc[6];
            rstMovPro.Fornece = Referenc[7];
            rstMovPro.ObsLinha = ObsLin;
            rstMovPro.Chave = Chave;
            rstMovPro.Utilizador = TAjudasMovPro.strUtilizador;
            // This caption drops the validity and manufacture dates but keeps the lot.
            if (MFormCaption.ToUpper() == "LANC. AUTO. DE PRODUTOS")
            {
                strDataValidade = "";
                strDataFabrico = "";
            }
            // The server time is used as DataSys. It later also gives the Hora column and the
            // DataSys of the tax rows.
            rstMovPro.DataSys = Get_DataSysServer(connRead);
            rstMovPro.Integrou = "N";
            rstMovPro.ContaContab = TAjudasMovPro.strContaContab;
            // The account is cleared once consumed, so the next line does not inherit it.
            TAjudasMovPro.strContaContab = "";
            rstMovPro.Fechado = Fechado;
            rstMovPro.ProdDiversos = ProdDiv;
            if (Loc.Trim() != "")
            {
                rstMovPro.Localizacao = Loc;
            }
            else
            {
                rstMovPro.Localizacao = "0";
            }
            rstMovPro.OutUniCod = OutUniCod;
            rstMovPro.OutUniQuant = OutUniQuant;
            rstMovPro.ImpTrans = ImpTrans;
            rstMovPro.Cambio = Cambio;
            rstMovPro.ValCambio = ValCambio;
            rstMovPro.VendedorFixo = strVendFixo;
            rstMovPro.Lote = strLote;
            rstMovPro.DataValidade = strDataValidade;
            rstMovPro.DataFabrico = strDataFabrico;
            rstMovPro.TaxaIRS = TAjudasMovPro.curTaxaIRS;
            rstMovPro.IncidIRS = TAjudasMovPro.curIncidIRS;
            rstMovPro.ValorIRS = TAjudasMovPro.curValorIRS;
            rstMovPro.Rotura = TAjudasMovPro.strRotura;
            rstMovPro.NumControlo = TAjudasMovPro.strNumControlo;
            rstMovPro.Ordem_EDI = TAjudasMovPro.intOrdem_EDI;
            rstMovPro.Paletes = TAjudasMovPro.curPaletes;
            rstMovPro.Pecas = TAjudasMovPro.curPecas;
            rstMovPro.strPromocao = TAjudasMovPro.strPromocao;
            if (TAjudasMovPro.blnBonus == true)
            {
                rstMovPro.Bonus = 1;
            }
            else
            {
                rstMovPro.Bonus = 0;
            }
            // The return date is PData plus the product's DiasDevolucao days. Zero or fewer days
            // leaves it empty.
            if (MainMod.drint(rstGenerico.Rows[0]["DiasDevolucao"]) > 0)
            {
                DateTime mdata = MainMod.drDateTime(PData).AddDays(MainMod.drint(rstGenerico.Rows[0]["DiasDevolucao"]));
                rstMovPro.DataDevolucao = MainMod.PData(mdata);
            }
            else
            {
                rstMovPro.DataDevolucao = "";
            }
            // A blank Identifica gets a new upper-case GUID in braces. It is written back to the
            // helper so the caller sees the value stored on the line.
            if (TAjudasMovPro.Identifica.Trim() != "")
            {
                rstMovPro.Identifica = TAjudasMovPro.Identifica;
            }
            else
            {
                rstMovPro.Identifica = "{" + string.Format("{0}", Guid.NewGuid().ToString().ToUpper()) + "}";
                TAjudasMovPro.Identifica = rstMovPro.Identifica;
            }
            rstMovPro.WUsados = "";
            // Per-warehouse prices are read from history for outputs and for non-stock client
            // lines.
            if (AfStk.StartsWith("S") || (AfStk == "NA" && CliFor == "C"))
            {
                rstMovPro.Armazem_UPCompra = UltimoPrecoPorArmazem_cur(connRead, Pro, rstMovPro.Armazem, "", true, false, false, false);
                rstMovPro.Armazem_UPCusto = UltimoPrecoPorArmazem_cur(connRead, Pro, rstMovPro.Armazem, "", false, true, false, false);
                rstMovPro.Armazem_PMCusto = UltimoPrecoPorArmazem_cur(connRead, Pro, rstMovPro.Armazem, "", false, false, true, false);
            }
            if (AfStk.StartsWith("E"))
            {
                // For transfers and adjustments, the warehouse average cost is recalculated from
                // Preco, and missing last prices fall back to it. An E+ transfer with PMCArmazem
                // set to 1 uses the costs computed above instead.
                if (Tip == "TRA" || Tip == "AC+" || Tip == "AC-" || Tip == "TL+" || Tip == "TL-")
                {
                    rstMovPro.Armazem_PMCusto = CalcPMC(connRead, Pro, AfStk, Preco, QuantN, "", 0, PCompraSemIva, rstMovPro.Armazem, "");
                    rstMovPro.Armazem_UPCompra = UltimoPrecoPorArmazem_cur(connRead, Pro, rstMovPro.Armazem, "", true, false, false, false);
                    rstMovPro.Armazem_UPCusto = UltimoPrecoPorArmazem_cur(connRead, Pro, rstMovPro.Armazem, "", false, true, false, false);
                    if (rstMovPro.Armazem_UPCompra == 0)
                    {
                        rstMovPro.Armazem_UPCompra = rstMovPro.Armazem_PMCusto;
                    }
                    if (rstMovPro.Armazem_UPCusto == 0)
                    {
                        rstMovPro.Armazem_UPCusto = rstMovPro.Armazem_PMCusto;
                    }
                    if (Tip == "TRA" && AfStk == "E+")
                    {
                        if (MainMod.drint(ResultaCampo("ParamGeral", "PMCArmazem", "", "", "", connRead)) == 1)
                        {
                            rstMovPro.Armazem_UPCompra = UPCompra;
                            rstMovPro.Armazem_UPCusto = UPCusto;
                            rstMovPro.Armazem_PMCusto = CalcPMC(connRead, Pro, AfStk, UPCusto, QuantN, "", 0, PCompraSemIva, rstMovPro.Armazem, "");
                        }
                    }
                }
                else
                {
                    rstMovPro.Armazem_UPCompra = UPCompra;
                    rstMovPro.Armazem_UPCusto = UPCusto;
                    rstMovPro.Armazem_PMCusto = CalcPMC(connRead, Pro, AfStk, UPCusto, QuantN, "", 0, PCompraSemIva, rstMovPro.Armazem, "");
                }
                // Opening balance captions set all three warehouse prices to Preco, whatever was
                // computed before.
                if (MFormCaption.ToUpper() == "SALDOS INICIAIS(FECHO ANO)" || MFormCaption.ToUpper() == "ENTRADA DE SALDOS INICIAIS")
                {
                    rstMovPro.Armazem_UPCompra = Preco;
                    rstMovPro.Armazem_UPCusto = Preco;
                    rstMovPro.Armazem_PMCusto = Preco;
                }
            }
            // MC values are copied only when the helper has a base price. PVPMax, PVA and the
            // purchase IVA rate always come from the product master.
            if (TAjudasMovPro.curMC_PrecoBase == 0)
            {
                rstMovPro.MC_Arm_Perc = 0;
                rstMovPro.MC_Arm_Valor = 0;
                rstMovPro.MC_Farm_Perc = 0;
                rstMovPro.MC_Farm_Valor = 0;
                rstMovPro.MC_Farm_Fee = 0;
                rstMovPro.MC_Farm_INF = 0;
                rstMovPro.MC_Port1041 = 0;
                rstMovPro.MC_PrecoBase = 0;
                rstMovPro.MC_ValorMargem = 0;
                rstMovPro.MC_Escalao = "";
                rstMovPro.MC_PVP = 0;
                rstMovPro.MC_PVPMax = 0;
                rstMovPro.MC_PVA = 0;
                rstMovPro.MC_IvaTaxaCompra = 0;
            }
            else
            {
                rstMovPro.MC_Arm_Perc = TAjudasMovPro.curMC_Arm_Perc;
                rstMovPro.MC_Arm_Valor = TAjudasMovPro.curMC_Arm_Valor;
                rstMovPro.MC_Farm_Perc = TAjudasMovPro.curMC_Farm_Perc;
                rstMovPro.MC_Farm_Valor = TAjudasMovPro.curMC_Farm_Valor;
                rstMovPro.MC_Farm_Fee = TAjudasMovPro.curMC_Farm_Fee;
                rstMovPro.MC_Farm_INF = TAjudasMovPro.curMC_Farm_INF;
                rstMovPro.MC_Port1041 = TAjudasMovPro.curMC_Port1041;
                rstMovPro.MC_PrecoBase = TAjudasMovPro.curMC_PrecoBase;
                rstMovPro.MC_ValorMargem = TAjudasMovPro.curMC_ValorMargem;
                rstMovPro.MC_Escalao = TAjudasMovPro.strMC_Escalao;
                rstMovPro.MC_PVP = TAjudasMovPro.curMC_PVP;
                rstMovPro.MC_PVPMax = MainMod.drdecimal(rstGenerico.Rows[0]["PrecoVendaArmPVPMax"]);
                rstMovPro.MC_PVA = MainMod.drdecimal(rstGenerico.Rows[0]["PrecoVendaArm"]);
                rstMovPro.MC_IvaTaxaCompra = MainMod.drdecimal(rstGenerico.Rows[0]["IvaTaxaCompra"]);
            }
            Linha = 0;
            // MeteNoMovPro leaves cmdBase as a stored procedure command. It is reset to Text
            // before the SQL text below and before CalculaImpostosMovProduto, which reuses
            // cmdBase.
            Linha = MeteNoMovPro(cmdBase, rstMovPro);
            cmdBase.CommandType = CommandType.Text;
            TAjudasMovPro.lngRetornaNumRegistoMovProduto = 0;
            TAjudasMovPro.lngRetornaNumRegistoMovProduto = Linha;
            MCODIGOBARRAS = "";
            // The bar code is built from the product, the eight reference parts and the lot data,
            // and is stored together with the time of day taken from DataSys.
            MCODIGOBARRAS = CodigoBarras_Retorna_NovoCodigoBarras(connRead, cmdBase, Pro, Referenc[0], Referenc[1], Referenc[2], Referenc[3], Referenc[4], Referenc[5], Referenc[6], Referenc[7], strLote, strDataFabrico, strDataValidade, false);
            strMHORA = MainMod.drDateTime(rstMovPro.DataSys).ToString("HH:mm:ss");
            cmdBase.Parameters.Clear();
            cmdBase.Parameters.Add("@CodigoBarras", SqlDbType.VarChar).Value = MCODIGOBARRAS ?? "";
            cmdBase.Parameters.Add("@Hora", SqlDbType.VarChar).Value = strMHORA ?? "";
            cmdBase.Parameters.Add("@NumRegisto", SqlDbType.Int).Value = Linha;
            cmdBase.CommandText = "Update MovProduto set CodigoBarras=@CodigoBarras, Hora=@Hora Where NumRegisto=@NumRegisto";
            cmdBase.ExecuteNonQuery();
            // Marks the new line with state 'N', copying its own DataSys and Utilizador columns
            // into the state fields.
            cmdBase.CommandText = string.Format("Update MovProduto set Estado='N', Estado_DataSys=Datasys, Estado_Motivo='', Estado_Utilizador=Utilizador Where NumRegisto={0}", Linha);
            cmdBase.ExecuteNonQuery();
            // These MC helper values are cleared so the next line starts without them.
            TAjudasMovPro.curMC_Arm_Perc = 0;
            TAjudasMovPro.curMC_Arm_Valor = 0;
            TAjudasMovPro.curMC_Farm_Perc = 0;
            TAjudasMovPro.curMC_Farm_Valor = 0;
            TAjudasMovPro.curMC_Farm_Fee = 0;
            TAjudasMovPro.curMC_Farm_INF = 0;
            TAjudasMovPro.curMC_Port1041 = 0;
            TAjudasMovPro.curMC_PrecoBase = 0;
            TAjudasMovPro.curMC_ValorMargem = 0;
            TAjudasMovPro.strMC_Escalao = "";
            TAjudasMovPro.curMC_PVP = 0;
            // FC lines take client taxes and FF lines take supplier taxes. The line must already
            // exist, because the tax calculation reads it back by Linha.
            if (Aplic.Equals("FC"))
            {
                CalculaImpostosMovProduto(connRead, cmdBase, "C", Terc, Pro, Linha, Tip, Num, Ano, rstMovPro.Utilizador, MainMod.drDateTime(rstMovPro.DataSys));
            }
            if (Aplic.Equals("FF"))
            {
                CalculaImpostosMovProduto(connRead, cmdBase, "F", Terc, Pro, Linha, Tip, Num, Ano, rstMovPro.Utilizador, MainMod.drDateTime(rstMovPro.DataSys));
            }
            // Log entries for transfers add the warehouse and the AfStk code to the description.
            if (Tip.Equals("TRA"))
            {
                LancLogGeral(connRead, cmdBase, Aplic, "N", Tip, Num, Ano, Pro, Terc, Desc + " Arm. " + Arm.Substring(0, 3) + " Af. -> " + AfStk, MFormCaption, Preco, "");
            }
            else
            {
                LancLogGeral(connRead, cmdBase, Aplic, "N", Tip, Num, Ano, Pro, Terc, Desc, MFormCaption, Preco, "");
            }
            // Every entry writes its average cost to the master, except under the year-end opening
            // balance caption. The other opening balance caption still updates the master.
            if (AfStk.StartsWith("E"))
            {
                if (MFormCaption.ToUpper() != "SALDOS INICIAIS(FECHO ANO)")
                {
                    cmdBase.CommandType = CommandType.Text;
                    cmdBase.Parameters.Clear();
                    cmdBase.Parameters.Add("@Codigo", SqlDbType.VarChar, 15).Value = Pro;
                    cmdBase.Parameters.Add("@precoMedioCusto", SqlDbType.Money).Value = PMC;
                    cmdBase.CommandText = "Update Produtos set precoMedioCusto=@precoMedioCusto Where Codigo=@Codigo";
                    cmdBase.ExecuteNonQuery();
                }
            }
            // Only E+ purchases outside adjustments, transfers and year-end update the last
            // prices, and the last cost is set from PMC. When m_gintActualizaUPC is 1, the update
            // runs only if the stored DataUltCompra does not compare after PData as a string.
            // Otherwise no @Codigo parameter is added, and the Contains check skips the update.
            if (AfStk.Equals("E+"))
            {
                if (UPCompra != 0)
                {
                    if (Tip != "AC+" && Tip != "AC-" && Tip != "TRA" && Tip != "TL+" && Tip != "TL-")
                    {
                        if (MFormCaption.ToUpper() != "SALDOS INICIAIS(FECHO ANO)")
                        {
                            cmdBase.Parameters.Clear();
                            cmdBase.CommandType = CommandType.Text;
                            if (m_gintActualizaUPC == 1)
                            {
                                if (!(string.Compare(rstGenerico.Rows[0]["DataUltCompra"].ToString(), PData) > 0))
                                {
                                    cmdBase.Parameters.Add("@Codigo", SqlDbType.VarChar, 15).Value = Pro;
                                    cmdBase.Parameters.Add("@ultprecoCompra", SqlDbType.Money).Value = UPCompra;
                                    cmdBase.Parameters.Add("@ultprecoCusto", SqlDbType.Money).Value = PMC;
                                    cmdBase.Parameters.Add("@DataUltCompra", SqlDbType.VarChar, 10).Value = PData;
                                }
                            }
                            else
                            {
                                cmdBase.Parameters.Add("@Codigo", SqlDbType.VarChar, 15).Value = Pro;
                                cmdBase.Parameters.Add("@ultprecoCompra", SqlDbType.Money).Value = UPCompra;
                                cmdBase.Parameters.Add("@ultprecoCusto", SqlDbType.Money).Value = PMC;
                                cmdBase.Parameters.Add("@DataUltCompra", SqlDbType.VarChar, 10).Value = PData;
                            }
                            if (cmdBase.Parameters.Contains("@Codigo"))
                            {
                                cmdBase.Parameters.Add("@ultprecoCompraCIva", SqlDbType.Money).Value = PrecoAplic;
                                cmdBase.CommandText = "Update Produtos set ultprecoCompra=@ultprecoCompra,ultprecoCusto=@ultprecoCusto, DataUltCompra=@DataUltCompra,ultprecoCompraCIva=@ultprecoCompraCIva   Where Codigo=@Codigo";
                                cmdBase.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
            conn.Close();
            conn.Dispose();
            return functionReturnValue;
            }
            finally
            {
                conn.Dispose();
            }
        }
    }

}
