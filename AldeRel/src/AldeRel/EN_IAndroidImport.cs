/*
 * Declares the WCF service contract that the partial AldeRel class implements; each member marked
 * OperationContract is an operation that clients can call. Most operations return a string. The
 * two BrivaTro bodies in the partial class return "exp_" followed by the exception message when
 * the connection or command fails, and otherwise return "OK" or a result value. Many operations
 * take the SQL Server, database, login and password on every call, as s, db, u, p or as sqlServer,
 * dbName, uid, pwd. The two BrivaTro bodies build a new connection from these values through
 * MainMod.ConnStrManual each time. Changing a signature here changes the wire contract, so clients
 * and the implementation must change together.
 */
namespace AldeRel {
    using System.ServiceModel;

    /// <summary>
    /// With no arguments, ServiceContract takes the interface name as the contract name, so
    /// renaming EN_IAndroidImport changes the contract that clients bind to.
    /// </summary>
    [ServiceContract()]
    public interface EN_IAndroidImport
    {
        /// <summary>
        /// The implementation updates Latitude and Longitude on the TabPolos row whose Codigo
        /// equals Polo. Lat and Lon are stored as text, and a null becomes DBNull. The affected-row
        /// count is not checked, so a Polo with no matching row still returns "OK".
        /// </summary>
        [OperationContract]
        string BrivaTro_UpdateGPSPolo(string pp, string s, string db, string u, string p, string Polo, string Lat, string Lon);
        /// <summary>
        /// Counts the MovOcorrencias rows that have this NumRegisto and this Tecnico, and returns
        /// the count as text, such as "0" or "2". On 0, the same command and parameters are reused
        /// to blank LastEquipamento on every row with that NumRegisto, whatever the technician.
        /// NumRegistoPedido is bound to an Int parameter, so non-numeric text fails inside the try
        /// and returns "exp_" plus the message.
        /// </summary>
        [OperationContract]
        string BrivaTro_CheckPedidoEliminado(string pp, string s, string db, string u, string p, string NumRegistoPedido, string Tecnico);
        /// <summary>
        /// Here pp is a string, but DeviceToSQL and the other device-to-server calls take it as an
        /// int, so a client must send the type each signature declares.
        /// </summary>
        [OperationContract]
        string SQLToDevice(string pp, string Vendedor, string cecnVend, string s, string db, string u, string p);
        [OperationContract]
        string SQLToDeviceImg(string pp, string Vendedor, string cecnVend, string s, string db, string u, string p);
        /// <summary>
        /// db_data carries the whole device file inside one message, so its size is capped by the
        /// binding's maximum received message size. The three lic values are separate from the s,
        /// db, u, p connection values.
        /// </summary>
        [OperationContract]
        string DeviceToSQL(int pp, string Vendedor, string s, string db, string u, string p, int DiasHistObjectivos, string db_filename, byte[] db_data, string licSrv, string licUid, string licPwd);
        [OperationContract]
        string Teste(string aa);
        /// <summary>
        /// This returns an int, so it cannot report failures as "exp_" text. Its connection
        /// parameters run server, login, password, database, not server, database, login, password,
        /// so callers must follow this order exactly.
        /// </summary>
        [OperationContract]
        int TemRecibosPorProcessar(string SQLServer, string SQLLogin, string SQLPwd, string SQLDBName, string vendedor, string codecn_vend, string codecn_forn);
        [OperationContract]
        string Multi(int mils);
        [OperationContract]
        string MobVetSQLToDevice(string pp, string Vendedor, string cecnVend, string s, string db, string u, string p);
        /// <summary>
        /// The _new variants are separate operations, because WCF requires each operation name to
        /// be unique within a contract.
        /// </summary>
        [OperationContract]
        string MobVetSQLToDevice_new(string pp, string Vendedor, string cecnVend, string s, string db, string u, string p);
        [OperationContract]
        string MobVetDeviceToSQL(int pp, string Vendedor, string s, string db, string u, string p, string db_filename, byte[] db_data);
        /// <summary>
        /// Unlike MobVetDeviceToSQL, this variant takes db_filename but no db_data byte array.
        /// </summary>
        [OperationContract]
        string MobVetDeviceToSQL_new(int pp, string Vendedor, string s, string db, string u, string p, string db_filename);
        [OperationContract]
        int MobVetTemDocumentosPorProcessar(string Utilizador, string s, string db, string u, string p);
        //Mobile Inventário - Start
        [OperationContract]
        string SQLToDeviceInv(string pp, string Vendedor, string cecnVend, string s, string db, string u, string p);
        [OperationContract]
        string DeviceToSQLInv(int pp, string Vendedor, string s, string db, string u, string p, string db_filename, byte[] db_data, string licSrv, string licUid, string licPwd);
        //Mobile Inventário - End
        //Mobile Vendedores - Start
        [OperationContract]
        string VendedoresSQLToDevice(string pp, string Vendedor,  string cecnVend, string s, string db, string u, string p);
        [OperationContract]
        string VendedoresDeviceToSQL(int pp, string Vendedor, string s, string db, string u, string p, string db_filename, byte[] db_data);
        //Mobile Vendedores - End
        [OperationContract]
        string SQLToDevice1Img(int pp, string produto, string s, string db, string u, string p);
        /// <summary>
        /// The parameters i_pp through listaarmazens have the same names as the fields of the
        /// private bgwArgs_AUTIL_CriaDB class in AldeRel, which also adds db_filename and
        /// connstrLite.
        /// </summary>
        [OperationContract]
        string SQLToSQLite_AUtil(string i_pp, string i_ser, string i_db, string i_l, string i_p, int UC, int UT, int UI, int UFF, int UFC, int UOB, int IMG, string listaarmazens);
        [OperationContract]
        string SQLToSQLite_AUtilTempTransf(string i_pp, string i_ser, string i_db, string i_l, string i_p);
        /// <summary>
        /// StartIndex and Length are ints, so no offset past 2,147,483,647 bytes can be addressed.
        /// This call returns a string, while SendFileChunk sends raw byte[] data.
        /// </summary>
        [OperationContract]
        string GetFileChunk(string db_filename, int StartIndex, int Length);
        [OperationContract]
        string GetFileChunk_New(string db_filename, int StartIndex, int Length);
        /// <summary>
        /// The upload counterpart of the chunk readers: the client supplies the offset, the length
        /// and the bytes for db_filename.
        /// </summary>
        [OperationContract]
        string SendFileChunk(string db_filename, int StartIndex, int Length, byte[] data);
        [OperationContract]
        void KillFile(string db_filename); // Deletes the temp file on the server
        [OperationContract]
        string CheckPassword(string sqlServer, string dbName, string uid, string pwd);
        //Sistema de Licenciamento
        /// <summary>
        /// Return a string of 'True' if alive
        /// </summary>
        [OperationContract]
        string WELIC_IsAlive(string In);
        /// <summary>
        /// Verifica a Licença e Regista Módulo
        /// </summary>
        [OperationContract]
        int WELIC_Init(string sqlServer, string dbName, string uid, string pwd, int mvnum, string assembly, string terminalid);
        /// <summary>
        /// Faz check-in para terminar Sessão
        /// </summary>
        [OperationContract]
        void WELIC_LicCheckIn(string terminalid);
        /// <summary>
        /// Faz a libertação no Servidor
        /// </summary>
        [OperationContract]
        void WELIC_LicLogoff(string terminalid);
        /// <summary>
        /// This and DadosEmpresaToVerba take no database connection values, only pp, ContCli and
        /// SupplierID.
        /// </summary>
        [OperationContract]
        string SQLToVerba(string pp, string ContCli , string SupplierID);
        [OperationContract]
        string DadosEmpresaToVerba(string pp, string ContCli, string SupplierID);
        /// <summary>
        /// Takes no parameters and returns an array of ListaEmpresas, so that type must be
        /// serializable by WCF.
        /// </summary>
        [OperationContract]
        ListaEmpresas[] EmpresasWAlreRoToVerba();

