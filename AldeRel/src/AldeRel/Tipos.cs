/*
 * Plain data carriers. TMovPro, TAjudaMovPro and ProdutosImpostos are mutable field bags whose
 * members start as "" or 0, so a partly filled object never holds a null string. ListaEmpresas is
 * a data contract whose three properties are serialised when it is returned over SOAP.
 */
using System.Runtime.Serialization;

namespace AldeRel
{
    // One MovProduto line as handed to the MeteNoMovPro stored procedure (CWAlreRo.MeteNoMovPro):
    // each member carries the procedure parameter of the same name without '@'.
    public class TMovPro
    {
        public string Codigo = "";
        public string Descricao = "";
        public string Tipo = "";
        public string Numero = "";
        public string Ano = "";
        /// <summary>
        /// Data and the other date members (DataGuia, DataSys, DataValidade, DataFabrico,
        /// DataDevolucao) are strings, so this class does no date parsing or format check.
        /// </summary>
        public string Data = "";
        /// <summary>
        /// Prices, quantities and amounts are decimal, so their base-10 digits stay exact until
        /// some code rounds them.
        /// </summary>
        public decimal Preco = 0;
        public decimal QuantNormal = 0;
        public decimal QuantConvert = 0;
        public decimal Cubicagem1 = 0;
        public decimal Cubicagem2 = 0;
        public decimal Cubicagem3 = 0;
        public decimal QuantCubicagem = 0;
        public string IvaTabela = "";
        public decimal IvaTaxa = 0;
        public decimal ValorIva = 0;
        public decimal DescontoPer1 = 0;
        public decimal DescontoPer2 = 0;
        public decimal DescontoPer3 = 0;
        public decimal DescontoPerGeral = 0;
        public decimal ValDescontoGeral = 0;
        public decimal ValDesconto1 = 0;
        public decimal ValDesconto2 = 0;
        public decimal ValDesconto3 = 0;
        public decimal TotalDesconto = 0;
        public decimal ValDespesa = 0;
        public decimal DespesaPer = 0;
        public decimal ValorIliq = 0;
        public string PVPAplicado = "";
        public decimal PrecoAplicado = 0;
        public decimal PMCusto = 0;
        public decimal UPCompra = 0;
        public decimal UPCusto = 0;
        public decimal Portes = 0;
        public string Terceiro = "";
        public string CliFor = "";
        public string Unidade = "";
        public string Vendedor = "";
        public string Armazem = "";
        public string ArmazemDest = "";
        public string AfectaCli = "";
        public string AfectaFor = "";
        public string AfectaStk = "";
        public string Caixa = "";
        public string Aplic = "";
        public string TipoEncomenda = "";
        public string NumEncomenda = "";
        /// <summary>
        /// RegiEncomenda, Sinal, Ordem_EDI and Bonus are the only int members. Every other member
        /// is a string or a decimal.
        /// </summary>
        public int RegiEncomenda = 0;
        public string TipoGuia = "";
        public string NumGuia = "";
        public string DataGuia = "";
        public string Estacao = "";
        public string Sexo = "";
        public string Referencia = "";
        public string Modelo = "";
        public string Cor = "";
        public string Tamanho = "";
        public string Comprimento = "";
        public string Fornece = "";
        public string ObsLinha = "";
        public string Chave = "";
        public string ContaContab = "";
        public string Fechado = "";
        public string ProdDiversos = "";
        public string Localizacao = "";
        public string OutUniCod = "";
        public decimal OutUniQuant = 0;
        public string ImpTrans = "";
        public string Cambio = "";
        public decimal ValCambio = 0;
        public int Sinal = 0;
        public string VendedorFixo = "";
        public string Utilizador = "";
        public string DataSys = "";
        public string Lote = "";
        public string DataValidade = "";
        public string DataFabrico = "";
        public string Integrou = "";
        public decimal TaxaIRS = 0;
        public decimal IncidIRS = 0;
        public decimal ValorIRS = 0;
        public string Rotura = "";
        public string NumControlo = "";
        public int Ordem_EDI = 0;
        public string DataDevolucao = "";
        public string Identifica = "";
        public decimal Paletes = 0;
        public decimal Pecas = 0;
        /// <summary>
        /// Bonus is an int here, while TAjudaMovPro carries it as the bool blnBonus.
        /// </summary>
        public int Bonus = 0;
        public string strPromocao = "";
        public string strDocPublicidade = "";
        public string strDocAssinatura = "";
        public string strNumOrdemAssiPub = "";
        public string WUsados = "";
        /// <summary>
        /// The Armazem_ members give a second set of the three cost values PMCusto, UPCompra and
        /// UPCusto.
        /// </summary>
        public decimal Armazem_PMCusto = 0;
        public decimal Armazem_UPCompra = 0;
        public decimal Armazem_UPCusto = 0;
        public decimal curIvaCustos_Taxa = 0;
        public decimal curIvaCustos_Valor = 0;
        /// <summary>
        /// The MC_ group mirrors the curMC_ and strMC_ members of TAjudaMovPro one for one.
        /// MC_PVPMax, MC_PVA and MC_IvaTaxaCompra have no counterpart there.
        /// </summary>
        public decimal MC_Arm_Perc = 0;
        public decimal MC_Arm_Valor = 0;
        public decimal MC_Farm_Perc = 0;
        public decimal MC_Farm_Valor = 0;
        public decimal MC_Farm_Fee = 0;
        public decimal MC_Farm_INF = 0;
        public decimal MC_Port1041 = 0;
        public decimal MC_PrecoBase = 0;
        public decimal MC_ValorMargem = 0;
        public string MC_Escalao = "";
        public decimal MC_PVP = 0;
        public decimal MC_PVPMax = 0;
        public decimal MC_PVA = 0;
        public decimal MC_IvaTaxaCompra = 0;
    }

