-- SQL Server schema for the AldeRel service (AldeRel): every table its code reads or
-- writes, with only the columns the code uses, plus the two stored procedures it calls
-- (MeteNoMovPro, MeteNoLogGeral). No data. Batches are separated by GO lines.
-- Stand-in SQL Server: SqlServer.exe --load <db>=AldeRel/sql/schema.sql

-- ERP settings
CREATE TABLE ParamGeral (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    ZerarProduto smallint NULL,
    CasaDec smallint NULL,
    CasaDecPreco smallint NULL,
    CasaDecQuant smallint NULL,
    NomeEmpresa varchar(50) NULL,
    ContribuinteEmpresa varchar(15) NULL,
    NomeEstacao varchar(30) NULL,
    NomeSexo varchar(30) NULL,
    NomeReferencia varchar(30) NULL,
    NomeModelo varchar(30) NULL,
    NomeCor varchar(30) NULL,
    NomeTamanho varchar(30) NULL,
    NomeComprimento varchar(30) NULL,
    ProdDiversos varchar(15) NULL,
    ProdDiversos2 varchar(15) NULL,
    ControlaQuant smallint NULL,
    ControlaQuant_Diversos smallint NULL,
    ControlaQuant_Servicos smallint NULL,
    ControlaQuant_Portes smallint NULL,
    TabDescontosMandaDataVazia varchar(1) NULL,
    AnoCalculo varchar(4) NULL,
    CodigoBarras smallint NULL,
    PrecoTranfAcertos varchar(20) NULL,
    PMCArmazem smallint NULL,
    CambioDef varchar(1) NULL,
    ActualizaUPC smallint NULL,
    MargemControlo_Activa smallint NULL,
    MargemControlo_Margem money NULL,
    Ano varchar(4) NULL,
    Mes varchar(2) NULL,
    ControlaAno smallint NULL,
    ControlaMes smallint NULL
)
GO
CREATE TABLE ConfigObras (
    Produto1 varchar(15) NULL,
    Produto2 varchar(15) NULL,
    MaquinaObrigatorio smallint NULL,
    SeccaoObrigatoria smallint NULL,
    ControlaDevol smallint NULL,
    TipoControlo smallint NULL,
    ControlaValExecucao smallint NULL,
    PrecoProvisao smallint NULL,
    PrecoDescontoOrcamento smallint NULL,
    PapelAutos varchar(10) NULL,
    TipoResult varchar(3) NULL
)
GO
CREATE TABLE UtilConfGeral (
    Utilizador varchar(2) NULL,
    Armazem varchar(3) NULL,
    ArmazemVendedor varchar(3) NULL,
    VendedorUtil varchar(2) NULL,
    AltArmazem smallint NULL,
    Precario varchar(1) NULL,
    PVP varchar(1) NULL,
    Descontos varchar(1) NULL,
    Desconto1 varchar(1) NULL,
    Desconto2 varchar(1) NULL,
    Desconto3 varchar(1) NULL,
    NaoPermiteLanLoteExpirado smallint NULL,
    VendDef varchar(1) NULL,
    QuantDef money NULL,
    ParaQuant smallint NULL,
    ParaPreco smallint NULL,
    ParaDesc1 smallint NULL,
    ParaDesc2 smallint NULL,
    ParaDesc3 smallint NULL,
    ParaObsLin smallint NULL,
    LimitaDescontos smallint NULL,
    LimitDesc1 money NULL,
    LimitDesc2 money NULL,
    LimitDesc3 money NULL
)
GO
CREATE TABLE Utilizador (
    Codigo varchar(2) NULL,
    Login varchar(20) NULL,
    Password varchar(50) NULL
)
GO
CREATE TABLE UtilConfig_Div (
    Utilizador varchar(2) NULL,
    NomeForm varchar(50) NULL,
    Chave varchar(50) NULL,
    Conteudo varchar(255) NULL,
    TipoConteudo varchar(10) NULL
)
GO
CREATE TABLE Actualiza (
    Versao varchar(50) NULL
)
GO
CREATE TABLE TabJobs (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Vendedor varchar(2) NULL,
    Passo smallint NULL,
    Descricao varchar(100) NULL,
    Comando text NULL
)
GO
CREATE TABLE elsifcomnet_config (
    Servidor varchar(50) NULL,
    Login varchar(50) NULL,
    Password varchar(100) NULL
)
GO

-- ERP products and stock
CREATE TABLE Produtos (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Codigo varchar(15) NULL,
    Descricao varchar(50) NULL,
    Situacao varchar(2) NULL,
    Grupo varchar(10) NULL,
    Familia varchar(10) NULL,
    SubFamilia varchar(10) NULL,
    UnidadeCompra varchar(3) NULL,
    UnidadeVenda varchar(3) NULL,
    PrecoVenda1 money NULL,
    PrecoVenda2 money NULL,
    PrecoVenda3 money NULL,
    PrecoVenda4 money NULL,
    PrecoVenda5 money NULL,
    PrecoVenda6 money NULL,
    PrecoVenda7 money NULL,
    DescontoVenda1 money NULL,
    DescontoVenda2 money NULL,
    DescontoVenda3 money NULL,
    IvaTabVenda varchar(2) NULL,
    IvaTaxaVenda money NULL,
    IvaTabCompra varchar(2) NULL,
    IvaTaxaCompra money NULL,
    Lote smallint NULL,
    Referencia varchar(1) NULL,
    CodigoProForneceExterno varchar(20) NULL,
    CodigoProForneceLocal varchar(20) NULL,
    ForneceExterno varchar(10) NULL,
    Medic smallint NULL,
    FormulaLote smallint NULL,
    ControlaDataValidade_Fabrico smallint NULL,
    OutUnidades smallint NULL,
    CtrlExistencia smallint NULL,
    Servico smallint NULL,
    Portes smallint NULL,
    TaxaIRS money NULL,
    VendedorHabitual varchar(2) NULL,
    QtyConverteEtiquetas money NULL,
    ValorImposto money NULL,
    PrecoMedioCusto money NULL,
    UltPrecoCompra money NULL,
    UltPrecoCompraCIva money NULL,
    UltPrecoCusto money NULL,
    DataUltCompra varchar(10) NULL,
    DiasDevolucao smallint NULL,
    PrecoVendaArm money NULL,
    PrecoVendaArmPVPMax money NULL,
    Foto image NULL,
    Observa text NULL
)
GO
CREATE TABLE ProdutosImpostos (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Produto varchar(15) NULL,
    Codigo varchar(10) NULL,
    ValorUnitario money NULL,
    Factor1 money NULL,
    Factor2 money NULL,
    Factor3 money NULL,
    Incid_Iliquido smallint NULL,
    Incid_Desconto smallint NULL,
    ValorResulSujeitoIVA smallint NULL,
    CalculaPrecoZero smallint NULL,
    ConvertePV1 money NULL,
    ConvertePV2 money NULL,
    ConvertePV3 money NULL,
    ConvertePV4 money NULL,
    ConvertePV5 money NULL,
    ConvertePV6 money NULL,
    ConvertePV7 money NULL,
    MotivoIseIva varchar(10) NULL,
    Utilizador varchar(2) NULL,
    DataSys datetime NULL
)
GO
CREATE TABLE Composicao (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Produto varchar(15) NULL,
    ProdutoComp varchar(15) NULL,
    Armazem varchar(3) NULL,
    Quantidade money NULL,
    Preco varchar(1) NULL,
    PrecoValor money NULL,
    ValorFinal money NULL,
    Controla varchar(1) NULL,
    Observa text NULL,
    PrecoVigora smallint NULL,
    InibirMensagemAviso smallint NULL,
    PrecoVigora_Comp smallint NULL,
    ArmazensConsiderar varchar(100) NULL,
    DataInicial varchar(10) NULL,
    DataFinal varchar(10) NULL,
    QtyCtrl money NULL
)
GO
CREATE TABLE ProdutosCodigosBarras (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    ProdutoBase varchar(15) NULL,
    CodigoBarras varchar(20) NULL,
    Observacao varchar(50) NULL,
    PrecoDigitado money NULL,
    ActivaPreco smallint NULL
)
GO
CREATE TABLE OutUnidades (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Codigo varchar(3) NULL,
    Descricao varchar(50) NULL
)
GO
CREATE TABLE TabLotes (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Codigo varchar(10) NULL,
    Descricao varchar(50) NULL,
    Produto varchar(15) NULL,
    DataValidade varchar(10) NULL,
    DataFabrico varchar(10) NULL,
    Observa text NULL
)
GO
CREATE TABLE TabIva (
    Codigo varchar(2) NULL,
    Taxa money NULL,
    Incluido smallint NULL,
    TaxaCustos money NULL
)
GO
CREATE TABLE TabUnidades (
    Codigo varchar(3) NULL,
    Descricao varchar(50) NULL,
    SoMovimentaUnidade smallint NULL
)
GO
CREATE TABLE Armazens (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Codigo varchar(3) NULL,
    Descricao varchar(50) NULL,
    IgnoraCtrlExistencia smallint NULL,
    Linha1 varchar(50) NULL,
    Linha2 varchar(50) NULL,
    Linha3 varchar(50) NULL,
    Linha4 varchar(50) NULL,
    Linha5 varchar(50) NULL,
    Linha6 varchar(50) NULL,
    Linha7 varchar(50) NULL
)
GO
CREATE TABLE Localizacao (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Codigo varchar(5) NULL,
    Descricao varchar(50) NULL
)
GO
CREATE TABLE TabEstacao (
    Codigo varchar(1) NULL,
    Descricao varchar(50) NULL
)
GO
CREATE TABLE TabSexo (
    Codigo varchar(1) NULL,
    Descricao varchar(50) NULL
)
GO
CREATE TABLE Referencias (
    Codigo varchar(20) NULL,
    Descricao varchar(50) NULL
)
GO
CREATE TABLE Modelos (
    Codigo varchar(10) NULL,
    Descricao varchar(50) NULL
)
GO
CREATE TABLE Cores (
    Codigo varchar(10) NULL,
    Descricao varchar(50) NULL
)
GO
CREATE TABLE Tamanhos (
    Codigo varchar(5) NULL,
    Descricao varchar(50) NULL
)
GO
CREATE TABLE Comprimentos (
    Codigo varchar(5) NULL,
    Descricao varchar(50) NULL
)
GO
CREATE TABLE TabGrupoPro (
    Codigo varchar(10) NULL,
    Descricao varchar(50) NULL
)
GO
CREATE TABLE TabFamPro (
    Codigo varchar(10) NULL,
    Descricao varchar(50) NULL
)
GO
CREATE TABLE TabSubFamPro (
    Codigo varchar(10) NULL,
    Descricao varchar(50) NULL
)
GO

