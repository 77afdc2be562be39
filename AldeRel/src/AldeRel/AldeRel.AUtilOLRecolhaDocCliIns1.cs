/*
 * Builds a SQLite file listing one product's sellable stock rows, priced for one client, user and
 * movement type, and returns that file as a Base64 string. AUtil_OL_RecolhaDocCli_Ins_1 first
 * reads settings from the SQL Server tables Produtos, TabIva, Clientes, ParamGeral, UtilConfGeral
 * and composicao, and gets more values from CWAlreRo helpers. It then settles a sale price, three
 * discounts and a seller before it runs a three-branch stock query over MovProduto. Each stock row
 * that passes the checks goes into the local Produto table, an edited line is copied to
 * RegistoLancado, and OutUnidades is copied whole. Handled failures come back as strings starting
 * with "exp_", which a Base64 result can never start with because "_" is not in its alphabet.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.IO;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Text;
using System.Security.Cryptography;
using System.ServiceModel.Configuration;

namespace AldeRel
{
    public partial class AldeRel : EN_IAndroidImport
    {
        /// <summary>
        /// Returns either the Base64 text of the SQLite file named by CatalogFichName or an error
        /// string prefixed "exp_". tipomov selects the TabTipoMov row, and its AfectaStk value
        /// decides stock control. utilizador selects the UtilConfGeral settings. vendedor_pda, when
        /// not blank, overrides any seller chosen from those settings. A non-blank identifica marks
        /// an existing MovProduto line being edited: its quantity is added back to the available
        /// stock and its data are copied to RegistoLancado.
        /// </summary>
        public string AUtil_OL_RecolhaDocCli_Ins_1(
                    string sqlServer,
                    string dbName,
                    string uid, string pwd,
                    string tipomov, // recolha
                    string cliente,
                    string produto,
                    string armazem,
                    string utilizador,
                    string vendedor_pda,
                    string identifica)
        {
            string unitCatalogo = "";

            // cBD carries the sequential reads against SQL Server and later the main stock reader.
            // If this connection fails, the method returns "exp_" plus the message before any file
            // work starts.
            SqlConnection cBD = new SqlConnection(MainMod.ConnStrManual(sqlServer, dbName, uid, pwd));
            try
            {
                cBD.Open();
            }
            catch (Exception exp)
            {
                string errQ = "";
                errQ = "exp_" + exp.Message;
                return errQ;
            }

            // Criar ou Abrir Tabelas
            while (true)
            {
                // The loop repeats only when the table-creation helper answers "exp_exists",
                // compared case-insensitively. Every other path through the body ends in a return,
                // so normally the body runs once.
                string CatalogFichName = "";

                string CreateDBLogUsers_Tables_Str = "";
                // CriaDBAutil_OL_Tables fills CatalogFichName with the file path that is read back
                // at the end. It returns either the string used below as the SQLite connection
                // string or an "exp_" message.
                CreateDBLogUsers_Tables_Str = CriaDBAutil_OL_Tables("recolhadoccli_ins_1", dbName, uid, ref CatalogFichName);
                if (CreateDBLogUsers_Tables_Str.StartsWith("exp_"))
                {
                    if (CreateDBLogUsers_Tables_Str.ToLower() == "exp_exists")
                    {
                        continue;
                    }
                    else
                    {
                        // Any other error closes the server connection and passes the helper's
                        // message straight to the caller.
                        cBD.Close();
                        cBD.Dispose();
                        return CreateDBLogUsers_Tables_Str;
                    }
                }

                // command_ is reused for every sequential SQL Server read. Its parameters are
                // cleared before each new statement because names such as @codigo recur with
                // different sizes.
                SqlCommand command_ = new SqlCommand();
                command_.Connection = cBD;

                var ConnLocal_ = new SQLiteConnection(CreateDBLogUsers_Tables_Str);
                try
                {
                    // A failure to open the local file returns "exp_" plus the message.
                    ConnLocal_.Open();
                }
                catch (Exception exp)
                {
                    string errQ = "";
                    errQ = "exp_" + exp.Message;
                    return errQ;
                }

                SQLiteCommand commandLocal_ = new SQLiteCommand();
                commandLocal_.Connection = ConnLocal_;

                try
                {
                    // Setting journal_mode to OFF and synchronous to 0 removes the rollback
                    // journal and the disk flushes. The many single-row inserts below then run
                    // faster, but they are not protected if the process stops partway through.
                    commandLocal_.CommandText = "PRAGMA journal_mode = OFF";
                    commandLocal_.ExecuteNonQuery();
                    // 'The second query is needed to switch off synchronous mode, 
                    commandLocal_.CommandText = "PRAGMA synchronous = 0";
                    commandLocal_.ExecuteNonQuery();
                }
                catch (Exception exp)
                {
                    string errQ = "";
                    errQ = "exp_" + exp.Message;

                    commandLocal_.Dispose();
                    ConnLocal_.Close();
                    ConnLocal_.Dispose();
                    command_.Dispose();
                    cBD.Close();
                    cBD.Dispose();
                    return errQ;
                }

                // cn is a second connection to the same database, opened and closed around single
                // CWAlreRo calls. It is needed inside the stock loop because cBD then holds an
                // open data reader.
                SqlConnection cn = new SqlConnection();
                cn.ConnectionString = MainMod.ConnStrManual(sqlServer, dbName, uid, pwd);

                // cnWrite is opened here and stays open until the end of the method, where it is
                // closed on the success path and in the OutUnidades error paths.
                SqlConnection cnWrite = new SqlConnection();
                cnWrite.ConnectionString = MainMod.ConnStrManual(sqlServer, dbName, uid, pwd);
                cnWrite.Open();

                SqlTransaction trans = null;
                // Only when an existing line is being edited (identifica not blank) does the
                // method build the update text and begin a transaction on cnWrite.
                if (identifica.Trim().Length > 0)
                {
                    SqlCommand cmdLocal = new SqlCommand();
                    cmdLocal.CommandText = "Update MovProduto Set QuantNormal=0 Where identifica=@identifica";
                    trans = cnWrite.BeginTransaction();
                    cmdLocal.Transaction = trans;
                }

                // cWizOne is the CWAlreRo helper used for the server date, discount limits, stock
                // checks, prices and price adjustments. Init receives the same credentials plus
                // the user code.
                CWAlreRo cWizOne = new CWAlreRo();
                cWizOne.Init(sqlServer, dbName, uid, pwd, utilizador, "");

                decimal maxDesconto1, maxDesconto2, maxDesconto3;
                maxDesconto1 = 0;
                maxDesconto2 = 0;
                maxDesconto3 = 0;

                cn.Open();

                DateTime data;
                // The date is taken through Get_DataSysServer on cn rather than from the local
                // clock. Composition ranges, promotions and lot validity are all judged against
                // this value.
                data = MainMod.drDateTime(cWizOne.Get_DataSysServer(cn));
                // UtilizadorDescontosMax fills the three maximum discounts for this user, client
                // and product. They start at 0 and are written unchanged on every local row.
                cWizOne.UtilizadorDescontosMax(cn, utilizador, cliente, produto, ref maxDesconto1, ref maxDesconto2, ref maxDesconto3);
                string AfectaStk1;
                // This is the AfectaStk value of the movement type. The value "NA" later turns
                // stock control off for the whole call.
                AfectaStk1 = cWizOne.ResultaCampo("TabTipoMov", "AfectaStk", "Codigo", tipomov, "", cn).ToString();
                cn.Close();

                string data_;
                string hora_;
                // data_ is year-month-day with zero padding, so it compares as text against the
                // composicao date columns and the lot validity strings. hora_ holds hours and
                // minutes for the promotion lookup.
                data_ = data.ToString("yyyy-MM-dd");
                hora_ = data.ToString("HH:mm");
                // Variantes do produto
                string lote, estacao, sexo, referencia, modelo, cor, tamanho, comprimento, fornece;
                bool temVariante;
                lote = "";
                estacao = "";
                sexo = "";
                referencia = "";
                modelo = "";
                cor = "";
                tamanho = "";
                comprimento = "";
                fornece = "";
                temVariante = false;

                // ConverteCodigoProduto654321 may return a different product code and fills the
                // variant fields by reference. When it sets temVariante, the lot and reference
                // branches of the stock query are narrowed to exactly that variant.
                if (produto.Trim().Length > 0)
                {
                    produto = CWAlreRo.ConverteCodigoProduto654321(sqlServer, dbName, uid, pwd, produto, ref lote, ref estacao, ref sexo, ref referencia, ref modelo, ref tamanho, ref comprimento, ref cor, ref fornece, ref temVariante);
                }

                // SQL_ and SQL1 are emptied with Length = 0 and reused for each statement, so
                // every read below starts from fresh text.
                StringBuilder SQL_ = new StringBuilder();
                StringBuilder SQL1 = new StringBuilder();

                decimal pvp1;
                decimal pvp2;
                decimal pvp3;
                decimal pvp4;
                decimal pvp5;
                decimal pvp6;
                decimal pvp7;
                decimal PrecoVenda;

                decimal clienteDesconto1;
                decimal clienteDesconto2;
                decimal clienteDesconto3;

                decimal tBDesconto1;
                decimal tBDesconto2;
                decimal tBDesconto3;

                decimal PrecoCompra;
                decimal PrecoCusto;
                decimal desconto1;
                decimal desconto2;
                decimal desconto3;

                decimal PrecoLoteArmz;

                pvp1 = 0;
                pvp2 = 0;
                pvp3 = 0;
                pvp4 = 0;
                pvp5 = 0;
                pvp6 = 0;
                pvp7 = 0;
                PrecoVenda = 0;

                clienteDesconto1 = 0;
                clienteDesconto2 = 0;
                clienteDesconto3 = 0;

                desconto1 = 0;
                desconto2 = 0;
                desconto3 = 0;

                string IvaTabVenda;
                decimal IvaTaxaVenda;
                IvaTabVenda = "";
                int IvaIncluido;
                IvaTaxaVenda = 0;
                IvaIncluido = 0;

                string produtoUnidadeVenda;
                string produtoVendedor;
                string clienteVendedor;
                string vendedorHabitual;
                produtoUnidadeVenda = "";
                produtoVendedor = "";
                clienteVendedor = "";
                vendedorHabitual = "";

                tBDesconto1 = 0;
                tBDesconto2 = 0;
                tBDesconto3 = 0;

                PrecoCompra = 0;
                PrecoCusto = 0;

                int controlaQuant;
                controlaQuant = 0;
                int prodDiversos;
                int prodCompo;
                int inibirMsgAviso;
                int formulaLote;
                int ControlaDataValidade_Fabrico;
                int casaDecPreco;
                prodCompo = 0;
                prodDiversos = 0;
                inibirMsgAviso = 0;
                // These defaults for FormulaLote, ControlaDataValidade_Fabrico and the number of
                // price decimals survive only when the Produtos or ParamGeral row is missing.
                formulaLote = 3;
                ControlaDataValidade_Fabrico = 1;
                casaDecPreco = 2;

                int outunidades;
                string OutUniDefault;
                int servico;
                outunidades = 0;
                OutUniDefault = "";
                servico = 0;
                int clienteIRS;
                decimal clienteIRSTaxa;
                clienteIRS = 0;
                clienteIRSTaxa = 0;

                string descricao;
                descricao = "";

                decimal precoProducao;
                precoProducao = 0;

                SQL1.Length = 0;
                // The newest movement (highest NumRegisto) of this product in this warehouse
                // supplies the default alternative unit code. With no movement, OutUniDefault
                // stays empty.
                SQL1.Append("select top 1 OutUniCod from movproduto With (NoLock) where codigo=@codigo and armazem=@armazem order by NumRegisto desc");
                command_.Parameters.Clear();
                command_.CommandText = SQL1.ToString();
                command_.Parameters.Add("@codigo", System.Data.SqlDbType.VarChar, 15).Value = produto;
                command_.Parameters.Add("@armazem", System.Data.SqlDbType.VarChar, 3).Value = armazem;
                // Each reader is closed before command_ runs the next statement, because cBD can
                // hold only one open reader at a time.
                SqlDataReader reader = command_.ExecuteReader();
                if (reader.Read())
                {        // Apenas no "Read"
                    OutUniDefault = reader["OutuniCod"].ToString();
                }
                reader.Close();

                int precarioComposicao_PVP;
                decimal precarioComposicao_ValorFinal;
                precarioComposicao_PVP = 0;
                precarioComposicao_ValorFinal = 0;
                {
                    SQL1.Length = 0;
                    SQL1.Append("select PrecoVigora,valorfinal,InibirMensagemAviso,ArmazensConsiderar,QtyCtrl ");
                    SQL1.Append("from composicao with (nolock) ");
                    // A composition applies when the server date lies between DataInicial and
                    // DataFinal, compared as text, or when both bounds are blank. Its warehouse
                    // list must also contain the warehouse followed by a semicolon, or be empty.
                    SQL1.Append("where produto=@produto  and ((DataInicial<=@data and Datafinal>=@data) or (DataInicial='' and Datafinal='')) ");
                    SQL1.Append("and (armazensconsiderar like @armazem  or isnull(armazensconsiderar,'')='') ");
                    command_.Parameters.Clear();
                    command_.CommandText = SQL1.ToString();
                    command_.Parameters.Add("@produto", System.Data.SqlDbType.VarChar, 15).Value = produto;
                    command_.Parameters.Add("@data", System.Data.SqlDbType.VarChar, 10).Value = data_;
                    // For warehouse "01" the pattern is "%01;%". That pattern matches a list such
                    // as "03;01;" but not "03;010;".
                    command_.Parameters.Add("@armazem", System.Data.SqlDbType.VarChar, 10).Value = string.Format("%{0};%", armazem);
                    reader = command_.ExecuteReader();
                    if (reader.Read())
                    {        // Apenas no "Read"
                        // Only the first matching composition row is read. Finding one marks the
                        // product as composed, and a PrecoVigora of 0 later makes ValorFinal the
                        // sale price.
                        prodCompo = 1;
                        inibirMsgAviso = MainMod.drint(reader["InibirMensagemAviso"]);
                        precarioComposicao_PVP = MainMod.drint(reader["precovigora"]);
                        precarioComposicao_ValorFinal = MainMod.drdecimal(reader["valorfinal"]);
                    }
                    reader.Close();
                }

                SQL1.Length = 0;
                // One Produtos row supplies the seven price levels, the product discounts, the VAT
                // table, the sale unit, the usual seller, the service and alternative-unit flags,
                // the IRS rate and the lot settings. If no row exists, all of these keep their
                // zero or empty defaults.
                SQL1.Append("Select FormulaLote, ControlaDataValidade_Fabrico, descricao, TaxaIRS, Servico, OutUnidades, IvaTabVenda, IvaTaxaVenda, DescontoVenda1, DescontoVenda2, DescontoVenda3, PrecoVenda1,PrecoVenda2,PrecoVenda3, PrecoVenda4, PrecoVenda5, PrecoVenda6, PrecoVenda7, UnidadeVenda, VendedorHabitual, CtrlExistencia from Produtos with(nolock) Where Codigo=@codigo");
                command_.Parameters.Clear();
                command_.CommandText = SQL1.ToString();
                command_.Parameters.Add("@codigo", System.Data.SqlDbType.VarChar, 15).Value = produto;
                reader = command_.ExecuteReader();
                if (reader.Read())
                {        // Apenas no "Read"
                    pvp1 = MainMod.drdecimal(reader["PrecoVenda1"]);
                    pvp2 = MainMod.drdecimal(reader["PrecoVenda2"]);
                    pvp3 = MainMod.drdecimal(reader["PrecoVenda3"]);
                    pvp4 = MainMod.drdecimal(reader["PrecoVenda4"]);
                    pvp5 = MainMod.drdecimal(reader["PrecoVenda5"]);
                    pvp6 = MainMod.drdecimal(reader["PrecoVenda6"]);
                    pvp7 = MainMod.drdecimal(reader["PrecoVenda7"]);
                    tBDesconto1 = MainMod.drdecimal(reader["DescontoVenda1"]);
                    tBDesconto2 = MainMod.drdecimal(reader["DescontoVenda2"]);
                    tBDesconto3 = MainMod.drdecimal(reader["DescontoVenda3"]);
                    IvaTabVenda = reader["IvaTabVenda"].ToString();
                    produtoUnidadeVenda = reader["UnidadeVenda"].ToString();
                    produtoVendedor = reader["VendedorHabitual"].ToString();
                    // The CtrlExistencia read here is overwritten further down by
                    // CtrlExistenciaProduto.
                    controlaQuant = MainMod.drint(reader["CtrlExistencia"]);
                    outunidades = MainMod.drint(reader["OutUnidades"]);
                    servico = MainMod.drint(reader["Servico"]);
                    clienteIRSTaxa = MainMod.drdecimal(reader["TaxaIRS"]);
                    descricao = reader["Descricao"].ToString();
                    formulaLote = MainMod.drint(reader["FormulaLote"]);
                    ControlaDataValidade_Fabrico = MainMod.drint(reader["ControlaDataValidade_Fabrico"]);
                }
                reader.Close();

                // alterar iva tabela e taxa caso as haja definidas no cliente
                string ivatabela = cWizOne.ClientesTabIva(cBD, cliente, IvaTabVenda, armazem);
                if (ivatabela.Trim().Length > 0)
                {
                    IvaTabVenda = ivatabela;
                }

                SQL1.Length = 0;
                // Taxa is the VAT percentage and Incluido says whether sale prices already contain
                // VAT. Both stay 0 when the table code is unknown, and then the net price equals
                // the gross price.
                SQL1.Append("Select Taxa,Incluido from TabIva Where Codigo=@Codigo");
                command_.Parameters.Clear();
                command_.CommandText = SQL1.ToString();
                command_.Parameters.Add("@Codigo", System.Data.SqlDbType.VarChar, 2).Value = IvaTabVenda;
                reader = command_.ExecuteReader();
                if (reader.Read())
                {        // Apenas no "Read"
                    IvaTaxaVenda = MainMod.drdecimal(reader["Taxa"]);
                    IvaIncluido = MainMod.drint(reader["incluido"]);
                }
                reader.Close();

                
                SQL1.Length = 0;
                // The client row gives the seller, the IRS flag and the client's own three
                // discounts. Those discounts are used only when the user's discount mode is "C".
                SQL1.Append("Select ClienteIRS, Vendedor, Desconto1, Desconto2, Desconto3 from Clientes with(nolock) where Codigo=@codigo ");
                command_.Parameters.Clear();
                command_.CommandText = SQL1.ToString();
                command_.Parameters.Add("@codigo", System.Data.SqlDbType.VarChar, 10).Value = cliente;
                reader = command_.ExecuteReader();
                if (reader.Read())
                {        // Apenas no "Read"
                    clienteVendedor = reader["Vendedor"].ToString();
                    clienteIRS = MainMod.drint(reader["clienteirs"]);
                    clienteDesconto1 = MainMod.drdecimal(reader["Desconto1"]);
                    clienteDesconto2 = MainMod.drdecimal(reader["Desconto2"]);
                    clienteDesconto3 = MainMod.drdecimal(reader["Desconto3"]);
                }
                reader.Close();

                SQL1.Length = 0;
                SQL1.Append("Select CasaDecPreco, ControlaQuant,ProdDiversos, ProdDiversos2 from ParamGeral ");
                command_.Parameters.Clear();
                command_.CommandText = SQL1.ToString();
                reader = command_.ExecuteReader();
                if (reader.Read())
                {        // Apenas no "Read"
                    // The product counts as miscellaneous when its trimmed code equals either
                    // ProdDiversos or ProdDiversos2 in ParamGeral. That flag alone triggers the
                    // purchase and cost price lookups below.
                    if (reader["ProdDiversos"].ToString().Trim().Equals(produto.Trim()) || reader["ProdDiversos2"].ToString().Trim().Equals(produto.Trim()))
                    {
                        prodDiversos = 1;
                    }
                    else
                    {
                        prodDiversos = 0;
                    }
                    casaDecPreco = MainMod.drint(reader["CasaDecPreco"]);
                }
                reader.Close();

                // Stock control comes from CtrlExistenciaProduto for this product and warehouse,
                // then is forced off when the movement type has AfectaStk "NA". With control on,
                // rows whose stock is zero or negative are skipped in the main loop, and no
                // fallback row is written.
                if (cWizOne.CtrlExistenciaProduto(cBD, produto, armazem))
                {
                    controlaQuant = 1;
                }
                else
                {
                    controlaQuant = 0;
                }
                if (AfectaStk1.Equals("NA"))
                {
                    controlaQuant = 0;
                }
                if (prodDiversos == 1)
                {
                    // For miscellaneous products, GetPrecoProduto fetches the last purchase price
                    // and the last cost price. Other products send 0 for both.
                    PrecoCompra = cWizOne.GetPrecoProduto(cBD, CWAlreRo.proLocalPreco.proMOVPRO, CWAlreRo.proPrecos.proUltPCOMPRA, produto, "", "", "", false);
                    PrecoCusto = cWizOne.GetPrecoProduto(cBD, CWAlreRo.proLocalPreco.proMOVPRO, CWAlreRo.proPrecos.proUltPCUSTO, produto, "", "", "", false);
                }
                string preco;
                preco = "";

                string estadoProduto;
                string usaDescontosO;
                int naoPermiteLanLoteExpirado;
                naoPermiteLanLoteExpirado = 0;
                estadoProduto = "";
                usaDescontosO = "";
                {
                    //@utilizador
                    SQL1.Length = 0;
                    // UtilConfGeral for the user decides which price level, which discount source
                    // and which seller apply. With no row, no level is chosen and PrecoVenda stays
                    // 0 unless a composition or a promotion sets it.
                    SQL1.Append("select NaoPermiteLanLoteExpirado,Precario, Pvp,Descontos, VendDef, VendedorUtil from UtilConfGeral with(nolock) where utilizador=@utilizador ");
                    command_.Parameters.Clear();
                    command_.CommandText = SQL1.ToString();
                    command_.Parameters.Add("@utilizador", System.Data.SqlDbType.VarChar, 2).Value = utilizador;
                    reader = command_.ExecuteReader();
                    if (reader.Read())
                    {        // Apenas no "Read"
                        naoPermiteLanLoteExpirado = MainMod.drint(reader["NaoPermiteLanLoteExpirado"]);
                        estadoProduto = reader["Descontos"].ToString();
                        // Precario "P" takes the level from Pvp, "D" fixes level 1, and "C" takes
                        // the client's PrecoStock. The result is a text level that is matched
                        // below.
                        if (reader["Precario"].ToString().Equals("P"))
                        {
                            preco = reader["Pvp"].ToString();
                        }
                        if (reader["Precario"].ToString().Equals("D"))
                        {
                            preco = "1";
                        }
                        if (reader["Precario"].ToString().Equals("C"))
                        {
                            // cn is opened just for this lookup because cBD still has this reader
                            // open.
                            cn.Open();
                            preco = cWizOne.ResultaCampo("Clientes", "PrecoStock", "Codigo", cliente, "", cn).ToString();
                            cn.Close();
                        }
                        // Discount mode "C" copies the client discounts, "P" copies the product
                        // discounts and "T" asks DescontoTabelado. "Z" defers to DescontoPatamar
                        // once the price is known. Any other value leaves all three discounts at
                        // 0.
                        if (reader["Descontos"].ToString().Equals("C"))
                        {
                            desconto1 = clienteDesconto1;
                            desconto2 = clienteDesconto2;
                            desconto3 = clienteDesconto3;
                        }
                        if (reader["Descontos"].ToString().Equals("P"))
                        {
                            desconto1 = tBDesconto1;
                            desconto2 = tBDesconto2;
                            desconto3 = tBDesconto3;
                        }
                        if (reader["Descontos"].ToString().Equals("T"))
                        {
                            cn.Open();
                            cWizOne.DescontoTabelado(cn, cliente, produto, ref desconto1, ref desconto2, ref desconto3);
                            cn.Close();
                        }
                        if (reader["Descontos"].ToString().Equals("Z"))
                        {
                            usaDescontosO = "Z";
                        }

                        // VendDef picks the client's, the product's or the user's own seller. A
                        // non-blank vendedor_pda then takes precedence over all of them.
                        if (reader["VendDef"].ToString().Equals("C"))
                        {
                            vendedorHabitual = clienteVendedor;
                        }
                        if (reader["VendDef"].ToString().Equals("P"))
                        {
                            vendedorHabitual = produtoVendedor;
                        }
                        if (reader["VendDef"].ToString().Equals("U"))
                        {
                            vendedorHabitual = reader["VendedorUtil"].ToString();
                        }
                        if (vendedor_pda.Trim().Length > 0)
                        {
                            vendedorHabitual = vendedor_pda;
                        }
                    }
                    reader.Close();
                }

                int precoProduto;
                precoProduto = 0;
                // Only the exact texts "1" to "7" select a price level. Anything else, including a
                // value padded with spaces, leaves precoProduto and PrecoVenda at 0. For example,
                // Pvp "3" gives precoProduto 3 and PrecoVenda equal to pvp3.
                if (preco == "1")
                {
                    precoProduto = 1;
                    PrecoVenda = pvp1;
                }
                else if (preco == "2")
                {
                    precoProduto = 2;
                    PrecoVenda = pvp2;
                }
                else if (preco == "3")
                {
                    precoProduto = 3;
                    PrecoVenda = pvp3;
                }
                else if (preco == "4")
                {
                    precoProduto = 4;
                    PrecoVenda = pvp4;
                }
                else if (preco == "5")
                {
                    precoProduto = 5;
                    PrecoVenda = pvp5;
                }
                else if (preco == "6")
                {
                    precoProduto = 6;
                    PrecoVenda = pvp6;
                }
                else if (preco == "7")
                {
                    precoProduto = 7;
                    PrecoVenda = pvp7;
                }
                // A composition whose PrecoVigora is 0 replaces the level price with its
                // ValorFinal. With any other PrecoVigora, the level price stays.
                if (prodCompo == 1)
                {
                    if (precarioComposicao_PVP == 0)
                    {
                        PrecoVenda = precarioComposicao_ValorFinal;
                    }
                }

                // Step discounts need the base price, so DescontoPatamar runs only after the level
                // and composition price are settled. It runs before a promotion may replace the
                // price or the discounts.
                if (usaDescontosO == "Z")
                {
                    cn.Open();
                    cWizOne.DescontoPatamar(cn, "C", cliente, produto, PrecoVenda, tipomov, ref desconto1, ref desconto2, ref desconto3);
                    cn.Close();
                }
                // Rotina que vê se está definido tabelas de descontos
                string promoTabela;
                // promo and desconto stay "N" unless a promotion sets them to "S". They are
                // written as PrecoEmPromocao and DescontoEmPromocao, and they also decide whether
                // TaxaAgravamento_cur is applied.
                string promo;
                string desconto;
                decimal precoPromo, valDescontoPromo, perDescontoPromo1, perDescontoPromo2, perDescontoPromo3;
                string tipoPromo;
                string descontoSempre;
                int tipoAplica;
                promoTabela = "N";
                promo = "N";
                desconto = "N";
                precoPromo = 0;
                valDescontoPromo = 0;
                perDescontoPromo1 = 0;
                perDescontoPromo2 = 0;
                perDescontoPromo3 = 0;
                descontoSempre = "";
                tipoPromo = "";
                tipoAplica = 0;
                // VerTabDescontos looks up a discount table entry for the client, product, date,
                // time and movement type. Its out values carry the promoted price, three
                // percentages, the promotion kind and how the promotion applies.
                cWizOne.VerTabDescontos(cBD, cliente, produto, data_, out promoTabela, out precoPromo, out perDescontoPromo1, out perDescontoPromo2, out perDescontoPromo3, out tipoPromo, out descontoSempre, tipomov, hora_, out tipoAplica);
                //
                if (promoTabela.StartsWith("S"))
                {
                    if (tipoPromo.Equals("P"))
                    {
                        promo = "S";
                        PrecoVenda = precoPromo;
                    }
                    else if (tipoPromo.Equals("D"))
                    {
                        desconto = "S";
                        desconto1 = perDescontoPromo1;
                        desconto2 = perDescontoPromo2;
                        desconto3 = perDescontoPromo3;
                    }
                    else if (tipoPromo.Equals("T"))
                    {
                        desconto = "S";
                        promo = "S";
                        PrecoVenda = precoPromo;
                        desconto1 = perDescontoPromo1;
                        desconto2 = perDescontoPromo2;
                        desconto3 = perDescontoPromo3;
                    }
                    // tipoAplica 1 turns the first percentage into an amount. With
                    // perDescontoPromo1 of 5, valDescontoPromo becomes 5 and all three row
                    // discounts become 0. The promotion flags set above stay as they are.
                    if (tipoAplica == 1)
                    {
                        valDescontoPromo = perDescontoPromo1;
                        perDescontoPromo1 = 0;
                        perDescontoPromo2 = 0;
                        perDescontoPromo3 = 0;
                        desconto1 = perDescontoPromo1;
                        desconto2 = perDescontoPromo2;
                        desconto3 = perDescontoPromo3;
                    }
                }
                // Fim Rotina que vê se está definido tabelas de descontos
                PrecoLoteArmz = 0;
                SQL_.Length = 0;
                SQL_.Append("Select * from MovProduto Where identifica=@identifica");
                command_.Parameters.Clear();
                command_.CommandText = SQL_.ToString();
                command_.Parameters.Add("@identifica", System.Data.SqlDbType.VarChar, 50).Value = identifica;
                reader = command_.ExecuteReader();
                // The query runs in every case, but its row is read only when identifica is not
                // blank. For a new line, PrecoLoteArmz therefore stays 0.
                if (identifica.Trim().Length > 0)
                {
                    if (reader.Read())
                    {        // Apenas no "Read"
                        PrecoLoteArmz = MainMod.drdecimal(reader["quantnormal"]);
                    }
                }
                reader.Close();

                SQL_.Length = 0;

                // First branch: products without lots or references, with an empty TipoProduto and
                // blank variant columns. Each row is one location holding the product in the
                // warehouse.
                SQL_.Append(" Select distinct PRDT.Codigo,PRDT.Descricao,PRDT.IvaTabVenda,PRDT.IvaTabCompra,PRDT.Grupo,PRDT.Familia,PRDT.SubFamilia,'' as TipoProduto,MovProduto.Armazem,MovProduto.Localizacao,'' as Lote,'' as Estacao,'' as Sexo,'' as Referencia,'' as Modelo,'' as Cor,'' as Tamanho,'' as Comprimento,'' as Fornecedor ");
                // MCodigoBarras takes any one non-empty barcode of the product from MovProduto, or
                // an empty string when there is none.
                SQL_.Append(",MCodigoBarras=IsNull((Select Top 1 MP.CodigoBarras from MovProduto as MP With (NoLock) where MP.Codigo=Movproduto.Codigo and IsNull(MP.CodigoBarras,'')<>''  ),'')");
                SQL_.Append(" From MovProduto with (nolock) ");
                SQL_.Append(" Inner Join Produtos as PRDT on PRDT.Codigo=MovProduto.Codigo ");
                // All three branches leave out movements whose AfectaSTK is "NA".
                SQL_.Append(" Where MovProduto.Codigo=@Produto and MovProduto.Armazem=@Armazem  and  MovProduto.AfectaSTK<>'NA' and PRDT.Lote=0 and PRDT.Referencia='0' ");

                // UNION ALL keeps rows from every branch, while DISTINCT works only inside each
                // branch. A product joins a branch through its Lote and Referencia flags in
                // Produtos, so a product flagged for both lots and references appears in two
                // branches.
                SQL_.Append(" union all");

                // Second branch: lot products, with TipoProduto "L" and one row per location and
                // lot. With temVariante set, it keeps only the lot returned by the code
                // conversion.
                SQL_.Append(" Select distinct PRDT.Codigo,PRDT.Descricao,PRDT.IvaTabVenda,PRDT.IvaTabCompra,PRDT.Grupo,PRDT.Familia,PRDT.SubFamilia,'L' as TipoProduto,MovProduto.Armazem,MovProduto.Localizacao,MovProduto.Lote,'' as Estacao,'' as Sexo,'' as Referencia,'' as Modelo,'' as Cor,'' as Tamanho,'' as Comprimento,'' as Fornecedor ");
                SQL_.Append(",MCodigoBarras=IsNull((Select Top 1 MP.CodigoBarras from MovProduto as MP With (NoLock) where MP.Codigo=Movproduto.Codigo and MP.Lote=Movproduto.Lote and IsNull(MP.CodigoBarras,'')<>'' ),'')");
                SQL_.Append(" From MovProduto with (nolock) ");
                SQL_.Append(" Inner Join Produtos as PRDT on PRDT.Codigo=MovProduto.Codigo ");
                SQL_.Append(" Where MovProduto.Codigo=@Produto and MovProduto.Armazem=@Armazem and MovProduto.AfectaSTK<>'NA' and PRDT.Lote=1   ");
                if (temVariante)
                {
                    SQL_.Append(" and MovProduto.Lote=@Lote");
                }

                SQL_.Append(" union all");

                // Third branch: products with references, with TipoProduto "R". It yields one row
                // per location and per combination of Estacao, Sexo, Referencia, Modelo, Cor,
                // Tamanho, Comprimento and Fornece, and only for movements with a non-empty Chave.
                // With temVariante set, it is limited to the converted variant.
                SQL_.Append(" Select distinct PRDT.Codigo,PRDT.Descricao,PRDT.IvaTabVenda,PRDT.IvaTabCompra,PRDT.Grupo,PRDT.Familia,PRDT.SubFamilia,'R' as TipoProduto,MovProduto.Armazem,MovProduto.Localizacao,'',MovProduto.Estacao,MovProduto.Sexo,MovProduto.Referencia,MovProduto.Modelo,MovProduto.Cor,MovProduto.Tamanho,MovProduto.Comprimento,MovProduto.Fornece ");
                SQL_.Append(",MCodigoBarras=IsNull((Select Top 1 MP.CodigoBarras from MovProduto as MP With (NoLock) where MP.Codigo=Movproduto.Codigo and  MP.Estacao=MovProduto.Estacao and MP.Sexo=MovProduto.Sexo and MP.Referencia=MovProduto.Referencia and MP.Modelo=MovProduto.Modelo and MP.Cor=MovProduto.Cor and MP.Tamanho=MovProduto.Tamanho and MP.Comprimento=MovProduto.Comprimento and MP.Fornece=MovProduto.Fornece and IsNull(MP.CodigoBarras,'')<>''  ),'')");
                SQL_.Append(" From MovProduto with (nolock) ");
                SQL_.Append(" Inner Join Produtos as PRDT on PRDT.Codigo=MovProduto.Codigo ");
                SQL_.Append(" Where MovProduto.Codigo=@Produto and  MovProduto.Armazem=@Armazem and MovProduto.AfectaSTK<>'NA' and MovProduto.Chave<>'' and PRDT.Referencia='1'  ");
                if (temVariante)
                {
                    SQL_.Append(" and MovProduto.Estacao=@Estacao and MovProduto.Sexo=@Sexo and MovProduto.Referencia=@Referencia and MovProduto.Modelo=@Modelo and MovProduto.Tamanho=@Tamanho and MovProduto.Comprimento=@Comprimento and MovProduto.Cor=@Cor and MovProduto.Fornece=@Fornece ");
                }

                // A fresh command is built for the union query, with cmdTimeout as its timeout.
                // The variant parameters are added only when temVariante put references to them
                // into the SQL text above.
                command_ = new SqlCommand();
                command_.Connection = cBD;
                command_.CommandText = SQL_.ToString();
                command_.CommandTimeout = cmdTimeout;
                command_.Parameters.Clear();
                command_.Parameters.Add("@Produto", System.Data.SqlDbType.VarChar, 15).Value = produto;
                command_.Parameters.Add("@Armazem", System.Data.SqlDbType.VarChar, 3).Value = armazem;
                if (temVariante)
                {
                    command_.Parameters.Add("@Lote", System.Data.SqlDbType.VarChar, 10).Value = lote;
                    command_.Parameters.Add("@Estacao", System.Data.SqlDbType.VarChar, 1).Value = estacao;
                    command_.Parameters.Add("@Sexo", System.Data.SqlDbType.VarChar, 1).Value = sexo;
                    command_.Parameters.Add("@Referencia", System.Data.SqlDbType.VarChar, 20).Value = referencia;
                    command_.Parameters.Add("@Modelo", System.Data.SqlDbType.VarChar, 10).Value = modelo;
                    command_.Parameters.Add("@Tamanho", System.Data.SqlDbType.VarChar, 5).Value = tamanho;
                    command_.Parameters.Add("@Comprimento", System.Data.SqlDbType.VarChar, 5).Value = comprimento;
                    command_.Parameters.Add("@Cor", System.Data.SqlDbType.VarChar, 10).Value = cor;
                    command_.Parameters.Add("@Fornece", System.Data.SqlDbType.VarChar, 10).Value = fornece;
                }

                // The local insert command declares every parameter once. The loop then only
                // assigns values, so each row reuses the same command and parameter set.
                commandLocal_ = new SQLiteCommand();
                commandLocal_.Connection = ConnLocal_;
                commandLocal_.Parameters.Clear();
                commandLocal_.Parameters.Add("@Codigo", System.Data.DbType.String);
                commandLocal_.Parameters.Add("@Descricao", System.Data.DbType.String);
                commandLocal_.Parameters.Add("@IvaTabVenda", System.Data.DbType.String);
                commandLocal_.Parameters.Add("@IvaTaxaVenda", System.Data.DbType.Decimal);
                commandLocal_.Parameters.Add("@IvaIncluido", System.Data.DbType.Int32);
                commandLocal_.Parameters.Add("@TipoProduto", System.Data.DbType.String);
                commandLocal_.Parameters.Add("@Armazem", System.Data.DbType.String);
                commandLocal_.Parameters.Add("@Localizacao", System.Data.DbType.String);
                commandLocal_.Parameters.Add("@Lote", System.Data.DbType.String);
                commandLocal_.Parameters.Add("@Estacao", System.Data.DbType.String);
                commandLocal_.Parameters.Add("@Sexo", System.Data.DbType.String);
                commandLocal_.Parameters.Add("@Referencia", System.Data.DbType.String);
                commandLocal_.Parameters.Add("@Modelo", System.Data.DbType.String);
                commandLocal_.Parameters.Add("@Cor", System.Data.DbType.String);
                commandLocal_.Parameters.Add("@Tamanho", System.Data.DbType.String);
                commandLocal_.Parameters.Add("@Comprimento", System.Data.DbType.String);
                commandLocal_.Parameters.Add("@Fornecedor", System.Data.DbType.String);
                commandLocal_.Parameters.Add("@Existencia", System.Data.DbType.Decimal);
                commandLocal_.Parameters.Add("@PrecoVenda", System.Data.DbType.Decimal);
                commandLocal_.Parameters.Add("@PrecoVendaSemIva", System.Data.DbType.Decimal);
                commandLocal_.Parameters.Add("@PrecoVenda1", System.Data.DbType.Decimal);
                commandLocal_.Parameters.Add("@PrecoVenda2", System.Data.DbType.Decimal);
                commandLocal_.Parameters.Add("@PrecoVenda3", System.Data.DbType.Decimal);
                commandLocal_.Parameters.Add("@PrecoVenda4", System.Data.DbType.Decimal);
                commandLocal_.Parameters.Add("@PrecoVenda5", System.Data.DbType.Decimal);
                commandLocal_.Parameters.Add("@PrecoVenda6", System.Data.DbType.Decimal);
                commandLocal_.Parameters.Add("@PrecoVenda7", System.Data.DbType.Decimal);
                commandLocal_.Parameters.Add("@PrecoLote", System.Data.DbType.Decimal);
                commandLocal_.Parameters.Add("@PrecoEmPromocao", System.Data.DbType.String);
                commandLocal_.Parameters.Add("@Desconto1", System.Data.DbType.Decimal);
                commandLocal_.Parameters.Add("@Desconto2", System.Data.DbType.Decimal);
                commandLocal_.Parameters.Add("@Desconto3", System.Data.DbType.Decimal);
                commandLocal_.Parameters.Add("@MaxDesconto1", System.Data.DbType.Decimal);
                commandLocal_.Parameters.Add("@MaxDesconto2", System.Data.DbType.Decimal);
                commandLocal_.Parameters.Add("@MaxDesconto3", System.Data.DbType.Decimal);
                commandLocal_.Parameters.Add("@DescontoEmPromocao", System.Data.DbType.String);
                commandLocal_.Parameters.Add("@UnidadeVenda", System.Data.DbType.String);
                commandLocal_.Parameters.Add("@Vendedor", System.Data.DbType.String);
                commandLocal_.Parameters.Add("@CtrlExistencia", System.Data.DbType.Int32);
                commandLocal_.Parameters.Add("@LoteDataFabrico", System.Data.DbType.String);
                commandLocal_.Parameters.Add("@LoteDataValidade", System.Data.DbType.String);
                commandLocal_.Parameters.Add("@ProdutoDiversos", System.Data.DbType.Int32);
                commandLocal_.Parameters.Add("@ProdutoOutUni", System.Data.DbType.Int32);
                commandLocal_.Parameters.Add("@ProdutoServicos", System.Data.DbType.Int32);
                commandLocal_.Parameters.Add("@ClienteIRS", System.Data.DbType.Int32);
                commandLocal_.Parameters.Add("@ClienteIRSTaxa", System.Data.DbType.Decimal);
                commandLocal_.Parameters.Add("@OutUniDefault", System.Data.DbType.String);
                commandLocal_.Parameters.Add("@PrecoCusto", System.Data.DbType.Decimal);
                commandLocal_.Parameters.Add("@PrecoCompra", System.Data.DbType.Decimal);
                commandLocal_.Parameters.Add("@DescontoPromocaoValor", System.Data.DbType.Decimal);
                commandLocal_.Parameters.Add("@ProdutoComposicao", System.Data.DbType.Int32);
                commandLocal_.Parameters.Add("@ProdutoPreco", System.Data.DbType.Int32);
                commandLocal_.Parameters.Add("@InibirMensagemAviso", System.Data.DbType.Int32);
                commandLocal_.Parameters.Add("@FormulaLote", System.Data.DbType.Int32);
                commandLocal_.Parameters.Add("@ControlaDataValidade_Fabrico", System.Data.DbType.Int32);
                SQL1.Length = 0;
                // Each column name here must line up with the @ name at the same position in the
                // values list below.
                SQL1.Append("Insert Into Produto (");
                SQL1.Append(" FormulaLote, ControlaDataValidade_Fabrico, InibirMensagemAviso, ProdutoPreco, ProdutoComposicao,PrecoVendaSemIva, DescontoPromocaoValor, PrecoCusto,PrecoCompra,OutUniDefault, LoteDataFabrico,LoteDataValidade,ProdutoDiversos,ProdutoOutUni,ProdutoServicos,ClienteIRS,ClienteIRSTaxa,CtrlExistencia, IvaTabVenda,IvaTaxaVenda,IvaIncluido, TipoProduto, Codigo,Descricao, Armazem, Localizacao, Lote, Estacao, Sexo, Referencia, Modelo, Cor, Tamanho, Comprimento, Fornecedor,Existencia, PrecoVenda1, PrecoVenda2, PrecoVenda3, PrecoVenda4, PrecoVenda5, PrecoVenda6, PrecoVenda7, PrecoVenda, PrecoLote, PrecoEmPromocao, Desconto1, Desconto2, Desconto3, MaxDesconto1, MaxDesconto2, MaxDesconto3, DescontoEmPromocao,UnidadeVenda, Vendedor ");
                SQL1.Append(") Values (");
                SQL1.Append(" @FormulaLote, @ControlaDataValidade_Fabrico, @InibirMensagemAviso, @ProdutoPreco, @ProdutoComposicao, @PrecoVendaSemIva, @DescontoPromocaoValor,@PrecoCusto,@PrecoCompra,@OutUniDefault, @LoteDataFabrico,@LoteDataValidade,@ProdutoDiversos,@ProdutoOutUni,@ProdutoServicos,@ClienteIRS,@ClienteIRSTaxa,@CtrlExistencia, @IvaTabVenda, @IvaTaxaVenda, @IvaIncluido, @TipoProduto, @Codigo, @Descricao, @Armazem, @Localizacao, @Lote, @Estacao, @Sexo, @Referencia, @Modelo, @Cor, @Tamanho, @Comprimento, @Fornecedor,  @Existencia, @PrecoVenda1, @PrecoVenda2, @PrecoVenda3, @PrecoVenda4, @PrecoVenda5, @PrecoVenda6, @PrecoVenda7, @PrecoVenda, @PrecoLote, @PrecoEmPromocao, @Desconto1, @Desconto2, @Desconto3, @MaxDesconto1, @MaxDesconto2, @MaxDesconto3, @DescontoEmPromocao,@UnidadeVenda, @Vendedor ");
                SQL1.Append(")");
                commandLocal_.CommandText = SQL1.ToString();
                try
                {
                    bool loteN;
                    string loteExiste;
                    loteExiste = "";

                    loteN = false;

                    bool agravado = false;
                    // The stock reader stays open on cBD for the whole loop. Every helper call
                    // inside the loop therefore uses cn or takes no connection.
                    reader = command_.ExecuteReader();
                    while (reader.Read())
                    {     // Apenas no "Read"
                        // loteN becomes true on the first row read, even if that row is skipped
                        // later. A product whose rows are all skipped therefore gets no fallback
                        // row.
                        loteN = true;
                        loteExiste = reader["lote"].ToString();

                        decimal precoLote;
                        precoLote = 0;
                        cn.Open();

                        // TaxaAgravamento_cur adjusts the seven levels and PrecoVenda only on the
                        // first row, and only when neither a promoted price nor promoted discounts
                        // apply. agravado stops later rows from adjusting the already adjusted
                        // values again.
                        if (promo == "N" && desconto == "N" && !agravado)
                        {
                            pvp1 = cWizOne.TaxaAgravamento_cur(cn, cliente, pvp1);
                            pvp2 = cWizOne.TaxaAgravamento_cur(cn, cliente, pvp2);
                            pvp3 = cWizOne.TaxaAgravamento_cur(cn, cliente, pvp3);
                            pvp4 = cWizOne.TaxaAgravamento_cur(cn, cliente, pvp4);
                            pvp5 = cWizOne.TaxaAgravamento_cur(cn, cliente, pvp5);
                            pvp6 = cWizOne.TaxaAgravamento_cur(cn, cliente, pvp6);
                            pvp7 = cWizOne.TaxaAgravamento_cur(cn, cliente, pvp7);
                            PrecoVenda = cWizOne.TaxaAgravamento_cur(cn, cliente, PrecoVenda);
                            agravado = true;
                        }
                        //
                        string prodLoteDataFab;
                        string prodLoteDataVal;
                        prodLoteDataFab = "";
                        prodLoteDataVal = "";
                        // The manufacture and validity dates of this row's lot come back as
                        // strings. For rows without a lot, the empty lot code is passed.
                        cWizOne.DataFabricoValidade_Produto_Lote_str(cn, produto, loteExiste, ref prodLoteDataVal, ref prodLoteDataFab);

                        //
                        if (cWizOne.ProdutoLotePreco(cn, armazem, produto, loteExiste, ref precoLote))
                        {
                            if (promo == "N" && desconto == "N")
                            {
                                precoLote = cWizOne.TaxaAgravamento_cur(cn, cliente, precoLote);
                            }
                            commandLocal_.Parameters["@PrecoLote"].Value = precoLote;
                        }
                        else
                        {
                            commandLocal_.Parameters["@PrecoLote"].Value = 0;
                        }
                        cn.Close();

                        // When the user may not use expired lots, a lot whose validity string
                        // sorts before data_ is skipped. An empty validity string also sorts
                        // first, so such a lot is skipped as well.
                        if ((loteExiste.Trim().Length > 0) && (naoPermiteLanLoteExpirado == 1))
                        {
                            if ((String.Compare(prodLoteDataVal, data_) == -1))
                            {
                                continue;
                            }
                        }


                        decimal existMovArmz;
                        // SaldoProduto_STR_PRC gives the stock balance for this exact location and
                        // variant combination.
                        existMovArmz = cWizOne.SaldoProduto_STR_PRC(reader["Codigo"].ToString(), reader["Armazem"].ToString(), reader["Localizacao"].ToString(), reader["Lote"].ToString(), reader["Estacao"].ToString(), reader["Sexo"].ToString(), reader["Referencia"].ToString(), reader["Modelo"].ToString(), reader["Cor"].ToString(), reader["Tamanho"].ToString(), reader["Comprimento"].ToString(), reader["Fornecedor"].ToString(), "", "", true);
                        // When a line is being edited, its quantity is added back. For example,
                        // stock 3 with an edited QuantNormal of 2 gives Existencia 5.
                        if (identifica.Trim().Length > 0)
                        {
                            existMovArmz = existMovArmz + PrecoLoteArmz;
                        }

                        // With stock control on, a row whose balance is 0 or less is not offered.
                        if (controlaQuant == 1 && existMovArmz <= 0)
                        {  // Resultaria num stock negativo 
                            continue;
                        }


                        // Location and variant columns come from the stock row. Price, discount,
                        // VAT, seller and flag values are the same for every row of the call,
                        // except Existencia, PrecoLote and the lot dates.
                        commandLocal_.Parameters["@IvaTabVenda"].Value = IvaTabVenda;
                        commandLocal_.Parameters["@IvaTaxaVenda"].Value = IvaTaxaVenda;
                        commandLocal_.Parameters["@IvaIncluido"].Value = IvaIncluido;
                        commandLocal_.Parameters["@TipoProduto"].Value = reader["TipoProduto"].ToString();
                        commandLocal_.Parameters["@Codigo"].Value = reader["Codigo"].ToString();
                        commandLocal_.Parameters["@Descricao"].Value = reader["Descricao"].ToString();
                        commandLocal_.Parameters["@Armazem"].Value = reader["Armazem"].ToString();
                        commandLocal_.Parameters["@Localizacao"].Value = reader["Localizacao"].ToString();
                        commandLocal_.Parameters["@Lote"].Value = reader["Lote"].ToString();
                        commandLocal_.Parameters["@Estacao"].Value = reader["Estacao"].ToString();
                        commandLocal_.Parameters["@Sexo"].Value = reader["Sexo"].ToString();
                        commandLocal_.Parameters["@Referencia"].Value = reader["Referencia"].ToString();
                        commandLocal_.Parameters["@Modelo"].Value = reader["Modelo"].ToString();
                        commandLocal_.Parameters["@Cor"].Value = reader["Cor"].ToString();
                        commandLocal_.Parameters["@Tamanho"].Value = reader["Tamanho"].ToString();
                        commandLocal_.Parameters["@Comprimento"].Value = reader["Comprimento"].ToString();
                        commandLocal_.Parameters["@Fornecedor"].Value = reader["Fornecedor"].ToString();
                        commandLocal_.Parameters["@Existencia"].Value = existMovArmz;
                        commandLocal_.Parameters["@PrecoVenda1"].Value = pvp1;
                        commandLocal_.Parameters["@PrecoVenda2"].Value = pvp2;
                        commandLocal_.Parameters["@PrecoVenda3"].Value = pvp3;
                        commandLocal_.Parameters["@PrecoVenda4"].Value = pvp4;
                        commandLocal_.Parameters["@PrecoVenda5"].Value = pvp5;
                        commandLocal_.Parameters["@PrecoVenda6"].Value = pvp6;
                        commandLocal_.Parameters["@PrecoVenda7"].Value = pvp7;
                        commandLocal_.Parameters["@PrecoVenda"].Value = PrecoVenda;
                        // With VAT included, the net price divides by 1 plus the rate and is
                        // rounded to casaDecPreco places through MainMod.ArredondaVal. For
                        // example, 12.30 at a rate of 23 gives 12.30 / 1.23 = 10.00. Without VAT
                        // included, the gross price is sent unchanged.
                        if (IvaIncluido == 1)
                        {
                            commandLocal_.Parameters["@PrecoVendaSemIva"].Value = MainMod.ArredondaVal(PrecoVenda / ((100 + IvaTaxaVenda) / 100), casaDecPreco, 1);
                        }
                        else
                        {
                            commandLocal_.Parameters["@PrecoVendaSemIva"].Value = PrecoVenda;
                        }

                        commandLocal_.Parameters["@PrecoEmPromocao"].Value = promo;
                        commandLocal_.Parameters["@DescontoEmPromocao"].Value = desconto;
                        commandLocal_.Parameters["@Desconto1"].Value = desconto1;
                        commandLocal_.Parameters["@Desconto2"].Value = desconto2;
                        commandLocal_.Parameters["@Desconto3"].Value = desconto3;
                        commandLocal_.Parameters["@MaxDesconto1"].Value = maxDesconto1;
                        commandLocal_.Parameters["@MaxDesconto2"].Value = maxDesconto2;
                        commandLocal_.Parameters["@MaxDesconto3"].Value = maxDesconto3;
                        commandLocal_.Parameters["@UnidadeVenda"].Value = produtoUnidadeVenda;
                        commandLocal_.Parameters["@Vendedor"].Value = vendedorHabitual;
                        commandLocal_.Parameters["@CtrlExistencia"].Value = controlaQuant;
                        commandLocal_.Parameters["@LoteDataFabrico"].Value = prodLoteDataFab;
                        commandLocal_.Parameters["@LoteDataValidade"].Value = prodLoteDataVal;
                        commandLocal_.Parameters["@ProdutoDiversos"].Value = prodDiversos;
                        commandLocal_.Parameters["@ProdutoOutUni"].Value = outunidades;
                        commandLocal_.Parameters["@ProdutoServicos"].Value = servico;
                        commandLocal_.Parameters["@ClienteIRS"].Value = clienteIRS;
                        commandLocal_.Parameters["@ClienteIRSTaxa"].Value = clienteIRSTaxa;
                        commandLocal_.Parameters["@OutUniDefault"].Value = OutUniDefault;
                        commandLocal_.Parameters["@PrecoCusto"].Value = PrecoCusto;
                        commandLocal_.Parameters["@PrecoCompra"].Value = PrecoCompra;
                        commandLocal_.Parameters["@DescontoPromocaoValor"].Value = valDescontoPromo;
                        commandLocal_.Parameters["@ProdutoComposicao"].Value = prodCompo;
                        commandLocal_.Parameters["@ProdutoPreco"].Value = precoProduto;
                        commandLocal_.Parameters["@InibirMensagemAviso"].Value = inibirMsgAviso;
                        commandLocal_.Parameters["@FormulaLote"].Value = formulaLote;
                        commandLocal_.Parameters["@ControlaDataValidade_Fabrico"].Value = ControlaDataValidade_Fabrico;
                        commandLocal_.ExecuteNonQuery();
                    }
                    reader.Close();
                    reader.Dispose();
                    // If the stock query returned no row at all and stock is not controlled, one
                    // placeholder row is written so the product can still be chosen. It has
                    // location "0", no lot or variant, stock 0, and the description from Produtos.
                    if (!loteN)
                    {   // tem que criar mais um qd não existe lote
                        if (controlaQuant == 0)
                        {
                            cn.Open();
                            // The adjustment is applied here because the loop never ran, so it
                            // also happens exactly once on this path.
                            if (promo == "N" && desconto == "N")
                            {
                                pvp1 = cWizOne.TaxaAgravamento_cur(cn, cliente, pvp1);
                                pvp2 = cWizOne.TaxaAgravamento_cur(cn, cliente, pvp2);
                                pvp3 = cWizOne.TaxaAgravamento_cur(cn, cliente, pvp3);
                                pvp4 = cWizOne.TaxaAgravamento_cur(cn, cliente, pvp4);
                                pvp5 = cWizOne.TaxaAgravamento_cur(cn, cliente, pvp5);
                                pvp6 = cWizOne.TaxaAgravamento_cur(cn, cliente, pvp6);
                                pvp7 = cWizOne.TaxaAgravamento_cur(cn, cliente, pvp7);
                                PrecoVenda = cWizOne.TaxaAgravamento_cur(cn, cliente, PrecoVenda);
                            }
                            // The lot dates stay empty because the placeholder row has no lot.
                            string prodLoteDataFab;
                            string prodLoteDataVal;
                            prodLoteDataFab = "";
                            prodLoteDataVal = "";
                            cn.Close();


                            decimal existMovArmz;
                            existMovArmz = 0;

                            commandLocal_.Parameters["@IvaTabVenda"].Value = IvaTabVenda;
                            commandLocal_.Parameters["@IvaTaxaVenda"].Value = IvaTaxaVenda;
                            commandLocal_.Parameters["@IvaIncluido"].Value = IvaIncluido;
                            commandLocal_.Parameters["@TipoProduto"].Value = "";
                            commandLocal_.Parameters["@Codigo"].Value = produto;
                            commandLocal_.Parameters["@Descricao"].Value = descricao;
                            commandLocal_.Parameters["@Armazem"].Value = armazem;
                            commandLocal_.Parameters["@Localizacao"].Value = "0";
                            commandLocal_.Parameters["@Lote"].Value = "";
                            commandLocal_.Parameters["@Estacao"].Value = "";
                            commandLocal_.Parameters["@Sexo"].Value = "";
                            commandLocal_.Parameters["@Referencia"].Value = "";
                            commandLocal_.Parameters["@Modelo"].Value = "";
                            commandLocal_.Parameters["@Cor"].Value = "";
                            commandLocal_.Parameters["@Tamanho"].Value = "";
                            commandLocal_.Parameters["@Comprimento"].Value = "";
                            commandLocal_.Parameters["@Fornecedor"].Value = "";
                            commandLocal_.Parameters["@Existencia"].Value = existMovArmz;
                            commandLocal_.Parameters["@PrecoVenda1"].Value = pvp1;
                            commandLocal_.Parameters["@PrecoVenda2"].Value = pvp2;
                            commandLocal_.Parameters["@PrecoVenda3"].Value = pvp3;
                            commandLocal_.Parameters["@PrecoVenda4"].Value = pvp4;
                            commandLocal_.Parameters["@PrecoVenda5"].Value = pvp5;
                            commandLocal_.Parameters["@PrecoVenda6"].Value = pvp6;
                            commandLocal_.Parameters["@PrecoVenda7"].Value = pvp7;
                            commandLocal_.Parameters["@PrecoVenda"].Value = PrecoVenda;
                            if (IvaIncluido == 1)
                            {
                                commandLocal_.Parameters["@PrecoVendaSemIva"].Value = MainMod.ArredondaVal(PrecoVenda / ((100 + IvaTaxaVenda) / 100), casaDecPreco, 1);
                            }
                            else
                            {
                                commandLocal_.Parameters["@PrecoVendaSemIva"].Value = PrecoVenda;
                            }
                            commandLocal_.Parameters["@PrecoEmPromocao"].Value = promo;
                            commandLocal_.Parameters["@DescontoEmPromocao"].Value = desconto;
                            commandLocal_.Parameters["@Desconto1"].Value = desconto1;
                            commandLocal_.Parameters["@Desconto2"].Value = desconto2;
                            commandLocal_.Parameters["@Desconto3"].Value = desconto3;
                            commandLocal_.Parameters["@MaxDesconto1"].Value = maxDesconto1;
                            commandLocal_.Parameters["@MaxDesconto2"].Value = maxDesconto2;
                            commandLocal_.Parameters["@MaxDesconto3"].Value = maxDesconto3;
                            commandLocal_.Parameters["@UnidadeVenda"].Value = produtoUnidadeVenda;
                            commandLocal_.Parameters["@Vendedor"].Value = vendedorHabitual;
                            commandLocal_.Parameters["@CtrlExistencia"].Value = controlaQuant;
                            commandLocal_.Parameters["@LoteDataFabrico"].Value = prodLoteDataFab;
                            commandLocal_.Parameters["@LoteDataValidade"].Value = prodLoteDataVal;
                            commandLocal_.Parameters["@ProdutoDiversos"].Value = prodDiversos;
                            commandLocal_.Parameters["@ProdutoOutUni"].Value = outunidades;
                            commandLocal_.Parameters["@ProdutoServicos"].Value = servico;
                            commandLocal_.Parameters["@ClienteIRS"].Value = clienteIRS;
                            commandLocal_.Parameters["@ClienteIRSTaxa"].Value = clienteIRSTaxa;
                            commandLocal_.Parameters["@OutUniDefault"].Value = OutUniDefault;
                            commandLocal_.Parameters["@PrecoCusto"].Value = PrecoCusto;
                            commandLocal_.Parameters["@PrecoCompra"].Value = PrecoCompra;
                            commandLocal_.Parameters["@DescontoPromocaoValor"].Value = valDescontoPromo;
                            commandLocal_.Parameters["@ProdutoComposicao"].Value = prodCompo;
                            commandLocal_.Parameters["@ProdutoPreco"].Value = precoProduto;
                            commandLocal_.Parameters["@InibirMensagemAviso"].Value = inibirMsgAviso;
                            commandLocal_.Parameters["@FormulaLote"].Value = formulaLote;
                            commandLocal_.Parameters["@ControlaDataValidade_Fabrico"].Value = ControlaDataValidade_Fabrico;
                            commandLocal_.ExecuteNonQuery();
                        }  // if comtrolaQuant
                    }
                    // Armazena Mov-Temporario 'Usado para Edição'
                    if (identifica.Trim().Length > 0)
                    {
                        // For an edited line, the original MovProduto row is copied to
                        // RegistoLancado. Server columns map to local names: IvaTabela to
                        // IvaTabVenda, Fornece to Fornecedor, DescontoPer1 to DescontoPer3 to
                        // Desconto1 to Desconto3, Unidade to UnidadeVenda, and ObsLinha to
                        // Observacoes.
                        SQL_.Length = 0;
                        SQL_.Append("Select * from MovProduto Where identifica=@identifica");
                        command_.Parameters.Clear();
                        command_.CommandText = SQL_.ToString();
                        command_.Parameters.Add("@identifica", System.Data.SqlDbType.VarChar, 50).Value = identifica;
                        // Clearing swaps the Produto parameters for the RegistoLancado set, so
                        // from here on commandLocal_ serves the RegistoLancado insert.
                        commandLocal_.Parameters.Clear();
                        commandLocal_.CommandText = "Insert into RegistoLancado (Identifica,Codigo,IvaTabVenda,IvaTaxaVenda,IvaIncluido,Armazem,Localizacao,Lote,Estacao,Sexo,Referencia,Modelo,Cor,Tamanho, Comprimento, Fornecedor, Preco, PVPAplicado, Desconto1,Desconto2, Desconto3, UnidadeVenda, Vendedor, Observacoes ) Values ( @Identifica, @Codigo, @IvaTabVenda, @IvaTaxaVenda, @IvaIncluido, @Armazem, @Localizacao, @Lote, @Estacao, @Sexo, @Referencia, @Modelo, @Cor, @Tamanho, @Comprimento, @Fornecedor, @Preco, @PVPAplicado, @Desconto1, @Desconto2, @Desconto3, @UnidadeVenda, @Vendedor, @Observacoes) ";
                        commandLocal_.Parameters.Add("@Identifica", System.Data.DbType.String);
                        commandLocal_.Parameters.Add("@Codigo", System.Data.DbType.String);
                        commandLocal_.Parameters.Add("@IvaTabVenda", System.Data.DbType.String);
                        commandLocal_.Parameters.Add("@IvaTaxaVenda", System.Data.DbType.Decimal);
                        commandLocal_.Parameters.Add("@IvaIncluido", System.Data.DbType.Int32);
                        commandLocal_.Parameters.Add("@Armazem", System.Data.DbType.String);
                        commandLocal_.Parameters.Add("@Localizacao", System.Data.DbType.String);
                        commandLocal_.Parameters.Add("@Lote", System.Data.DbType.String);
                        commandLocal_.Parameters.Add("@Estacao", System.Data.DbType.String);
                        commandLocal_.Parameters.Add("@Sexo", System.Data.DbType.String);
                        commandLocal_.Parameters.Add("@Referencia", System.Data.DbType.String);
                        commandLocal_.Parameters.Add("@Modelo", System.Data.DbType.String);
                        commandLocal_.Parameters.Add("@Cor", System.Data.DbType.String);
                        commandLocal_.Parameters.Add("@Tamanho", System.Data.DbType.String);
                        commandLocal_.Parameters.Add("@Comprimento", System.Data.DbType.String);
                        commandLocal_.Parameters.Add("@Fornecedor", System.Data.DbType.String);
                        commandLocal_.Parameters.Add("@Preco", System.Data.DbType.Decimal);
                        commandLocal_.Parameters.Add("@PVPAplicado", System.Data.DbType.String);
                        commandLocal_.Parameters.Add("@Desconto1", System.Data.DbType.Decimal);
                        commandLocal_.Parameters.Add("@Desconto2", System.Data.DbType.Decimal);
                        commandLocal_.Parameters.Add("@Desconto3", System.Data.DbType.Decimal);
                        commandLocal_.Parameters.Add("@UnidadeVenda", System.Data.DbType.String);
                        commandLocal_.Parameters.Add("@Vendedor", System.Data.DbType.String);
                        commandLocal_.Parameters.Add("@Observacoes", System.Data.DbType.String);

                        reader = command_.ExecuteReader();
                        // Only the first MovProduto row with this identifica is copied.
                        if (reader.Read())
                        {        // Apenas no "Read"
                            commandLocal_.Parameters["@Identifica"].Value = reader["Identifica"];
                            commandLocal_.Parameters["@Codigo"].Value = reader["Codigo"];
                            commandLocal_.Parameters["@IvaTabVenda"].Value = reader["IvaTabela"];
                            commandLocal_.Parameters["@IvaTaxaVenda"].Value = reader["IvaTaxa"];
                            commandLocal_.Parameters["@Armazem"].Value = reader["Armazem"];
                            commandLocal_.Parameters["@Localizacao"].Value = reader["Localizacao"];
                            commandLocal_.Parameters["@Lote"].Value = reader["Lote"];
                            commandLocal_.Parameters["@Estacao"].Value = reader["Estacao"];
                            commandLocal_.Parameters["@Sexo"].Value = reader["Sexo"];
                            commandLocal_.Parameters["@Referencia"].Value = reader["Referencia"];
                            commandLocal_.Parameters["@Modelo"].Value = reader["Modelo"];
                            commandLocal_.Parameters["@Cor"].Value = reader["Cor"];
                            commandLocal_.Parameters["@Tamanho"].Value = reader["Tamanho"];
                            commandLocal_.Parameters["@Comprimento"].Value = reader["Comprimento"];
                            commandLocal_.Parameters["@Fornecedor"].Value = reader["Fornece"];
                            commandLocal_.Parameters["@Preco"].Value = reader["Preco"];
                            commandLocal_.Parameters["@PVPAplicado"].Value = reader["PVPAplicado"];
                            commandLocal_.Parameters["@Desconto1"].Value = reader["DescontoPer1"];
                            commandLocal_.Parameters["@Desconto2"].Value = reader["DescontoPer2"];
                            commandLocal_.Parameters["@Desconto3"].Value = reader["DescontoPer3"];
                            commandLocal_.Parameters["@UnidadeVenda"].Value = reader["Unidade"];
                            commandLocal_.Parameters["@Vendedor"].Value = reader["Vendedor"];
                            commandLocal_.Parameters["@Observacoes"].Value = reader["ObsLinha"];
                            commandLocal_.ExecuteNonQuery();
                        }
                        reader.Close();
                    }
                }
                catch (Exception exp)
                {
                    string errQ = "";
                    // Any failure while building the product rows or copying the edited line
                    // returns "exp_Product " followed by the message, after releasing the
                    // connections.
                    errQ = "exp_" + "Product" + " " + exp.Message;

                    cn.Dispose();
                    commandLocal_.Dispose();
                    ConnLocal_.Close();
                    ConnLocal_.Dispose();
                    command_.Dispose();
                    cBD.Close();
                    cBD.Dispose();
                    return errQ;
                }


                // UNIDADES de VENDA
                // ================
                SQL_ = new StringBuilder();
                SQL1 = new StringBuilder();
                // Every alternative unit with NumRegisto above 0 is copied to the local
                // OutUnidades table, whatever the product or client.
                SQL_.Append("Select Codigo, Descricao ");
                SQL_.Append("From OutUnidades with (nolock) ");
                SQL_.Append("Where NumRegisto>0 ");
                command_.Parameters.Clear();
                command_.CommandText = SQL_.ToString();
                command_.CommandTimeout = cmdTimeout;

                commandLocal_.Parameters.Clear();
                commandLocal_.Parameters.Add("@Codigo", System.Data.DbType.String);
                commandLocal_.Parameters.Add("@Descricao", System.Data.DbType.String);
                SQL1.Length = 0;
                SQL1.Append("Insert Into OutUnidades (");
                SQL1.Append("Codigo, Descricao ");
                SQL1.Append(") Values (");
                SQL1.Append("@Codigo, @Descricao ");
                SQL1.Append(")");
                // The parameter set is cleared and added again after the command text is set. The
                // inserts below use this second pair.
                commandLocal_.Parameters.Clear();
                commandLocal_.CommandText = SQL1.ToString();
                commandLocal_.Parameters.Add("@Codigo", System.Data.DbType.String);
                commandLocal_.Parameters.Add("@Descricao", System.Data.DbType.String);
                try
                {
                    reader = command_.ExecuteReader();
                    while (reader.Read())
                    {     // Apenas no "Read"
                        // An insert failure on any unit stops the copy at once and returns
                        // "exp_OutUnidades " plus the message, after closing the reader and every
                        // connection.
                        try
                        {
                            commandLocal_.Parameters["@Codigo"].Value = reader["Codigo"].ToString();
                            commandLocal_.Parameters["@Descricao"].Value = reader["Descricao"].ToString();
                            commandLocal_.ExecuteNonQuery();
                        }
                        catch (Exception exp)
                        {
                            string errQ = "";
                            errQ = "exp_" + "OutUnidades" + " " + exp.Message;

                            reader.Close();
                            cnWrite.Close();
                            cnWrite.Dispose();
                            commandLocal_.Dispose();
                            ConnLocal_.Close();
                            ConnLocal_.Dispose();
                            command_.Dispose();
                            cBD.Close();
                            cBD.Dispose();
                            cn.Dispose();

                            return errQ;
                        }
                    }
                    reader.Close();
                }
                catch (Exception exp)
                {
                    // A failure of the read itself returns the same "exp_OutUnidades " prefix.
                    string errQ = "";
                    errQ = "exp_" + "OutUnidades" + " " + exp.Message;

                    cnWrite.Close();
                    cnWrite.Dispose();
                    commandLocal_.Dispose();
                    ConnLocal_.Close();
                    ConnLocal_.Dispose();
                    command_.Dispose();
                    cBD.Close();
                    cBD.Dispose();
                    cn.Dispose();

                    return errQ;
                }


                cnWrite.Close();
                cnWrite.Dispose();

                cn.Dispose();

                cBD.Close();
                cBD.Dispose();

                // The SQLite connection is closed here, before the file is opened for reading
                // below.
                ConnLocal_.Close();
                ConnLocal_.Dispose();
                
               // set the data source for file download:
                string contentFile;
                // The whole file is read in one call into a buffer sized from its length, then
                // encoded as Base64 text.
                FileStream _FileStream = File.Open(CatalogFichName, FileMode.Open);
                Byte[] _Byte = new Byte[_FileStream.Length];
                _FileStream.Read(_Byte, 0, (int)_FileStream.Length);
                contentFile = System.Convert.ToBase64String(_Byte);
                _FileStream.Close();
                try
                {
                    // A failed delete is ignored, so the caller still gets the content even if the
                    // file stays on disk.
                    File.Delete(CatalogFichName);
                }
                catch (Exception)
                {
                }

                // The Base64 text is the success result. Callers tell it apart from errors by the
                // missing "exp_" prefix.
                return contentFile;
            }  // while
        } // string 
    }
}