    // Extra values of one line passed (ref) to CWAlreRo.LancLinhasMovPro.
    public class TAjudaMovPro
    {
        /// <summary>
        /// Each member's prefix matches its type: lng and int for int, cur for decimal, str for
        /// string, bln for bool. Identifica has no prefix.
        /// </summary>
        public int lngRetornaNumRegistoMovProduto = 0;
        public decimal curValorIliq = 0;
        public decimal curValorDescontoUnitario = 0;
        public decimal curTaxaIRS = 0;
        public decimal curIncidIRS = 0;
        public decimal curValorIRS = 0;
        public decimal curPaletes = 0;
        public decimal curPecas = 0;
        public decimal curMC_Arm_Perc = 0;
        public decimal curMC_Arm_Valor = 0;
        public decimal curMC_Farm_Perc = 0;
        public decimal curMC_Farm_Valor = 0;
        public decimal curMC_Farm_Fee = 0;
        public decimal curMC_Farm_INF = 0;
        public decimal curMC_Port1041 = 0;
        public decimal curMC_PrecoBase = 0;
        public decimal curMC_ValorMargem = 0;
        public decimal curMC_PVP = 0;
        /// <summary>
        /// Lot and date-like values such as strPDataFabrico and strPDataValidade are held as
        /// strings here too.
        /// </summary>
        public string strLote = "";
        public string strPDataFabrico = "";
        public string strPDataValidade = "";
        public string strUtilizador = "";
        public string strContaContab = "";
        public string strRotura = "";
        public string strNumControlo = "";
        public string strPromocao = "";
        public string strMC_Escalao = "";
        public string Identifica = "";
        public int intOrdem_EDI = 0;
        public bool blnBonus = false;
    }

    // One ProdutosImpostos row (CWAlreRo.CalculaImpostosMovProduto).
    public class ProdutosImpostos
    {
        public string Codigo = "";
        public decimal ValorUnitario = 0;
        /// <summary>
        /// Three factors and four ConvertePV values sit side by side, and this class does no
        /// calculation with them.
        /// </summary>
        public decimal Factor1 = 0;
        public decimal Factor2 = 0;
        public decimal Factor3 = 0;
        /// <summary>
        /// Incid_Iliqido, Incid_Desconto, ValorResulSujeitoIva and CalculaPrecoZero are ints,
        /// unlike the decimal amounts around them.
        /// </summary>
        public int Incid_Iliqido = 0;
        public int Incid_Desconto = 0;
        public int ValorResulSujeitoIva = 0;
        public int CalculaPrecoZero = 0;
        public decimal ConvertePV1 = 0;
        public decimal ConvertePV2 = 0;
        public decimal ConvertePV3 = 0;
        public decimal ConvertePV4 = 0;
    }

    // One company returned by EmpresasWAlreRoToVerba.
    [DataContract]
    public class ListaEmpresas
    {
        /// <summary>
        /// Only members marked DataMember are serialised. All three properties are marked, so a
        /// client receives Id, NomeEmpresa and Contribuinte.
        /// </summary>
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string NomeEmpresa { get; set; }
        [DataMember]
        public string Contribuinte { get; set; }

        /// <summary>
        /// Leaves all three properties null.
        /// </summary>
        public ListaEmpresas()
        {
        }

        /// <summary>
        /// Sets all three properties in one call, in the order Id, NomeEmpresa, Contribuinte.
        /// </summary>
        public ListaEmpresas(string id, string nomeEmpresa, string contribuinte)
        {
            Id = id;
            NomeEmpresa = nomeEmpresa;
            Contribuinte = contribuinte;
        }
    }
}
