/*
 * Records the extra taxes that apply to one product movement line, and inserts a movement line
 * through a stored procedure. The caller runs MeteNoMovPro first; it returns the record number of
 * the new MovProduto row. CalculaImpostosMovProduto then takes that number and reads the stored
 * line back to compute its taxes. Reads run on a command bound to connRead. Every write goes
 * through the caller's cmdBase, which each method clears and fills again with its own parameters
 * and command text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.ServiceModel.Description;
using System.Xml.Schema;


namespace AldeRel
{
    public partial class CWAlreRo
    {

        /// <summary>
        /// Finds the taxes that apply and writes one ImpostosMovProduto row per tax. It first reads
        /// the third party's tax list and rounding settings. It then keeps each ProdutosImpostos
        /// row of the product whose code occurs in that list, reads the movement line by
        /// NumRegMovPro, and computes each tax from that line. It returns without writing anything
        /// when the third party has no tax list, when no product tax matches, or when the movement
        /// line is not found. Errors from the database are not caught here and reach the caller.
        /// </summary>
        public void CalculaImpostosMovProduto(SqlConnection connRead, SqlCommand cmdBase, string CliFor, string Terceiro, string Produto, int NumRegMovPro, string Tipo, string Numero, string Ano, string Utilizador, DateTime DataSys)
        {

            // Reads use their own command on connRead. cmdBase keeps its own parameters for the
            // inserts at the end.
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = connRead;
            cmd.Parameters.Clear();
            cmd.Parameters.Add("@Codigo", SqlDbType.VarChar, 10).Value = Terceiro;
            // Only "C" reads the Clientes table. Any other value, including "F", reads Fornece.
            if (CliFor.Equals("C"))
            {
                cmd.CommandText = "Select Impostos, ArreIvaLin, DecIvaLin from Clientes Where Codigo=@Codigo";
            }
            else
            {
                cmd.CommandText = "Select Impostos, ArreIvaLin, DecIvaLin from Fornece Where Codigo=@Codigo";
            }

            String strImpostosTerceiro = "";
            // These stay 0 when the third party row is missing. In that case the method returns at
            // the empty tax list check below, before they are ever used.
            int iArreIvaLin = 0, iDecIvaLin = 0;

            try
            {
                // Each reader is closed before the next ExecuteReader on the same connection,
                // because ADO.NET allows only one open reader per connection unless MARS is
                // enabled.
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    strImpostosTerceiro = dr["Impostos"].ToString();
                    iArreIvaLin = MainMod.drint(dr["ArreIvaLin"]);
                    iDecIvaLin = MainMod.drint(dr["DecIvaLin"]);
                }

                dr.Close();
                dr.Dispose();
            }
            catch (Exception)
            {
                throw;
            }

            // A blank Impostos field means no extra tax applies to this third party, so no rows
            // are written.
            if (strImpostosTerceiro.Trim().Equals(""))
            {
                return;
            }




            // ProdutosImpostos
            cmd.Parameters.Clear();
            cmd.Parameters.Add("@Codigo", SqlDbType.VarChar, 15).Value = Produto;
            List<ProdutosImpostos> lst = new List<ProdutosImpostos>();
            // The SQL filter uses the sum of the four values. A row is skipped only when that sum
            // is zero or less, so a row with one negative value and a larger positive one still
            // passes.
            cmd.CommandText = "Select * from ProdutosImpostos Where Produto=@Codigo and (ValorUnitario+Factor1+Factor2+Factor3)>0 ";
            SqlDataReader dr1 = cmd.ExecuteReader();
            ProdutosImpostos objProdutosImpostos;
            while (dr1.Read())
            {
                // The match is a substring search in the third party's list, not an exact
                // comparison. A code "ECO" matches a list "ECO;IS", and it would also match any
                // longer code that contains "ECO". An empty code matches every list, because
                // IndexOf returns 0 for an empty string.
                if (strImpostosTerceiro.IndexOf(dr1["Codigo"].ToString()) >= 0)
                {
                    objProdutosImpostos = new ProdutosImpostos();
                    objProdutosImpostos.Codigo = dr1["Codigo"].ToString();
                    objProdutosImpostos.ValorUnitario = MainMod.drdecimal(dr1["ValorUnitario"]);
                    objProdutosImpostos.Factor1 = MainMod.drdecimal(dr1["Factor1"]);
                    objProdutosImpostos.Factor2 = MainMod.drdecimal(dr1["Factor2"]);
                    objProdutosImpostos.Factor3 = MainMod.drdecimal(dr1["Factor3"]);
                    objProdutosImpostos.Incid_Iliqido = MainMod.drint(dr1["Incid_Iliquido"]);
                    objProdutosImpostos.Incid_Desconto = MainMod.drint(dr1["Incid_Desconto"]);
                    objProdutosImpostos.ValorResulSujeitoIva = MainMod.drint(dr1["ValorResulSujeitoIVA"]);
                    objProdutosImpostos.CalculaPrecoZero = MainMod.drint(dr1["CalculaPrecoZero"]);
                    objProdutosImpostos.ConvertePV1 = MainMod.drdecimal(dr1["ConvertePV1"]);
                    objProdutosImpostos.ConvertePV2= MainMod.drdecimal(dr1["ConvertePV2"]);
                    objProdutosImpostos.ConvertePV3 = MainMod.drdecimal(dr1["ConvertePV3"]);
                    objProdutosImpostos.ConvertePV4 = MainMod.drdecimal(dr1["ConvertePV4"]);
                    lst.Add(objProdutosImpostos);
                }
            }
            dr1.Close();
            dr1.Dispose();

            // None of the product's taxes is in the third party's list, so there is nothing to
            // record.
            if (lst.Count <= 0)
            {
                return;
            }

            // De seguida fica a informação do MovPro
            decimal vValorIliq = 0, vTotalDesconto = 0, vQuantNormal = 0, vPreco = 0, vIvaTaxa = 0;
            string vIvaTabela = "";
            string vAplic = "";
            string vIdentifica = "";
            cmd.Parameters.Clear();
            cmd.Parameters.Add("@NumRegisto", SqlDbType.BigInt).Value = NumRegMovPro;
            // The line is read back by its record number. The NoLock hint reads without taking
            // shared locks, so rows not yet committed by other connections are also visible.
            cmd.CommandText = "Select tipo,Numero,Ano,Codigo,TotalDesconto,QuantNormal,Preco,ValorIliQ,Identifica,IvaTabela,IvaTaxa,Aplic,Terceiro, Identifica  from MovProduto With (NoLock) Where NumRegisto=@NumRegisto";
            SqlDataReader dr2 = cmd.ExecuteReader();
            // If no movement line has this number, the method stops and writes nothing.
            if (dr2.Read())
            {
                vValorIliq = MainMod.drdecimal(dr2["ValorIliq"]);
                vTotalDesconto = MainMod.drdecimal(dr2["TotalDesconto"]);
                vQuantNormal = MainMod.drdecimal(dr2["QuantNormal"]);
                vPreco = MainMod.drdecimal(dr2["Preco"]);
                vIvaTabela = dr2["IvaTabela"].ToString();
                vIvaTaxa = MainMod.drdecimal(dr2["IvaTaxa"]);
                vAplic = dr2["Aplic"].ToString();
                vIdentifica = dr2["Identifica"].ToString();
            }
            else
            {
                dr2.Close();
                dr2.Dispose();
                return;
            }

            dr2.Close();
            dr2.Dispose();

            decimal vIncidencia, vImposto, vValorIVA, vFactor1, vFactor2, vFactor3, vPrecoOrigem;
            
            StringBuilder sb;
            // Each tax is computed on its own from the same line values. Incidence, tax, IVA and
            // factors are reset to zero at the start of each pass.
            foreach (ProdutosImpostos rowImposto in lst)
            {
                vIncidencia = 0; vImposto = 0; vValorIVA = 0; vFactor1 = 0; vFactor2 = 0; vFactor3 = 0;
                vPrecoOrigem = vPreco;

                // A fixed amount per unit takes priority over every percentage or factor rule. For
                // example, ValorUnitario 0.50 with QuantNormal 10 gives a tax of 5.00. vFactor1 to
                // vFactor3 stay 0 here, so the inserted Factor columns are 0.
                if (rowImposto.ValorUnitario > 0)
                {
                    vImposto = vImposto + rowImposto.ValorUnitario *vQuantNormal;
                }
                else
                {
                    // In the percentage path the base starts as ValorIliq when Incid_Iliqido is 1,
                    // and TotalDesconto is subtracted when Incid_Desconto is 1. If only the
                    // discount flag is set, the base becomes minus TotalDesconto. Factor1 is a
                    // percentage of the base. Factor2 and Factor3 are then percentages of the
                    // previous result. For example, ValorIliq 200, TotalDesconto 20 and Factor1 10
                    // give a base of 180 and a tax of 18, and a Factor2 of 50 then brings it to 9.
                    if (rowImposto.Incid_Iliqido == 1 || rowImposto.Incid_Desconto == 1)
                    {
                        if (rowImposto.Incid_Iliqido == 1)
                        {
                            vIncidencia = vValorIliq;
                        }
                        if (rowImposto.Incid_Desconto == 1)
                        {
                            vIncidencia = vIncidencia - vTotalDesconto;
                        }
                        // If Factor1 is 0, vImposto stays 0, and Factor2 and Factor3 multiply
                        // zero. The stored Factor columns stay 0 in this path as well.
                        if (rowImposto.Factor1 > 0)
                        {
                            vImposto = vIncidencia * (rowImposto.Factor1 / 100);
                        }
                        if (rowImposto.Factor2 > 0)
                        {
                            vImposto = vImposto * (rowImposto.Factor2 / 100);
                        }
                        if (rowImposto.Factor3 > 0)
                        {
                            vImposto = vImposto * (rowImposto.Factor3 / 100);
                        }

                    }

                    // Calculo verba e taxa de reciclagem.
                    if (rowImposto.Incid_Iliqido == 0 && rowImposto.Incid_Desconto == 0)
                    {
                        vImposto = 0;
                        if (rowImposto.Factor1 > 0 || rowImposto.Factor2 > 0 || rowImposto.Factor3 > 0)
                        {
                            vFactor1 = rowImposto.Factor1;
                            vFactor2 = rowImposto.Factor2;
                            vFactor3 = rowImposto.Factor3;

                            if (vFactor1 == 0)
                            {
                                vFactor1 = 1;
                            }
                            if (vFactor2 == 0)
                            {
                                vFactor2 = 1;
                            }
                            if (vFactor3 == 0)
                            {
                                vFactor3 = 1;
                            }

                            vImposto = vQuantNormal * vFactor1;
                            vImposto = vImposto * vFactor2;
                            vImposto = vImposto * vFactor3;
                            
                        }
                    }
                }

                // IVA on the tax uses the line's own IVA rate and the unrounded tax. For example,
                // a tax of 18 at IvaTaxa 23 gives 4.14.
                if (rowImposto.ValorResulSujeitoIva == 1 && vImposto != 0)
                {
                    vValorIVA = vImposto * (vIvaTaxa / 100);
                }

                // A row is written when either the tax or the incidence is non-zero. A percentage
                // tax whose factors are all 0 but whose base is non-zero is still recorded, with
                // Imposto 0.
                if (vImposto != 0 || vIncidencia != 0)
                {
                    sb = new StringBuilder();
                    sb.Append("Insert Into ImpostosMovProduto (");
                    sb.AppendLine("Tipo, Numero, Ano, CliFor, Terceiro, Produto, Identifica, CodigoImposto, ValorUnitario, Factor1, Factor2, Factor3, ");
                    sb.AppendLine("Incidencia, Imposto, ValorIVA, TaxaIVA, TabIVA, Processa, Act_UPC, Utilizador, DataSys");
                    sb.AppendLine(") Values (");
                    sb.AppendLine("@Tipo, @Numero, @Ano, @CliFor, @Terceiro, @Produto, @Identifica, @CodigoImposto, @ValorUnitario, @Factor1, @Factor2, @Factor3, ");
                    sb.AppendLine("@Incidencia, @Imposto,  @ValorIVA, @TaxaIVA, @TabIVA, @Processa, @Act_UPC, @Utilizador, @DataSys");
                    sb.AppendLine(")");
                    // cmdBase is used as a text command here. The caller resets its CommandType to
                    // Text after MeteNoMovPro has set it to StoredProcedure.
                    cmdBase.Parameters.Clear();
                    cmdBase.CommandText = sb.ToString();
                    cmdBase.Parameters.Add("Tipo", SqlDbType.VarChar, 3).Value = Tipo;
                    cmdBase.Parameters.Add("Numero", SqlDbType.VarChar, 8).Value = Numero;
                    cmdBase.Parameters.Add("Ano", SqlDbType.VarChar, 4).Value = Ano;
                    cmdBase.Parameters.Add("CliFor", SqlDbType.VarChar, 3).Value = CliFor;
                    cmdBase.Parameters.Add("Terceiro", SqlDbType.VarChar, 10).Value = Terceiro;
                    cmdBase.Parameters.Add("Produto", SqlDbType.VarChar, 15).Value = Produto;
                    cmdBase.Parameters.Add("Identifica", SqlDbType.VarChar, 40).Value = vIdentifica;
                    cmdBase.Parameters.Add("CodigoImposto", SqlDbType.VarChar, 10).Value = rowImposto.Codigo;
                    cmdBase.Parameters.Add("ValorUnitario", SqlDbType.Money).Value = rowImposto.ValorUnitario;
                    cmdBase.Parameters.Add("Factor1", SqlDbType.Money).Value = vFactor1;
                    cmdBase.Parameters.Add("Factor2", SqlDbType.Money).Value = vFactor2;
                    cmdBase.Parameters.Add("Factor3", SqlDbType.Money).Value = vFactor3;
                    cmdBase.Parameters.Add("Incidencia", SqlDbType.Money).Value = vIncidencia;
                    // Only the tax and its IVA are rounded, using the third party's DecIvaLin
                    // decimals and ArreIvaLin mode. Incidencia is stored unrounded.
                    cmdBase.Parameters.Add("Imposto", SqlDbType.Money).Value = MainMod.ArredondaVal(vImposto, iDecIvaLin ,iArreIvaLin);
                    if(rowImposto.ValorResulSujeitoIva == 1) {
                        cmdBase.Parameters.Add("ValorIVA", SqlDbType.Money).Value = MainMod.ArredondaVal(vValorIVA, iDecIvaLin, iArreIvaLin);
                        cmdBase.Parameters.Add("TaxaIVA", SqlDbType.Money).Value = vIvaTaxa;
                        cmdBase.Parameters.Add("TabIVA", SqlDbType.VarChar, 2).Value = vIvaTabela;
                    } else {
                        // When the tax is not subject to IVA, the three IVA columns are written as
                        // zero and empty, whatever the line's rate is.
                        cmdBase.Parameters.Add("ValorIVA", SqlDbType.Money).Value = 0d;
                        cmdBase.Parameters.Add("TaxaIVA", SqlDbType.Money).Value = 0d;
                        cmdBase.Parameters.Add("TabIVA", SqlDbType.VarChar, 2).Value = "";
                    }
                    // Every row written here gets Processa "S" and Act_UPC "N".
                    cmdBase.Parameters.Add("Processa", SqlDbType.VarChar, 1).Value = "S";
                    cmdBase.Parameters.Add("Act_UPC", SqlDbType.VarChar, 1).Value = "N";
                    cmdBase.Parameters.Add("Utilizador", SqlDbType.VarChar, 2).Value = Utilizador;
                    cmdBase.Parameters.Add("DataSys", SqlDbType.DateTime).Value = DataSys;
                    cmdBase.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Inserts one MovProduto line by calling the stored procedure MeteNoMovPro with the values
        /// of typMovPro. It returns the procedure's integer return value, which LancLinhasMovPro
        /// uses as the NumRegisto of the new row. cmd is left with CommandType StoredProcedure, so
        /// a caller must set it back to Text before running SQL text on it.
        /// </summary>
        public int MeteNoMovPro(SqlCommand cmd, TMovPro typMovPro)
        {
            int iReturn = 0;

            cmd.Parameters.Clear();
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "MeteNoMovPro";

            SqlParameterCollection c = cmd.Parameters;

            // The return value parameter is declared before the call and read after
            // ExecuteNonQuery.
            c.Add("RETURN_VALUE", System.Data.SqlDbType.Int);
            c["RETURN_VALUE"].Direction = System.Data.ParameterDirection.ReturnValue;
            c.Add("@Codigo", System.Data.SqlDbType.VarChar, 15);
            c.Add("@Descricao", System.Data.SqlDbType.VarChar, 50);

            c.Add("@Tipo", System.Data.SqlDbType.VarChar, 3);
            c.Add("@Numero", System.Data.SqlDbType.VarChar, 8);
            c.Add("@Ano", System.Data.SqlDbType.VarChar, 4);
            c.Add("@Data", System.Data.SqlDbType.VarChar, 10);
            c.Add("@Preco", System.Data.SqlDbType.Money);
            c.Add("@QuantNormal", System.Data.SqlDbType.Money);
            // QuantConvert uses decimal(19,10) to keep ten fractional digits. The other quantities
            // and amounts use Money, which has four decimal places.
            c.Add("@QuantConvert", System.Data.SqlDbType.Decimal);
            c["@QuantConvert"].Precision = 19;
            c["@QuantConvert"].Scale = 10;
            c.Add("@Cubicagem1", System.Data.SqlDbType.Money);
            c.Add("@Cubicagem2", System.Data.SqlDbType.Money);
            c.Add("@Cubicagem3", System.Data.SqlDbType.Money);
            c.Add("@QuantCubicagem", System.Data.SqlDbType.Money);
            c.Add("@IvaTabela", System.Data.SqlDbType.VarChar, 2);
            c.Add("@IvaTaxa", System.Data.SqlDbType.Money);
            c.Add("@ValorIva", System.Data.SqlDbType.Money);
            c.Add("@DescontoPer1", System.Data.SqlDbType.Money);

            c.Add("@DescontoPer2", System.Data.SqlDbType.Money);
            c.Add("@DescontoPer3", System.Data.SqlDbType.Money);
            c.Add("@DescontoPerGeral", System.Data.SqlDbType.Money);
            c.Add("@ValDescontoGeral", System.Data.SqlDbType.Money);
            c.Add("@ValDesconto1", System.Data.SqlDbType.Money);

            c.Add("@ValDesconto2", System.Data.SqlDbType.Money);
            c.Add("@ValDesconto3", System.Data.SqlDbType.Money);
            c.Add("@TotalDesconto", System.Data.SqlDbType.Money);
            c.Add("@ValDespesa", System.Data.SqlDbType.Money);
            c.Add("@DespesaPer", System.Data.SqlDbType.Money);
            c.Add("@ValorIliq", System.Data.SqlDbType.Money);
            c.Add("@PVPAplicado", System.Data.SqlDbType.VarChar, 1);
            c.Add("@PrecoAplicado", System.Data.SqlDbType.Money);
            c.Add("@PMCusto", System.Data.SqlDbType.Money);
            c.Add("@UPCompra", System.Data.SqlDbType.Money);
            c.Add("@UPCusto", System.Data.SqlDbType.Money);
            c.Add("@Portes", System.Data.SqlDbType.Money);
            c.Add("@Terceiro", System.Data.SqlDbType.VarChar, 10);
            
            c.Add("@CliFor", System.Data.SqlDbType.VarChar, 1);
            
            c.Add("@Unidade", System.Data.SqlDbType.VarChar, 3);
            c.Add("@Vendedor", System.Data.SqlDbType.VarChar, 2);
            c.Add("@ComissaoPer", System.Data.SqlDbType.Money);
            c.Add("@Armazem", System.Data.SqlDbType.VarChar, 3);

            c.Add("@ArmazemDest", System.Data.SqlDbType.VarChar, 3);
            c.Add("@AfectaCli", System.Data.SqlDbType.VarChar, 2);

            c.Add("@AfectaFor", System.Data.SqlDbType.VarChar, 2);
            c.Add("@AfectaStk", System.Data.SqlDbType.VarChar, 2);
            c.Add("@Caixa", System.Data.SqlDbType.VarChar, 2);
            c.Add("@Aplic", System.Data.SqlDbType.VarChar, 2);
            c.Add("@TipoEncomenda", System.Data.SqlDbType.VarChar, 3);
            c.Add("@NumEncomenda", System.Data.SqlDbType.VarChar, 10);
            // RegiEncomenda is a whole number carried as decimal(18,0).
            c.Add("@RegiEncomenda", System.Data.SqlDbType.Decimal);
            c["@RegiEncomenda"].Precision = 18;
            c["@RegiEncomenda"].Scale = 0;
            c.Add("@TipoGuia", System.Data.SqlDbType.VarChar, 3);
            c.Add("@NumGuia", System.Data.SqlDbType.VarChar, 8);
            c.Add("@DataGuia", System.Data.SqlDbType.VarChar, 10);
            c.Add("@Estacao", System.Data.SqlDbType.VarChar, 1);
            c.Add("@Sexo", System.Data.SqlDbType.VarChar, 1);
            c.Add("@Referencia", System.Data.SqlDbType.VarChar, 20);
            c.Add("@Modelo", System.Data.SqlDbType.VarChar, 10);
            c.Add("@Cor", System.Data.SqlDbType.VarChar, 10);
            c.Add("@Tamanho", System.Data.SqlDbType.VarChar, 5);
            c.Add("@Comprimento", System.Data.SqlDbType.VarChar, 5);
            c.Add("@Fornece", System.Data.SqlDbType.VarChar, 10);
            c.Add("@ObsLinha", System.Data.SqlDbType.Text);
            c.Add("@Chave", System.Data.SqlDbType.VarChar, 62);
            c.Add("@ContaContab", System.Data.SqlDbType.VarChar, 20);
            c.Add("@Fechado", System.Data.SqlDbType.VarChar, 1);
            c.Add("@ProdDiversos", System.Data.SqlDbType.VarChar, 1);
            c.Add("@Localizacao", System.Data.SqlDbType.VarChar, 5);
            c.Add("@OutUniCod", System.Data.SqlDbType.VarChar, 3);
            c.Add("@OutUniQuant", System.Data.SqlDbType.Money);
            c.Add("@ImpTrans", System.Data.SqlDbType.VarChar, 1);
            c.Add("@Cambio", System.Data.SqlDbType.VarChar, 1);
            c.Add("@ValCambio", System.Data.SqlDbType.Money);
            c.Add("@Sinal", System.Data.SqlDbType.SmallInt);
            c.Add("@VendedorFixo", System.Data.SqlDbType.VarChar, 2);
            c.Add("@Utilizador", System.Data.SqlDbType.VarChar, 2);
            
            c.Add("@DataSys", System.Data.SqlDbType.DateTime);

            c.Add("@Lote", System.Data.SqlDbType.VarChar, 10);
            c.Add("@DataValidade", System.Data.SqlDbType.VarChar, 10);
            c.Add("@DataFabrico", System.Data.SqlDbType.VarChar, 10);

            c.Add("@Integrou", System.Data.SqlDbType.VarChar, 1);
            c.Add("@TaxaIRS", System.Data.SqlDbType.Money);
            c.Add("@IncidIRS", System.Data.SqlDbType.Money);
            c.Add("@ValorIRS", System.Data.SqlDbType.Money);
            c.Add("@NumControlo", System.Data.SqlDbType.VarChar, 8);
            c.Add("@Rotura", System.Data.SqlDbType.VarChar, 4);
            c.Add("@SelecFecha", System.Data.SqlDbType.SmallInt);
            c.Add("@Ordem_EDI", System.Data.SqlDbType.SmallInt);
            c.Add("@DataDevolucao", System.Data.SqlDbType.VarChar, 10);
            c.Add("@Identifica", System.Data.SqlDbType.VarChar, 50);


            c.Add("@Paletes", System.Data.SqlDbType.Money);
            c.Add("@Pecas", System.Data.SqlDbType.Money);
            c.Add("@Bonus", System.Data.SqlDbType.SmallInt);

            c.Add("@DocPublicidade", System.Data.SqlDbType.VarChar, 10);
            c.Add("@DocAssinatura", System.Data.SqlDbType.VarChar, 10);
            c.Add("@NumOrdemAssiPub", System.Data.SqlDbType.VarChar, 5);
            c.Add("@WUsados", System.Data.SqlDbType.VarChar, 1);

            c.Add("@CalculoFacturaDesconto", System.Data.SqlDbType.SmallInt);

            c.Add("@Promocao", System.Data.SqlDbType.VarChar, 2);
            
            c.Add("@ArmazemTemporario", System.Data.SqlDbType.VarChar, 3);
            
            c.Add("@ArmazemTemporario_QtyChecked", System.Data.SqlDbType.Money);

            c.Add("@Referencia_Troca", System.Data.SqlDbType.VarChar, 20);
            c.Add("@Armazem_PMCusto", System.Data.SqlDbType.Money);
            c.Add("@Armazem_UPCompra", System.Data.SqlDbType.Money);
            c.Add("@Armazem_UPCusto", System.Data.SqlDbType.Money);
            c.Add("@IvaCustos_Taxa", System.Data.SqlDbType.Money);
            c.Add("@IvaCustos_Valor", System.Data.SqlDbType.Money);
            c.Add("@MC_Arm_Perc", System.Data.SqlDbType.Money);
            c.Add("@MC_Arm_Valor", System.Data.SqlDbType.Money);
            c.Add("@MC_Farm_Perc", System.Data.SqlDbType.Money);
            c.Add("@MC_Farm_Valor", System.Data.SqlDbType.Money);
            c.Add("@MC_Farm_Fee", System.Data.SqlDbType.Money);
            c.Add("@MC_Farm_INF", System.Data.SqlDbType.Money);
            c.Add("@MC_Port1041", System.Data.SqlDbType.Money);
            c.Add("@MC_PrecoBase", System.Data.SqlDbType.Money);
            c.Add("@MC_ValorMargem", System.Data.SqlDbType.Money);
            c.Add("@MC_Escalao", System.Data.SqlDbType.VarChar, 1);
            c.Add("@MC_PVP", System.Data.SqlDbType.Money);
            c.Add("@MC_PVPMax", System.Data.SqlDbType.Money);
            c.Add("@MC_PVA", System.Data.SqlDbType.Money);
            c.Add("@MC_IvaTaxaCompra", System.Data.SqlDbType.Money);
            c.Add("@DataDisposicao", System.Data.SqlDbType.VarChar,10);
            c.Add("@ChaveDevolucao", System.Data.SqlDbType.VarChar, 15);


            // The values are copied field by field from typMovPro into the parameters declared
            // above, matched by name.
            c["@Codigo"].Value = typMovPro.Codigo;
            c["@Descricao"].Value = typMovPro.Descricao;
            c["@Tipo"].Value = typMovPro.Tipo.Trim();
            c["@Numero"].Value = typMovPro.Numero;
            c["@Ano"].Value = typMovPro.Ano;
            c["@Data"].Value = typMovPro.Data;
            c["@Preco"].Value = typMovPro.Preco;
            c["@QuantNormal"].Value = typMovPro.QuantNormal;
            c["@QuantConvert"].Value = typMovPro.QuantConvert;
            c["@Cubicagem1"].Value = typMovPro.Cubicagem1;
            c["@Cubicagem2"].Value = typMovPro.Cubicagem2;
            c["@Cubicagem3"].Value = typMovPro.Cubicagem3;
            c["@QuantCubicagem"].Value = typMovPro.QuantCubicagem;
            c["@IvaTabela"].Value = typMovPro.IvaTabela;
            c["@IvaTaxa"].Value = typMovPro.IvaTaxa;
            c["@ValorIva"].Value = typMovPro.ValorIva;
            c["@DescontoPer1"].Value = typMovPro.DescontoPer1;
            c["@DescontoPer2"].Value = typMovPro.DescontoPer2;
            c["@DescontoPer3"].Value = typMovPro.DescontoPer3;
            c["@DescontoPerGeral"].Value = typMovPro.DescontoPerGeral;
            c["@ValDescontoGeral"].Value = typMovPro.ValDescontoGeral; ;
            c["@ValDesconto1"].Value = typMovPro.ValDesconto1;
            c["@ValDesconto2"].Value = typMovPro.ValDesconto2;
            c["@ValDesconto3"].Value = typMovPro.ValDesconto3;
            c["@TotalDesconto"].Value = typMovPro.TotalDesconto;
            c["@ValDespesa"].Value = typMovPro.ValDespesa;
            c["@DespesaPer"].Value = typMovPro.DespesaPer;

            c["@ValorIliq"].Value = typMovPro.ValorIliq;
            c["@PVPAplicado"].Value = typMovPro.PVPAplicado;
            c["@PrecoAplicado"].Value = typMovPro.PrecoAplicado;
            c["@PMCusto"].Value = typMovPro.PMCusto;
            c["@UPCompra"].Value = typMovPro.UPCompra;
            c["@UPCusto"].Value = typMovPro.UPCusto;
            c["@Portes"].Value = typMovPro.Portes;
            c["@Terceiro"].Value = typMovPro.Terceiro;

            c["@CliFor"].Value = typMovPro.CliFor;
            c["@Unidade"].Value = typMovPro.Unidade;
            c["@Vendedor"].Value = typMovPro.Vendedor;
            // Some parameters do not take the typMovPro field and use fixed values instead.
            // ComissaoPer is 0, SelecFecha is 1 and CalculoFacturaDesconto is 0.
            // ArmazemTemporario, Referencia_Troca, DataDisposicao and ChaveDevolucao are empty,
            // and ArmazemTemporario_QtyChecked is 0.
            c["@ComissaoPer"].Value = 0;
            c["@Armazem"].Value = typMovPro.Armazem;

            c["@ArmazemDest"].Value = typMovPro.ArmazemDest;
            c["@AfectaCli"].Value = typMovPro.AfectaCli;

            c["@AfectaFor"].Value = typMovPro.AfectaFor;
            c["@AfectaStk"].Value = typMovPro.AfectaStk;
            c["@Caixa"].Value = typMovPro.Caixa;
            c["@Aplic"].Value = typMovPro.Aplic;
            c["@TipoEncomenda"].Value = typMovPro.TipoEncomenda;
            c["@NumEncomenda"].Value = typMovPro.NumEncomenda;
            c["@RegiEncomenda"].Value = typMovPro.RegiEncomenda;
            c["@RegiEncomenda"].Precision = 18;
            c["@TipoGuia"].Value = typMovPro.TipoGuia;
            c["@NumGuia"].Value = typMovPro.NumGuia;
            c["@DataGuia"].Value = typMovPro.DataGuia;
            c["@Estacao"].Value = typMovPro.Estacao;
            c["@Sexo"].Value = typMovPro.Sexo;
            c["@Referencia"].Value = typMovPro.Referencia;
            c["@Modelo"].Value = typMovPro.Modelo;
            c["@Cor"].Value = typMovPro.Cor;
            c["@Tamanho"].Value = typMovPro.Tamanho;

            c["@Comprimento"].Value = typMovPro.Comprimento;
            c["@Fornece"].Value = typMovPro.Fornece;
            c["@ObsLinha"].Value = typMovPro.ObsLinha;
            c["@Chave"].Value = typMovPro.Chave;
            c["@ContaContab"].Value = typMovPro.ContaContab;
            c["@Fechado"].Value = typMovPro.Fechado;
            c["@ProdDiversos"].Value = typMovPro.ProdDiversos;
            c["@Localizacao"].Value = typMovPro.Localizacao;
            c["@OutUniCod"].Value = typMovPro.OutUniCod;
            c["@OutUniQuant"].Value = typMovPro.OutUniQuant;
            c["@ImpTrans"].Value = typMovPro.ImpTrans;

            c["@Cambio"].Value = typMovPro.Cambio;
            c["@ValCambio"].Value = typMovPro.ValCambio;
            c["@Sinal"].Value = typMovPro.Sinal;
            c["@VendedorFixo"].Value = typMovPro.VendedorFixo;
            c["@Utilizador"].Value = typMovPro.Utilizador;
            c["@DataSys"].Value = typMovPro.DataSys;
            c["@Lote"].Value = typMovPro.Lote;
            c["@DataValidade"].Value = typMovPro.DataValidade;
            c["@DataFabrico"].Value = typMovPro.DataFabrico;

            c["@Integrou"].Value = typMovPro.Integrou;
            c["@TaxaIRS"].Value = typMovPro.TaxaIRS;
            c["@IncidIRS"].Value = typMovPro.IncidIRS;
            c["@ValorIRS"].Value = typMovPro.ValorIRS;
            c["@Rotura"].Value = typMovPro.Rotura;
            c["@NumControlo"].Value = typMovPro.NumControlo;
            c["@SelecFecha"].Value = 1;
            c["@Ordem_EDI"].Value = typMovPro.Ordem_EDI;
            c["@DataDevolucao"].Value = typMovPro.DataDevolucao;
            c["@Identifica"].Value = typMovPro.Identifica;
            c["@Paletes"].Value = typMovPro.Paletes;
            c["@Pecas"].Value = typMovPro.Pecas;
            c["@Bonus"].Value = typMovPro.Bonus;
            c["@Promocao"].Value = typMovPro.strPromocao;

            c["@DocPublicidade"].Value = typMovPro.strDocPublicidade;
            c["@DocAssinatura"].Value = typMovPro.strDocAssinatura;
            c["@NumOrdemAssiPub"].Value = typMovPro.strNumOrdemAssiPub;
            c["@WUsados"].Value = typMovPro.WUsados;
            c["@CalculoFacturaDesconto"].Value = 0;

            c["@ArmazemTemporario"].Value = "";
            c["@ArmazemTemporario_QtyChecked"].Value = 0;

            c["@Referencia_Troca"].Value = "";
            c["@Armazem_PMCusto"].Value = typMovPro.Armazem_PMCusto;
            c["@Armazem_UPCompra"].Value = typMovPro.Armazem_UPCompra;
            c["@Armazem_UPCusto"].Value = typMovPro.Armazem_UPCusto;
            c["@IvaCustos_Taxa"].Value = typMovPro.curIvaCustos_Taxa;
            c["@IvaCustos_Valor"].Value = typMovPro.curIvaCustos_Valor;
            c["@IvaCustos_Valor"].Value = typMovPro.curIvaCustos_Valor;
            c["@MC_Arm_Perc"].Value = typMovPro.MC_Arm_Perc;
            c["@MC_Arm_Valor"].Value = typMovPro.MC_Arm_Valor;
            c["@MC_Farm_Perc"].Value = typMovPro.MC_Farm_Perc;
            c["@MC_Farm_Valor"].Value = typMovPro.MC_Farm_Valor;
            c["@MC_Farm_Fee"].Value = typMovPro.MC_Farm_Fee;
            c["@MC_Farm_INF"].Value = typMovPro.MC_Farm_INF;
            c["@MC_Port1041"].Value = typMovPro.MC_Port1041;
            c["@MC_PrecoBase"].Value = typMovPro.MC_PrecoBase;
            c["@MC_ValorMargem"].Value = typMovPro.MC_ValorMargem;
            c["@MC_Escalao"].Value = typMovPro.MC_Escalao;
            c["@MC_PVP"].Value = typMovPro.MC_PVP;
            c["@MC_PVPMax"].Value = typMovPro.MC_PVPMax;
            c["@MC_PVA"].Value = typMovPro.MC_PVA;
            c["@MC_IvaTaxaCompra"].Value = typMovPro.MC_IvaTaxaCompra;
            c["@DataDisposicao"].Value = "";
            c["@ChaveDevolucao"].Value = "";


            // Database errors are rethrown unchanged, so on failure no record number is returned
            // and the caller sees the exception.
            try
            {
                cmd.ExecuteNonQuery();
              iReturn = MainMod.drint(c["RETURN_VALUE"].Value);

              

            }
            catch (SqlException)
            {
                throw;
            }



            return iReturn;
        }
        
    }
    
}
