/*
 * Builds a new, empty SQLite database file on the server for a given db and uid pair and returns a
 * connection string to it, or an error text that starts with "exp_". CriaDBAVVendedor first
 * derives a timestamped file name and refuses to go on if that name is already taken. It then
 * reports the path back through filecreated, creates the file, and runs a long fixed sequence of
 * CREATE TABLE and CREATE INDEX statements over one open connection and one reused command. No
 * rows are ever inserted, so the result is schema only. Most table failures stop the build and
 * close the connection. Index failures, and failures creating the Clientes and Produtos tables,
 * are silently tolerated.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Services;

namespace AldeRel
{
    public partial class AldeRel : EN_IAndroidImport
    {

        #region Funcoes Auxiliares

        #region CriaDBAVVendedor

        private string CriaDBAVVendedor(string db, string uid, ref string filecreated)
        {
            // The file is placed directly under this base directory. Nothing in this method
            // creates that directory, so it has to exist before SQLiteConnection.CreateFile below
            // runs.
            var basePath = MainMod.GetServerBasePath();
            // The name is laid out as base, a hand-written backslash, then db, uid and a
            // local-clock stamp joined by underscores, ending in ".db3___". The stamp runs
            // year_month_day_hour_minute_second, on a 24-hour clock and zero-padded. For base
            // D:\Srv, db Loja and uid 7, the name is D:\Srv\Loja_7_ followed by that stamp and
            // .db3___. db and uid are inserted verbatim. The stamp changes only once per second,
            // so two calls for the same db and uid within one second produce the same name, which
            // is exactly what the File.Exists check below detects.
            var fileName = string.Format("{0}\\{1}_{2}_{3}.db3___", basePath, db, uid, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"));
            // Only an exact name match blocks the build. A file for the same db and uid stamped in
            // a different second does not count, and this method never reopens, removes or reuses
            // an earlier file.
            if (File.Exists(fileName))
            {
                // MainMod.Espera is called with 1000 before the early return. Nothing is created
                // on this path, so a retry gets a different name only once the clock has moved on
                // to a new second.
                MainMod.Espera(1000);
                // "exp_exists" shares the "exp_" prefix with every SQLite failure below, so that
                // prefix alone marks every unsuccessful result of this method. filecreated is left
                // untouched on this path.
                return "exp_exists";
            }
            // filecreated is assigned before the file exists, so every later return, whether
            // success or an "exp_" failure, leaves the caller holding the path of the file this
            // call made. None of the failure paths below delete that file.
            filecreated = fileName;
            // A plain Data Source string with no extra options. It doubles as the success return
            // value, so the caller receives the same text used to open the connection here. For
            // the example above that is "Data Source=D:\Srv\Loja_7_<stamp>.db3___;".
            var connectionString = string.Format("Data Source={0};", fileName);
            // A zero-length file is a valid empty SQLite database, and the connection below
            // attaches to it. Because the file is created before any schema step, any failure from
            // here on leaves a file on disk.
            SQLiteConnection.CreateFile(fileName);
            // The connection is not wrapped in a using block. Each return path below repeats
            // Dispose on the command and Close plus Dispose on the connection by hand, so any new
            // early return has to do the same.
            var connection = new SQLiteConnection(connectionString);
            connection.Open();
            // One command object serves every statement; only CommandText is reassigned between
            // executions. No statement binds parameters, so nothing carries over from one use to
            // the next except the text that gets replaced.
            var command = new SQLiteCommand(connection);
            // journal_mode OFF removes the rollback journal, so each CREATE writes no journal
            // file. Together with synchronous 0 this speeds up the long run of DDL statements. The
            // cost is that an interrupted build may leave the file inconsistent instead of rolled
            // back.
            command.CommandText = "PRAGMA journal_mode = OFF";
            command.ExecuteNonQuery();
            command.CommandText = "PRAGMA synchronous = 0";
            command.ExecuteNonQuery();
            #region ParamGeral

            // Each table is built as a single statement in a fresh StringBuilder. The list opens
            // with NumRegisto and every later fragment begins with a comma. A new column is
            // therefore one Append with a leading comma placed anywhere after NumRegisto, and the
            // closing parenthesis Append must remain last.
            var sql = new StringBuilder();
            sql.Append("Create Table ParamGeral (");
            // Declaring NumRegisto as INTEGER PRIMARY KEY makes it the rowid itself. AUTOINCREMENT
            // means ids of deleted rows are never handed out again, and SQLite tracks the highest
            // id in its internal sqlite_sequence table, which this first such CREATE brings into
            // being. Each table in this method opens with this same column.
            sql.Append("NumRegisto integer primary key autoincrement");
            // COLLATE NOCASE makes equality, ordering, GROUP BY and any index on this column fold
            // only the ASCII letters A to Z. "abc" therefore equals "ABC", but accented pairs such
            // as "é" and "É" still compare as different.
            sql.Append(",Comando text null COLLATE NOCASE ");
            // The declared type integer gives INTEGER affinity. A value bound as the text "1" is
            // stored as the integer 1, while text that does not look numeric, such as "abc", stays
            // text. The word null here only allows NULL, which SQLite already does for any column
            // without NOT NULL.
            sql.Append(",ZerarClientes integer null ");
            sql.Append(",ZerarFornece integer null ");
            sql.Append(",ZerarProduto integer null ");
            // real gives REAL affinity. An integer 5 written here is stored as the floating value
            // 5.0 and reads back as a double, never as an integer.
            sql.Append(",LimiteRecapitulativos real null ");
            sql.Append(",MudNumerAno integer null ");
            sql.Append(",ProdDiversos text null COLLATE NOCASE ");
            sql.Append(",ProdDiversos2 text null COLLATE NOCASE ");
            sql.Append(",CliDiversos text null COLLATE NOCASE ");
            sql.Append(",FornDiversos text null COLLATE NOCASE ");
            sql.Append(",TrataVendedor text null COLLATE NOCASE ");
            // CliArre and CliDec, like ForArre and ForDec below, each carry the same ten suffixes
            // in the same order, from Valor through TotalGeral. The schema itself does not tie the
            // series together, so a suffix added to one series appears in no other.
            sql.Append(",CliArreValor integer null ");
            sql.Append(",CliArreIva integer null ");
            sql.Append(",CliArreDesc integer null ");
            sql.Append(",CliArreMerLin integer null ");
            sql.Append(",CliArreDescLin integer null ");
            sql.Append(",CliArreIvaLin integer null ");
            sql.Append(",CliArreMerGeral integer null ");
            sql.Append(",CliArreDescGeral integer null ");
            sql.Append(",CliArreIvaGeral integer null ");
            sql.Append(",CliArreTotalGeral integer null ");
            sql.Append(",CliDecValor integer null ");
            sql.Append(",CliDecIva integer null ");
            sql.Append(",CliDecDesc integer null ");
            sql.Append(",CliDecMerLin integer null ");
            sql.Append(",CliDecDescLin integer null ");
            sql.Append(",CliDecIvaLin integer null ");
            sql.Append(",CliDecMerGeral integer null ");
            sql.Append(",CliDecDescGeral integer null ");
            sql.Append(",CliDecIvaGeral integer null ");
            sql.Append(",CliDecTotalGeral integer null ");
            sql.Append(",ForArreValor integer null ");
            sql.Append(",ForArreIva integer null ");
            sql.Append(",ForArreDesc integer null ");
            sql.Append(",ForArreMerLin integer null ");
            sql.Append(",ForArreDescLin integer null ");
            sql.Append(",ForArreIvaLin integer null ");
            sql.Append(",ForArreMerGeral integer null ");
            sql.Append(",ForArreDescGeral integer null ");
            sql.Append(",ForArreIvaGeral integer null ");
            sql.Append(",ForArreTotalGeral integer null ");
            sql.Append(",ForDecValor integer null ");
            sql.Append(",ForDecIva integer null ");
            sql.Append(",ForDecDesc integer null ");
            sql.Append(",ForDecMerLin integer null ");
            sql.Append(",ForDecDescLin integer null ");
            sql.Append(",ForDecIvaLin integer null ");
            sql.Append(",ForDecMerGeral integer null ");
            sql.Append(",ForDecDescGeral integer null ");
            sql.Append(",ForDecIvaGeral integer null ");
            sql.Append(",ForDecTotalGeral integer null ");
            // CambioDef is text while ValCambioDef beside it is real. A code and its numeric value
            // sit in separate columns, and the schema does not check them against each other or
            // against the Cambios table.
            sql.Append(",CambioDef text null COLLATE NOCASE ");
            sql.Append(",ValCambioDef real null ");
            sql.Append(",BanArre integer null ");
            sql.Append(",BanDec integer null ");
            // The Cai series is shorter than the Cli and For series. It has only the seven
            // suffixes from MerLin to TotalGeral, with no Valor, Iva or Desc. BanArre and BanDec
            // above are single columns rather than series.
            sql.Append(",CaiArreMerLin integer null ");
            sql.Append(",CaiArreDescLin integer null ");
            sql.Append(",CaiArreIvaLin integer null ");
            sql.Append(",CaiArreMerGeral integer null ");
            sql.Append(",CaiArreDescGeral integer null ");
            sql.Append(",CaiArreIvaGeral integer null ");
            sql.Append(",CaiArreTotalGeral integer null ");
            sql.Append(",CaiDecMerLin integer null ");
            sql.Append(",CaiDecDescLin integer null ");
            sql.Append(",CaiDecIvaLin integer null ");
            sql.Append(",CaiDecMerGeral integer null ");
            sql.Append(",CaiDecDescGeral integer null ");
            sql.Append(",CaiDecIvaGeral integer null ");
            sql.Append(",CaiDecTotalGeral integer null ");
            // CasaDec, CasaDecPreco and CasaDecQuant are plain integers with no CHECK and no
            // DEFAULT. A stored 2 is simply 2; nothing in the schema limits the range.
            sql.Append(",CasaDec integer null ");
            sql.Append(",CasaDecPreco integer null ");
            sql.Append(",CasaDecQuant integer null ");
            // Ano and Mes are text. Under TEXT affinity an integer 9 bound here is stored as "9",
            // and string comparison then puts "10" before "9". Values compared as periods
            // therefore need a fixed width, such as "09".
            sql.Append(",Ano text null COLLATE NOCASE ");
            sql.Append(",Mes text null COLLATE NOCASE ");
            sql.Append(",ControlaAno text null COLLATE NOCASE ");
            sql.Append(",ControlaMes text null COLLATE NOCASE ");
            sql.Append(",ControlaQuant text null COLLATE NOCASE ");
            sql.Append(",GridLine text null COLLATE NOCASE ");
            sql.Append(",ContinuaAdicionar text null COLLATE NOCASE ");
            sql.Append(",AfectaDep text null COLLATE NOCASE ");
            sql.Append(",AfectaLev text null COLLATE NOCASE ");
            sql.Append(",ImpCabecalhos text null COLLATE NOCASE ");
            sql.Append(",ControlaProdutoFornecedor integer null ");
            sql.Append(",LimpaClientes integer null ");
            sql.Append(",LimpaFornecedores integer null ");
            sql.Append(",LimpaCaixa integer null ");
            sql.Append(",LimpaBancos integer null ");
            sql.Append(",TipoSICliD text null COLLATE NOCASE ");
            sql.Append(",TipoSICliC text null COLLATE NOCASE ");
            sql.Append(",TipoSIForD text null COLLATE NOCASE ");
            sql.Append(",TipoSIForC text null COLLATE NOCASE ");
            sql.Append(",TipoSIBanD text null COLLATE NOCASE ");
            sql.Append(",TipoSIBanC text null COLLATE NOCASE ");
            sql.Append(",TipoSIPro text null COLLATE NOCASE ");
            sql.Append(",ControlEspecifico integer null ");
            sql.Append(",Corte1 integer null ");
            sql.Append(",Corte2 integer null ");
            sql.Append(",Divisao real null ");
            sql.Append(",VencData integer null ");
            sql.Append(",TipoSICaiD text null COLLATE NOCASE ");
            sql.Append(",TipoSICaiC text null COLLATE NOCASE ");
            sql.Append(",RegistosVisualizar real null ");
            sql.Append(",FTPServer text null COLLATE NOCASE ");
            sql.Append(",FTPLogin text null COLLATE NOCASE ");
            sql.Append(",FTPPWD text null COLLATE NOCASE ");
            sql.Append(",FTPPath text null COLLATE NOCASE ");
            sql.Append(",AnoCalculo text null COLLATE NOCASE ");
            sql.Append(",ActualizaUPC integer null ");
            sql.Append(",ControlOficial integer null ");
            sql.Append(",Prefixo1Preco integer null ");
            sql.Append(",Prefixo2Preco integer null ");
            sql.Append(",Prefixo1Quant integer null ");
            sql.Append(",Prefixo2Quant integer null ");
            sql.Append(",PrefixoPrecoCorte1 integer null ");
            sql.Append(",PrefixoPrecoCorte2 integer null ");
            sql.Append(",PrefixoQuantCorte1 integer null ");
            sql.Append(",PrefixoQuantCorte2 integer null ");
            sql.Append(",PrefixoPrecoDivisor real null ");
            sql.Append(",PrefixoQuantDivisor real null ");
            sql.Append(",ControlOficialNormal integer null ");
            sql.Append(",LimiteIvaNdNc real null ");
            sql.Append(",ProdutoDespesa text null COLLATE NOCASE ");
            sql.Append(",TaxaDespesa real null ");
            sql.Append(",AnoAntServer text null COLLATE NOCASE ");
            sql.Append(",AnoAntEmpresa text null COLLATE NOCASE ");
            sql.Append(",AnoAntUID text null COLLATE NOCASE ");
            sql.Append(",AnoAntPass text null COLLATE NOCASE ");
            sql.Append(",ControlaIVA_FAF integer null ");
            sql.Append(",NomeEmpresa text null COLLATE NOCASE ");
            sql.Append(",ContribuinteEmpresa text null COLLATE NOCASE ");
            sql.Append(",MoradaEmpresa text null COLLATE NOCASE ");
            sql.Append(",LocalidadeEmpresa text null COLLATE NOCASE ");
            sql.Append(",CodPostEmpresa text null COLLATE NOCASE ");
            sql.Append(",PaisEmpresa text null COLLATE NOCASE ");
            sql.Append(",FormulaCalcCambioB integer null ");
            sql.Append(",FormulaIVACli integer null ");
            sql.Append(",FormulaIVAFor integer null ");
            sql.Append(",PrecoTranfAcertos text null COLLATE NOCASE ");
            sql.Append(",CodigoBarras integer null ");
            sql.Append(",LimpaStocks integer null ");
            sql.Append(",EMail_Assunto text null COLLATE NOCASE ");
            sql.Append(",EMail_CorpoMensagem text null COLLATE NOCASE ");
            sql.Append(",FormulaPrecoMedioCusto text null COLLATE NOCASE ");
            sql.Append(",LancaMesSeguinte integer null ");
            sql.Append(",CtrlBancoReconciliados integer null ");
            sql.Append(",MargemControlo_Activa text null COLLATE NOCASE ");
            sql.Append(",MargemControlo_Margem real null ");
            sql.Append(",MargemControlo_Precario text null COLLATE NOCASE ");
            sql.Append(",MargemControlo_Password text null COLLATE NOCASE ");
            sql.Append(",CapitalSocial real null ");
            sql.Append(",RegistoComercial text null COLLATE NOCASE ");
            sql.Append(",DataEmAberto text null COLLATE NOCASE ");
            sql.Append(",Certificacao text null COLLATE NOCASE ");
            sql.Append(",ActivaHashAntes2011 integer null ");
            sql.Append(",EMail_SMTPServer text null COLLATE NOCASE ");
            sql.Append(",EMail_SMTPLogin text null COLLATE NOCASE ");
            sql.Append(",EMail_SMTPFrom text null COLLATE NOCASE ");
            sql.Append(",EMail_SMTPTo text null COLLATE NOCASE ");
            sql.Append(",EMail_SMTPPassword text null COLLATE NOCASE ");
            sql.Append(",EMail_RecebeRecibo integer null ");
            sql.Append(",EMail_Recibo text null COLLATE NOCASE ");
            sql.Append(",EMail_CertificaPDF integer null ");
            // EMail_FicheiroCertificado is the one BLOB column in ParamGeral. The BLOB declared
            // type applies no conversion, so whatever is bound, whether bytes, text or a number,
            // is stored exactly as given.
            sql.Append(",EMail_FicheiroCertificado BLOB null ");
            sql.Append(",EMail_FicheiroCertificadoNome text null COLLATE NOCASE ");
            sql.Append(",EMail_FicheiroCertificadoData text null COLLATE NOCASE ");
            sql.Append(",EMail_CertificadoPassword text null COLLATE NOCASE ");
            sql.Append(",EMail_CertificadoRazao text null COLLATE NOCASE ");
            sql.Append(",EMail_CertificadoLocalidade text null COLLATE NOCASE ");
            sql.Append(",LocalCarga text null COLLATE NOCASE ");
            sql.Append(",LocalDescarga text null COLLATE NOCASE ");
            sql.Append(",RodapeObserva text null COLLATE NOCASE ");
            sql.Append(",AvisaUpdates integer null ");
            sql.Append(",RuaEmpresa text null COLLATE NOCASE ");
            sql.Append(",PoliciaEmpresa text null COLLATE NOCASE ");
            sql.Append(",DistritoEmpresa text null COLLATE NOCASE ");
            sql.Append(",NomeEmpresaPrint text null COLLATE NOCASE ");
            sql.Append(",dtcctrl text null COLLATE NOCASE ");
            sql.Append(",Export integer null ");
            sql.Append(",ExportPath text null COLLATE NOCASE ");
            sql.Append(",ProdDiversos3 text null COLLATE NOCASE ");
            sql.Append(",ProdDiversos4 text null COLLATE NOCASE ");
            sql.Append(",ProdDiversos5 text null COLLATE NOCASE ");
            sql.Append(",ProdDiversos6 text null COLLATE NOCASE ");
            sql.Append(",ProdDiversos7 text null COLLATE NOCASE ");
            sql.Append(",ProdDiversos8 text null COLLATE NOCASE ");
            sql.Append(",TempoMortos integer null ");
            sql.Append(",DesignaComercial text null COLLATE NOCASE ");
            sql.Append(",LocalizacaoDefault text null COLLATE NOCASE ");
            sql.Append(",ContactosEmpresa text null COLLATE NOCASE ");
            sql.Append(",UsaDesignaComDisplay integer null ");
            sql.Append(",ImpContactosEmpresaTalaoRapido integer null ");
            sql.Append(",DocCliRapidAgrup integer null ");
            sql.Append(",DisplayMostraMudaMesa integer null ");
            sql.Append(",DocCliRapidImpDefere integer null ");
            sql.Append(",DocCliRapidImpPagaComo integer null ");
            sql.Append(",ProdutoArredDivideMesa text null COLLATE NOCASE ");
            sql.Append(",LcSede text null COLLATE NOCASE ");
            sql.Append(",Email_SSL integer null ");
            sql.Append(",Email_Port integer null ");
            sql.Append(",Telefone text null COLLATE NOCASE ");
            sql.Append(",Fax text null COLLATE NOCASE ");
            sql.Append(",Email text null COLLATE NOCASE ");
            sql.Append(",WebSite text null COLLATE NOCASE ");
            sql.Append(",Saft_Estabelec text null COLLATE NOCASE ");
            sql.Append(",Saft_ProdPatamar text null COLLATE NOCASE ");
            sql.Append(",Saft_ProductDescriptionDefault text null COLLATE NOCASE ");
            sql.Append(",Saft_IvaIseRegiao text null COLLATE NOCASE ");
            sql.Append(",Saft_ExpAuto integer null ");
            sql.Append(",Saft_ExpAutoAnoIni text null COLLATE NOCASE ");
            sql.Append(",Saft_ExpAutoDiaIni integer null ");
            sql.Append(",Saft_ExpAutoDiaFim integer null ");
            sql.Append(",Saft_ExpAutoListaUtil text null COLLATE NOCASE ");
            sql.Append(",Retalhista integer null ");
            sql.Append(",FS_AplicaLimites integer null ");
            sql.Append(",FS_LimiteBens real null ");
            sql.Append(",FS_LimiteBensServicos real null ");
            sql.Append(",ModoEnvioAT integer null ");
            sql.Append(",FS_LimiteBensIvaInc integer null ");
            sql.Append(",FS_LimiteBensServicosIvaInc integer null ");
            sql.Append(",FS_NaoPermirirFecharComIvaIsento integer null ");
            sql.Append(",PropoeSegSaida integer null ");
            sql.Append(",DocCliRapidSubsContribDiv integer null ");
            sql.Append(",DocCliRapidSubsContribDiv_TxtImp text null COLLATE NOCASE ");
            sql.Append(",DocCliRapidTextoPago text null COLLATE NOCASE ");
            sql.Append(",DocCliRapidModelo integer null ");
            sql.Append(",DocCliRapidTextoFimDoc text null COLLATE NOCASE ");
            sql.Append(",DocCliRapidImpRecS integer null ");
            sql.Append(",DocCliRapidImpCodCli integer null ");
            sql.Append(",DocCliRapidImpCarDescFact integer null ");
            sql.Append(",DocCliRapidImpCarDescTMesa integer null ");
            sql.Append(",Saft_WebSubUtilizador text null COLLATE NOCASE ");
            sql.Append(",Saft_WebPassword text null COLLATE NOCASE ");
            sql.Append(",Saft_WebCertificadoJalridor text null COLLATE NOCASE ");
            sql.Append(",Saft_WebCertificadoAT text null COLLATE NOCASE ");
            sql.Append(",DesactivaEnvioTempoReal integer null ");
            sql.Append(",Saft_WebIgnoraDocZero integer null ");
            sql.Append(",Saft_WebTimeout integer null ");
            sql.Append(",Carga_ArmazemDescricao text null COLLATE NOCASE ");
            sql.Append(",Carga_Localizacao text null COLLATE NOCASE ");
            sql.Append(",ObrigaSujPassivo integer null ");
            sql.Append(",Transp_ModoReporte integer null ");
            sql.Append(",Transp_DataIniReporte text null COLLATE NOCASE ");
            sql.Append(",Transp_TipoAviso integer null ");
            sql.Append(",Transp_TempoAvisos integer null ");
            sql.Append(",Transp_ListaUtilAvisos text null COLLATE NOCASE ");
            sql.Append(",Transp_WebSubUtilizador text null COLLATE NOCASE ");
            sql.Append(",Transp_WebPassword text null COLLATE NOCASE ");
            sql.Append(",Transp_DesactivaEnvioTempoReal integer null ");
            sql.Append(",Transp_WebTimeout integer null ");
            sql.Append(",Saft_SistemaFacturacao text null COLLATE NOCASE ");
            sql.Append(",Saft_TercNif text null COLLATE NOCASE ");
            sql.Append(",Saft_TercNome text null COLLATE NOCASE ");
            sql.Append(",Saft_TercLocBD text null COLLATE NOCASE ");
            sql.Append(",Transp_SoImpComCodigo integer null ");
            sql.Append(",CAE text null COLLATE NOCASE ");
            sql.Append(",DocCliRapidImpSaldoCli integer null ");
            sql.Append(",DocCliRapidNumDecTotal integer null ");
            sql.Append(",Transp_ActivaLog integer null ");
            sql.Append(",DocCliRapidImpHora integer null ");
            sql.Append(",DescRef0 text null COLLATE NOCASE ");
            sql.Append(",DescRef1 text null COLLATE NOCASE ");
            sql.Append(",CodBarrasDinamico integer null ");
            sql.Append(",UsaAtalhoPro integer null ");
            sql.Append(",InibirCheckValoresMovCliPro integer null ");
            sql.Append(",CasaDecQuantOutUni integer null ");
            sql.Append(",PermiteRefOutrosPro integer null ");
            sql.Append(",Rest2 integer null ");
            sql.Append(",DocCliRapidImpLogo integer null ");
            // This closes ParamGeral. Nothing in this method inserts a row, so the finished file
            // holds this table empty. Any reader that expects a single settings row gets none
            // until something else writes one.
            sql.Append(")");

            // This is the first fatal step. Any SQLiteException here disposes the command, closes
            // and disposes the connection, and returns "exp_" plus the message, leaving the file
            // on disk with no user tables. The same catch body is repeated after each fatal table
            // below, so changing the cleanup means changing every copy.
            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }

            #endregion
            #region TabTipoMov

            // TabTipoMov follows the same pattern. No table in this method declares a foreign key
            // or a REFERENCES clause, so the order of the CREATE statements matters only for which
            // tables already exist when an early return happens.
            sql = new StringBuilder();
            sql.Append("Create Table TabTipoMov (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Descricao text null COLLATE NOCASE ");
            sql.Append(",Modulo text null COLLATE NOCASE ");
            sql.Append(",AfectaIva integer null ");
            sql.Append(",Proforma integer null ");
            sql.Append(",GuiaTransp integer null ");
            sql.Append(",AfectaCli text null COLLATE NOCASE ");
            sql.Append(",AfectaFor text null COLLATE NOCASE ");
            sql.Append(",AfectaBan text null COLLATE NOCASE ");
            sql.Append(",AfectaCaixa text null COLLATE NOCASE ");
            sql.Append(",AfectaStk text null COLLATE NOCASE ");
            sql.Append(",Observa text null COLLATE NOCASE ");
            sql.Append(",Situacao text null COLLATE NOCASE ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            // datetime is not one of SQLite's storage classes. By SQLite's affinity rules this
            // declared type gets NUMERIC affinity, so text such as "12" or "12.5" is stored as a
            // number, while text with separators that cannot parse as a number stays text.
            sql.Append(",DataSys datetime null ");
            sql.Append(",UltNumero text null COLLATE NOCASE ");
            sql.Append(",ImpDoc text null COLLATE NOCASE ");
            sql.Append(",AbreCaixa text null COLLATE NOCASE ");
            sql.Append(",Vias integer null ");
            sql.Append(",PermiteLancarStkZero integer null ");
            sql.Append(",EfectuaReconciliacao integer null ");
            sql.Append(",CopiaDocumentoOriginal integer null ");
            sql.Append(",ControloHash integer null ");
            sql.Append(",TipoMovClassifica text null COLLATE NOCASE ");
            sql.Append(",IncrementaMes integer null ");
            sql.Append(",CopiaDocumentoOriginal_Manual integer null ");
            // Foto reserves no space until a value is written. A NULL, the state of every row that
            // never sets it, costs almost nothing in the file.
            sql.Append(",Foto BLOB null ");
            sql.Append(",JALRIDOR text null COLLATE NOCASE ");
            sql.Append(",Ordena integer null ");
            sql.Append(",Adiantamento integer null ");
            sql.Append(",AutoFacturacao integer null ");
            sql.Append(",MotivoIseIva text null COLLATE NOCASE ");
            sql.Append(",TipoSubstitui text null COLLATE NOCASE ");
            sql.Append(",JaExistiaAntesEquivalencias integer null ");
            sql.Append(",AutoFacturacaoPedeAtrib integer null ");
            sql.Append(",ImpDoc2Via text null COLLATE NOCASE ");
            sql.Append(",DocCopiaConfirmaEnvioWebS integer null ");
            sql.Append(",PedeDadosTransp integer null ");
            sql.Append(",DocTranspEnviaAT integer null ");
            sql.Append(",PedeRefGuia integer null ");
            sql.Append(",DocContaTerc integer null ");
            sql.Append(",GtTipoCriar text null COLLATE NOCASE ");
            sql.Append(",CopiaDocumentoOriginal_Integrado integer null ");
            sql.Append(",IvaCaixaTipoCriar text null COLLATE NOCASE ");
            sql.Append(",IVACaixa integer null ");
            sql.Append(")");

            // A failure here returns with only ParamGeral created. The caller learns the SQLite
            // message but nothing else about which step failed, so the message is the only clue to
            // the table involved.
            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }

            #endregion
            #region Clientes

            // Clientes is one of the two tables whose creation is not fatal: its error is
            // swallowed below and the build carries on. Its NOCASE Codigo column is the key of the
            // unique index that follows.
            sql = new StringBuilder();
            // SQL keywords are case-insensitive in SQLite, so this lowercase create table behaves
            // exactly like Create Table elsewhere in the method.
            sql.Append("create table Clientes (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Descricao text null COLLATE NOCASE ");
            sql.Append(",Situacao text null COLLATE NOCASE ");
            sql.Append(",Grupo text null COLLATE NOCASE ");
            sql.Append(",Familia text null COLLATE NOCASE ");
            sql.Append(",Diversos text null COLLATE NOCASE ");
            sql.Append(",Subfamilia text null COLLATE NOCASE ");
            sql.Append(",Deferencia text null COLLATE NOCASE ");
            sql.Append(",Morada text null COLLATE NOCASE ");
            sql.Append(",Local text null COLLATE NOCASE ");
            sql.Append(",CodPost text null COLLATE NOCASE ");
            sql.Append(",Contribuinte text null COLLATE NOCASE ");
            sql.Append(",Telefone text null COLLATE NOCASE ");
            sql.Append(",Fax text null COLLATE NOCASE ");
            sql.Append(",PrecoStock text null COLLATE NOCASE ");
            sql.Append(",Vendedor text null COLLATE NOCASE ");
            // CondPag is real here, but MovCliente declares its own CondPag as integer. Copying
            // 30.0 into MovCliente stores the integer 30. Copying 30.5 keeps 30.5 as a real,
            // because INTEGER affinity converts only values that survive the change without loss.
            sql.Append(",LimiteCredito real null ");
            sql.Append(",CondPag real null ");
            sql.Append(",Desconto1 real null ");
            sql.Append(",Desconto2 real null ");
            sql.Append(",Desconto3 real null ");
            sql.Append(",Email text null COLLATE NOCASE ");
            sql.Append(",Site text null COLLATE NOCASE ");
            sql.Append(",TipoCli text null COLLATE NOCASE ");
            sql.Append(",Observa text null COLLATE NOCASE ");
            // ArreValor through DecTotalGeral repeat ParamGeral's ten Arre and ten Dec suffixes
            // without the Cli prefix. Each Clientes row can therefore hold its own values for that
            // same set of suffixes.
            sql.Append(",ArreValor integer null ");
            sql.Append(",ArreIva integer null ");
            sql.Append(",ArreDesc integer null ");
            sql.Append(",ArreMerLin integer null ");
            sql.Append(",ArreDescLin integer null ");
            sql.Append(",ArreIvaLin integer null ");
            sql.Append(",ArreMerGeral integer null ");
            sql.Append(",ArreDescGeral integer null ");
            sql.Append(",ArreIvaGeral integer null ");
            sql.Append(",ArreTotalGeral integer null ");
            sql.Append(",DecValor integer null ");
            sql.Append(",DecIva integer null ");
            sql.Append(",DecDesc integer null ");
            sql.Append(",DecMerLin integer null ");
            sql.Append(",DecDescLin integer null ");
            sql.Append(",DecIvaLin integer null ");
            sql.Append(",DecMerGeral integer null ");
            sql.Append(",DecDescGeral integer null ");
            sql.Append(",DecIvaGeral integer null ");
            sql.Append(",DecTotalGeral integer null ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            // DataSys is declared "datetime null" here, as in most tables. The client group tables
            // below declare it as "datetime" alone, which behaves the same way because SQLite
            // accepts NULL unless NOT NULL is written.
            sql.Append(",DataSys datetime null ");
            sql.Append(",CliVendedor integer null ");
            sql.Append(",Vendedores text null COLLATE NOCASE ");
            sql.Append(",PagaComo text null COLLATE NOCASE ");
            sql.Append(",ClienteIRS integer null ");
            sql.Append(",Telemovel text null COLLATE NOCASE ");
            sql.Append(",DocVencDiasControlo integer null ");
            sql.Append(",DocVencRecebeAviso integer null ");
            sql.Append(",DocVencBloqueiaFacturas integer null ");
            sql.Append(",DocVencBloqueiaDevolucoes integer null ");
            sql.Append(",DocVencVPronto_NA integer null ");
            sql.Append(",DocVencRecebimentos integer null ");
            sql.Append(",DocVencUtilizador text null COLLATE NOCASE ");
            sql.Append(",FormulaIVA integer null ");
            sql.Append(",Impostos text null COLLATE NOCASE ");
            sql.Append(",DescricaoOutra text null COLLATE NOCASE ");
            sql.Append(",Template integer null ");
            sql.Append(",TemplateDescricao text null COLLATE NOCASE ");
            sql.Append(",Policia text null COLLATE NOCASE ");
            sql.Append(",Rua text null COLLATE NOCASE ");
            sql.Append(",Distrito text null COLLATE NOCASE ");
            sql.Append(",Pais text null COLLATE NOCASE ");
            sql.Append(",DescontoPP real null ");
            sql.Append(",DataCriacao text null COLLATE NOCASE ");
            sql.Append(",DescontoFinanceiroPerc real null ");
            sql.Append(",TaxaAgravamento real null ");
            sql.Append(",DescontoTabelado text null COLLATE NOCASE ");
            sql.Append(",DataNascimento text null COLLATE NOCASE ");
            sql.Append(",DocVencBloqueiaGuias integer null ");
            sql.Append(",IgnoraSendMail integer null ");
            sql.Append(",SujeitoPassivo integer null ");
            sql.Append(",TipoRetencao text null COLLATE NOCASE ");
            sql.Append(",MotivoRetencao text null COLLATE NOCASE ");
            sql.Append(",IgnoraSendSMS integer null ");
            sql.Append(",IVACaixa integer null ");
            sql.Append(",NaoUsaPontos integer null ");
            sql.Append(",CartaoPontos text null COLLATE NOCASE ");
            sql.Append(",DataAdesaoPontos text null COLLATE NOCASE ");
            sql.Append(")");

            // Only ExecuteNonQuery sits inside the try on this non-fatal path. Assigning
            // CommandText cannot raise a SQLiteException, so it is left outside.
            command.CommandText = sql.ToString();
            // The empty catch drops any SQLiteException, so a Clientes table that cannot be
            // created does not stop the build. The method can still return the success string for
            // a file without it, and both index statements after it then fail on the missing table
            // and are swallowed too.
            try { command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { }

            sql = new StringBuilder();
            // The unique index on Codigo inherits the column's NOCASE collation, so "c01" and
            // "C01" cannot both be stored. Any number of rows may have a NULL Codigo, because
            // SQLite treats NULLs as distinct in a unique index. The violation is raised on
            // insert, not here.
            sql.Append("CREATE UNIQUE INDEX idx_Clientes0 ON Clientes (Codigo)");
            command.CommandText = sql.ToString();
            // Index failures never stop the build. If this one fails, the file is still returned,
            // and Clientes then accepts duplicate codes because nothing else in the schema refuses
            // them.
            try { command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { }

            sql = new StringBuilder();
            // A plain, non-unique index on Descricao. It also uses NOCASE, so case-insensitive
            // equality and ORDER BY on Descricao can use the index; it rejects no duplicates.
            sql.Append("CREATE INDEX idx_Clientes1 ON Clientes (Descricao)");
            command.CommandText = sql.ToString();
            try { command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { }

            // TabGrupoCli, TabFamCli and TabSubFamCli share one shape: Codigo, Descricao, Observa,
            // Utilizador and DataSys. Unlike Clientes they are fatal, so a failure here returns
            // "exp_" even though a Clientes failure just before was ignored.
            sql = new StringBuilder();
            sql.Append("Create Table TabGrupoCli (");
            sql.Append("NumRegisto integer primary key autoincrement");
            // The space after each comma in these fragments is only whitespace; ", Codigo" and
            // ",Codigo" parse identically.
            sql.Append(", Codigo text null COLLATE NOCASE");
            sql.Append(", Descricao text null COLLATE NOCASE");
            sql.Append(", Observa text null COLLATE NOCASE");
            sql.Append(", Utilizador text null COLLATE NOCASE");
            sql.Append(", DataSys datetime");
            sql.Append(")");

            // Returning here leaves ParamGeral and TabTipoMov in the file, along with whatever of
            // Clientes and its two indexes succeeded.
            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }

            // Same columns as TabGrupoCli. None of the three group tables has an index or unique
            // key on Codigo, so two rows with the same code are both accepted.
            sql = new StringBuilder();
            sql.Append("Create Table TabFamCli (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(", Codigo text null COLLATE NOCASE");
            sql.Append(", Descricao text null COLLATE NOCASE");
            sql.Append(", Observa text null COLLATE NOCASE");
            sql.Append(", Utilizador text null COLLATE NOCASE");
            sql.Append(", DataSys datetime");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }

            // The third table of the client group. If it fails, TabGrupoCli and TabFamCli remain
            // in the file and nothing after this point is created.
            sql = new StringBuilder();
            sql.Append("Create Table TabSubFamCli (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(", Codigo text null COLLATE NOCASE");
            sql.Append(", Descricao text null COLLATE NOCASE");
            sql.Append(", Observa text null COLLATE NOCASE");
            sql.Append(", Utilizador text null COLLATE NOCASE");
            sql.Append(", DataSys datetime");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }

            #endregion
            #region Produtos

            // Produtos is handled like Clientes: its CREATE and both of its indexes are non-fatal.
            // A missing Produtos table therefore does not change what the method returns.
            sql = new StringBuilder();
            sql.Append("create table Produtos (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Descricao text null COLLATE NOCASE ");
            sql.Append(",Situacao text null COLLATE NOCASE ");
            sql.Append(",Servico text null COLLATE NOCASE ");
            sql.Append(",Portes text null COLLATE NOCASE ");
            sql.Append(",Especial text null COLLATE NOCASE ");
            sql.Append(",Grupo text null COLLATE NOCASE ");
            sql.Append(",Familia text null COLLATE NOCASE ");
            sql.Append(",SubFamilia text null COLLATE NOCASE ");
            sql.Append(",ForneceExterno text null COLLATE NOCASE ");
            sql.Append(",CodigoProForneceExterno text null COLLATE NOCASE ");
            // The price, cost, margin and discount columns are real, so the amounts are binary
            // floating point. Adding stored values 0.1 and 0.2 gives 0.30000000000000004 rather
            // than exactly 0.3, so exact equality tests on sums can fail.
            sql.Append(",UltPrecoCompra real null ");
            sql.Append(",UltPrecoCusto real null ");
            sql.Append(",UltPrecoFactura real null ");
            sql.Append(",PrecoMedioCusto real null ");
            sql.Append(",UnidadeCompra text null COLLATE NOCASE ");
            sql.Append(",UnidadeVenda text null COLLATE NOCASE ");
            sql.Append(",PrecoVenda1 real null ");
            sql.Append(",PrecoVenda2 real null ");
            sql.Append(",PrecoVenda3 real null ");
            sql.Append(",PrecoVenda4 real null ");
            sql.Append(",Margem1 real null ");
            sql.Append(",Margem2 real null ");
            sql.Append(",Margem3 real null ");
            sql.Append(",Margem4 real null ");
            sql.Append(",DescontoCompra1 real null ");
            sql.Append(",DescontoCompra2 real null ");
            sql.Append(",DescontoCompra3 real null ");
            sql.Append(",DescontoVenda1 real null ");
            sql.Append(",DescontoVenda2 real null ");
            sql.Append(",DescontoVenda3 real null ");
            sql.Append(",IvaTabVenda text null COLLATE NOCASE ");
            sql.Append(",IvaTaxaVenda real null ");
            sql.Append(",IvaTabCompra text null COLLATE NOCASE ");
            sql.Append(",IvaTaxaCompra real null ");
            sql.Append(",ActualizaPreco text null COLLATE NOCASE ");
            sql.Append(",ActualizaTudo text null COLLATE NOCASE ");
            sql.Append(",StkMaximo real null ");
            sql.Append(",StkMinimo real null ");
            sql.Append(",StkPontoEncomenda real null ");
            sql.Append(",VendedorHabitual text null COLLATE NOCASE ");
            sql.Append(",DespesaUnidade real null ");
            sql.Append(",Observa text null COLLATE NOCASE ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",CtrlExistencia text null COLLATE NOCASE ");
            sql.Append(",PropoeDespesa text null COLLATE NOCASE ");
            sql.Append(",DespesaUnidadePerc real null ");
            sql.Append(",DespValor text null COLLATE NOCASE ");
            sql.Append(",DespPercent text null COLLATE NOCASE ");
            sql.Append(",ActualizaPorUPCusto integer null ");
            sql.Append(",ActualizaPorPMC integer null ");
            sql.Append(",ConverteUnidade integer null ");
            sql.Append(",ConverteUnidadeVal real null ");
            // No length is declared for Foto. Any bytes bound here are kept exactly as written,
            // and an image and a NULL can sit side by side in different rows.
            sql.Append(",Foto BLOB null ");
            sql.Append(",QtyConverteEtiquetas real null ");
            sql.Append(",UltPrecoCompraCIva real null ");
            sql.Append(",DataUltCompra text null COLLATE NOCASE ");
            sql.Append(",DataUltVenda text null COLLATE NOCASE ");
            sql.Append(",TaxaIRS real null ");
            sql.Append(",ImpCopa integer null ");
            sql.Append(",DescricaoAgeMar text null COLLATE NOCASE ");
            sql.Append(",OrderEtiquetas text null COLLATE NOCASE ");
            sql.Append(",DataCriacao text null COLLATE NOCASE ");
            sql.Append(",LocalizacaoVirtual text null COLLATE NOCASE ");
            sql.Append(",AdicionaOutrosImpostosAoValorDasVendas integer null ");
            sql.Append(",PrecoActualizado integer null ");
            sql.Append(",Template integer null ");
            sql.Append(",TemplateDescricao text null COLLATE NOCASE ");
            sql.Append(",ValorImposto real null ");
            sql.Append(",Pesagem integer null ");
            sql.Append(",DescontoTabelado text null COLLATE NOCASE ");
            sql.Append(",ActualizaPorUPCompra integer null ");
            sql.Append(",FormulaEncomenda integer null ");
            sql.Append(",FormulaEncomenda_Percent real null ");
            sql.Append(",FormulaEncomenda_Meses integer null ");
            sql.Append(",PesagemFAF integer null ");
            sql.Append(",TipoProduto text null COLLATE NOCASE ");
            sql.Append(",Rest_Ordena integer null ");
            sql.Append(",Zona text null COLLATE NOCASE ");
            sql.Append(",TemImagem integer null ");
            sql.Append(",ControloRef integer null ");
            sql.Append(",ControloRef_Separa integer null ");
            sql.Append(",PrecoCalculoMargens text null COLLATE NOCASE ");
            sql.Append(",PropoeAlteraPOS integer null ");
            sql.Append(",OutUnidades integer null ");
            sql.Append(",ClassInventario text null COLLATE NOCASE ");
            sql.Append(",ControloRef_DtValidade integer null ");
            sql.Append(")");

            command.CommandText = sql.ToString();
            // The error is swallowed, so the build moves on to TabGrupoPro whatever happens to
            // Produtos.
            try { command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { }

            sql = new StringBuilder();
            // With NOCASE, codes "p1" and "P1" collide, and the check runs on every later insert
            // into Produtos. Building a unique index over rows that already repeat would fail, but
            // the table here has only just been created and holds no rows.
            sql.Append("CREATE UNIQUE INDEX idx_Produtos0 ON Produtos (Codigo)");
            command.CommandText = sql.ToString();
            try { command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { }

            sql = new StringBuilder();
            // A non-unique index on Descricao. Its failure is ignored like that of the other
            // indexes.
            sql.Append("CREATE INDEX idx_Produtos1 ON Produtos (Descricao)");
            command.CommandText = sql.ToString();
            try { command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { }

            // TabGrupoPro, TabFamPro and TabSubFamPro share one shape that differs from the client
            // group tables. Observa comes after DataSys, and there is an extra integer column,
            // IgnoraPOS.
            sql = new StringBuilder();
            sql.Append("Create Table TabGrupoPro (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Descricao text null COLLATE NOCASE ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",Observa text null COLLATE NOCASE ");
            sql.Append(",IgnoraPOS integer null ");
            sql.Append(")");

            // From here a failure is fatal again, even though Produtos itself was not. Rows
            // written later to these tables are not checked against Produtos or against each
            // other.
            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }

            sql = new StringBuilder();
            sql.Append("Create Table TabFamPro (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Descricao text null COLLATE NOCASE ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",Observa text null COLLATE NOCASE ");
            sql.Append(",IgnoraPOS integer null ");
            sql.Append(")");

            // If TabFamPro fails, TabGrupoPro exists but TabSubFamPro and every later table do
            // not.
            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }

            sql = new StringBuilder();
            sql.Append("Create Table TabSubFamPro (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Descricao text null COLLATE NOCASE ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",Observa text null COLLATE NOCASE ");
            sql.Append(",IgnoraPOS integer null ");
            sql.Append(")");

            // The last of the product group tables. A failure here leaves at most nine tables, and
            // Clientes and Produtos are among them only if their silent steps succeeded.
            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }

            #endregion
            #region TabIva

            // TabIva pairs a text Codigo with a real Taxa. It has no index or unique key, so the
            // same Codigo can appear on several rows.
            sql = new StringBuilder();
            sql.Append("Create Table TabIva (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Descricao text null COLLATE NOCASE ");
            // Taxa is real, so a rate written as 23 is stored as 23.0. The schema does not say
            // whether it is a percentage or a fraction; that depends entirely on the code that
            // reads it.
            sql.Append(",Taxa real null ");
            sql.Append(",Zona text null COLLATE NOCASE ");
            sql.Append(",Incluido integer null ");
            sql.Append(",CompraVenda text null COLLATE NOCASE ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",IvaServicos text null COLLATE NOCASE ");
            sql.Append(",IvaPortes text null COLLATE NOCASE ");
            sql.Append(",TaxaInerente real null ");
            sql.Append(",Situacao text null COLLATE NOCASE ");
            sql.Append(",Saft_TipoImpostoDescricao text null COLLATE NOCASE ");
            sql.Append(",Saft_TipoTaxa text null COLLATE NOCASE ");
            sql.Append(",Saft_TipoTaxaDescricao text null COLLATE NOCASE ");
            sql.Append(",Saft_TipoImposto text null COLLATE NOCASE ");
            sql.Append(",Saft_TaxCountryRegion text null COLLATE NOCASE ");
            sql.Append(",Saft_TaxExpirationDate text null COLLATE NOCASE ");
            sql.Append(",Saft_TaxType text null COLLATE NOCASE ");
            sql.Append(",Saft_TaxCode text null COLLATE NOCASE ");
            sql.Append(",Saft_Description text null COLLATE NOCASE ");
            sql.Append(",Saft_TaxExemptionReason text null COLLATE NOCASE ");
            // Equivalencia is free text. Nothing in the schema checks it against another TabIva
            // Codigo, so it can point at a code that does not exist.
            sql.Append(",Equivalencia text null COLLATE NOCASE ");
            sql.Append(",JALRIDOR text null COLLATE NOCASE ");
            sql.Append(",MotivoIseIva text null COLLATE NOCASE ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }

            #endregion
            #region TabPostal

            // TabPostal is fatal to create, but the two indexes that follow are not.
            sql = new StringBuilder();
            sql.Append("Create Table TabPostal (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Descricao text null COLLATE NOCASE ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",Rua text null COLLATE NOCASE ");
            sql.Append(",Distrito text null COLLATE NOCASE ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }

            sql = new StringBuilder();
            // A non-unique index on Codigo, so repeated codes are allowed here. The Clientes and
            // Produtos indexes on Codigo are unique instead.
            sql.Append("CREATE INDEX idx_TabPostal1 ON TabPostal (Codigo)");

            command.CommandText = sql.ToString();
            try { command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { }

            sql = new StringBuilder();
            // The second index, on Descricao. Both TabPostal indexes are plain, and an error from
            // either is swallowed.
            sql.Append("CREATE INDEX idx_TabPostal2 ON TabPostal (Descricao)");

            command.CommandText = sql.ToString();
            try { command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { }

            #endregion
            #region TabUnidades

            // TabUnidades holds a real Quantidade and an integer SoMovimentaUnidade. Failure is
            // fatal, and Codigo has no uniqueness.
            sql = new StringBuilder();
            sql.Append("Create Table TabUnidades (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Descricao text null COLLATE NOCASE ");
            sql.Append(",Quantidade real null ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",SoMovimentaUnidade integer null ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region TabVendedor

            // TabVendedor carries five Limite and five Comissao real columns, numbered 1 to 5.
            // TabVendedorProduto and TabVendedorTipos below repeat the same ten columns, so a
            // sixth tier would have to be added to all three tables.
            sql = new StringBuilder();
            sql.Append("Create Table TabVendedor (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Descricao text null COLLATE NOCASE ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",Limite_1 real null ");
            sql.Append(",Limite_2 real null ");
            sql.Append(",Limite_3 real null ");
            sql.Append(",Limite_4 real null ");
            sql.Append(",Limite_5 real null ");
            sql.Append(",Comissao_1 real null ");
            sql.Append(",Comissao_2 real null ");
            sql.Append(",Comissao_3 real null ");
            sql.Append(",Comissao_4 real null ");
            sql.Append(",Comissao_5 real null ");
            // Limite, Acumulado, Quantidade and Valores are text columns, separate from the
            // numbered real Limite_n columns. Limite and Limite_1 are different identifiers, so
            // both exist side by side.
            sql.Append(",Limite text null COLLATE NOCASE ");
            sql.Append(",Acumulado text null COLLATE NOCASE ");
            sql.Append(",Quantidade text null COLLATE NOCASE ");
            sql.Append(",Valores text null COLLATE NOCASE ");
            sql.Append(",Contactos text null COLLATE NOCASE ");
            sql.Append(",Sexo text null COLLATE NOCASE ");
            sql.Append(",Acumulativo integer null ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region HistoricoObs

            // HistoricoObs keys observations by the text columns Codigo and Produto. It has no
            // index, so a search by either column reads every row.
            sql = new StringBuilder();
            sql.Append("Create Table HistoricoObs (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Observa text null COLLATE NOCASE ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",Produto text null COLLATE NOCASE ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region Cambios

            // Cambios keeps the rate in a real Valor. ISO4217 is ordinary NOCASE text, so "eur"
            // and "EUR" compare as equal, and nothing checks the length or the letters.
            sql = new StringBuilder();
            sql.Append("Create Table Cambios (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Abreviatura text null COLLATE NOCASE ");
            sql.Append(",Simbolo text null COLLATE NOCASE ");
            sql.Append(",Valor real null ");
            sql.Append(",DataActualiza text null COLLATE NOCASE ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",UnidSing text null COLLATE NOCASE ");
            sql.Append(",UnidPlur text null COLLATE NOCASE ");
            sql.Append(",DecSing text null COLLATE NOCASE ");
            sql.Append(",DecPlur text null COLLATE NOCASE ");
            sql.Append(",ISO4217 text null COLLATE NOCASE ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region UtilConfGeral

            // UtilConfGeral uses text for some switch-like columns and integer for others. A 1
            // written into a text column is stored as "1", and under NOCASE text comparison "1" is
            // not equal to the integer 1, so readers must match the declared type.
            sql = new StringBuilder();
            sql.Append("Create Table UtilConfGeral (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",Caixa text null COLLATE NOCASE ");
            sql.Append(",AltCaixa text null COLLATE NOCASE ");
            sql.Append(",TipoFac text null COLLATE NOCASE ");
            sql.Append(",AbreCaixa text null COLLATE NOCASE ");
            sql.Append(",Utiliz text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",OnLine text null COLLATE NOCASE ");
            sql.Append(",VendaPronto text null COLLATE NOCASE ");
            sql.Append(",VendaCredito text null COLLATE NOCASE ");
            sql.Append(",DVendaPronto text null COLLATE NOCASE ");
            sql.Append(",DVendaCredito text null COLLATE NOCASE ");
            sql.Append(",Guia text null COLLATE NOCASE ");
            sql.Append(",ParaQuant text null COLLATE NOCASE ");
            sql.Append(",ParaPreco text null COLLATE NOCASE ");
            sql.Append(",Precario text null COLLATE NOCASE ");
            sql.Append(",PVP text null COLLATE NOCASE ");
            sql.Append(",Descontos text null COLLATE NOCASE ");
            sql.Append(",Desconto1 text null COLLATE NOCASE ");
            sql.Append(",Desconto2 text null COLLATE NOCASE ");
            sql.Append(",Desconto3 text null COLLATE NOCASE ");
            sql.Append(",ParaDesc1 text null COLLATE NOCASE ");
            sql.Append(",ParaDesc2 text null COLLATE NOCASE ");
            sql.Append(",ParaDesc3 text null COLLATE NOCASE ");
            sql.Append(",ParaDescGeral text null COLLATE NOCASE ");
            sql.Append(",DescGeral text null COLLATE NOCASE ");
            sql.Append(",ParaIva text null COLLATE NOCASE ");
            sql.Append(",ParaUniVenda text null COLLATE NOCASE ");
            // ParaObsLin is integer, while ParaObsLinha further down is text. They are separate
            // columns despite the similar names.
            sql.Append(",ParaObsLin integer null ");
            sql.Append(",ParaData text null COLLATE NOCASE ");
            sql.Append(",ParaNum text null COLLATE NOCASE ");
            sql.Append(",ParaVend text null COLLATE NOCASE ");
            sql.Append(",VendDef text null COLLATE NOCASE ");
            sql.Append(",VendedorUtil text null COLLATE NOCASE ");
            sql.Append(",ParaObsExtrato integer null ");
            sql.Append(",ParaObsGerais integer null ");
            sql.Append(",ParaCargas text null COLLATE NOCASE ");
            sql.Append(",AltTipoMov text null COLLATE NOCASE ");
            sql.Append(",ClientesDiv text null COLLATE NOCASE ");
            sql.Append(",ActivaAtribuicoes text null COLLATE NOCASE ");
            sql.Append(",GuiaTransp text null COLLATE NOCASE ");
            sql.Append(",Excepcao integer null ");
            sql.Append(",QuantDef real null ");
            sql.Append(",ParaObsLinha text null COLLATE NOCASE ");
            sql.Append(",AltDescritPro text null COLLATE NOCASE ");
            sql.Append(",MensagCli text null COLLATE NOCASE ");
            sql.Append(",MensagFor text null COLLATE NOCASE ");
            sql.Append(",MensagPro text null COLLATE NOCASE ");
            sql.Append(",MensagProPMC text null COLLATE NOCASE ");
            sql.Append(",DocAberto text null COLLATE NOCASE ");
            sql.Append(",MensagDocVencFor text null COLLATE NOCASE ");
            sql.Append(",BloqProduto text null COLLATE NOCASE ");
            sql.Append(",AltPVP text null COLLATE NOCASE ");
            sql.Append(",LimitaDescontos integer null ");
            sql.Append(",LimitDesc1 real null ");
            sql.Append(",LimitDesc2 real null ");
            sql.Append(",LimitDesc3 real null ");
            sql.Append(",LimitDescFinanc real null ");
            // paraCondPag and paraCambio start with a lowercase letter, unlike the Para columns
            // around them. SQLite resolves column names case-insensitively, so a query that writes
            // ParaCondPag still finds this column.
            sql.Append(",paraCondPag integer null ");
            sql.Append(",paraCambio integer null ");
            sql.Append(",ImpChequeD integer null ");
            sql.Append(",ImpChequeC integer null ");
            sql.Append(",PesquisaPro integer null ");
            sql.Append(",PermiteDocZero integer null ");
            sql.Append(",ParaLocalizacao integer null ");
            sql.Append(",DescFFPro integer null ");
            sql.Append(",DescFFFor integer null ");
            sql.Append(",UltPrecoFacturaFornece integer null ");
            sql.Append(",VerLocalizaCli integer null ");
            sql.Append(",AltPVPIgualZero integer null ");
            sql.Append(",UsaDisplay integer null ");
            sql.Append(",CodigoDisplay text null COLLATE NOCASE ");
            sql.Append(",ActivaPVFaF integer null ");
            sql.Append(",PrecarioFaF text null COLLATE NOCASE ");
            sql.Append(",ParaMatricula integer null ");
            sql.Append(",CaminhoOrigem text null COLLATE NOCASE ");
            sql.Append(",ParaFormaPag integer null ");
            sql.Append(",PedeConfirmaDoc integer null ");
            sql.Append(",SuperRapido integer null ");
            sql.Append(",MostraCliDiverso integer null ");
            sql.Append(",ImpTalaoEuros integer null ");
            sql.Append(",PortaTalao text null COLLATE NOCASE ");
            sql.Append(",IvaVendas text null COLLATE NOCASE ");
            sql.Append(",MostrarFormFechaDoc integer null ");
            sql.Append(",MostrarFormCliDiversos integer null ");
            sql.Append(",Bancos text null COLLATE NOCASE ");
            sql.Append(",NaoLancLocZero integer null ");
            sql.Append(",BloqueiaCliente integer null ");
            sql.Append(",MostraDocumentosMovCli integer null ");
            sql.Append(",ImpProdutoNumaSoLinha integer null ");
            sql.Append(",ImpProdutoNumaSoLinhaAlternativa integer null ");
            sql.Append(",ActivaLogGeral integer null ");
            sql.Append(",PermiteEliminarMovBancoReflectidos integer null ");
            sql.Append(",PermiteEliminarMovCaixaReflectidos integer null ");
            sql.Append(",MensagemCompara_Numero_Data integer null ");
            sql.Append(",IntegraFAF integer null ");
            sql.Append(",IntegraFAC integer null ");
            sql.Append(",IntegraTRA integer null ");
            sql.Append(",IntegraABT integer null ");
            sql.Append(",IntegraDFF integer null ");
            sql.Append(",IntegraDFC integer null ");
            sql.Append(",IntegraACR integer null ");
            sql.Append(",IntegraPEI integer null ");
            sql.Append(",AbrirMovimentos integer null ");
            sql.Append(",ConfirmacaoEncerramento text null COLLATE NOCASE ");
            sql.Append(",UltDescontoFacturaFornece integer null ");
            sql.Append(",ImprimeAtribuiTalao integer null ");
            sql.Append(",VariosPagaComo integer null ");
            sql.Append(",VendaProntoB text null COLLATE NOCASE ");
            sql.Append(",VendaCreditoB text null COLLATE NOCASE ");
            sql.Append(",AltDescritProActualizaFicha integer null ");
            sql.Append(",TipoStkNaObsLote integer null ");
            sql.Append(",ParaProdutoDiversos integer null ");
            sql.Append(",ActualizaFichaProFAF integer null ");
            sql.Append(",TemBalanca integer null ");
            sql.Append(",DisplayOffLine text null COLLATE NOCASE ");
            sql.Append(",ParaDescFinanceiro integer null ");
            sql.Append(",VerificaValorIliq integer null ");
            sql.Append(",BeepLancMovPro integer null ");
            sql.Append(",VerSaldoCliente integer null ");
            sql.Append(",ArranqueRapido text null COLLATE NOCASE ");
            sql.Append(",PedePassMudaUtil integer null ");
            sql.Append(",ApresentaEcranPrint_FC integer null ");
            sql.Append(",Reserva_CtrlHora integer null ");
            // paradescGeralTotal and ParaDescGeral are different names, not case variants of one
            // name, so both columns are created.
            sql.Append(",paradescGeralTotal integer null ");
            sql.Append(",ImpressoraCopa text null COLLATE NOCASE ");
            sql.Append(",MensagensActualizacao text null COLLATE NOCASE ");
            sql.Append(",ActivaControloTemposMortos integer null ");
            sql.Append(",UsaTabDescontos integer null ");
            sql.Append(",CarregaFormsLoadRest integer null ");
            sql.Append(",CharsAbreCaixa text null COLLATE NOCASE ");
            sql.Append(",DocCliRapid integer null ");
            sql.Append(",MostraEcraProc integer null ");
            sql.Append(",MostraResumoPOS_Sup integer null ");
            sql.Append(",RestUsaFav integer null ");
            sql.Append(",RestCliDiv text null COLLATE NOCASE ");
            sql.Append(",PedePassEncerra integer null ");
            sql.Append(",RestUsaCodPro integer null ");
            sql.Append(",RegistaEncerraCaixa integer null ");
            sql.Append(",DVendaProntoB text null COLLATE NOCASE ");
            sql.Append(",DVendaCreditoB text null COLLATE NOCASE ");
            sql.Append(",RestUsaCodCli integer null ");
            sql.Append(",FormulaTotDoc integer null ");
            sql.Append(",RestImpPedidoCliente integer null ");
            sql.Append(",RestImpPedidoCliConsulta integer null ");
            sql.Append(",RestImpPedidoCliTalao integer null ");
            sql.Append(",TipoReembolso text null COLLATE NOCASE ");
            sql.Append(",Rest_UsaOutraDescPro integer null ");
            sql.Append(",RestPassaDadosCli integer null ");
            sql.Append(",SUP_BalLancaAuto integer null ");
            sql.Append(",DocCliPropoeObsUltDoc integer null ");
            sql.Append(",NaoPermiteDevolveOutroUtil integer null ");
            sql.Append(",Carga_DH text null COLLATE NOCASE ");
            sql.Append(",Carga_DH_AddHora integer null ");
            sql.Append(",Carga_LD text null COLLATE NOCASE ");
            sql.Append(",ParaCargas_DH integer null ");
            sql.Append(",ParaDescargas integer null ");
            sql.Append(",GuiaTranspB text null COLLATE NOCASE ");
            sql.Append(",GuiaTranspC text null COLLATE NOCASE ");
            sql.Append(",Rest_BalLancaAuto integer null ");
            sql.Append(",Carga_IniTransp_AddMinutos integer null ");
            sql.Append(",DesvioHorario integer null ");
            sql.Append(",Descarga_HoraDefault text null COLLATE NOCASE ");
            sql.Append(",Carga_DataDifHoraIniTransp text null COLLATE NOCASE ");
            sql.Append(",Rest_ProdutosForeColor integer null ");
            sql.Append(",Rest_AbreDadosPro integer null ");
            sql.Append(",Foto BLOB null ");
            sql.Append(",FCPedeMudaUtil integer null ");
            sql.Append(",SUP_NaoPara integer null ");
            sql.Append(",MensagProPontosVenda integer null ");
            sql.Append(",CriaCliFecho integer null ");
            sql.Append(",Rest2 integer null ");
            sql.Append(",IgnoraProBloq integer null ");
            sql.Append(",AplicaTxAgravamento integer null ");
            sql.Append(")");

            // If UtilConfGeral fails, the file stops at Cambios. Nothing after this point is
            // created, including the tax and order tables.
            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }

            #endregion
            #region ImpostosConfig

            // ImpostosConfig holds ValorUnitario and Factor1 to Factor3 as real values, plus
            // integer flags such as Incid_Iliquido, Incid_Desconto, ValorResulSujeitoIVA and
            // CalculaPrecoZero. ProdutosImpostos below carries the same set per Produto.
            sql = new StringBuilder();
            sql.Append("Create Table ImpostosConfig (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Descricao text null COLLATE NOCASE ");
            sql.Append(",ValorUnitario real null ");
            sql.Append(",Factor1 real null ");
            sql.Append(",Factor2 real null ");
            sql.Append(",Factor3 real null ");
            sql.Append(",Incid_Iliquido integer null ");
            sql.Append(",Incid_Desconto integer null ");
            sql.Append(",ValorResulSujeitoIVA integer null ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",CalculaPrecoZero integer null ");
            sql.Append(",MotivoIseIva text null COLLATE NOCASE ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region TabMotivosIseIva

            // In TabMotivosIseIva, DataSys comes before Utilizador, the reverse of most tables
            // here. This matters only to code that reads columns by position, such as SELECT *
            // into ordinals.
            sql = new StringBuilder();
            sql.Append("Create Table TabMotivosIseIva (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Mencao text null COLLATE NOCASE ");
            sql.Append(",Norma text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region ClientesTabIVA

            // ClientesTabIVA pairs a Cliente with a TabIva and a TabIvaEquivalente, all as text.
            // Nothing in the schema requires those values to exist in Clientes or TabIva, and
            // duplicate pairs are accepted.
            sql = new StringBuilder();
            sql.Append("Create Table ClientesTabIVA (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Cliente text null COLLATE NOCASE ");
            sql.Append(",TabIva text null COLLATE NOCASE ");
            sql.Append(",TabIvaEquivalente text null COLLATE NOCASE ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region Composicao

            // Composicao links Produto to ProdutoComp with a real Quantidade. Preco is text while
            // PrecoValor and ValorFinal are real. DataInicial and DataFinal are text, so any range
            // test on them is a NOCASE string comparison.
            sql = new StringBuilder();
            sql.Append("Create Table Composicao (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Produto text null COLLATE NOCASE ");
            sql.Append(",ProdutoComp text null COLLATE NOCASE ");
            sql.Append(",Quantidade real null ");
            sql.Append(",Preco text null COLLATE NOCASE ");
            sql.Append(",PrecoValor real null ");
            sql.Append(",ValorFinal real null ");
            sql.Append(",Controla text null COLLATE NOCASE ");
            sql.Append(",Observa text null COLLATE NOCASE ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",PrecoVigora integer null ");
            sql.Append(",InibirMensagemAviso integer null ");
            sql.Append(",PrecoVigora_Comp integer null ");
            sql.Append(",DataInicial text null COLLATE NOCASE ");
            sql.Append(",DataFinal text null COLLATE NOCASE ");
            sql.Append(",QtyCtrl real null ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region ConfigEncomendas

            // The region is named ConfigEncomendas, but the table created here is ConfigEnc, and
            // that is the name every query must use.
            sql = new StringBuilder();
            sql.Append("Create Table ConfigEnc (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",ModeloDefault text null COLLATE NOCASE ");
            sql.Append(",IntervaloVerPendentes integer null ");
            sql.Append(",MinAntesHoraEntrega integer null ");
            sql.Append(",ListaUtilAvisos text null COLLATE NOCASE ");
            sql.Append(",NumMinutosConsideraCozinha integer null ");
            sql.Append(",EliminaDocEliminaSatizfaz integer null ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region ConfigEncBloqCli

            // ConfigEncBloqCli has only Cliente and ObsBloqueio besides NumRegisto. Nothing stops
            // a Cliente from appearing on more than one row.
            sql = new StringBuilder();
            sql.Append("Create Table ConfigEncBloqCli (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Cliente text null COLLATE NOCASE ");
            sql.Append(",ObsBloqueio text null COLLATE NOCASE ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region ConfigEncModelos

            // ConfigEncModelos mixes integer flags and counts with text lists such as
            // ListaPerTrab. A list is stored as one string, not as separate rows.
            sql = new StringBuilder();
            sql.Append("Create Table ConfigEncModelos (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Descricao text null COLLATE NOCASE ");
            sql.Append(",DiasVerMarca integer null ");
            sql.Append(",VePendentesDiasAnt integer null ");
            sql.Append(",VeGrelhaHoras integer null ");
            sql.Append(",PermiteCliDiv integer null ");
            sql.Append(",NumMaxPedidosIntervalo integer null ");
            sql.Append(",PropoeCliDiv integer null ");
            sql.Append(",LancaTouch integer null ");
            sql.Append(",TipoDef text null COLLATE NOCASE ");
            sql.Append(",FTParc integer null ");
            sql.Append(",ListaPerTrab text null COLLATE NOCASE ");
            sql.Append(",IntervaloVerMarca integer null ");
            sql.Append(",EncerraDoc integer null ");
            sql.Append(",MsgEncomendasPendentesFact integer null ");
            sql.Append(",MsgEncomendasPendentesEnc integer null ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region ConfigEncUtil

            // ConfigEncUtil has two text columns with no uniqueness, so one Utilizador can be
            // given several Modelo rows.
            sql = new StringBuilder();
            sql.Append("Create Table ConfigEncUtil (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",Modelo text null COLLATE NOCASE ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region ConfigSIBS

            // Entidade and SubEntidade are text, so leading zeros survive: "01234" stays "01234"
            // instead of becoming 1234, as it would under INTEGER affinity.
            sql = new StringBuilder();
            sql.Append("Create Table ConfigSIBS (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Entidade text null COLLATE NOCASE ");
            sql.Append(",SubEntidade text null COLLATE NOCASE ");
            sql.Append(",CortaNumero integer null ");
            sql.Append(",DataSys datetime null ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region DadosTransporte

            // DadosTransporte pairs a Carga_ block and a Descarga_ block with the same ten
            // suffixes, from EntregaID to Pais. The Data_ and Hora_ columns are text and compare
            // as strings.
            sql = new StringBuilder();
            sql.Append("Create Table DadosTransporte (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Tipo text null COLLATE NOCASE ");
            sql.Append(",Numero text null COLLATE NOCASE ");
            sql.Append(",Ano text null COLLATE NOCASE ");
            sql.Append(",Terceiro text null COLLATE NOCASE ");
            sql.Append(",CliFor text null COLLATE NOCASE ");
            sql.Append(",Data_Inicio text null COLLATE NOCASE ");
            sql.Append(",Hora_Inicio text null COLLATE NOCASE ");
            sql.Append(",Data_Fim text null COLLATE NOCASE ");
            sql.Append(",Hora_Fim text null COLLATE NOCASE ");
            sql.Append(",Data_Recepcao text null COLLATE NOCASE ");
            sql.Append(",Data_Entrega text null COLLATE NOCASE ");
            sql.Append(",Carga_EntregaID text null COLLATE NOCASE ");
            sql.Append(",Carga_ArmazemDescricao text null COLLATE NOCASE ");
            sql.Append(",Carga_Localizacao text null COLLATE NOCASE ");
            sql.Append(",Carga_CodPostal text null COLLATE NOCASE ");
            sql.Append(",Carga_Rua text null COLLATE NOCASE ");
            sql.Append(",Carga_Policia text null COLLATE NOCASE ");
            sql.Append(",Carga_Morada text null COLLATE NOCASE ");
            sql.Append(",Carga_Localidade text null COLLATE NOCASE ");
            sql.Append(",Carga_Distrito text null COLLATE NOCASE ");
            sql.Append(",Carga_Pais text null COLLATE NOCASE ");
            sql.Append(",Descarga_EntregaID text null COLLATE NOCASE ");
            sql.Append(",Descarga_ArmazemDescricao text null COLLATE NOCASE ");
            sql.Append(",Descarga_Localizacao text null COLLATE NOCASE ");
            sql.Append(",Descarga_CodPostal text null COLLATE NOCASE ");
            sql.Append(",Descarga_Rua text null COLLATE NOCASE ");
            sql.Append(",Descarga_Policia text null COLLATE NOCASE ");
            sql.Append(",Descarga_Morada text null COLLATE NOCASE ");
            sql.Append(",Descarga_Localidade text null COLLATE NOCASE ");
            sql.Append(",Descarga_Distrito text null COLLATE NOCASE ");
            sql.Append(",Descarga_Pais text null COLLATE NOCASE ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region DocTranspATRet

            // DocTranspATRet keeps ReturnCode as integer and ReturnMessage and ReturnText as text.
            // DataEnvio is datetime, so it has NUMERIC affinity.
            sql = new StringBuilder();
            sql.Append("Create Table DocTranspATRet (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Tipo text null COLLATE NOCASE ");
            sql.Append(",Numero text null COLLATE NOCASE ");
            sql.Append(",Ano text null COLLATE NOCASE ");
            sql.Append(",DataEnvio datetime null ");
            sql.Append(",ReturnCode integer null ");
            sql.Append(",ReturnMessage text null COLLATE NOCASE ");
            sql.Append(",ReturnText text null COLLATE NOCASE ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region HistoricoGuias

            // HistoricoGuias declares the same columns, with the same types and order, as
            // MovProduto below. An edit to one list leaves the other unchanged, so any INSERT ...
            // SELECT * between the two works only while the lists stay identical.
            sql = new StringBuilder();
            sql.Append("Create Table HistoricoGuias (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Descricao text null COLLATE NOCASE ");
            sql.Append(",Tipo text null COLLATE NOCASE ");
            sql.Append(",Numero text null COLLATE NOCASE ");
            sql.Append(",Ano text null COLLATE NOCASE ");
            sql.Append(",Data text null COLLATE NOCASE ");
            sql.Append(",Preco real null ");
            sql.Append(",QuantNormal real null ");
            sql.Append(",IvaTabela text null COLLATE NOCASE ");
            sql.Append(",IvaTaxa real null ");
            sql.Append(",ValorIva real null ");
            sql.Append(",DescontoPer1 real null ");
            sql.Append(",DescontoPer2 real null ");
            sql.Append(",DescontoPer3 real null ");
            sql.Append(",DescontoPerGeral real null ");
            sql.Append(",ValDescontoGeral real null ");
            sql.Append(",ValDesconto1 real null ");
            sql.Append(",ValDesconto2 real null ");
            sql.Append(",ValDesconto3 real null ");
            sql.Append(",TotalDesconto real null ");
            sql.Append(",ValDespesa real null ");
            sql.Append(",DespesaPer real null ");
            sql.Append(",PVPAplicado text null COLLATE NOCASE ");
            sql.Append(",PrecoAplicado real null ");
            sql.Append(",PMCusto real null ");
            sql.Append(",UPCompra real null ");
            sql.Append(",UPCusto real null ");
            sql.Append(",Portes real null ");
            sql.Append(",Terceiro text null COLLATE NOCASE ");
            sql.Append(",CliFor text null COLLATE NOCASE ");
            sql.Append(",Unidade text null COLLATE NOCASE ");
            sql.Append(",Vendedor text null COLLATE NOCASE ");
            sql.Append(",AfectaCli text null COLLATE NOCASE ");
            sql.Append(",AfectaFor text null COLLATE NOCASE ");
            sql.Append(",AfectaStk text null COLLATE NOCASE ");
            sql.Append(",Caixa text null COLLATE NOCASE ");
            sql.Append(",Aplic text null COLLATE NOCASE ");
            sql.Append(",TipoGuia text null COLLATE NOCASE ");
            sql.Append(",NumGuia text null COLLATE NOCASE ");
            sql.Append(",DataGuia text null COLLATE NOCASE ");
            sql.Append(",ObsLinha text null COLLATE NOCASE ");
            sql.Append(",Fechado text null COLLATE NOCASE ");
            sql.Append(",ProdDiversos text null COLLATE NOCASE ");
            sql.Append(",Localizacao text null COLLATE NOCASE ");
            sql.Append(",Cambio text null COLLATE NOCASE ");
            sql.Append(",ValCambio real null ");
            sql.Append(",Sinal integer null ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",NumOrdemGuias text null COLLATE NOCASE ");
            sql.Append(",QtyBase real null ");
            sql.Append(",ValorIliq real null ");
            sql.Append(",TaxaIRS real null ");
            sql.Append(",IncidIRS real null ");
            sql.Append(",ValorIRS real null ");
            sql.Append(",SelecFecha integer null ");
            sql.Append(",Identifica text null COLLATE NOCASE ");
            sql.Append(",CalculoFacturaDesconto real null ");
            sql.Append(",Promocao text null COLLATE NOCASE ");
            sql.Append(",IvaCustos_Taxa real null ");
            sql.Append(",IvaCustos_Valor real null ");
            sql.Append(",IdentificaRelacionado text null COLLATE NOCASE ");
            sql.Append(",Hora text null COLLATE NOCASE ");
            sql.Append(",ChaveDevolucao text null COLLATE NOCASE ");
            sql.Append(",Exportou integer null ");
            sql.Append(",RestDataPedido text null COLLATE NOCASE ");
            sql.Append(",RestHoraPedido text null COLLATE NOCASE ");
            sql.Append(",RestNumeroPedido text null COLLATE NOCASE ");
            sql.Append(",GuiaRef text null COLLATE NOCASE ");
            // Estado, Estado_DataSys, Estado_Utilizador and Estado_Motivo form a group of four
            // columns that recurs in several document tables below. A new state column has to be
            // added to each of those tables separately.
            sql.Append(",Estado text null COLLATE NOCASE ");
            sql.Append(",Estado_DataSys datetime null ");
            sql.Append(",Estado_Utilizador text null COLLATE NOCASE ");
            sql.Append(",Estado_Motivo text null COLLATE NOCASE ");
            sql.Append(",Ref0 text null COLLATE NOCASE ");
            sql.Append(",Ref1 text null COLLATE NOCASE ");
            sql.Append(",EntradaSaida text null COLLATE NOCASE ");
            sql.Append(",CodigoBarras text null COLLATE NOCASE ");
            sql.Append(",NumPontosTroca integer null ");
            sql.Append(",HoraPontos text null COLLATE NOCASE ");
            sql.Append(",IDLinhaEnc text null COLLATE NOCASE ");
            sql.Append(",IDEnc text null COLLATE NOCASE ");
            sql.Append(",OutUniCod text null COLLATE NOCASE ");
            sql.Append(",OutUniQuant real null ");
            sql.Append(",IdentificaProPrinc text null COLLATE NOCASE ");
            sql.Append(",LancadoObs integer null ");
            sql.Append(",DataDisposicao text null COLLATE NOCASE ");
            sql.Append(",RefDtValidade text null COLLATE NOCASE ");
            sql.Append(")");

            // If HistoricoGuias fails, the file ends at DocTranspATRet, and MovProduto, its twin,
            // is not created either.
            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region ImpostosMovProduto

            // ImpostosMovProduto identifies a document by Tipo, Numero, Ano, CliFor and Terceiro,
            // and a line by Produto and Identifica. None of these columns is indexed or unique.
            sql = new StringBuilder();
            sql.Append("Create Table ImpostosMovProduto (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Tipo text null COLLATE NOCASE ");
            sql.Append(",Numero text null COLLATE NOCASE ");
            sql.Append(",Ano text null COLLATE NOCASE ");
            sql.Append(",CliFor text null COLLATE NOCASE ");
            sql.Append(",Terceiro text null COLLATE NOCASE ");
            sql.Append(",Produto text null COLLATE NOCASE ");
            sql.Append(",Identifica text null COLLATE NOCASE ");
            sql.Append(",CodigoImposto text null COLLATE NOCASE ");
            sql.Append(",ValorUnitario real null ");
            sql.Append(",Factor1 real null ");
            sql.Append(",Factor2 real null ");
            sql.Append(",Factor3 real null ");
            sql.Append(",Incidencia real null ");
            sql.Append(",Imposto real null ");
            sql.Append(",ValorIVA real null ");
            sql.Append(",TaxaIVA real null ");
            sql.Append(",TabIVA text null COLLATE NOCASE ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",Processa text null COLLATE NOCASE ");
            sql.Append(",Act_UPC text null COLLATE NOCASE ");
            sql.Append(",Estado text null COLLATE NOCASE ");
            sql.Append(",Estado_DataSys datetime null ");
            sql.Append(",Estado_Utilizador text null COLLATE NOCASE ");
            sql.Append(",Estado_Motivo text null COLLATE NOCASE ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region ImpostosMovTerceiro

            // ImpostosMovTerceiro holds four numbered slots, TabIVA, TaxaIVA, IncidIVA and ValIVA
            // 1 to 4. The columns are listed by kind, so slot 1's four values are not next to each
            // other.
            sql = new StringBuilder();
            sql.Append("Create Table ImpostosMovTerceiro (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Tipo text null COLLATE NOCASE ");
            sql.Append(",Numero text null COLLATE NOCASE ");
            sql.Append(",Ano text null COLLATE NOCASE ");
            sql.Append(",CliFor text null COLLATE NOCASE ");
            sql.Append(",Terceiro text null COLLATE NOCASE ");
            sql.Append(",CodigoImposto text null COLLATE NOCASE ");
            sql.Append(",Incidencia real null ");
            sql.Append(",Imposto real null ");
            sql.Append(",ValorIVA real null ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",TabIVA1 text null COLLATE NOCASE ");
            sql.Append(",TabIVA2 text null COLLATE NOCASE ");
            sql.Append(",TabIVA3 text null COLLATE NOCASE ");
            sql.Append(",TabIVA4 text null COLLATE NOCASE ");
            sql.Append(",TaxaIVA1 real null ");
            sql.Append(",TaxaIVA2 real null ");
            sql.Append(",TaxaIVA3 real null ");
            sql.Append(",TaxaIVA4 real null ");
            sql.Append(",IncidIVA1 real null ");
            sql.Append(",IncidIVA2 real null ");
            sql.Append(",IncidIVA3 real null ");
            sql.Append(",IncidIVA4 real null ");
            sql.Append(",ValIVA1 real null ");
            sql.Append(",ValIVA2 real null ");
            sql.Append(",ValIVA3 real null ");
            sql.Append(",ValIVA4 real null ");
            sql.Append(",Estado text null COLLATE NOCASE ");
            sql.Append(",Estado_DataSys datetime null ");
            sql.Append(",Estado_Utilizador text null COLLATE NOCASE ");
            sql.Append(",Estado_Motivo text null COLLATE NOCASE ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region Localizacao

            // Localizacao has the Codigo, Descricao, Utilizador and DataSys shape. Several other
            // tables also have a column called Localizacao; a table name and a column name live in
            // separate namespaces, so they do not clash.
            sql = new StringBuilder();
            sql.Append("Create Table Localizacao (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(", Codigo text null COLLATE NOCASE");
            sql.Append(", Descricao text null COLLATE NOCASE");
            sql.Append(", Utilizador text null COLLATE NOCASE");
            sql.Append(", DataSys datetime");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region MovBanco

            // MovBanco records movements with a text Data and a real ValorTotal. It has no index,
            // so searches by Banco, Conta or Data read every row.
            sql = new StringBuilder();
            sql.Append("Create Table MovBanco (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Banco text null COLLATE NOCASE ");
            sql.Append(",Conta text null COLLATE NOCASE ");
            sql.Append(",Data text null COLLATE NOCASE ");
            sql.Append(",Tipo text null COLLATE NOCASE ");
            sql.Append(",Numero text null COLLATE NOCASE ");
            sql.Append(",Ano text null COLLATE NOCASE ");
            sql.Append(",Afecta text null COLLATE NOCASE ");
            sql.Append(",ValorTotal real null ");
            sql.Append(",Observa text null COLLATE NOCASE ");
            sql.Append(",ValReconcilia real null ");
            sql.Append(",ConfRec text null COLLATE NOCASE ");
            sql.Append(",ObservaReconc text null COLLATE NOCASE ");
            sql.Append(",EuroTaxa real null ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",DataVencimento text null COLLATE NOCASE ");
            sql.Append(",DataDesconto text null COLLATE NOCASE ");
            sql.Append(",Descontou text null COLLATE NOCASE ");
            sql.Append(",Caixa text null COLLATE NOCASE ");
            sql.Append(",Automatico text null COLLATE NOCASE ");
            sql.Append(",Ordem text null COLLATE NOCASE ");
            sql.Append(",LocalEmissao text null COLLATE NOCASE ");
            sql.Append(",TipoOrigem text null COLLATE NOCASE ");
            sql.Append(",NumeroOrigem text null COLLATE NOCASE ");
            sql.Append(",AnoOrigem text null COLLATE NOCASE ");
            sql.Append(",NumCheque text null COLLATE NOCASE ");
            sql.Append(",PagaComo text null COLLATE NOCASE ");
            sql.Append(",Cambio text null COLLATE NOCASE ");
            sql.Append(",ValCambio real null ");
            sql.Append(",DataReconciliacao text null COLLATE NOCASE ");
            sql.Append(",TotalExtracto real null ");
            sql.Append(",dataSysNova text null COLLATE NOCASE ");
            sql.Append(",LancaReciboNoProcPreDatado text null COLLATE NOCASE ");
            sql.Append(",CliFor text null COLLATE NOCASE ");
            sql.Append(",Terceiro text null COLLATE NOCASE ");
            sql.Append(",Exportou integer null ");
            sql.Append(",Estado text null COLLATE NOCASE ");
            sql.Append(",Estado_DataSys datetime null ");
            sql.Append(",Estado_Utilizador text null COLLATE NOCASE ");
            sql.Append(",Estado_Motivo text null COLLATE NOCASE ");
            // The slot columns are TabIva, TaxIva, ValIva, Valor and Desconto, each with suffix 1
            // to 4, plus unsuffixed Valor, Desconto and IVA totals. Nothing in the schema keeps a
            // total equal to the sum of its slots.
            sql.Append(",TabIva1 text null COLLATE NOCASE ");
            sql.Append(",TabIva2 text null COLLATE NOCASE ");
            sql.Append(",TabIva3 text null COLLATE NOCASE ");
            sql.Append(",TabIva4 text null COLLATE NOCASE ");
            sql.Append(",TaxIva1 real null ");
            sql.Append(",TaxIva2 real null ");
            sql.Append(",TaxIva3 real null ");
            sql.Append(",TaxIva4 real null ");
            sql.Append(",ValIva1 real null ");
            sql.Append(",ValIva2 real null ");
            sql.Append(",ValIva3 real null ");
            sql.Append(",ValIva4 real null ");
            sql.Append(",Valor1 real null ");
            sql.Append(",Valor2 real null ");
            sql.Append(",Valor3 real null ");
            sql.Append(",Valor4 real null ");
            sql.Append(",Desconto1 real null ");
            sql.Append(",Desconto2 real null ");
            sql.Append(",Desconto3 real null ");
            sql.Append(",Desconto4 real null ");
            sql.Append(",Valor real null ");
            sql.Append(",Desconto real null ");
            sql.Append(",IVA real null ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region MovCaixa

            // MovCaixa uses the same four-slot columns as MovBanco, but in a different order, plus
            // IvaIntra1 to IvaIntra4.
            sql = new StringBuilder();
            sql.Append("Create Table MovCaixa (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Caixa text null COLLATE NOCASE ");
            sql.Append(",Data text null COLLATE NOCASE ");
            sql.Append(",Tipo text null COLLATE NOCASE ");
            sql.Append(",Numero text null COLLATE NOCASE ");
            sql.Append(",Ano text null COLLATE NOCASE ");
            sql.Append(",PagaComo text null COLLATE NOCASE ");
            sql.Append(",Cambio text null COLLATE NOCASE ");
            sql.Append(",Observa text null COLLATE NOCASE ");
            sql.Append(",Valor1 real null ");
            sql.Append(",Valor2 real null ");
            sql.Append(",Valor3 real null ");
            sql.Append(",Valor4 real null ");
            sql.Append(",Desconto1 real null ");
            sql.Append(",Desconto2 real null ");
            sql.Append(",Desconto3 real null ");
            sql.Append(",ValIva1 real null ");
            sql.Append(",ValIva2 real null ");
            sql.Append(",ValIva3 real null ");
            sql.Append(",ValIva4 real null ");
            sql.Append(",TaxIva1 real null ");
            sql.Append(",TaxIva2 real null ");
            sql.Append(",TaxIva3 real null ");
            sql.Append(",TaxIva4 real null ");
            sql.Append(",Afecta text null COLLATE NOCASE ");
            sql.Append(",ValorTotal real null ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            // Desconto4 sits after DataSys, away from Desconto1 to Desconto3, so column position
            // and slot number do not line up here. Access by name is unaffected.
            sql.Append(",Desconto4 real null ");
            // Tabiva1, with a lowercase "iva", is the same identifier to SQLite as TabIva1 in
            // other tables, so queries can spell it either way.
            sql.Append(",Tabiva1 text null COLLATE NOCASE ");
            sql.Append(",Tabiva2 text null COLLATE NOCASE ");
            sql.Append(",Tabiva3 text null COLLATE NOCASE ");
            sql.Append(",Tabiva4 text null COLLATE NOCASE ");
            sql.Append(",ValCambio real null ");
            sql.Append(",NomeEntidade text null COLLATE NOCASE ");
            sql.Append(",IvaIntra1 real null ");
            sql.Append(",IvaIntra2 real null ");
            sql.Append(",IvaIntra3 real null ");
            sql.Append(",IvaIntra4 real null ");
            sql.Append(",Hora text null COLLATE NOCASE ");
            sql.Append(",Exportou integer null ");
            sql.Append(",HoraSys text null COLLATE NOCASE ");
            sql.Append(",Estado text null COLLATE NOCASE ");
            sql.Append(",Estado_DataSys datetime null ");
            sql.Append(",Estado_Utilizador text null COLLATE NOCASE ");
            sql.Append(",Estado_Motivo text null COLLATE NOCASE ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region MovCliente

            // MovCliente holds document headers with the four-slot tax columns listed by kind. Its
            // CondPag is integer, unlike the real CondPag in Clientes.
            sql = new StringBuilder();
            sql.Append("Create Table MovCliente (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Descricao text null COLLATE NOCASE ");
            sql.Append(",Morada text null COLLATE NOCASE ");
            sql.Append(",Local text null COLLATE NOCASE ");
            sql.Append(",CodPostal text null COLLATE NOCASE ");
            sql.Append(",Deferencia text null COLLATE NOCASE ");
            sql.Append(",Contribuinte text null COLLATE NOCASE ");
            sql.Append(",Data text null COLLATE NOCASE ");
            sql.Append(",Tipo text null COLLATE NOCASE ");
            sql.Append(",Numero text null COLLATE NOCASE ");
            sql.Append(",Ano text null COLLATE NOCASE ");
            sql.Append(",Vendedor text null COLLATE NOCASE ");
            sql.Append(",CondPag integer null ");
            sql.Append(",DataVenc text null COLLATE NOCASE ");
            sql.Append(",DescFinPer real null ");
            sql.Append(",DescFinVal real null ");
            sql.Append(",Valor real null ");
            sql.Append(",Iva real null ");
            sql.Append(",TotalDoc real null ");
            sql.Append(",SaldoDoc real null ");
            sql.Append(",Entregou real null ");
            sql.Append(",Afecta text null COLLATE NOCASE ");
            sql.Append(",Modulo text null COLLATE NOCASE ");
            sql.Append(",PagaComo text null COLLATE NOCASE ");
            sql.Append(",Valor1 real null ");
            sql.Append(",Valor2 real null ");
            sql.Append(",Valor3 real null ");
            sql.Append(",Valor4 real null ");
            sql.Append(",Desconto1 real null ");
            sql.Append(",Desconto2 real null ");
            sql.Append(",Desconto3 real null ");
            sql.Append(",Desconto4 real null ");
            sql.Append(",ValIva1 real null ");
            sql.Append(",ValIva2 real null ");
            sql.Append(",ValIva3 real null ");
            sql.Append(",ValIva4 real null ");
            sql.Append(",TaxIva1 real null ");
            sql.Append(",TaxIva2 real null ");
            sql.Append(",TaxIva3 real null ");
            sql.Append(",TaxIva4 real null ");
            sql.Append(",Tabiva1 text null COLLATE NOCASE ");
            sql.Append(",Tabiva2 text null COLLATE NOCASE ");
            sql.Append(",Tabiva3 text null COLLATE NOCASE ");
            sql.Append(",Tabiva4 text null COLLATE NOCASE ");
            sql.Append(",ObservaExt text null COLLATE NOCASE ");
            sql.Append(",Observa text null COLLATE NOCASE ");
            sql.Append(",Cambio text null COLLATE NOCASE ");
            sql.Append(",ValCambio real null ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",Desconto real null ");
            sql.Append(",Carga text null COLLATE NOCASE ");
            sql.Append(",Descarga text null COLLATE NOCASE ");
            sql.Append(",Portes real null ");
            sql.Append(",DataVencComb text null COLLATE NOCASE ");
            sql.Append(",ObsVencComb text null COLLATE NOCASE ");
            sql.Append(",Matricula text null COLLATE NOCASE ");
            sql.Append(",IncidIRS real null ");
            sql.Append(",ValorIRS real null ");
            sql.Append(",Caixa text null COLLATE NOCASE ");
            sql.Append(",IvaIntra1 real null ");
            sql.Append(",IvaIntra2 real null ");
            sql.Append(",IvaIntra3 real null ");
            sql.Append(",IvaIntra4 real null ");
            sql.Append(",CodigoMorada text null COLLATE NOCASE ");
            sql.Append(",Expedicao text null COLLATE NOCASE ");
            sql.Append(",Pais text null COLLATE NOCASE ");
            sql.Append(",DescontoPP real null ");
            sql.Append(",DescontoFinanceiroPerc real null ");
            sql.Append(",DescontoFinanceiro real null ");
            // Hash is text and HashControl is integer. The schema only stores what it is given and
            // computes no hash of its own.
            sql.Append(",Hash text null COLLATE NOCASE ");
            sql.Append(",HashControl integer null ");
            sql.Append(",NotaCertificacao text null COLLATE NOCASE ");
            sql.Append(",VersaoApp text null COLLATE NOCASE ");
            sql.Append(",Hash_Jalridor text null COLLATE NOCASE ");
            sql.Append(",ValorVencComb real null ");
            sql.Append(",NumeroRecuperado text null COLLATE NOCASE ");
            sql.Append(",CustomerID text null COLLATE NOCASE ");
            sql.Append(",SerieRecuperado text null COLLATE NOCASE ");
            sql.Append(",Exportou integer null ");
            sql.Append(",TabIva1MotivoIse text null COLLATE NOCASE ");
            sql.Append(",TabIva2MotivoIse text null COLLATE NOCASE ");
            sql.Append(",TabIva3MotivoIse text null COLLATE NOCASE ");
            sql.Append(",TabIva4MotivoIse text null COLLATE NOCASE ");
            sql.Append(",EnviouAT integer null ");
            sql.Append(",RetornoAT integer null ");
            sql.Append(",SujeitoPassivo integer null ");
            sql.Append(",Atribuicoes text null COLLATE NOCASE ");
            sql.Append(",AT_Enviou integer null ");
            sql.Append(",AT_RetError integer null ");
            sql.Append(",AT_RetMsg text null COLLATE NOCASE ");
            sql.Append(",FormCaption text null COLLATE NOCASE ");
            sql.Append(",TipoRetencao text null COLLATE NOCASE ");
            sql.Append(",MotivoRetencao text null COLLATE NOCASE ");
            sql.Append(",ATDocCodeID text null COLLATE NOCASE ");
            sql.Append(",CAE text null COLLATE NOCASE ");
            sql.Append(",ModeloFact text null COLLATE NOCASE ");
            sql.Append(",ModeloFactDocID text null COLLATE NOCASE ");
            sql.Append(",Saft_IvaIseRegiao text null COLLATE NOCASE ");
            sql.Append(",IVACaixa_DataVenc text null COLLATE NOCASE ");
            sql.Append(",CtrlTFS integer null ");
            sql.Append(",Estado text null COLLATE NOCASE ");
            sql.Append(",Estado_DataSys datetime null ");
            sql.Append(",Estado_Utilizador text null COLLATE NOCASE ");
            sql.Append(",Estado_Motivo text null COLLATE NOCASE ");
            sql.Append(",ReferenciaMB text null COLLATE NOCASE ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region MovEnc

            // MovEnc groups its slot columns by slot: TabIva, TaxIva, TabIvaMotivoIse, Valor,
            // Desconto and ValIva for slot 1, then the same for slot 2, and so on. MovCliente
            // lists the same kinds of column by kind instead.
            sql = new StringBuilder();
            sql.Append("Create Table MovEnc (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",IDEnc text null COLLATE NOCASE ");
            sql.Append(",CliFor text null COLLATE NOCASE ");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Descricao text null COLLATE NOCASE ");
            sql.Append(",Morada text null COLLATE NOCASE ");
            sql.Append(",Local text null COLLATE NOCASE ");
            sql.Append(",CodPostal text null COLLATE NOCASE ");
            sql.Append(",Deferencia text null COLLATE NOCASE ");
            sql.Append(",Contribuinte text null COLLATE NOCASE ");
            sql.Append(",Pais text null COLLATE NOCASE ");
            sql.Append(",Telefone text null COLLATE NOCASE ");
            sql.Append(",Telemovel text null COLLATE NOCASE ");
            sql.Append(",Tipo text null COLLATE NOCASE ");
            sql.Append(",Numero text null COLLATE NOCASE ");
            sql.Append(",Ano text null COLLATE NOCASE ");
            sql.Append(",Data text null COLLATE NOCASE ");
            sql.Append(",Valor real null ");
            sql.Append(",Desconto real null ");
            sql.Append(",Iva real null ");
            sql.Append(",TotalDoc real null ");
            sql.Append(",TabIva1 text null COLLATE NOCASE ");
            sql.Append(",TaxIva1 real null ");
            sql.Append(",TabIva1MotivoIse text null COLLATE NOCASE ");
            sql.Append(",Valor1 real null ");
            sql.Append(",Desconto1 real null ");
            sql.Append(",ValIva1 real null ");
            sql.Append(",TabIva2 text null COLLATE NOCASE ");
            sql.Append(",TaxIva2 real null ");
            sql.Append(",TabIva2MotivoIse text null COLLATE NOCASE ");
            sql.Append(",Valor2 real null ");
            sql.Append(",Desconto2 real null ");
            sql.Append(",ValIva2 real null ");
            sql.Append(",TabIva3 text null COLLATE NOCASE ");
            sql.Append(",TaxIva3 real null ");
            sql.Append(",TabIva3MotivoIse text null COLLATE NOCASE ");
            sql.Append(",Valor3 real null ");
            sql.Append(",Desconto3 real null ");
            sql.Append(",ValIva3 real null ");
            sql.Append(",TabIva4 text null COLLATE NOCASE ");
            sql.Append(",TaxIva4 real null ");
            sql.Append(",TabIva4MotivoIse text null COLLATE NOCASE ");
            sql.Append(",Valor4 real null ");
            sql.Append(",Desconto4 real null ");
            sql.Append(",ValIva4 real null ");
            sql.Append(",Observa text null COLLATE NOCASE ");
            sql.Append(",ObservaInt text null COLLATE NOCASE ");
            sql.Append(",Cambio text null COLLATE NOCASE ");
            sql.Append(",ValCambio real null ");
            sql.Append(",TipoRetencao text null COLLATE NOCASE ");
            sql.Append(",MotivoRetencao text null COLLATE NOCASE ");
            sql.Append(",IncidIRS real null ");
            sql.Append(",ValorIRS real null ");
            sql.Append(",Expedicao text null COLLATE NOCASE ");
            sql.Append(",Hash text null COLLATE NOCASE ");
            sql.Append(",HashControl integer null ");
            sql.Append(",NotaCertificacao text null COLLATE NOCASE ");
            sql.Append(",VersaoApp text null COLLATE NOCASE ");
            sql.Append(",CtrlTFS integer null ");
            sql.Append(",Estado text null COLLATE NOCASE ");
            sql.Append(",Estado_DataSys datetime null ");
            sql.Append(",Estado_Utilizador text null COLLATE NOCASE ");
            sql.Append(",Estado_Motivo text null COLLATE NOCASE ");
            sql.Append(",HoraPedido text null COLLATE NOCASE ");
            sql.Append(",DataPrevEntrega text null COLLATE NOCASE ");
            sql.Append(",HoraPrevEntrega text null COLLATE NOCASE ");
            sql.Append(",PagaComo text null COLLATE NOCASE ");
            sql.Append(",Entregar real null ");
            sql.Append(",Tecnico text null COLLATE NOCASE ");
            sql.Append(",ATDocCodeID text null COLLATE NOCASE ");
            sql.Append(",AT_Enviou integer null ");
            sql.Append(",Vendedor text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",Exportou integer null ");
            sql.Append(",PodeMandarCozinha integer null ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region MovEncLin

            // MovEncLin rows point to MovEnc only through the text value IDEnc. There is no
            // foreign key, so deleting a MovEnc row leaves its lines in place.
            sql = new StringBuilder();
            sql.Append("Create Table MovEncLin (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",IDEnc text null COLLATE NOCASE ");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Descricao text null COLLATE NOCASE ");
            sql.Append(",Tipo text null COLLATE NOCASE ");
            sql.Append(",Numero text null COLLATE NOCASE ");
            sql.Append(",Ano text null COLLATE NOCASE ");
            sql.Append(",Data text null COLLATE NOCASE ");
            sql.Append(",Preco real null ");
            sql.Append(",QuantNormal real null ");
            sql.Append(",IvaTabela text null COLLATE NOCASE ");
            sql.Append(",IvaTaxa real null ");
            sql.Append(",ValorIva real null ");
            sql.Append(",DescontoPer1 real null ");
            sql.Append(",DescontoPer2 real null ");
            sql.Append(",DescontoPer3 real null ");
            sql.Append(",DescontoPerGeral real null ");
            sql.Append(",ValDescontoGeral real null ");
            sql.Append(",ValDesconto1 real null ");
            sql.Append(",ValDesconto2 real null ");
            sql.Append(",ValDesconto3 real null ");
            sql.Append(",TotalDesconto real null ");
            sql.Append(",PVPAplicado text null COLLATE NOCASE ");
            sql.Append(",PrecoAplicado real null ");
            sql.Append(",Terceiro text null COLLATE NOCASE ");
            sql.Append(",CliFor text null COLLATE NOCASE ");
            sql.Append(",Unidade text null COLLATE NOCASE ");
            sql.Append(",Vendedor text null COLLATE NOCASE ");
            sql.Append(",ProdDiversos text null COLLATE NOCASE ");
            sql.Append(",Localizacao text null COLLATE NOCASE ");
            sql.Append(",Cambio text null COLLATE NOCASE ");
            sql.Append(",ValCambio real null ");
            sql.Append(",ValorIliq real null ");
            sql.Append(",TaxaIRS real null ");
            sql.Append(",IncidIRS real null ");
            sql.Append(",ValorIRS real null ");
            sql.Append(",Identifica text null COLLATE NOCASE ");
            sql.Append(",IdentificaRelacionado text null COLLATE NOCASE ");
            sql.Append(",CodObsLinha text null COLLATE NOCASE ");
            sql.Append(",Promocao text null COLLATE NOCASE ");
            sql.Append(",Promocao_DescValUnitario real null ");
            sql.Append(",RestNumeroPedido text null COLLATE NOCASE ");
            sql.Append(",Ref0 text null COLLATE NOCASE ");
            sql.Append(",Ref1 text null COLLATE NOCASE ");
            sql.Append(",Sinal integer null ");
            sql.Append(",FTipo text null COLLATE NOCASE ");
            sql.Append(",FNumero text null COLLATE NOCASE ");
            sql.Append(",FAno text null COLLATE NOCASE ");
            sql.Append(",FIdentifica text null COLLATE NOCASE ");
            sql.Append(",ObsLinha text null COLLATE NOCASE ");
            sql.Append(",ObsLinhaInt text null COLLATE NOCASE ");
            sql.Append(",Cancelada integer null ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",Exportou integer null ");
            sql.Append(",RefDtValidade text null COLLATE NOCASE ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region MovPontos

            // Pontos and DispPontos are integer, while ValConsidera and ValConverte are real.
            // Under INTEGER affinity a value of 10.5 stays 10.5 rather than being cut down to 10.
            sql = new StringBuilder();
            sql.Append("Create Table MovPontos (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",ID text null COLLATE NOCASE ");
            sql.Append(",TpReg integer null ");
            sql.Append(",Data text null COLLATE NOCASE ");
            sql.Append(",TipoOrigem text null COLLATE NOCASE ");
            sql.Append(",NumeroOrigem text null COLLATE NOCASE ");
            sql.Append(",AnoOrigem text null COLLATE NOCASE ");
            sql.Append(",Cliente text null COLLATE NOCASE ");
            sql.Append(",Cartao text null COLLATE NOCASE ");
            sql.Append(",DataDisponivel text null COLLATE NOCASE ");
            sql.Append(",DispPontos integer null ");
            sql.Append(",DataValidade text null COLLATE NOCASE ");
            sql.Append(",Sinal integer null ");
            sql.Append(",Pontos integer null ");
            sql.Append(",ValConsidera real null ");
            sql.Append(",ValConverte real null ");
            sql.Append(",TipoConverte text null COLLATE NOCASE ");
            sql.Append(",NumeroConverte text null COLLATE NOCASE ");
            sql.Append(",AnoConverte text null COLLATE NOCASE ");
            sql.Append(",ValAcumCartao real null ");
            sql.Append(",CartDesc_ValeValor real null ");
            sql.Append(",CartDesc_ValePer real null ");
            sql.Append(",CartDesc_ValeAplicGrupo text null COLLATE NOCASE ");
            sql.Append(",CartDesc_ValeAplicFamilia text null COLLATE NOCASE ");
            sql.Append(",CartDesc_ValeAplicSubFamilia text null COLLATE NOCASE ");
            sql.Append(",CartDesc_ValeAplicProduto text null COLLATE NOCASE ");
            sql.Append(",CartDesc_NumVale text null COLLATE NOCASE ");
            sql.Append(",ValeIDLote text null COLLATE NOCASE ");
            sql.Append(",CartDesc_ValeTextoImp text null COLLATE NOCASE ");
            sql.Append(",Observacoes text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region MovPontosAtribui

            // ID_Gasto and ID_Ganho are text that matches MovPontos.ID by value only. Neither
            // column is indexed or enforced.
            sql = new StringBuilder();
            sql.Append("Create Table MovPontosAtribui (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Cliente text null COLLATE NOCASE ");
            sql.Append(",ID_Gasto text null COLLATE NOCASE ");
            sql.Append(",ID_Ganho text null COLLATE NOCASE ");
            sql.Append(",Pontos integer null ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region MovProduto

            // MovProduto is fatal to create. If it fails, HistoricoGuias already exists without
            // its twin.
            sql = new StringBuilder();
            sql.Append("Create Table MovProduto (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Descricao text null COLLATE NOCASE ");
            sql.Append(",Tipo text null COLLATE NOCASE ");
            sql.Append(",Numero text null COLLATE NOCASE ");
            sql.Append(",Ano text null COLLATE NOCASE ");
            sql.Append(",Data text null COLLATE NOCASE ");
            sql.Append(",Preco real null ");
            sql.Append(",QuantNormal real null ");
            sql.Append(",IvaTabela text null COLLATE NOCASE ");
            sql.Append(",IvaTaxa real null ");
            sql.Append(",ValorIva real null ");
            sql.Append(",DescontoPer1 real null ");
            sql.Append(",DescontoPer2 real null ");
            sql.Append(",DescontoPer3 real null ");
            sql.Append(",DescontoPerGeral real null ");
            sql.Append(",ValDescontoGeral real null ");
            sql.Append(",ValDesconto1 real null ");
            sql.Append(",ValDesconto2 real null ");
            sql.Append(",ValDesconto3 real null ");
            sql.Append(",TotalDesconto real null ");
            sql.Append(",ValDespesa real null ");
            sql.Append(",DespesaPer real null ");
            sql.Append(",PVPAplicado text null COLLATE NOCASE ");
            sql.Append(",PrecoAplicado real null ");
            sql.Append(",PMCusto real null ");
            sql.Append(",UPCompra real null ");
            sql.Append(",UPCusto real null ");
            sql.Append(",Portes real null ");
            sql.Append(",Terceiro text null COLLATE NOCASE ");
            sql.Append(",CliFor text null COLLATE NOCASE ");
            sql.Append(",Unidade text null COLLATE NOCASE ");
            sql.Append(",Vendedor text null COLLATE NOCASE ");
            sql.Append(",AfectaCli text null COLLATE NOCASE ");
            sql.Append(",AfectaFor text null COLLATE NOCASE ");
            sql.Append(",AfectaStk text null COLLATE NOCASE ");
            sql.Append(",Caixa text null COLLATE NOCASE ");
            sql.Append(",Aplic text null COLLATE NOCASE ");
            sql.Append(",TipoGuia text null COLLATE NOCASE ");
            sql.Append(",NumGuia text null COLLATE NOCASE ");
            sql.Append(",DataGuia text null COLLATE NOCASE ");
            sql.Append(",ObsLinha text null COLLATE NOCASE ");
            sql.Append(",Fechado text null COLLATE NOCASE ");
            sql.Append(",ProdDiversos text null COLLATE NOCASE ");
            sql.Append(",Localizacao text null COLLATE NOCASE ");
            sql.Append(",Cambio text null COLLATE NOCASE ");
            sql.Append(",ValCambio real null ");
            sql.Append(",Sinal integer null ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",NumOrdemGuias text null COLLATE NOCASE ");
            sql.Append(",QtyBase real null ");
            sql.Append(",ValorIliq real null ");
            sql.Append(",TaxaIRS real null ");
            sql.Append(",IncidIRS real null ");
            sql.Append(",ValorIRS real null ");
            sql.Append(",SelecFecha integer null ");
            sql.Append(",Identifica text null COLLATE NOCASE ");
            sql.Append(",CalculoFacturaDesconto real null ");
            sql.Append(",Promocao text null COLLATE NOCASE ");
            sql.Append(",IvaCustos_Taxa real null ");
            sql.Append(",IvaCustos_Valor real null ");
            sql.Append(",IdentificaRelacionado text null COLLATE NOCASE ");
            sql.Append(",Hora text null COLLATE NOCASE ");
            sql.Append(",ChaveDevolucao text null COLLATE NOCASE ");
            sql.Append(",Exportou integer null ");
            sql.Append(",RestDataPedido text null COLLATE NOCASE ");
            sql.Append(",RestHoraPedido text null COLLATE NOCASE ");
            sql.Append(",RestNumeroPedido text null COLLATE NOCASE ");
            sql.Append(",GuiaRef text null COLLATE NOCASE ");
            sql.Append(",Estado text null COLLATE NOCASE ");
            sql.Append(",Estado_DataSys datetime null ");
            sql.Append(",Estado_Utilizador text null COLLATE NOCASE ");
            sql.Append(",Estado_Motivo text null COLLATE NOCASE ");
            sql.Append(",Ref0 text null COLLATE NOCASE ");
            sql.Append(",Ref1 text null COLLATE NOCASE ");
            sql.Append(",EntradaSaida text null COLLATE NOCASE ");
            sql.Append(",CodigoBarras text null COLLATE NOCASE ");
            sql.Append(",NumPontosTroca integer null ");
            sql.Append(",HoraPontos text null COLLATE NOCASE ");
            sql.Append(",IDLinhaEnc text null COLLATE NOCASE ");
            sql.Append(",IDEnc text null COLLATE NOCASE ");
            sql.Append(",OutUniCod text null COLLATE NOCASE ");
            sql.Append(",OutUniQuant real null ");
            sql.Append(",IdentificaProPrinc text null COLLATE NOCASE ");
            sql.Append(",LancadoObs integer null ");
            sql.Append(",DataDisposicao text null COLLATE NOCASE ");
            sql.Append(",RefDtValidade text null COLLATE NOCASE ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region MovProduto_Ligacoes

            // MovProduto_Ligacoes has an Origem_ block and a Destino_ block, each with Tipo,
            // Numero, Data and Identifica, joined by a real Quantidade. The same pair can be
            // linked more than once.
            sql = new StringBuilder();
            sql.Append("Create Table MovProduto_Ligacoes (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Origem_Tipo text null COLLATE NOCASE ");
            sql.Append(",Origem_Numero text null COLLATE NOCASE ");
            sql.Append(",Origem_Data text null COLLATE NOCASE ");
            sql.Append(",Origem_Identifica text null COLLATE NOCASE ");
            sql.Append(",Destino_Tipo text null COLLATE NOCASE ");
            sql.Append(",Destino_Numero text null COLLATE NOCASE ");
            sql.Append(",Destino_Data text null COLLATE NOCASE ");
            sql.Append(",Destino_Identifica text null COLLATE NOCASE ");
            sql.Append(",Quantidade real null ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region OutUnidades

            // OutUnidades has the four-column Codigo, Descricao, Utilizador and DataSys shape.
            // DataSys is declared without null here, which changes nothing in SQLite.
            sql = new StringBuilder();
            sql.Append("Create Table OutUnidades (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(", Codigo text null COLLATE NOCASE");
            sql.Append(", Descricao text null COLLATE NOCASE");
            sql.Append(", Utilizador text null COLLATE NOCASE");
            sql.Append(", DataSys datetime");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region OutUnidadesConverte

            // OutUnidadesConverte maps UniOrigem to UniDestino with a real Quantidade. The schema
            // never derives the reverse pair, so converting back from UniDestino needs its own
            // row.
            sql = new StringBuilder();
            sql.Append("Create Table OutUnidadesConverte (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",UniOrigem text null COLLATE NOCASE ");
            sql.Append(",UniDestino text null COLLATE NOCASE ");
            sql.Append(",Quantidade real null ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region PagaComo

            // PagaComo pairs text codes with a Foto BLOB, a text ClassificaSaft and an integer
            // Reembolso. Codigo has no uniqueness.
            sql = new StringBuilder();
            sql.Append("Create Table PagaComo (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Descricao text null COLLATE NOCASE ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",Foto BLOB null ");
            sql.Append(",ClassificaSaft text null COLLATE NOCASE ");
            sql.Append(",Reembolso integer null ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region ParamGeral_IvaCaixa

            // ParamGeral_IvaCaixa keeps DataInicial and DataFinal as text with an integer
            // NumMesesLiquidacao. Overlapping ranges are not prevented.
            sql = new StringBuilder();
            sql.Append("Create Table ParamGeral_IvaCaixa (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",DataInicial text null COLLATE NOCASE ");
            sql.Append(",DataFinal text null COLLATE NOCASE ");
            sql.Append(",NumMesesLiquidacao integer null ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region ParamGeralDiv

            // ParamGeralDiv holds integer switches plus a Logotipo BLOB. Like ParamGeral, it
            // starts with no rows.
            sql = new StringBuilder();
            sql.Append("Create Table ParamGeralDiv (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",NovoUtilObrigaMudaPwd integer null ");
            sql.Append(",TipoMovSoTemplate integer null ");
            sql.Append(",NaoAlteraDesignaProduto integer null ");
            sql.Append(",NaoEliminaFacAtribNC integer null ");
            sql.Append(",DocNaoPermiteValNeg integer null ");
            sql.Append(",NaoAlteraDesignaProdutoDiv integer null ");
            sql.Append(",CtrlTFS integer null ");
            sql.Append(",NaoAlteraNumerador integer null ");
            sql.Append(",ControlaQuant_Srv integer null ");
            sql.Append(",ControlaQuant_Por integer null ");
            sql.Append(",ControlaQuant_Div integer null ");
            sql.Append(",Logotipo BLOB null ");
            sql.Append(",LogotipoAlturaMaxTalao integer null ");
            sql.Append(",LogotipoAlinhaTalao integer null ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region PontosCartoes

            // ValConsidera is integer here but real in MovPontos, so the two columns can hold
            // differently typed values under the same name.
            sql = new StringBuilder();
            sql.Append("Create Table PontosCartoes (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Descricao text null COLLATE NOCASE ");
            sql.Append(",TipoCartao integer null ");
            sql.Append(",Situacao text null COLLATE NOCASE ");
            sql.Append(",ValConsidera integer null ");
            sql.Append(",ValidadePontos integer null ");
            sql.Append(",ValidadePontosPer integer null ");
            sql.Append(",DispPontos integer null ");
            sql.Append(",DispPontosNumDias integer null ");
            sql.Append(",AtribPontos integer null ");
            sql.Append(",PontosFraccoes integer null ");
            sql.Append(",DocValCompras real null ");
            sql.Append(",DocPontosAtrib integer null ");
            sql.Append(",DocPontosAcum integer null ");
            sql.Append(",DescontosValCompras real null ");
            sql.Append(",DescontosValAtrib real null ");
            sql.Append(",DescontosValAcum integer null ");
            sql.Append(",Vales integer null ");
            sql.Append(",ValesPontosConverte integer null ");
            sql.Append(",ValesTipo integer null ");
            sql.Append(",ValesPontosConverteVal real null ");
            sql.Append(",ValesTipoGeral text null COLLATE NOCASE ");
            sql.Append(",ValesTipoIvaCaixa text null COLLATE NOCASE ");
            sql.Append(",ValesPagaComo text null COLLATE NOCASE ");
            sql.Append(",ValesPontosConvertePerc real null ");
            sql.Append(",ValesPontosConvertePercValConsidera integer null ");
            sql.Append(",PropoeValesAuto integer null ");
            sql.Append(",PropoeValesAutoAltera integer null ");
            sql.Append(",Observacoes text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region PontosCartoesConfPro

            // PontosCartoesConfPro scopes rules by Grupo, Familia, SubFamilia and Produto text,
            // with DataIni, DataFim, HoraIni and HoraFim as text. Time checks compare strings, so
            // "9:00" sorts after "10:00" unless hours are padded to two digits.
            sql = new StringBuilder();
            sql.Append("Create Table PontosCartoesConfPro (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Grupo text null COLLATE NOCASE ");
            sql.Append(",Familia text null COLLATE NOCASE ");
            sql.Append(",SubFamilia text null COLLATE NOCASE ");
            sql.Append(",Produto text null COLLATE NOCASE ");
            sql.Append(",ControloTipo integer null ");
            sql.Append(",ControloVal real null ");
            sql.Append(",ControloQuant real null ");
            sql.Append(",PontosAtrib integer null ");
            sql.Append(",DataIni text null COLLATE NOCASE ");
            sql.Append(",DataFim text null COLLATE NOCASE ");
            sql.Append(",HoraIni text null COLLATE NOCASE ");
            sql.Append(",HoraFim text null COLLATE NOCASE ");
            sql.Append(",PerAtribuiCompra real null ");
            sql.Append(",CartDesc_TipoOferta integer null ");
            sql.Append(",CartDesc_PerAtrib real null ");
            sql.Append(",CartDesc_ValAtrib real null ");
            sql.Append(",CartDesc_GrupoAplic text null COLLATE NOCASE ");
            sql.Append(",CartDesc_FamiliaAplic text null COLLATE NOCASE ");
            sql.Append(",CartDesc_SubFamiliaAplic text null COLLATE NOCASE ");
            sql.Append(",CartDesc_ProdutoAplic text null COLLATE NOCASE ");
            sql.Append(",CartDesc_Validade integer null ");
            sql.Append(",CartDesc_ValidadePer integer null ");
            sql.Append(",CartDesc_ValeTextoImp text null COLLATE NOCASE ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region PontosCartoesOfertasPro

            // PontosCartoesOfertasPro holds NumPontos and TipoOferta as integers and
            // OfertaDesconto and OfertaPreco as reals, with a text validity range.
            sql = new StringBuilder();
            sql.Append("Create Table PontosCartoesOfertasPro (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Produto text null COLLATE NOCASE ");
            sql.Append(",Situacao text null COLLATE NOCASE ");
            sql.Append(",NumPontos integer null ");
            sql.Append(",TipoOferta integer null ");
            sql.Append(",OfertaDesconto real null ");
            sql.Append(",OfertaPreco real null ");
            sql.Append(",OfertaTipoValidade integer null ");
            sql.Append(",OfertaDataIni text null COLLATE NOCASE ");
            sql.Append(",OfertaDataFim text null COLLATE NOCASE ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region PontosConfigura

            // The List columns in PontosConfigura store a whole list in one text value. SQL cannot
            // join against the items inside without parsing the string.
            sql = new StringBuilder();
            sql.Append("Create Table PontosConfigura (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",ActivaPontos integer null ");
            sql.Append(",CartaoBase text null COLLATE NOCASE ");
            sql.Append(",ListaTipoMovSoma text null COLLATE NOCASE ");
            sql.Append(",ListaTipoMovSubtrai text null COLLATE NOCASE ");
            sql.Append(",ListaUtilTrocaPontosVales text null COLLATE NOCASE ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region ProdutosCodigosBarras

            // ProdutosCodigosBarras stores PrecoVenda as integer and PrecoDigitado as real.
            // CodigoBarras is NOCASE text with no index or uniqueness, so one barcode can map to
            // several ProdutoBase values.
            sql = new StringBuilder();
            sql.Append("Create Table ProdutosCodigosBarras (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",ProdutoBase text null COLLATE NOCASE ");
            sql.Append(",CodigoBarras text null COLLATE NOCASE ");
            sql.Append(",Origem_Tipo text null COLLATE NOCASE ");
            sql.Append(",Origem_Numero text null COLLATE NOCASE ");
            sql.Append(",Origem_Data text null COLLATE NOCASE ");
            sql.Append(",Observacao text null COLLATE NOCASE ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",ActivaPreco integer null ");
            sql.Append(",PrecoVenda integer null ");
            sql.Append(",PrecoDigitado real null ");
            sql.Append(",ActivaQuantidade integer null ");
            sql.Append(",Quantidade real null ");
            sql.Append(",Interactividade integer null ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region ProdutosEquivalentes

            // ProdutosEquivalentes orders equivalents through an integer Ordem. Nothing stops a
            // ProdutoBase from listing the same ProdutoEquivalente twice.
            sql = new StringBuilder();
            sql.Append("Create Table ProdutosEquivalentes (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",ProdutoBase text null COLLATE NOCASE ");
            sql.Append(",ProdutoEquivalente text null COLLATE NOCASE ");
            sql.Append(",Observa text null COLLATE NOCASE ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",Ordem integer null ");
            sql.Append(",Interactividade integer null ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region ProdutosImpostos

            // ProdutosImpostos repeats ImpostosConfig's calculation columns for a given Produto
            // and adds ConvertePV1 to ConvertePV4 as reals. Descricao is left out.
            sql = new StringBuilder();
            sql.Append("Create Table ProdutosImpostos (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Produto text null COLLATE NOCASE ");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",ValorUnitario real null ");
            sql.Append(",Factor1 real null ");
            sql.Append(",Factor2 real null ");
            sql.Append(",Factor3 real null ");
            sql.Append(",Incid_Iliquido integer null ");
            sql.Append(",Incid_Desconto integer null ");
            sql.Append(",ValorResulSujeitoIVA integer null ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",CalculaPrecoZero integer null ");
            sql.Append(",ConvertePV1 real null ");
            sql.Append(",ConvertePV2 real null ");
            sql.Append(",ConvertePV3 real null ");
            sql.Append(",ConvertePV4 real null ");
            sql.Append(",MotivoIseIva text null COLLATE NOCASE ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region TabDescontos

            // TabDescontos keys discounts by Cliente and Produto text with date and hour windows
            // stored as text. DescontoValor is integer, while the Digit columns are real.
            sql = new StringBuilder();
            sql.Append("Create Table TabDescontos (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Cliente text null COLLATE NOCASE ");
            sql.Append(",Produto text null COLLATE NOCASE ");
            sql.Append(",PrecoDesc text null COLLATE NOCASE ");
            sql.Append(",PrecoDigit real null ");
            sql.Append(",Desc1Digit real null ");
            sql.Append(",Desc2Digit real null ");
            sql.Append(",Desc3Digit real null ");
            sql.Append(",DescCli text null COLLATE NOCASE ");
            sql.Append(",DescPro text null COLLATE NOCASE ");
            sql.Append(",PrecoPro text null COLLATE NOCASE ");
            sql.Append(",DataInicial text null COLLATE NOCASE ");
            sql.Append(",DataFinal text null COLLATE NOCASE ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",ControloQuant real null ");
            sql.Append(",HoraIni text null COLLATE NOCASE ");
            sql.Append(",HoraFim text null COLLATE NOCASE ");
            sql.Append(",Modelo text null COLLATE NOCASE ");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Descricao text null COLLATE NOCASE ");
            sql.Append(",Tipo text null COLLATE NOCASE ");
            sql.Append(",DescontoValor integer null ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region TabDescontosTabelados

            // TabDescontosTabelados holds three real discounts per Codigo. Clientes and Produtos
            // refer to it only through their text DescontoTabelado columns.
            sql = new StringBuilder();
            sql.Append("Create Table TabDescontosTabelados (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Descricao text null COLLATE NOCASE ");
            sql.Append(",Desconto1 real null ");
            sql.Append(",Desconto2 real null ");
            sql.Append(",Desconto3 real null ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region TabExpedicoes

            // TabExpedicoes has the Codigo, Descricao, Utilizador and DataSys shape. MovCliente
            // and MovEnc store an Expedicao text value that is not checked against this table.
            sql = new StringBuilder();
            sql.Append("Create Table TabExpedicoes (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Descricao text null COLLATE NOCASE ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region TabIva_Alteracoes

            // TabIva_Alteracoes stores integer switches per change plus DataExecucao and Executado
            // as text and JaExecutado as an integer.
            sql = new StringBuilder();
            sql.Append("Create Table TabIva_Alteracoes (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",CodigoIva text null COLLATE NOCASE ");
            sql.Append(",CodigoIvaEquivalencia text null COLLATE NOCASE ");
            sql.Append(",RecalcularPrecosFic integer null ");
            sql.Append(",RecalcularPrecosFic_DEC integer null ");
            sql.Append(",ActualizaDocAberto_FC integer null ");
            sql.Append(",ActualizaDocAberto_FF integer null ");
            sql.Append(",ActualizaDocAberto_PrecoAplicado integer null ");
            sql.Append(",ActualizaDocAberto_Preco integer null ");
            sql.Append(",ActualizaDocAberto_DEC integer null ");
            sql.Append(",DataExecucao text null COLLATE NOCASE ");
            sql.Append(",Executado text null COLLATE NOCASE ");
            sql.Append(",JaExecutado integer null ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region TabPais

            // TabPais has the same four-column shape as TabExpedicoes.
            sql = new StringBuilder();
            sql.Append("Create Table TabPais (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Descricao text null COLLATE NOCASE ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region TabSituacao

            // TabSituacao adds an integer Movimenta and text NotaBloqueio and Observa to the basic
            // shape.
            sql = new StringBuilder();
            sql.Append("Create Table TabSituacao (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Descricao text null COLLATE NOCASE ");
            sql.Append(",Movimenta integer null ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",NotaBloqueio text null COLLATE NOCASE ");
            sql.Append(",Observa text null COLLATE NOCASE ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region TabTipBanConta

            // TabTipBanConta stores LimitaPlafom and BloqueiaNoLimite as integers and TipoLimite
            // as text.
            sql = new StringBuilder();
            sql.Append("Create Table TabTipBanConta (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Descricao text null COLLATE NOCASE ");
            sql.Append(",LimitaPlafom integer null ");
            sql.Append(",TipoLimite text null COLLATE NOCASE ");
            sql.Append(",BloqueiaNoLimite integer null ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region TabVendedorProduto

            // TabVendedorProduto repeats the ten Limite and Comissao reals of TabVendedor for each
            // Vendedor and Produto pair, adding product group columns and text valoresPerc and
            // ProdutosPrecoVenda.
            sql = new StringBuilder();
            sql.Append("Create Table TabVendedorProduto (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Vendedor text null COLLATE NOCASE ");
            sql.Append(",Produto text null COLLATE NOCASE ");
            sql.Append(",Limite_1 real null ");
            sql.Append(",Limite_2 real null ");
            sql.Append(",Limite_3 real null ");
            sql.Append(",Limite_4 real null ");
            sql.Append(",Limite_5 real null ");
            sql.Append(",Comissao_1 real null ");
            sql.Append(",Comissao_2 real null ");
            sql.Append(",Comissao_3 real null ");
            sql.Append(",Comissao_4 real null ");
            sql.Append(",Comissao_5 real null ");
            sql.Append(",Limite text null COLLATE NOCASE ");
            sql.Append(",Acumulado text null COLLATE NOCASE ");
            sql.Append(",Quantidade text null COLLATE NOCASE ");
            sql.Append(",Valores text null COLLATE NOCASE ");
            sql.Append(",GrupoPro text null COLLATE NOCASE ");
            sql.Append(",FamPro text null COLLATE NOCASE ");
            sql.Append(",SubFamPro text null COLLATE NOCASE ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",Situacao text null COLLATE NOCASE ");
            sql.Append(",valoresPerc text null COLLATE NOCASE ");
            sql.Append(",ProdutosPrecoVenda text null COLLATE NOCASE ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region TabVendedorTipos

            // TabVendedorTipos repeats the same ten tier columns for each Tipo and Vendedor pair.
            // Nothing makes a pair unique.
            sql = new StringBuilder();
            sql.Append("Create Table TabVendedorTipos (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Tipo text null COLLATE NOCASE ");
            sql.Append(",Vendedor text null COLLATE NOCASE ");
            sql.Append(",Limite_1 real null ");
            sql.Append(",Limite_2 real null ");
            sql.Append(",Limite_3 real null ");
            sql.Append(",Limite_4 real null ");
            sql.Append(",Limite_5 real null ");
            sql.Append(",Comissao_1 real null ");
            sql.Append(",Comissao_2 real null ");
            sql.Append(",Comissao_3 real null ");
            sql.Append(",Comissao_4 real null ");
            sql.Append(",Comissao_5 real null ");
            sql.Append(",Utilizador text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region Utilizador

            // Utilizador stores Login, Password and Hsh as NOCASE text, so an equality test on any
            // of them ignores ASCII case.
            sql = new StringBuilder();
            sql.Append("Create Table Utilizador (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",Login text null COLLATE NOCASE ");
            sql.Append(",Password text null COLLATE NOCASE ");
            sql.Append(",DataSys datetime null ");
            sql.Append(",AlteraPwd integer null ");
            // No trailing space is needed before the closing parenthesis; the parser separates
            // tokens at ")" on its own.
            sql.Append(",Hsh text null COLLATE NOCASE");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion
            #region ProdutosExistencias

            // ProdutosExistencias keeps one real QuantExiste for each combination of Codigo,
            // Localizacao, Ref0, Ref1 and RefDtValidade.
            sql = new StringBuilder();
            sql.Append("Create Table ProdutosExistencias (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",ControloRef integer null ");
            sql.Append(",ControloRef_DtValidade integer null ");
            sql.Append(",Localizacao text null COLLATE NOCASE ");
            sql.Append(",Ref0 text null COLLATE NOCASE ");
            sql.Append(",Ref1 text null COLLATE NOCASE ");
            sql.Append(",RefDtValidade text null COLLATE NOCASE ");
            sql.Append(",QuantExiste real null");
            sql.Append(")");

            // The table and its indexes share one outer try. Each index has its own empty catch,
            // so only a CREATE TABLE error reaches the outer catch and ends the build.
            try
            {
                command.CommandText = sql.ToString();
                command.ExecuteNonQuery();

                sql = new StringBuilder();
                // A non-unique index on Codigo alone, for lookups by product code across all
                // locations and references.
                sql.Append("CREATE INDEX idx_ProdutosExistencias0 ON ProdutosExistencias (Codigo)");
                command.CommandText = sql.ToString();
                try { command.ExecuteNonQuery(); }
                catch (SQLiteException sqle) { }

                sql = new StringBuilder();
                // This index is unique over five columns. Because NULLs never compare equal, two
                // rows with Codigo "A", Localizacao "L1", Ref0 NULL, Ref1 NULL and RefDtValidade
                // NULL are both accepted. Uniqueness holds only when all five columns are
                // non-NULL, and under NOCASE "l1" matches "L1".
                sql.Append("CREATE UNIQUE INDEX idx_ProdutosExistencias1 ON ProdutosExistencias (Codigo, Localizacao, Ref0, Ref1, RefDtValidade )");
                command.CommandText = sql.ToString();
                try { command.ExecuteNonQuery(); }
                catch (SQLiteException sqle) { }
            }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }

            #endregion
            #region ProdutosChaves

            // ProdutosChaves adds CodigoAlt to the same reference columns as ProdutosExistencias,
            // and has no quantity.
            sql = new StringBuilder();
            sql.Append("Create Table ProdutosChaves (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Codigo text null COLLATE NOCASE ");
            sql.Append(",CodigoAlt text null COLLATE NOCASE ");
            sql.Append(",ControloRef integer null ");
            sql.Append(",ControloRef_DtValidade integer null ");
            sql.Append(",Localizacao text null COLLATE NOCASE ");
            sql.Append(",Ref0 text null COLLATE NOCASE ");
            sql.Append(",Ref1 text null COLLATE NOCASE ");
            sql.Append(",RefDtValidade text null COLLATE NOCASE ");
            sql.Append(")");

            // The same structure as above: the table error is fatal, while each of the three index
            // errors is swallowed inside.
            try
            {
                command.CommandText = sql.ToString();
                command.ExecuteNonQuery();

                sql = new StringBuilder();
                sql.Append("CREATE INDEX idx_ProdutosChaves0 ON ProdutosChaves (Codigo)");
                command.CommandText = sql.ToString();
                try { command.ExecuteNonQuery(); }
                catch (SQLiteException sqle) { }

                sql = new StringBuilder();
                // A non-unique index on CodigoAlt, so several rows can share an alternative code.
                sql.Append("CREATE INDEX idx_ProdutosChaves1 ON ProdutosChaves (CodigoAlt)");
                command.CommandText = sql.ToString();
                try { command.ExecuteNonQuery(); }
                catch (SQLiteException sqle) { }

                sql = new StringBuilder();
                // This index is unique over six columns. As with idx_ProdutosExistencias1, a NULL
                // in any of them lets otherwise equal rows coexist.
                sql.Append("CREATE UNIQUE INDEX idx_ProdutosChaves2 ON ProdutosChaves (Codigo, CodigoAlt, Localizacao, Ref0, Ref1, RefDtValidade )");
                command.CommandText = sql.ToString();
                try { command.ExecuteNonQuery(); }
                catch (SQLiteException sqle) { }
            }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }

            #endregion
            #region ConfiguraExportVendedores

            // ConfiguraExportVendedores reuses column names from UtilConfGeral, VendaPronto
            // through DVendaCreditoB. Vendedor and ChaveEquipamento are not unique, so one seller
            // can have several rows.
            sql = new StringBuilder();
            sql.Append("Create Table ConfiguraExportVendedores (");
            sql.Append("NumRegisto integer primary key autoincrement");
            sql.Append(",Vendedor text null COLLATE NOCASE ");
            sql.Append(",ChaveEquipamento text null COLLATE NOCASE ");
            sql.Append(",Localizacao text null COLLATE NOCASE ");
            sql.Append(",VendaPronto text null COLLATE NOCASE ");
            sql.Append(",VendaProntoB text null COLLATE NOCASE ");
            sql.Append(",VendaCredito text null COLLATE NOCASE ");
            sql.Append(",VendaCreditoB text null COLLATE NOCASE ");
            sql.Append(",DVendaPronto text null COLLATE NOCASE ");
            sql.Append(",DVendaProntoB text null COLLATE NOCASE ");
            sql.Append(",DVendaCredito text null COLLATE NOCASE ");
            sql.Append(",DVendaCreditoB text null COLLATE NOCASE ");
            sql.Append(")");

            try { command.CommandText = sql.ToString(); command.ExecuteNonQuery(); }
            catch (SQLiteException sqle) { command.Dispose(); connection.Close(); connection.Dispose(); return string.Format("exp_{0}", sqle.Message); }
            #endregion

            // Normal exit: the same cleanup as the failure paths, in the same order.
            command.Dispose();
            connection.Close();
            connection.Dispose();
            return connectionString;
        }

        #endregion

        #endregion
    }
}