-- ERP customers, suppliers and prices
CREATE TABLE Clientes (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Codigo varchar(10) NULL,
    Descricao varchar(50) NULL,
    Deferencia varchar(20) NULL,
    Morada varchar(50) NULL,
    Local varchar(50) NULL,
    CodPost varchar(10) NULL,
    Contribuinte varchar(15) NULL,
    Situacao varchar(2) NULL,
    Grupo varchar(10) NULL,
    Familia varchar(10) NULL,
    SubFamilia varchar(10) NULL,
    Telefone varchar(20) NULL,
    Telemovel varchar(20) NULL,
    Fax varchar(20) NULL,
    Email varchar(50) NULL,
    PrecoStock varchar(1) NULL,
    LimiteCredito money NULL,
    Desconto1 money NULL,
    Desconto2 money NULL,
    Desconto3 money NULL,
    Vendedor varchar(2) NULL,
    ClienteIRS smallint NULL,
    Diversos smallint NULL,
    TipoCli varchar(1) NULL,
    NumSercla varchar(20) NULL,
    CondPag smallint NULL,
    Impostos varchar(100) NULL,
    FormulaIVA smallint NULL,
    DecValor smallint NULL,
    DecDesc smallint NULL,
    DecIva smallint NULL,
    DecMerLin smallint NULL,
    DecDescLin smallint NULL,
    DecIvaLin smallint NULL,
    DecMerGeral smallint NULL,
    DecDescGeral smallint NULL,
    DecIvaGeral smallint NULL,
    DecTotalGeral smallint NULL,
    ArreValor smallint NULL,
    ArreDesc smallint NULL,
    ArreIva smallint NULL,
    ArreMerLin smallint NULL,
    ArreDescLin smallint NULL,
    ArreIvaLin smallint NULL,
    ArreMerGeral smallint NULL,
    ArreDescGeral smallint NULL,
    ArreIvaGeral smallint NULL,
    ArreTotalGeral smallint NULL,
    TaxaAgravamento money NULL,
    DescontoTabelado varchar(10) NULL,
    DocVencDiasControlo smallint NULL,
    DocVencBloqueiaFacturas smallint NULL
)
GO
CREATE TABLE Fornece (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Codigo varchar(10) NULL,
    Descricao varchar(50) NULL,
    Contribuinte varchar(15) NULL,
    Grupo varchar(10) NULL,
    Familia varchar(10) NULL,
    SubFamilia varchar(10) NULL,
    Impostos varchar(100) NULL,
    FormulaIVA smallint NULL,
    DecValor smallint NULL,
    DecDesc smallint NULL,
    DecIva smallint NULL,
    DecMerLin smallint NULL,
    DecDescLin smallint NULL,
    DecIvaLin smallint NULL,
    DecMerGeral smallint NULL,
    DecDescGeral smallint NULL,
    DecIvaGeral smallint NULL,
    DecTotalGeral smallint NULL,
    ArreValor smallint NULL,
    ArreDesc smallint NULL,
    ArreIva smallint NULL,
    ArreMerLin smallint NULL,
    ArreDescLin smallint NULL,
    ArreIvaLin smallint NULL,
    ArreMerGeral smallint NULL,
    ArreDescGeral smallint NULL,
    ArreIvaGeral smallint NULL,
    ArreTotalGeral smallint NULL
)
GO
CREATE TABLE TabSituacao (
    Codigo varchar(2) NULL,
    Movimenta smallint NULL,
    NotaBloqueio varchar(100) NULL
)
GO
CREATE TABLE TabGrupoCli (
    Codigo varchar(10) NULL,
    Descricao varchar(50) NULL
)
GO
CREATE TABLE TabFamCli (
    Codigo varchar(10) NULL,
    Descricao varchar(50) NULL
)
GO
CREATE TABLE TabSubFamCli (
    Codigo varchar(10) NULL,
    Descricao varchar(50) NULL
)
GO
CREATE TABLE TabGrupoFor (
    Codigo varchar(10) NULL,
    Descricao varchar(50) NULL
)
GO
CREATE TABLE TabFamFor (
    Codigo varchar(10) NULL,
    Descricao varchar(50) NULL
)
GO
CREATE TABLE TabSubFamFor (
    Codigo varchar(10) NULL,
    Descricao varchar(50) NULL
)
GO
CREATE TABLE TabPostal (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Codigo varchar(10) NULL,
    Descricao varchar(50) NULL,
    Distrito varchar(50) NULL
)
GO
CREATE TABLE TabVendedor (
    Codigo varchar(2) NULL,
    Descricao varchar(50) NULL
)
GO
CREATE TABLE TabDescontos (
    Cliente varchar(10) NULL,
    Produto varchar(15) NULL,
    Armazem varchar(100) NULL,
    DataInicial varchar(10) NULL,
    DataFinal varchar(10) NULL,
    PrecoDesc varchar(1) NULL,
    PrecoDigit money NULL,
    Desc1Digit money NULL,
    Desc2Digit money NULL,
    Desc3Digit money NULL,
    DescCli varchar(1) NULL,
    DescPro varchar(1) NULL,
    PrecoPro varchar(1) NULL,
    DescontoValor smallint NULL,
    HoraIni varchar(5) NULL,
    HoraFim varchar(5) NULL
)
GO
CREATE TABLE TabDescontosTabelados (
    Codigo varchar(10) NULL,
    Desconto1 money NULL,
    Desconto2 money NULL,
    Desconto3 money NULL
)
GO
CREATE TABLE ClientesTabIVA (
    Cliente varchar(10) NULL,
    TabIva varchar(2) NULL,
    TabIvaEquivalente varchar(2) NULL
)
GO
CREATE TABLE TabBonus (
    Codigo varchar(15) NULL,
    Cliente varchar(10) NULL,
    Produto varchar(15) NULL,
    Armazem varchar(3) NULL,
    DataInicial varchar(10) NULL,
    DataFinal varchar(10) NULL,
    FormulaAcumulativa varchar(1) NULL,
    FormulaPatamar varchar(1) NULL
)
GO
CREATE TABLE TabBonusPatamares (
    Codigo varchar(15) NULL,
    LimiteMinimo money NULL,
    LimiteMaximo money NULL,
    BonusQuantidade money NULL
)
GO