        /// <summary>
        /// The AUtil upload operations take two sets of credentials: s, db, u, p for the database,
        /// and sl, ul, pl as a second set passed with AssemblyKeyp.
        /// </summary>
        [OperationContract]
        string AUtil_Transferencias(int pp, string Data, string Utilizador, string AssemblyKeyp, string s, string db, string u, string p, string db_filename, byte[] db_data, string sl, string ul, string pl);
        [OperationContract]
        string AUtil_RecolhasInventario(int pp, string Utilizador, string Vendedor, string AssemblyKeyp, string s, string db, string u, string p, string db_filename, byte[] db_data, string sl, string ul, string pl);
        [OperationContract]
        string AUtil_RecolhasDocFor(int pp, string Data, string AssemblyKeyp, string s, string db, string u, string p, string db_filename, byte[] db_data, string sl, string ul, string pl);
        [OperationContract]
        string AUtil_RecolhasDocCli(int pp, string Data, string AssemblyKeyp, string s, string db, string u, string p, string db_filename, byte[] db_data, string sl, string ul, string pl);
        /// <summary>
        /// Takes only the database connection and the file, with no user, licence or assembly key
        /// values.
        /// </summary>
        [OperationContract]
        string DeviceDBToSRV(int pp, string s, string db, string u, string p, string db_filename, byte[] db_data);
        [OperationContract]
        string GetAUtilDadosProduto(string sqlServer, string dbName, string uid, string pwd, string Produto, string sl, string ul, string pl);
        [OperationContract]
        string GetAUtilListaProdutos(string sqlServer, string dbName, string uid, string pwd, string Codigo, string Descricao, string sl, string ul, string pl);
        [OperationContract]
        string GetListaActualizacoes(string sqlServer, string dbName, string uid, string pwd, string packagename, string packageversion);
        [OperationContract]
        string RequestDownload(string appName, string packageVersion);
        /// <summary>
        /// PesquisaResult takes the same parameters as PesquisaInit plus letra, placed after
        /// tabela. PesquisaFiltros needs only tabela.
        /// </summary>
        [OperationContract]
        string AUtil_OL_PesquisaInit(string sqlServer, string dbName, string uid, string pwd, string tabela, string cod, string desc, string gru, string fam, string sub, string contrib);
        [OperationContract]
        string AUtil_OL_PesquisaResult(string sqlServer, string dbName, string uid, string pwd, string tabela, string letra, string cod, string desc, string gru, string fam, string sub, string contrib);
        [OperationContract]
        string AUtil_OL_PesquisaFiltros(string sqlServer, string dbName, string uid, string pwd, string tabela);
        [OperationContract]
        string AUtil_OL_RecolhaDocCli(string sqlServer, string dbName, string uid, string pwd, string utilizador);
        [OperationContract]
        string AUtil_OL_RecolhaDocCli_Ins_0(string sqlServer, string dbName, string uid, string pwd, string utilizador);
        [OperationContract]
        string AUtil_OL_RecolhaDocCli_Ins_1(string sqlServer, string dbName, string uid, string pwd, string tipomov, string cliente, string produto, string armazem, string utilizador, string vendedor_pda, string identifica);
        [OperationContract]
        string AUtil_OL_RecolhaDocCli_Ins_1_Composicao(string sqlServer, string dbName, string uid, string pwd, string utilizador, string produto, decimal quantidade, string armazem, string cliente, string tipo);
        /// <summary>
        /// Sends a whole line's values in one call. The dates loteDataValidade and loteDataFabrico
        /// travel as strings, and flags such as ivaincluido, produtoservicos, produtodiversos and
        /// clienteirs travel as int, not bool.
        /// </summary>
        [OperationContract]
        string AUtil_OL_RecolhaDocCli_Ins_GravaLinha(int pp, string sqlServer, string dbName, string uid, string pwd, string sl, string ul, string pl, string identifica, string tipomov, string cliente, string produto, string armazem, decimal quantidade, decimal preco, decimal d1, decimal d2, decimal d3, string observacoes, string localizacao, string lote, string loteDataValidade, string loteDataFabrico, string estacao, string sexo, string referencia, string modelo, string cor, string tamanho, string comprimento, string fornecedor, string utilizador, string vendedor, string tabiva, decimal taxaiva, int ivaincluido, string unidadevenda, int produtoservicos, int produtodiversos, int clienteirs, decimal clienteirstaxa, string outunicod, decimal outuniquant, string strPvp, string produtoempromocao, decimal pcusto, decimal pcompra, int atualizacustospdiversos, decimal descontopromocaovalor);
        /// <summary>
        /// Combines an uploaded file (db_filename, db_data) with document values for a single
        /// client, type and warehouse.
        /// </summary>
        [OperationContract]
        string AUtil_OL_Composicao2Srv(int pp, string s, string db, string u, string p, string db_filename, byte[] db_data, string utilizador, string vendedor, string tipo, string cliente, decimal quantidade, string armazem, int clienteirs);
        [OperationContract]
        string AUtil_OL_RecolhaDocCli_Editar(string sqlServer, string dbName, string uid, string pwd, string tipo, string cliente, string utilizador);
        /// <summary>
        /// In DelLin and DelDoc, pp is an int and comes first, before the connection values.
        /// </summary>
        [OperationContract]
        string AUtil_OL_RecolhaDocCli_DelLin(int pp, string sqlServer, string dbName, string uid, string pwd, string sl, string ul, string pl, string utilizador, string identifica);
        [OperationContract]
        string AUtil_OL_RecolhaDocCli_DelDoc(int pp, string sqlServer, string dbName, string uid, string pwd, string sl, string ul, string pl, string utilizador, string cliente, string tipo);
        [OperationContract]
        string CheckFile(int pp, string fn);
        [OperationContract]
        string CheckFile_New(int pp, string fn);
        [OperationContract]
        string AUtil_OL_Armazens(string sqlServer, string dbName, string uid, string pwd);
        /// <summary>
        /// The size comes back as a string, so the client must parse it before using it as a chunk
        /// offset.
        /// </summary>
        [OperationContract]
        string GetFileSize(string db_filename);
        /// <summary>
        /// LockUser, UnlockUser and UserCheckIn share the same signature: connection values plus
        /// utilizador.
        /// </summary>
        [OperationContract]
        string AUtil_OL_LockUser(string sqlServer, string dbName, string uid, string pwd, string utilizador);
        [OperationContract]
        string AUtil_OL_UnlockUser(string sqlServer, string dbName, string uid, string pwd, string utilizador);
        [OperationContract]
        string AUtil_OL_UserCheckIn(string sqlServer, string dbName, string uid, string pwd, string utilizador);
        //Funções Auto Util WS Connect - Start
        [OperationContract]
        string AUtil_Obras_Sync0(string sqlServer, string dbName, string uid, string pwd);
        /// <summary>
        /// umasoapenas is an int, not a bool, and ultnumobra is sent as a string.
        /// </summary>
        [OperationContract]
        string AUtil_Obras_SendObras(string s, string db, string u, string p, string db_filename, byte[] db_data, string sl, string ul, string pl, string utilizador, string ultnumobra, int umasoapenas);
        [OperationContract]
        string AUTIL_Obras_OL(string s, string db, string u, string p, string sl, string ul, string pl, string utilizador, string vendedor);
        [OperationContract]
        string AUTIL_Obras_Mov_OL1(string s, string db, string u, string p, string sl, string ul, string pl, string utilizador, string vendedor);
        [OperationContract]
        string AUTIL_Obras_Adicionar_OL0(string s, string db, string u, string p, string sl, string ul, string pl, string utilizador, string vendedor);
        /// <summary>
        /// modo, numobra and the dates datainicio and dataprevista all travel as strings, so the
        /// service, not the WCF layer, interprets them.
        /// </summary>
        [OperationContract]
        string AUTIL_Obras_Adicionar_OL_Gravar(string s, string db, string u, string p, string sl, string ul, string pl, string modo, string numobra, string descricao, string datainicio, string dataprevista, string vendedor, string tipoobra, string maquina, string maquinaano, string observacoes, string cliente, string desccliente, string utilizador);
        /// <summary>
        /// Here pp comes after the second credentials, and in AUTIL_Obras_Mov_DelLin_OL it comes
        /// last. A positional call copied from another operation would put the values in the wrong
        /// place.
        /// </summary>
        [OperationContract]
        string AUTIL_Obras_OL_Del(string s, string db, string u, string p, string sl, string ul, string pl, int pp, string numobra, string utilizador);
        [OperationContract]
        string AUTIL_Obras_Mov_OL(string s, string db, string u, string p, string sl, string ul, string pl, string numobra, string utilizador, string vendedor);
        [OperationContract]
        string AUTIL_Obras_Mov_Ins_OL(string s, string db, string u, string p, string sl, string ul, string pl, string numobra, string utilizador, string vendedor, string identifica);
        [OperationContract]
        string AUTIL_Obras_Mov_Ins1_OL(string s, string db, string u, string p, string sl, string ul, string pl, string produto, string numobra, string utilizador, string vendedor, string data, string armazem, string identifica);
        [OperationContract]
        string AUTIL_Obras_Mov_DelLin_OL(string s, string db, string u, string p, string sl, string ul, string pl, string numobra, string utilizador, string id, int pp);
        [OperationContract]
        string AUtil_Obras_Mov_Ins_OL_Grava(string s, string db, string u, string p, string db_filename, byte[] db_data, string sl, string ul, string pl, string utilizador, string identifica);
        [OperationContract]
        string AUtil_Obras_IsEncerrada(string s, string db, string u, string p, string numobra);
        [OperationContract]
        string AUtil_Obras_RegistoExistente(string s, string db, string u, string p, string identifica);
        [OperationContract]
        string AUTIL_CheckCliente(string s, string db, string u, string p, string sl, string ul, string pl, string cliente);
        /// <summary>
        /// Takes no parameters, so a client can call it without any database values.
        /// </summary>
        [OperationContract]
        string ServiceVersion();
        //Funções Auto Util WS Connect - End
        [OperationContract]
        string SQLToSQLite_AVVendedor(string i_pp, string i_ser, string i_db, string i_l, string i_p, string listcp, string vendedor, string deviceid);
        [OperationContract]
        string SQLToSQLite_AVendedorPreImport(string sqlServer, string dbName, string uid, string pwd);
        [OperationContract]
        string CheckReg(string s, string u, string p, string did, string aid);
        [OperationContract]
        string WEG_getPars(string p1, string p2, string requestedPar);
        [OperationContract]
        string AVVendedor_PodeImportar(string s, string db, string u, string p, string vendedor, string deviceid);
        //Funções BrivaTro - Start
        [OperationContract]
        string BrivaTro_PrepareDB(string pp, string s, string db, string u, string p, string tec);
        /// <summary>
        /// The connection values and tec match the first five properties of BackParameters. That
        /// class also holds SqLiteDB, which has no counterpart among these parameters.
        /// </summary>
        [OperationContract]
        string BrivaTro_CheckPedidos(string pp, string s, string db, string u, string p, string tec, string idequip);
        [OperationContract]
        string BrivaTro_SetPedidoRead(string pp, string s, string db, string u, string p, string tec, string idequip, string numregisto);
        /// <summary>
        /// The target field, date, time and interval all arrive as strings, with dt and hr
        /// separate.
        /// </summary>
        [OperationContract]
        string BrivaTro_SetDatasPedido(string pp, string s, string db, string u, string p, string field, string numregisto, string dt, string hr, string interv);
        /// <summary>
        /// semprec is a string, not a bool. listapro carries the product list for the whole call as
        /// one string.
        /// </summary>
        [OperationContract]
        string BrivaTro_GeraGTR(string pp, string s, string db, string u, string p, string tipomov, string semprec, string numprocesso, string listapro, string AssemblyKeyp);
        //Funções BrivaTro - End
    }
}