-- ERP movements (MovProduto rows are inserted by MeteNoMovPro below)
CREATE TABLE MovProduto (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Codigo varchar(15) NULL,
    Descricao varchar(50) NULL,
    Tipo varchar(3) NULL,
    Numero varchar(8) NULL,
    Ano varchar(4) NULL,
    Data varchar(10) NULL,
    Preco money NULL,
    QuantNormal money NULL,
    QuantConvert decimal(19,10) NULL,
    Cubicagem1 money NULL,
    Cubicagem2 money NULL,
    Cubicagem3 money NULL,
    QuantCubicagem money NULL,
    IvaTabela varchar(2) NULL,
    IvaTaxa money NULL,
    ValorIva money NULL,
    DescontoPer1 money NULL,
    DescontoPer2 money NULL,
    DescontoPer3 money NULL,
    DescontoPerGeral money NULL,
    ValDescontoGeral money NULL,
    ValDesconto1 money NULL,
    ValDesconto2 money NULL,
    ValDesconto3 money NULL,
    TotalDesconto money NULL,
    ValDespesa money NULL,
    DespesaPer money NULL,
    ValorIliq money NULL,
    PVPAplicado varchar(1) NULL,
    PrecoAplicado money NULL,
    PMCusto money NULL,
    UPCompra money NULL,
    UPCusto money NULL,
    Portes money NULL,
    Terceiro varchar(10) NULL,
    CliFor varchar(1) NULL,
    Unidade varchar(3) NULL,
    Vendedor varchar(2) NULL,
    ComissaoPer money NULL,
    Armazem varchar(3) NULL,
    ArmazemDest varchar(3) NULL,
    AfectaCli varchar(2) NULL,
    AfectaFor varchar(2) NULL,
    AfectaStk varchar(2) NULL,
    Caixa varchar(2) NULL,
    Aplic varchar(2) NULL,
    TipoEncomenda varchar(3) NULL,
    NumEncomenda varchar(10) NULL,
    RegiEncomenda numeric(18,0) NULL,
    TipoGuia varchar(3) NULL,
    NumGuia varchar(8) NULL,
    DataGuia varchar(10) NULL,
    Estacao varchar(1) NULL,
    Sexo varchar(1) NULL,
    Referencia varchar(20) NULL,
    Modelo varchar(10) NULL,
    Cor varchar(10) NULL,
    Tamanho varchar(5) NULL,
    Comprimento varchar(5) NULL,
    Fornece varchar(10) NULL,
    ObsLinha text NULL,
    Chave varchar(62) NULL,
    ContaContab varchar(20) NULL,
    Fechado varchar(1) NULL,
    ProdDiversos varchar(1) NULL,
    Localizacao varchar(5) NULL,
    OutUniCod varchar(3) NULL,
    OutUniQuant money NULL,
    ImpTrans varchar(1) NULL,
    Cambio varchar(1) NULL,
    ValCambio money NULL,
    Sinal smallint NULL,
    VendedorFixo varchar(2) NULL,
    Utilizador varchar(2) NULL,
    DataSys datetime NULL,
    Lote varchar(10) NULL,
    DataValidade varchar(10) NULL,
    DataFabrico varchar(10) NULL,
    Integrou varchar(1) NULL,
    TaxaIRS money NULL,
    IncidIRS money NULL,
    ValorIRS money NULL,
    NumControlo varchar(8) NULL,
    Rotura varchar(4) NULL,
    SelecFecha smallint NULL,
    Ordem_EDI smallint NULL,
    DataDevolucao varchar(10) NULL,
    Identifica varchar(50) NULL,
    Paletes money NULL,
    Pecas money NULL,
    Bonus smallint NULL,
    DocPublicidade varchar(10) NULL,
    DocAssinatura varchar(10) NULL,
    NumOrdemAssiPub varchar(5) NULL,
    WUsados varchar(1) NULL,
    CalculoFacturaDesconto smallint NULL,
    Promocao varchar(2) NULL,
    ArmazemTemporario varchar(3) NULL,
    ArmazemTemporario_QtyChecked money NULL,
    Referencia_Troca varchar(20) NULL,
    Armazem_PMCusto money NULL,
    Armazem_UPCompra money NULL,
    Armazem_UPCusto money NULL,
    IvaCustos_Taxa money NULL,
    IvaCustos_Valor money NULL,
    MC_Arm_Perc money NULL,
    MC_Arm_Valor money NULL,
    MC_Farm_Perc money NULL,
    MC_Farm_Valor money NULL,
    MC_Farm_Fee money NULL,
    MC_Farm_INF money NULL,
    MC_Port1041 money NULL,
    MC_PrecoBase money NULL,
    MC_ValorMargem money NULL,
    MC_Escalao varchar(1) NULL,
    MC_PVP money NULL,
    MC_PVPMax money NULL,
    MC_PVA money NULL,
    MC_IvaTaxaCompra money NULL,
    DataDisposicao varchar(10) NULL,
    ChaveDevolucao varchar(15) NULL,
    CodigoBarras varchar(15) NULL,
    Hora varchar(8) NULL,
    Estado varchar(1) NULL,
    Estado_DataSys datetime NULL,
    Estado_Motivo varchar(50) NULL,
    Estado_Utilizador varchar(2) NULL,
    NumOrdemGuias smallint NULL,
    QtyBase money NULL
)
GO
CREATE TABLE ImpostosMovProduto (
    Tipo varchar(3) NULL,
    Numero varchar(8) NULL,
    Ano varchar(4) NULL,
    CliFor varchar(3) NULL,
    Terceiro varchar(10) NULL,
    Produto varchar(15) NULL,
    Identifica varchar(50) NULL,
    CodigoImposto varchar(10) NULL,
    ValorUnitario money NULL,
    Factor1 money NULL,
    Factor2 money NULL,
    Factor3 money NULL,
    Incidencia money NULL,
    Imposto money NULL,
    ValorIVA money NULL,
    TaxaIVA money NULL,
    TabIVA varchar(2) NULL,
    Processa varchar(1) NULL,
    Act_UPC varchar(1) NULL,
    Utilizador varchar(2) NULL,
    DataSys datetime NULL
)
GO
CREATE TABLE MovProduto_Hash (
    Tipo varchar(3) NULL,
    Numero varchar(8) NULL,
    Data varchar(10) NULL,
    Ano varchar(4) NULL,
    DataSys datetime NULL,
    TotalDoc money NULL,
    [Hash] text NULL,
    HashControl smallint NULL,
    NotaCertificacao varchar(100) NULL,
    VersaoApp varchar(50) NULL
)
GO
CREATE TABLE MovCliente (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Codigo varchar(10) NULL,
    DataVenc varchar(10) NULL,
    SaldoDoc money NULL,
    Tipo varchar(3) NULL,
    Numero varchar(8) NULL,
    Ano varchar(4) NULL,
    Data varchar(10) NULL,
    [Hash] text NULL
)
GO
CREATE TABLE MovFornece (
    Tipo varchar(3) NULL,
    Numero varchar(8) NULL,
    Ano varchar(4) NULL,
    Data varchar(10) NULL,
    [Hash] text NULL
)
GO
CREATE TABLE TabTipoMov (
    Codigo varchar(3) NULL,
    Descricao varchar(50) NULL,
    Modulo varchar(2) NULL,
    AfectaCli varchar(2) NULL,
    AfectaFor varchar(2) NULL,
    AfectaStk varchar(2) NULL,
    ControloHash smallint NULL,
    GuiaTransp smallint NULL,
    Situacao varchar(2) NULL,
    CopiaDocumentoOriginal smallint NULL,
    TipoMovClassifica varchar(10) NULL,
    UltNumero varchar(8) NULL
)
GO
CREATE TABLE LogGeral (
    Utilizador varchar(2) NULL,
    Modulo varchar(2) NULL,
    Accao varchar(1) NULL,
    Observa text NULL,
    Descricao varchar(100) NULL,
    Valor money NULL,
    Tipo varchar(3) NULL,
    Numero varchar(8) NULL,
    Ano varchar(4) NULL,
    Produto varchar(15) NULL,
    Terceiro varchar(10) NULL,
    DataSys varchar(50) NULL
)
GO

-- ERP works (obras)
CREATE TABLE Obras (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    NumObra varchar(10) NULL,
    ValorDebitado money NULL,
    FranquiaTipo varchar(3) NULL,
    FranquiaNumero varchar(8) NULL,
    FranquiaData varchar(10) NULL,
    DataFim varchar(10) NULL,
    Tipo varchar(3) NULL,
    Numero varchar(8) NULL,
    TipoLista varchar(3) NULL,
    NumeroLista varchar(8) NULL,
    DataLista varchar(10) NULL,
    FacPeloOrcamento varchar(1) NULL,
    UtilizadorCriacao varchar(2) NULL,
    TipoPrevisto varchar(3) NULL,
    PasswordRP varchar(30) NULL,
    Serie varchar(1) NULL,
    Descricao varchar(50) NULL,
    Cliente varchar(10) NULL,
    DesCliente varchar(50) NULL,
    ClienteTransp varchar(10) NULL,
    Proprietario varchar(10) NULL,
    DataInicio varchar(10) NULL,
    DataPrevista varchar(10) NULL,
    Orcamentado money NULL,
    Material money NULL,
    Servico money NULL,
    Revisao money NULL,
    UnidadeFase money NULL,
    Franquia money NULL,
    Observa text NULL,
    Maquina varchar(12) NULL,
    MaquinaAno varchar(4) NULL,
    Vendedor varchar(2) NULL,
    NumeroDocOrcamento varchar(8) NULL,
    AnoDocOrcamento varchar(4) NULL,
    TipoObra varchar(2) NULL,
    Cambio varchar(1) NULL,
    ContaRazaoAnalitica varchar(2) NULL,
    CCusto varchar(3) NULL,
    PocSnc varchar(3) NULL,
    ObraTotalmenteExecutada varchar(1) NULL,
    CriadapeloRP smallint NULL,
    AguardarRequisicao smallint NULL
)
GO
CREATE TABLE MovObra (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    NumObra varchar(10) NULL,
    Produto varchar(15) NULL,
    DescProduto varchar(50) NULL,
    Armazem varchar(3) NULL,
    Data varchar(10) NULL,
    Tipo varchar(3) NULL,
    Numero varchar(8) NULL,
    Quantidade money NULL,
    Preco money NULL,
    Desc1 money NULL,
    ValorDesc1 money NULL,
    Desc2 money NULL,
    ValorDesc2 money NULL,
    Desc3 money NULL,
    ValorDesc3 money NULL,
    IvaTab varchar(2) NULL,
    IvaTaxa money NULL,
    ValorIva money NULL,
    Observa text NULL,
    Imprimir smallint NULL,
    ProdutoServico smallint NULL,
    ProdutoReq smallint NULL,
    ObsReq varchar(50) NULL,
    Estacao varchar(1) NULL,
    Sexo varchar(1) NULL,
    Referencia varchar(20) NULL,
    Modelo varchar(10) NULL,
    Cor varchar(10) NULL,
    Tamanho varchar(5) NULL,
    Comprimento varchar(5) NULL,
    Fornecedor varchar(10) NULL,
    PrecoMCusto money NULL,
    UltPrecoCusto money NULL,
    Utilizador varchar(2) NULL,
    DataSys datetime NULL,
    HorarioEmp varchar(11) NULL,
    TaxaIRS money NULL,
    IncidIRS money NULL,
    ValorIRS money NULL,
    Fase varchar(4) NULL,
    [Auto] varchar(4) NULL,
    PrecoMonta money NULL,
    AutoFechado smallint NULL,
    Vendedor varchar(2) NULL,
    Identifica varchar(50) NULL,
    Lote varchar(10) NULL,
    DataValidade varchar(10) NULL,
    DataFabrico varchar(10) NULL,
    NumGuiaTransp varchar(10) NULL,
    Seccao varchar(4) NULL,
    TrabalhoRealizar varchar(10) NULL,
    Sinal smallint NULL,
    WUsados varchar(1) NULL,
    GarantiaFornecedorOK smallint NULL,
    Armazem_PMCusto money NULL,
    Armazem_UPCompra money NULL,
    Armazem_UPCusto money NULL,
    GuiaRef varchar(20) NULL,
    ObservaFC text NULL,
    NumNotaServico varchar(10) NULL
)
GO
CREATE TABLE MovObraProvisao (
    NumObra varchar(10) NULL,
    Produto varchar(15) NULL,
    Preco money NULL,
    PrecoMonta money NULL,
    IvaTab varchar(2) NULL,
    IvaTaxa money NULL,
    ValorIva money NULL
)
GO
CREATE TABLE MovOrcamentoProdutos (
    NumeroDoc varchar(8) NULL,
    AnoDoc varchar(4) NULL,
    Produto varchar(15) NULL,
    Quantidade money NULL,
    CtrlQty smallint NULL,
    Preco money NULL,
    Desconto1 money NULL,
    Desconto2 money NULL,
    Desconto3 money NULL
)
GO
CREATE TABLE TabPrecoMonta (
    Produto varchar(15) NULL,
    PrecoMonta money NULL
)
GO
CREATE TABLE TabTipoObra (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Codigo varchar(2) NULL,
    Descricao varchar(50) NULL,
    Precario varchar(1) NULL,
    TipoSaida varchar(3) NULL,
    TipoDev varchar(3) NULL,
    TipoPrevisto varchar(3) NULL
)
GO
CREATE TABLE TabMaquinas (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Codigo varchar(12) NULL,
    Ano varchar(4) NULL,
    Descricao varchar(50) NULL,
    Motor varchar(50) NULL,
    Carrocaria varchar(50) NULL,
    Peso varchar(20) NULL,
    Pneumaticos varchar(50) NULL,
    Cilindrada varchar(20) NULL,
    Marca varchar(50) NULL,
    Modelo varchar(50) NULL,
    Cor varchar(50) NULL,
    Situacao varchar(2) NULL,
    SituacaoObserva varchar(100) NULL,
    TipoMaquina varchar(10) NULL
)
GO
CREATE TABLE TabFasesObra (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Codigo varchar(4) NULL,
    Descricao varchar(50) NULL
)
GO
CREATE TABLE TabAutos (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Codigo varchar(4) NULL,
    Descricao varchar(50) NULL
)
GO
CREATE TABLE TabSeccoesObra (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Codigo varchar(4) NULL,
    Descricao varchar(50) NULL,
    Facturavel varchar(1) NULL
)
GO
CREATE TABLE HistReclamacao (
    ObraReclama varchar(10) NULL,
    ObraSubs varchar(10) NULL
)
GO
CREATE TABLE MovRelogioPonto (
    Obra varchar(10) NULL
)
GO
CREATE TABLE MovRelogioPontoNotas (
    Obra varchar(10) NULL
)
GO
CREATE TABLE ObrasTrabalhosRealizar (
    NumObra varchar(10) NULL
)
GO
CREATE TABLE Obras_OutrosDados (
    NumObra varchar(10) NULL
)
GO
CREATE TABLE PDA_ObrasRecolhas (
    ObraNumero varchar(10) NULL
)
GO
CREATE TABLE MovObraHorario (
    NumObra varchar(10) NULL
)
GO
CREATE TABLE MovObra_Impressao (
    NumObra varchar(10) NULL
)
GO
CREATE TABLE ObrasDocumentos (
    NumObra varchar(10) NULL
)
GO
CREATE TABLE MovObra_Copia (
    NumObra varchar(10) NULL
)
GO
CREATE TABLE ObrForMovEnc (
    NumObra varchar(10) NULL,
    NumEnc varchar(10) NULL
)
GO
CREATE TABLE ObrForLinEnc (
    NumEnc varchar(10) NULL
)
GO
CREATE TABLE HistDocBin (
    Chave varchar(100) NULL,
    NumeroMov int NULL
)
GO
CREATE TABLE HistDocBinDocs (
    NumeroMov int NULL
)
GO
CREATE TABLE AndroidImportIDCtrl (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    id varchar(50) NULL,
    ret varchar(50) NULL,
    origem varchar(10) NULL
)
GO
-- AUtil_Obras_SendObras relies on one row per id (the code creates the same index itself)
CREATE UNIQUE INDEX AndroidImportIDCtrl0 ON AndroidImportIDCtrl (id)
GO

-- BrivaTro / AluSer requests
CREATE TABLE MovOcorrencias (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Tecnico varchar(5) NULL,
    LastEquipamento varchar(30) NULL,
    Intervencao varchar(5) NULL,
    DataSaidaTecPolo varchar(10) NULL,
    HoraSaidaTecPolo varchar(5) NULL,
    DataChegadaTecCli varchar(10) NULL,
    HoraChegadaTecCli varchar(5) NULL,
    DataSaidaTecCli varchar(10) NULL,
    HoraSaidaTecCli varchar(5) NULL,
    DataConclusao varchar(10) NULL,
    HoraConclusao varchar(5) NULL
)
GO
CREATE TABLE TabPolos (
    Codigo varchar(5) NULL,
    Latitude varchar(50) NULL,
    Longitude varchar(50) NULL
)
GO

-- PDA_* staging read per seller (filled by the seller's TabJobs steps or Agent job)
CREATE TABLE PDA_Config (
    Vendedor varchar(2) NULL,
    NomeEmpresa varchar(50) NULL,
    Armazem varchar(3) NULL,
    ArmazemDescricao varchar(50) NULL,
    Utilizador varchar(2) NULL,
    VendedorDescricao varchar(50) NULL,
    TabDescontosMandaDataVazia varchar(1) NULL,
    TipoPreco varchar(1) NULL,
    Preco varchar(1) NULL,
    TipoDesconto varchar(1) NULL,
    Desconto1 varchar(1) NULL,
    Desconto2 varchar(1) NULL,
    Desconto3 varchar(1) NULL,
    DecimaisPreco smallint NULL,
    DecimaisQuantidade smallint NULL,
    DecimaisGeral smallint NULL,
    Fornecedor_Contribuinte varchar(15) NULL,
    Fornecedor_CodigoECN varchar(20) NULL,
    AlteraPrecos varchar(1) NULL,
    AlteraDescontos varchar(1) NULL,
    TipoRec varchar(3) NULL,
    UltNumeroRec varchar(8) NULL,
    TipoRec1 varchar(3) NULL,
    UltNumeroRec1 varchar(8) NULL,
    MovimentaClientesBloqueados varchar(1) NULL,
    Cabecalho1 varchar(50) NULL,
    Cabecalho2 varchar(50) NULL,
    Cabecalho3 varchar(50) NULL,
    Cabecalho4 varchar(50) NULL,
    Cabecalho5 varchar(50) NULL,
    Cabecalho6 varchar(50) NULL,
    Cabecalho7 varchar(50) NULL,
    PermiteEliminarRecibos varchar(1) NULL,
    AlterarNumeroRecibo varchar(1) NULL,
    PermiteMovimentarPrecoVendaZero varchar(1) NULL,
    FornecedorDefault varchar(10) NULL,
    ProdutoDefault varchar(15) NULL,
    SubCentro varchar(10) NULL,
    TextoPrintPDA text NULL
)
GO
CREATE TABLE PDA_Clientes (
    Vendedor varchar(2) NULL,
    Codigo varchar(10) NULL,
    Descricao varchar(50) NULL,
    Deferencia varchar(20) NULL,
    Morada varchar(50) NULL,
    Localidade varchar(50) NULL,
    CodigoPostal varchar(60) NULL,
    CodigoPostal_Codigo varchar(10) NULL,
    Contribuinte varchar(15) NULL,
    Grupo varchar(35) NULL,
    Familia varchar(35) NULL,
    SubFamilia varchar(35) NULL,
    Situacao varchar(1) NULL,
    Telefone varchar(20) NULL,
    Telemovel varchar(20) NULL,
    Fax varchar(20) NULL,
    Email varchar(50) NULL,
    LimiteCredito money NULL,
    Desconto1 money NULL,
    Desconto2 money NULL,
    Desconto3 money NULL,
    Precario varchar(1) NULL,
    Saldo money NULL,
    NumSercla varchar(20) NULL,
    Diversos smallint NULL,
    CondPag smallint NULL,
    FormulaIVA smallint NULL,
    DecValor smallint NULL,
    DecDesc smallint NULL,
    DecIva smallint NULL,
    DecMerLin smallint NULL,
    DecDescLin smallint NULL,
    DecIvaLin smallint NULL,
    DecMerGeral smallint NULL,
    DecDescGeral smallint NULL,
    DecIvaGeral smallint NULL,
    DecTotalGeral smallint NULL,
    ArreValor smallint NULL,
    ArreDesc smallint NULL,
    ArreIva smallint NULL,
    ArreMerLin smallint NULL,
    ArreDescLin smallint NULL,
    ArreIvaLin smallint NULL,
    ArreMerGeral smallint NULL,
    ArreDescGeral smallint NULL,
    ArreIvaGeral smallint NULL,
    ArreTotalGeral smallint NULL
)
GO
CREATE TABLE PDA_Produtos (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Vendedor varchar(2) NULL,
    Codigo varchar(15) NULL,
    Descricao varchar(50) NULL,
    Situacao varchar(1) NULL,
    Unidade varchar(3) NULL,
    IvaIncluido varchar(1) NULL,
    TabIva varchar(2) NULL,
    TaxaIva money NULL,
    Grupo varchar(35) NULL,
    Familia varchar(35) NULL,
    SubFamilia varchar(35) NULL,
    PrecoVenda1 money NULL,
    PrecoVenda2 money NULL,
    PrecoVenda3 money NULL,
    PrecoVenda4 money NULL,
    PrecoVenda5 money NULL,
    PrecoVenda6 money NULL,
    PrecoVenda7 money NULL,
    UltPrecoCompra money NULL,
    UltPrecoCusto money NULL,
    PrecoMedioCusto money NULL,
    Desconto1 money NULL,
    Desconto2 money NULL,
    Desconto3 money NULL,
    Lote varchar(1) NULL,
    QtyConverteEtiquetas money NULL,
    Existencia money NULL,
    ValorImposto money NULL,
    Imagem image NULL
)
GO
CREATE TABLE PDA_ArmazensExistencia (
    Vendedor varchar(2) NULL,
    Produto varchar(15) NULL,
    Armazem varchar(3) NULL,
    Localizacao varchar(5) NULL,
    Lote varchar(10) NULL,
    DataFabrico varchar(10) NULL,
    DataValidade varchar(10) NULL,
    Existencia money NULL
)
GO
CREATE TABLE PDA_MovCliente (
    Vendedor varchar(2) NULL,
    Cliente varchar(10) NULL,
    Data varchar(10) NULL,
    DataVenc varchar(10) NULL,
    Tipo varchar(3) NULL,
    Numero varchar(8) NULL,
    Afecta varchar(2) NULL,
    TotalDoc money NULL,
    SaldoDoc money NULL
)
GO
CREATE TABLE PDA_MovProduto (
    Vendedor varchar(2) NULL,
    Cliente varchar(10) NULL,
    Produto varchar(15) NULL,
    Data varchar(10) NULL,
    Tipo varchar(3) NULL,
    Numero varchar(8) NULL,
    AfectaStk varchar(2) NULL,
    AfectaCli varchar(2) NULL,
    Quantidade money NULL,
    Preco money NULL,
    Desconto1 money NULL,
    Desconto2 money NULL,
    Desconto3 money NULL,
    Bonus money NULL
)
GO
CREATE TABLE PDA_TabDescontos (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Vendedor varchar(2) NULL,
    Cliente varchar(10) NULL,
    Produto varchar(15) NULL,
    Armazem varchar(3) NULL,
    DataInicial varchar(10) NULL,
    DataFinal varchar(10) NULL,
    PrecoDesc varchar(1) NULL,
    PrecoDigit money NULL,
    Desc1Digit money NULL,
    Desc2Digit money NULL,
    Desc3Digit money NULL,
    DescCli varchar(1) NULL,
    DescPro varchar(1) NULL,
    PrecoPro varchar(1) NULL
)
GO
CREATE TABLE PDA_Bonus (
    Vendedor varchar(2) NULL,
    Codigo varchar(15) NULL,
    Cliente varchar(10) NULL,
    Produto varchar(15) NULL,
    Armazem varchar(3) NULL,
    DataInicial varchar(10) NULL,
    DataFinal varchar(10) NULL,
    FormulaAcumulativa varchar(1) NULL,
    FormulaPatamar varchar(1) NULL
)
GO
CREATE TABLE PDA_BonusPatamares (
    Vendedor varchar(2) NULL,
    Codigo varchar(15) NULL,
    LimiteMinimo money NULL,
    LimiteMaximo money NULL,
    BonusQuantidade money NULL
)
GO
CREATE TABLE PDA_TabObjectivos (
    Vendedor varchar(2) NULL,
    DataInicial varchar(10) NULL,
    DataFinal varchar(10) NULL,
    Produto varchar(15) NULL,
    Quantidade money NULL
)
GO
CREATE TABLE PDA_PagaComo (
    Vendedor varchar(2) NULL,
    Codigo varchar(1) NULL,
    Descricao varchar(50) NULL
)
GO
CREATE TABLE PDA_ClienteProdutos (
    Vendedor varchar(2) NULL,
    Cliente varchar(10) NULL,
    Produto varchar(15) NULL
)
GO
CREATE TABLE PDA_ProdutosInventario (
    Vendedor varchar(2) NULL,
    Grupo varchar(10) NULL,
    Familia varchar(10) NULL,
    SubFamilia varchar(10) NULL,
    TipoProduto varchar(1) NULL,
    Produto varchar(15) NULL,
    ProdutoDescricao varchar(50) NULL,
    Armazem varchar(3) NULL,
    Localizacao varchar(5) NULL,
    Lote varchar(10) NULL,
    Estacao varchar(1) NULL,
    Sexo varchar(1) NULL,
    Referencia varchar(20) NULL,
    Modelo varchar(10) NULL,
    Cor varchar(10) NULL,
    Tamanho varchar(5) NULL,
    Comprimento varchar(5) NULL,
    Fornecedor varchar(10) NULL
)
GO
CREATE TABLE PDA_ProdutosInventarioTabelas (
    Vendedor varchar(2) NULL,
    Tabela varchar(20) NULL,
    Codigo varchar(20) NULL,
    Descricao varchar(50) NULL
)
GO
CREATE TABLE PDA_Vet_TabAnimais (
    Vendedor varchar(2) NULL,
    NumSanitario varchar(11) NULL,
    Descricao varchar(50) NULL,
    Tipo varchar(50) NULL,
    Raca varchar(50) NULL,
    Activo varchar(3) NULL,
    ProprietarioActual varchar(10) NULL,
    DiasQuebraParto smallint NULL,
    DiasGestacao smallint NULL
)
GO
CREATE TABLE PDA_Vet_TabSemen (
    Vendedor varchar(2) NULL,
    NumSanitario varchar(11) NULL,
    Descricao varchar(50) NULL,
    Tipo varchar(50) NULL,
    Raca varchar(50) NULL,
    Activo varchar(3) NULL,
    Fornecedor varchar(10) NULL,
    Produto varchar(15) NULL
)
GO
CREATE TABLE PDA_Vet_Vendedores (
    Vendedor varchar(2) NULL,
    Codigo varchar(2) NULL,
    Descricao varchar(50) NULL,
    ArmazemINS varchar(3) NULL,
    CodigoInseminador varchar(10) NULL
)
GO
CREATE TABLE PDA_Vet_TabTipoMov (
    Vendedor varchar(2) NULL,
    Tipo varchar(3) NULL,
    Descricao varchar(50) NULL,
    AfectaCli varchar(2) NULL,
    AfectaStk varchar(2) NULL,
    UltNumero varchar(8) NULL,
    UltData varchar(10) NULL,
    UltHash text NULL
)
GO
CREATE TABLE PDA_Vet_MovProduto (
    Vendedor varchar(2) NULL,
    Data varchar(10) NULL,
    Cliente varchar(10) NULL,
    Movimento varchar(3) NULL,
    NumSanitario_Animal varchar(11) NULL,
    NumSanitario_Semen varchar(11) NULL,
    Patologia varchar(50) NULL,
    Produto varchar(15) NULL,
    ProdutoDescricao varchar(50) NULL,
    Quantidade money NULL,
    Preco money NULL,
    DescontoPer1 money NULL,
    DescontoPer2 money NULL,
    DescontoPer3 money NULL,
    IvaTaxa money NULL,
    ObsLinha text NULL
)
GO

-- PDA_* written by the service (device uploads)
CREATE TABLE PDA_Servico (
    Comando text NULL
)
GO
CREATE TABLE PDA_Encomendas (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    EnviadoECN varchar(1) NULL,
    Vendedor varchar(2) NULL,
    Data varchar(10) NULL,
    HoraPedido varchar(8) NULL,
    Cliente varchar(10) NULL,
    Produto varchar(15) NULL,
    ProdutoDescricao varchar(50) NULL,
    Quantidade money NULL,
    Preco money NULL,
    Desconto1 money NULL,
    Desconto2 money NULL,
    Desconto3 money NULL,
    QuantidadeBonus money NULL,
    ObsLinha text NULL,
    ObsGeral text NULL,
    DataParaEntrega varchar(10) NULL,
    Promocao varchar(2) NULL
)
GO
CREATE TABLE PDA_Concorrencia (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Vendedor varchar(2) NULL,
    Data varchar(10) NULL,
    Produto varchar(15) NULL,
    Concorrente varchar(50) NULL,
    Preco money NULL,
    Observa varchar(50) NULL,
    Guid varchar(40) NULL,
    Utilizador varchar(2) NULL,
    DataSys datetime NULL
)
GO
CREATE TABLE PDA_Visitas (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Vendedor varchar(2) NULL,
    Cliente varchar(10) NULL,
    Data varchar(10) NULL,
    Hora varchar(10) NULL,
    Utilizador varchar(2) NULL,
    DataSys datetime NULL
)
GO
CREATE TABLE PDA_Recibos (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    EnviadoECN varchar(1) NULL,
    Processado varchar(1) NULL,
    Vendedor varchar(2) NULL,
    Cliente varchar(10) NULL,
    RecTipo varchar(3) NULL,
    RecNumero varchar(8) NULL,
    RecData varchar(10) NULL,
    DocTipo varchar(3) NULL,
    DocNumero varchar(8) NULL,
    DocData varchar(10) NULL,
    DocValor money NULL,
    PagaComo varchar(1) NULL,
    CreditoTipo varchar(3) NULL,
    CreditoNumero varchar(8) NULL,
    CreditoData varchar(10) NULL
)
GO
CREATE TABLE PDA_DocFor (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Utilizador varchar(2) NULL,
    Vendedor varchar(2) NULL,
    Fornecedor varchar(10) NULL,
    Tipo varchar(3) NULL,
    Armazem varchar(3) NULL,
    Localizacao varchar(5) NULL,
    Produto varchar(15) NULL,
    Descricao varchar(50) NULL,
    Quantidade money NULL,
    LoteC varchar(10) NULL,
    LoteD varchar(30) NULL,
    LoteDataFabrico varchar(10) NULL,
    LoteDataValidade varchar(10) NULL,
    EstacaoC varchar(1) NULL,
    EstacaoD varchar(15) NULL,
    SexoC varchar(1) NULL,
    SexoD varchar(15) NULL,
    ReferenciaC varchar(20) NULL,
    ReferenciaD varchar(20) NULL,
    ModeloC varchar(10) NULL,
    ModeloD varchar(15) NULL,
    CorC varchar(10) NULL,
    CorD varchar(15) NULL,
    TamanhoC varchar(5) NULL,
    TamanhoD varchar(15) NULL,
    ComprimentoC varchar(5) NULL,
    ComprimentoD varchar(15) NULL,
    Fornece varchar(10) NULL,
    Identifica varchar(50) NULL,
    Processado varchar(1) NULL
)
GO
-- AUtil collections (AldeRel.Recolhas.cs: AUtil_RecolhasDocCli, AUtil_Transferencias, AUtil_RecolhasInventario; DeviceToSQLInv)
CREATE TABLE PDA_DocCli (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Utilizador varchar(2) NULL,
    Vendedor varchar(2) NULL,
    Cliente varchar(10) NULL,
    Tipo varchar(3) NULL,
    Armazem varchar(3) NULL,
    Localizacao varchar(5) NULL,
    Produto varchar(15) NULL,
    Descricao varchar(50) NULL,
    Quantidade money NULL,
    LoteC varchar(10) NULL,
    LoteD varchar(30) NULL,
    LoteDataFabrico varchar(10) NULL,
    LoteDataValidade varchar(10) NULL,
    EstacaoC varchar(1) NULL,
    EstacaoD varchar(15) NULL,
    SexoC varchar(1) NULL,
    SexoD varchar(15) NULL,
    ReferenciaC varchar(20) NULL,
    ReferenciaD varchar(20) NULL,
    ModeloC varchar(10) NULL,
    ModeloD varchar(15) NULL,
    CorC varchar(10) NULL,
    CorD varchar(15) NULL,
    TamanhoC varchar(5) NULL,
    TamanhoD varchar(15) NULL,
    ComprimentoC varchar(5) NULL,
    ComprimentoD varchar(15) NULL,
    Fornece varchar(10) NULL,
    Identifica varchar(50) NULL,
    Processado varchar(1) NULL
)
GO
CREATE TABLE PDA_TransferenciasArmazens (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Utilizador varchar(2) NULL,
    Vendedor varchar(2) NULL,
    TipoOpcao int NULL,
    Produto varchar(15) NULL,
    ArmOri varchar(3) NULL,
    ArmDest varchar(3) NULL,
    LocalizacaoOrigem varchar(5) NULL,
    LocalizacaoDestino varchar(5) NULL,
    Lote varchar(30) NULL,
    Estacao varchar(1) NULL,
    Sexo varchar(1) NULL,
    Referencia varchar(20) NULL,
    Modelo varchar(10) NULL,
    Cor varchar(10) NULL,
    Tamanho varchar(5) NULL,
    Comprimento varchar(5) NULL,
    Fornece varchar(10) NULL,
    Quantidade money NULL,
    Observacoes text NULL,
    Identifica varchar(50) NULL,
    Processado varchar(1) NULL
)
GO
CREATE TABLE PDA_ProdutosInventarioContagem (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Utilizador varchar(2) NULL,
    Vendedor varchar(2) NULL,
    Produto varchar(15) NULL,
    Armazem varchar(3) NULL,
    Localizacao varchar(5) NULL,
    Lote varchar(30) NULL,
    Estacao varchar(1) NULL,
    Sexo varchar(1) NULL,
    Referencia varchar(20) NULL,
    Modelo varchar(10) NULL,
    Cor varchar(10) NULL,
    Tamanho varchar(5) NULL,
    Comprimento varchar(5) NULL,
    Fornece varchar(10) NULL,
    Quantidade money NULL,
    Identifica varchar(50) NULL,
    Processado varchar(1) NULL
)
GO
-- the same shape DeviceToSQL creates (AldeRel.DeviceToSQL.cs) when the table is missing
CREATE TABLE PDA_ProdutosEnviar (
    NumRegisto numeric(18,0) IDENTITY(1,1) NOT NULL,
    Vendedor varchar(2) NULL,
    Codigo varchar(15) NULL,
    Descricao varchar(50) NULL,
    Situacao varchar(1) NULL,
    Grupo varchar(35) NULL,
    Familia varchar(35) NULL,
    SubFamilia varchar(35) NULL,
    Unidade varchar(3) NULL,
    IvaIncluido varchar(1) NULL,
    TaxaIva money NULL,
    PrecoVenda1 money NULL,
    PrecoVenda2 money NULL,
    PrecoVenda3 money NULL,
    PrecoVenda4 money NULL,
    PrecoVenda5 money NULL,
    PrecoVenda6 money NULL,
    PrecoVenda7 money NULL,
    UltPrecoCompra money NULL,
    UltPrecoCusto money NULL,
    PrecoMedioCusto money NULL,
    Desconto1 money NULL,
    Desconto2 money NULL,
    Desconto3 money NULL,
    Lote varchar(1) NULL,
    QtyConverteEtiquetas money NULL,
    Existencia money NULL,
    ValorImposto money NULL,
    ParaCriar smallint NULL,
    DataSys datetime NULL,
    Utilizador varchar(128) NULL
)
GO

-- Vet_* (MobilVet uploads)
CREATE TABLE Vet_MovCliente (
    Tipo nvarchar(3) NULL,
    Numero nvarchar(8) NULL,
    Ano nvarchar(4) NULL,
    Data nvarchar(10) NULL,
    Cliente nvarchar(10) NULL,
    ClienteDescricao nvarchar(50) NULL,
    Contribuinte nvarchar(15) NULL,
    Deferencia nvarchar(20) NULL,
    Morada nvarchar(50) NULL,
    Localidade nvarchar(50) NULL,
    CodigoPostal nvarchar(10) NULL,
    Vendedor nvarchar(2) NULL,
    Armazem nvarchar(3) NULL,
    TabIva1 nvarchar(2) NULL,
    TabIva2 nvarchar(2) NULL,
    TabIva3 nvarchar(2) NULL,
    TabIva4 nvarchar(2) NULL,
    TaxaIva1 money NULL,
    TaxaIva2 money NULL,
    TaxaIva3 money NULL,
    TaxaIva4 money NULL,
    Iliquido1 money NULL,
    Iliquido2 money NULL,
    Iliquido3 money NULL,
    Iliquido4 money NULL,
    Desconto1 money NULL,
    Desconto2 money NULL,
    Desconto3 money NULL,
    Desconto4 money NULL,
    Iva1 money NULL,
    Iva2 money NULL,
    Iva3 money NULL,
    Iva4 money NULL,
    TotalIliquido money NULL,
    TotalDesconto money NULL,
    TotalIva money NULL,
    TotalGeral money NULL,
    [Hash] ntext NULL,
    HashControl smallint NULL,
    NotaCertificacao nvarchar(100) NULL,
    Integrado nvarchar(1) NULL,
    Utilizador nvarchar(2) NULL,
    DataSys datetime NULL,
    CondPag smallint NULL,
    PagaComo nvarchar(1) NULL
)
GO
CREATE TABLE Vet_MovProduto (
    Tipo nvarchar(3) NULL,
    Numero nvarchar(8) NULL,
    Ano nvarchar(4) NULL,
    Data nvarchar(10) NULL,
    Cliente nvarchar(10) NULL,
    Vendedor nvarchar(2) NULL,
    Armazem nvarchar(3) NULL,
    Movimento nvarchar(3) NULL,
    NumSanitario_Animal nvarchar(11) NULL,
    NumSanitario_Semen nvarchar(11) NULL,
    Patologia nvarchar(50) NULL,
    Produto nvarchar(15) NULL,
    ProdutoDescricao nvarchar(50) NULL,
    Quantidade money NULL,
    PVP nvarchar(1) NULL,
    Preco money NULL,
    DescontoPer1 money NULL,
    DescontoPer2 money NULL,
    DescontoPer3 money NULL,
    DescontoVal1 money NULL,
    DescontoVal2 money NULL,
    DescontoVal3 money NULL,
    IvaTabela nvarchar(2) NULL,
    IvaTaxa money NULL,
    Iliquido money NULL,
    Desconto money NULL,
    Iva money NULL,
    Total money NULL,
    ObsLinha ntext NULL,
    Integrado nvarchar(1) NULL,
    Utilizador nvarchar(2) NULL,
    DataSys datetime NULL,
    Unidade nvarchar(3) NULL,
    GuiaRef nvarchar(20) NULL
)
GO
CREATE TABLE Vet_TabSemen (
    NumSanitario nvarchar(11) NULL,
    Descricao nvarchar(50) NULL,
    Tipo nvarchar(50) NULL,
    Raca nvarchar(50) NULL,
    Activo nvarchar(3) NULL,
    Fornecedor nvarchar(10) NULL,
    Produto nvarchar(15) NULL,
    Utilizador varchar(2) NULL,
    DataSys datetime NULL
)
GO
CREATE TABLE Vet_TabAnimais (
    NumSanitario nvarchar(11) NULL,
    Descricao nvarchar(50) NULL,
    Tipo nvarchar(50) NULL,
    Raca nvarchar(50) NULL,
    Activo nvarchar(3) NULL,
    ProprietarioActual nvarchar(10) NULL,
    DiasQuebraParto smallint NULL,
    DiasGestacao smallint NULL,
    Utilizador varchar(2) NULL,
    DataSys datetime NULL
)
GO

-- Database elsifcomnet on the ECN server (TemRecibosPorProcessar): load this script there too
CREATE TABLE FicheirosRecebe (
    Emissor varchar(20) NULL,
    Receptor varchar(20) NULL,
    Tipo varchar(10) NULL,
    Processada varchar(1) NULL
)
GO

-- Stored procedures called with CommandType.StoredProcedure
-- MeteNoMovPro (called by CWAlreRo.MeteNoMovPro, CWAlreRo.Impostos.cs): inserts one MovProduto row and returns its NumRegisto
CREATE PROCEDURE MeteNoMovPro
    @Codigo varchar(15),
    @Descricao varchar(50),
    @Tipo varchar(3),
    @Numero varchar(8),
    @Ano varchar(4),
    @Data varchar(10),
    @Preco money,
    @QuantNormal money,
    @QuantConvert decimal(19,10),
    @Cubicagem1 money,
    @Cubicagem2 money,
    @Cubicagem3 money,
    @QuantCubicagem money,
    @IvaTabela varchar(2),
    @IvaTaxa money,
    @ValorIva money,
    @DescontoPer1 money,
    @DescontoPer2 money,
    @DescontoPer3 money,
    @DescontoPerGeral money,
    @ValDescontoGeral money,
    @ValDesconto1 money,
    @ValDesconto2 money,
    @ValDesconto3 money,
    @TotalDesconto money,
    @ValDespesa money,
    @DespesaPer money,
    @ValorIliq money,
    @PVPAplicado varchar(1),
    @PrecoAplicado money,
    @PMCusto money,
    @UPCompra money,
    @UPCusto money,
    @Portes money,
    @Terceiro varchar(10),
    @CliFor varchar(1),
    @Unidade varchar(3),
    @Vendedor varchar(2),
    @ComissaoPer money,
    @Armazem varchar(3),
    @ArmazemDest varchar(3),
    @AfectaCli varchar(2),
    @AfectaFor varchar(2),
    @AfectaStk varchar(2),
    @Caixa varchar(2),
    @Aplic varchar(2),
    @TipoEncomenda varchar(3),
    @NumEncomenda varchar(10),
    @RegiEncomenda numeric(18,0),
    @TipoGuia varchar(3),
    @NumGuia varchar(8),
    @DataGuia varchar(10),
    @Estacao varchar(1),
    @Sexo varchar(1),
    @Referencia varchar(20),
    @Modelo varchar(10),
    @Cor varchar(10),
    @Tamanho varchar(5),
    @Comprimento varchar(5),
    @Fornece varchar(10),
    @ObsLinha text,
    @Chave varchar(62),
    @ContaContab varchar(20),
    @Fechado varchar(1),
    @ProdDiversos varchar(1),
    @Localizacao varchar(5),
    @OutUniCod varchar(3),
    @OutUniQuant money,
    @ImpTrans varchar(1),
    @Cambio varchar(1),
    @ValCambio money,
    @Sinal smallint,
    @VendedorFixo varchar(2),
    @Utilizador varchar(2),
    @DataSys datetime,
    @Lote varchar(10),
    @DataValidade varchar(10),
    @DataFabrico varchar(10),
    @Integrou varchar(1),
    @TaxaIRS money,
    @IncidIRS money,
    @ValorIRS money,
    @NumControlo varchar(8),
    @Rotura varchar(4),
    @SelecFecha smallint,
    @Ordem_EDI smallint,
    @DataDevolucao varchar(10),
    @Identifica varchar(50),
    @Paletes money,
    @Pecas money,
    @Bonus smallint,
    @DocPublicidade varchar(10),
    @DocAssinatura varchar(10),
    @NumOrdemAssiPub varchar(5),
    @WUsados varchar(1),
    @CalculoFacturaDesconto smallint,
    @Promocao varchar(2),
    @ArmazemTemporario varchar(3),
    @ArmazemTemporario_QtyChecked money,
    @Referencia_Troca varchar(20),
    @Armazem_PMCusto money,
    @Armazem_UPCompra money,
    @Armazem_UPCusto money,
    @IvaCustos_Taxa money,
    @IvaCustos_Valor money,
    @MC_Arm_Perc money,
    @MC_Arm_Valor money,
    @MC_Farm_Perc money,
    @MC_Farm_Valor money,
    @MC_Farm_Fee money,
    @MC_Farm_INF money,
    @MC_Port1041 money,
    @MC_PrecoBase money,
    @MC_ValorMargem money,
    @MC_Escalao varchar(1),
    @MC_PVP money,
    @MC_PVPMax money,
    @MC_PVA money,
    @MC_IvaTaxaCompra money,
    @DataDisposicao varchar(10),
    @ChaveDevolucao varchar(15)
AS
BEGIN
    INSERT INTO MovProduto (
        Codigo, Descricao, Tipo, Numero, Ano, Data, Preco, QuantNormal,
        QuantConvert, Cubicagem1, Cubicagem2, Cubicagem3, QuantCubicagem, IvaTabela, IvaTaxa, ValorIva,
        DescontoPer1, DescontoPer2, DescontoPer3, DescontoPerGeral, ValDescontoGeral, ValDesconto1, ValDesconto2, ValDesconto3,
        TotalDesconto, ValDespesa, DespesaPer, ValorIliq, PVPAplicado, PrecoAplicado, PMCusto, UPCompra,
        UPCusto, Portes, Terceiro, CliFor, Unidade, Vendedor, ComissaoPer, Armazem,
        ArmazemDest, AfectaCli, AfectaFor, AfectaStk, Caixa, Aplic, TipoEncomenda, NumEncomenda,
        RegiEncomenda, TipoGuia, NumGuia, DataGuia, Estacao, Sexo, Referencia, Modelo,
        Cor, Tamanho, Comprimento, Fornece, ObsLinha, Chave, ContaContab, Fechado,
        ProdDiversos, Localizacao, OutUniCod, OutUniQuant, ImpTrans, Cambio, ValCambio, Sinal,
        VendedorFixo, Utilizador, DataSys, Lote, DataValidade, DataFabrico, Integrou, TaxaIRS,
        IncidIRS, ValorIRS, NumControlo, Rotura, SelecFecha, Ordem_EDI, DataDevolucao, Identifica,
        Paletes, Pecas, Bonus, DocPublicidade, DocAssinatura, NumOrdemAssiPub, WUsados, CalculoFacturaDesconto,
        Promocao, ArmazemTemporario, ArmazemTemporario_QtyChecked, Referencia_Troca, Armazem_PMCusto, Armazem_UPCompra, Armazem_UPCusto, IvaCustos_Taxa,
        IvaCustos_Valor, MC_Arm_Perc, MC_Arm_Valor, MC_Farm_Perc, MC_Farm_Valor, MC_Farm_Fee, MC_Farm_INF, MC_Port1041,
        MC_PrecoBase, MC_ValorMargem, MC_Escalao, MC_PVP, MC_PVPMax, MC_PVA, MC_IvaTaxaCompra, DataDisposicao,
        ChaveDevolucao)
    VALUES (
        @Codigo, @Descricao, @Tipo, @Numero, @Ano, @Data, @Preco, @QuantNormal,
        @QuantConvert, @Cubicagem1, @Cubicagem2, @Cubicagem3, @QuantCubicagem, @IvaTabela, @IvaTaxa, @ValorIva,
        @DescontoPer1, @DescontoPer2, @DescontoPer3, @DescontoPerGeral, @ValDescontoGeral, @ValDesconto1, @ValDesconto2, @ValDesconto3,
        @TotalDesconto, @ValDespesa, @DespesaPer, @ValorIliq, @PVPAplicado, @PrecoAplicado, @PMCusto, @UPCompra,
        @UPCusto, @Portes, @Terceiro, @CliFor, @Unidade, @Vendedor, @ComissaoPer, @Armazem,
        @ArmazemDest, @AfectaCli, @AfectaFor, @AfectaStk, @Caixa, @Aplic, @TipoEncomenda, @NumEncomenda,
        @RegiEncomenda, @TipoGuia, @NumGuia, @DataGuia, @Estacao, @Sexo, @Referencia, @Modelo,
        @Cor, @Tamanho, @Comprimento, @Fornece, @ObsLinha, @Chave, @ContaContab, @Fechado,
        @ProdDiversos, @Localizacao, @OutUniCod, @OutUniQuant, @ImpTrans, @Cambio, @ValCambio, @Sinal,
        @VendedorFixo, @Utilizador, @DataSys, @Lote, @DataValidade, @DataFabrico, @Integrou, @TaxaIRS,
        @IncidIRS, @ValorIRS, @NumControlo, @Rotura, @SelecFecha, @Ordem_EDI, @DataDevolucao, @Identifica,
        @Paletes, @Pecas, @Bonus, @DocPublicidade, @DocAssinatura, @NumOrdemAssiPub, @WUsados, @CalculoFacturaDesconto,
        @Promocao, @ArmazemTemporario, @ArmazemTemporario_QtyChecked, @Referencia_Troca, @Armazem_PMCusto, @Armazem_UPCompra, @Armazem_UPCusto, @IvaCustos_Taxa,
        @IvaCustos_Valor, @MC_Arm_Perc, @MC_Arm_Valor, @MC_Farm_Perc, @MC_Farm_Valor, @MC_Farm_Fee, @MC_Farm_INF, @MC_Port1041,
        @MC_PrecoBase, @MC_ValorMargem, @MC_Escalao, @MC_PVP, @MC_PVPMax, @MC_PVA, @MC_IvaTaxaCompra, @DataDisposicao,
        @ChaveDevolucao)
    RETURN SCOPE_IDENTITY()
END
GO

-- MeteNoLogGeral (called from CWAlreRo.LogGeralHash.cs): writes one LogGeral row
CREATE PROCEDURE MeteNoLogGeral
    @Utilizador varchar(2),
    @Modulo varchar(2),
    @Accao varchar(1),
    @Observa text,
    @Descricao varchar(100),
    @Valor money,
    @Tipo varchar(3),
    @Numero varchar(8),
    @Ano varchar(4),
    @Produto varchar(15),
    @Terceiro varchar(10),
    @DataSys varchar(50)
AS
BEGIN
    INSERT INTO LogGeral (Utilizador, Modulo, Accao, Observa, Descricao, Valor, Tipo, Numero, Ano, Produto, Terceiro, DataSys)
    VALUES (@Utilizador, @Modulo, @Accao, @Observa, @Descricao, @Valor, @Tipo, @Numero, @Ano, @Produto, @Terceiro, @DataSys)
    RETURN 0
END
GO
