/*
 * Copies the contents of a SQL Server company database into a SQLite database through a single
 * method, one table after another. It first reads settings from PDA_Servico, ConfigObras and
 * ParamGeral and writes them as one ParamGeral row. It then copies users, products, stock-take
 * lines with computed balances, lookup lists, warehouses, suppliers, customers, barcodes, movement
 * types, lots, works tables, compositions, alternative units and product taxes. Each table follows
 * the same pattern: a query on the shared SqlCommand, one parameterized SQLite INSERT built once,
 * and a read loop that sets the parameter values row by row. Any failure releases the open objects
 * and returns "exp_" plus, in most steps, the source table name and the exception text. Success
 * renames the db_filename file and returns an empty string.
 */
namespace AldeRel
{
	using System;
	using System.Runtime.InteropServices;
	using System.Security.Cryptography;
	using System.IO;
	using System.IO.Ports;
	using System.Text;
	using System.Data;
	using System.Data.SqlClient;
	using System.Net.NetworkInformation;
	using System.Net.Sockets;
	using System.Web.Services;
	using System.ServiceModel;
	using System.Xml.Serialization;
	using System.Drawing;
	using System.Data.SQLite;
	public partial class AldeRel : EN_IAndroidImport
	{
	 /// <summary>
	 /// Callers tell the outcome apart by the result: "" means every table was copied, and anything
	 /// starting with "exp_" means the copy stopped at the step named after the prefix. i_ser,
	 /// i_db, i_l and i_p build the SQL Server connection string. IMG decides whether product
	 /// photos are copied. connstrLite opens the SQLite target. listaarmazens is a ';'-separated
	 /// warehouse list that filters the stock-take lines. db_filename is renamed at the end.
	 /// </summary>
	 private string SQLToSQLite_AUtil0(string i_pp,string i_ser,string i_db,string i_l,string i_p,int UC,int UT,int UI,int UFF,int UFC,int UOB,int IMG,string connstrLite,string db_filename,string listaarmazens)
		{
			string IgnoraCtrlExistencia = "";
			// The main SQL Server connection stays open for the whole method and carries every
			// source query. If its Open fails, nothing else has been created yet, so the method
			// returns the message straight away.
			SqlConnection SQLConn = new SqlConnection(MainMod.ConnStrManual(i_ser, i_db, i_l, i_p));
			try
			{
			SQLConn.Open();
			}
			catch(Exception EE)
			{
			return "exp_" + EE.Message;
			}

			// A second connection with the same settings. It is opened and closed here only to
			// prove it works before any SQLite work starts. It is reopened for each product in the
			// Produtos loop, because SQLConn is busy there with an open SqlDataReader and cannot
			// run another command at the same time unless the connection string enables multiple
			// active result sets.
			SqlConnection RptSQLConn = new SqlConnection(MainMod.ConnStrManual(i_ser, i_db, i_l, i_p));
			try
			{
			RptSQLConn.Open();
			RptSQLConn.Close();
			}
			catch(Exception EE)
			{
			return "exp_" + EE.Message;
			}


			// SQLCmd is the shared SQL Server command for the settings, users and products
			// queries. A new SqlCommand instance replaces it before the stock-take query and again
			// before the lookup-list query.
			SqlCommand SQLCmd = new SqlCommand();
			SQLCmd.Connection = SQLConn;
			// Every source query runs with the class member cmdTimeout, which is set again on each
			// new SqlCommand and each time the text changes.
			SQLCmd.CommandTimeout = cmdTimeout;

			// The SQLite target. All INSERTs below go through this one connection without an
			// explicit transaction, so SQLite commits each ExecuteNonQuery on its own.
			SQLiteConnection SQLiteConn = new SQLiteConnection(connstrLite);
			try
			{
			SQLiteConn.Open();
			}
			catch(Exception EE)
			{
			// Only the objects created so far exist at this point: the SQLite connection, the SQL
			// Server command and both SQL Server connections.
			SQLiteConn.Dispose();
			SQLCmd.Dispose();
			SQLConn.Close();
			SQLConn.Dispose();
			RptSQLConn.Dispose();
			return "exp_" + EE.Message;
			}
			// SQLiteCmd is shared as well. Each table changes its CommandText and parameter set,
			// and the object is recreated before the stock-take and lookup-list steps.
			SQLiteCommand SQLiteCmd = new SQLiteCommand();
			SQLiteCmd.Connection = SQLiteConn;
			try
			{
			// journal_mode OFF drops SQLite's rollback journal, and synchronous 0 stops SQLite
			// waiting for each write to reach disk. Both speed up the many single-row INSERTs that
			// follow. With these settings, a write cut short by a crash cannot be rolled back.
			SQLiteCmd.CommandText = "PRAGMA journal_mode = OFF";
			SQLiteCmd.ExecuteNonQuery();
			SQLiteCmd.CommandText = "PRAGMA synchronous = 0";
			SQLiteCmd.ExecuteNonQuery();
			}
			catch(Exception EE)
			{
			SQLiteCmd.Dispose();
			SQLiteConn.Close();
			SQLiteConn.Dispose();
			SQLCmd.Dispose();
			SQLConn.Close();
			SQLConn.Dispose();
			return "exp_" + EE.Message;
			}
			

			// Eg is set up with the same server, database and login. Its results fill each
			// product's ListaCtrlExistencia, each stock-take line's Existencia, and that line's
			// CtrlExist flag.
			CWAlreRo Eg = new CWAlreRo();
			Eg.Init(i_ser,i_db,i_l, i_p, "SUPERVISOR", "");


			// SQL1 holds each source query and SQL_Dest each INSERT text. Both are replaced with
			// new builders before each table, so no text from the previous step carries over.
			StringBuilder SQL1 = new StringBuilder();
			StringBuilder SQL_Dest = new StringBuilder();

			//Param Geral
			SqlDataReader SQLReader;

			// Only the first PDA_Servico row is read. If the table is empty, ComandoSistemaURP
			// stays "" and that empty value is still written to ParamGeral.Comando below.
			string ComandoSistemaURP = "";
			SqlCommand SQLCmdtmp = new SqlCommand();
			SQLCmdtmp.Connection = SQLConn;
			SQLCmdtmp.CommandText = "Select Comando from PDA_Servico";
			try
			{
			// The reader is closed before the next query, because SQLConn can serve only one open
			// reader at a time without multiple active result sets.
			SqlDataReader SQLReadertmp = SQLCmdtmp.ExecuteReader();
			if(SQLReadertmp.Read())
			{
			ComandoSistemaURP = SQLReadertmp["Comando"].ToString();
			}
			SQLReadertmp.Close();
			SQLReadertmp.Dispose();
			SQLCmdtmp.Dispose();
			}
			catch (Exception EE)
			{
			SQLCmdtmp.Dispose();
			SQLiteCmd.Dispose();
			SQLiteConn.Close();
			SQLiteConn.Dispose();
			SQLCmd.Dispose();
			SQLConn.Close();
			SQLConn.Dispose();
			// The table name goes into the message so the caller can see which step stopped the
			// copy, e.g. "exp_PDA_Servico " followed by the exception text.
			return "exp_" + "PDA_Servico" + " " + EE.Message;
			}

			// These are the values used when ConfigObras has no row: empty product codes and 0 for
			// the three flags. They are kept in locals because the ConfigObras reader is closed
			// before the ParamGeral reader opens, and the single SQLite ParamGeral row combines
			// both sources.
			string ProdRequisitado1 = "";
			string ProdRequisitado2 = "";
			int MaquinaObrigatorio  = 0;
			int SeccaoObrigatoria = 0;
			int ControlaDevol = 0;

			SqlCommand SQLCmdtmp2 = new SqlCommand();
			SQLCmdtmp2.Connection = SQLConn;
			// With Select *, the named columns produto1, produto2, MaquinaObrigatorio,
			// SeccaoObrigatoria and ControlaDevol must exist. Otherwise the reader indexer throws
			// and the method returns an exp_ConfigObras message.
			SQLCmdtmp2.CommandText = "Select * from ConfigObras ";
			try
			{
			SqlDataReader SQLReadertmp2 = SQLCmdtmp2.ExecuteReader();
			if(SQLReadertmp2.Read())
			{
			ProdRequisitado1 = SQLReadertmp2["produto1"].ToString();
			ProdRequisitado2 = SQLReadertmp2["produto2"].ToString();
			// The result of MainMod.drint is stored in an int, so these three flags reach SQLite
			// as integers.
			MaquinaObrigatorio = MainMod.drint(SQLReadertmp2["MaquinaObrigatorio"]);
			SeccaoObrigatoria = MainMod.drint(SQLReadertmp2["SeccaoObrigatoria"]);
			ControlaDevol = MainMod.drint(SQLReadertmp2["ControlaDevol"]);
			}
			SQLReadertmp2.Close();
			SQLReadertmp2.Dispose();
			SQLCmdtmp2.Dispose();
			}
			catch (Exception EE)
			{
			SQLCmdtmp2.Dispose();
			SQLiteCmd.Dispose();
			SQLiteConn.Close();
			SQLiteConn.Dispose();
			SQLCmd.Dispose();
			SQLConn.Close();
			SQLConn.Dispose();
			return "exp_" + "ConfigObras" + " " + EE.Message;
			}

			// The ParamGeral query is built in a fresh builder and reads only the first row below.
			SQL1 = new StringBuilder();
			SQL1.Append("Select ParamGeral.ZerarProduto, ParamGeral.CasaDec, ParamGeral.CasaDecPreco, ParamGeral.CasaDecQuant, ParamGeral.NomeEmpresa, ");
			SQL1.Append("ParamGeral.ContribuinteEmpresa ,  ParamGeral.NomeEstacao,ParamGeral.NomeSexo, ");
			SQL1.Append("ParamGeral.NomeReferencia,ParamGeral.NomeModelo, ParamGeral.NomeCor,ParamGeral.NomeTamanho,ParamGeral.NomeComprimento, ");
			SQL1.Append("ParamGeral.ProdDiversos,ParamGeral.ProdDiversos2 ");
			SQL1.Append("From ParamGeral with (nolock) ");
			SQLCmd.CommandText = SQL1.ToString();
			try
			{
				SQLReader = SQLCmd.ExecuteReader();
				// Only the first ParamGeral row is copied. With no row, nothing is inserted, and
				// the method continues without error to UtilConfGeral.
				if (SQLReader.Read())
				{
					// Parameters are created inside the read because this INSERT runs at most
					// once. Later tables declare their parameters once before the loop and only
					// change the values for each row.
					SQLiteCmd.Parameters.Clear();
					SQLiteCmd.Parameters.Add("@ZerarProduto", DbType.Int16).Value = MainMod.drint(SQLReader["ZerarProduto"]);
					SQLiteCmd.Parameters.Add("@CasaDec", DbType.Int16).Value = MainMod.drint(SQLReader["CasaDec"]);
					SQLiteCmd.Parameters.Add("@CasaDecPreco", DbType.Int16).Value = MainMod.drint(SQLReader["CasaDecPreco"]);
					SQLiteCmd.Parameters.Add("@CasaDecQuant", DbType.Int16).Value = MainMod.drint(SQLReader["CasaDecQuant"]);
					SQLiteCmd.Parameters.Add("@NomeEmpresa", DbType.String).Value = SQLReader["NomeEmpresa"].ToString();
					SQLiteCmd.Parameters.Add("@ContribuinteEmpresa", DbType.String).Value = SQLReader["ContribuinteEmpresa"].ToString();
					SQLiteCmd.Parameters.Add("@NomeEstacao", DbType.String).Value = SQLReader["NomeEstacao"].ToString();
					SQLiteCmd.Parameters.Add("@NomeSexo", DbType.String).Value = SQLReader["NomeSexo"].ToString();
					SQLiteCmd.Parameters.Add("@NomeReferencia", DbType.String).Value = SQLReader["NomeReferencia"].ToString();
					SQLiteCmd.Parameters.Add("@NomeModelo", DbType.String).Value = SQLReader["NomeModelo"].ToString();
					SQLiteCmd.Parameters.Add("@NomeCor", DbType.String).Value = SQLReader["NomeCor"].ToString();
					SQLiteCmd.Parameters.Add("@NomeTamanho", DbType.String).Value = SQLReader["NomeTamanho"].ToString();
					SQLiteCmd.Parameters.Add("@NomeComprimento", DbType.String).Value = SQLReader["NomeComprimento"].ToString();
					// @Comando carries the PDA_Servico value read earlier, and the three
					// ConfigObras flags follow it. The one SQLite ParamGeral row therefore merges
					// three source tables.
					SQLiteCmd.Parameters.Add("@Comando", DbType.String).Value = ComandoSistemaURP;
					SQLiteCmd.Parameters.Add("@MaquinaObrigatorio", DbType.Int16).Value = MaquinaObrigatorio ;
					// Parameter names don't all match their target columns. @SeccaoObrigatorio
					// fills SeccaoObrigatorio, and @ProdDiversos and @ProdDiversos2 land in
					// ProdutoDiversos1 and ProdutoDiversos2 only by their position in the VALUES
					// list. When editing, keep the column list and the VALUES list in the same
					// order.
					SQLiteCmd.Parameters.Add("@SeccaoObrigatorio", DbType.Int16).Value = SeccaoObrigatoria ; 
					SQLiteCmd.Parameters.Add("@ControlaDevol", DbType.Int16).Value = ControlaDevol;
					// These two pass the raw reader value, so a database NULL arrives in SQLite as
					// NULL. The columns converted with ToString() turn a NULL into an empty string
					// instead.
					SQLiteCmd.Parameters.Add("@ProdDiversos", DbType.String).Value = SQLReader["ProdDiversos"] ;
					SQLiteCmd.Parameters.Add("@ProdDiversos2", DbType.String).Value= SQLReader["ProdDiversos2"] ;
					SQLiteCmd.Parameters.Add("@ProdutoRequisitado1", DbType.String).Value = ProdRequisitado1;
					SQLiteCmd.Parameters.Add("@ProdutoRequisitado2", DbType.String).Value = ProdRequisitado2;

					SQL_Dest.Append("Insert Into ParamGeral (");
					SQL_Dest.Append("ProdutoRequisitado1, ProdutoRequisitado2, MaquinaObrigatorio,SeccaoObrigatorio, ZerarProduto, CasaDec, CasaDecPreco, CasaDecQuant, NomeEmpresa, ");
					SQL_Dest.Append("ContribuinteEmpresa, NomeEstacao, NomeSexo, NomeReferencia, NomeModelo, NomeCor, NomeTamanho, NomeComprimento,Comando,ProdutoDiversos1, ProdutoDiversos2,ControlaDevol ");
					SQL_Dest.Append(") values (");
					SQL_Dest.Append("@ProdutoRequisitado1, @ProdutoRequisitado2, @MaquinaObrigatorio, @SeccaoObrigatorio, @ZerarProduto, @CasaDec, @CasaDecPreco, @CasaDecQuant, @NomeEmpresa, ");
					SQL_Dest.Append("@ContribuinteEmpresa, @NomeEstacao, @NomeSexo, @NomeReferencia, @NomeModelo, @NomeCor, @NomeTamanho, @NomeComprimento,@Comando,@ProdDiversos, @ProdDiversos2, @ControlaDevol ");
					SQL_Dest.Append(")");
					SQLiteCmd.CommandText = SQL_Dest.ToString();
					// The inner catch closes the open reader before releasing everything else. The
					// outer catch below handles failures of the query or the read itself.
					try
					{
						SQLiteCmd.ExecuteNonQuery();
					}
					catch (Exception EE)
					{
						SQLReader.Close();
						SQLiteCmd.Dispose();
						SQLiteConn.Close();
						SQLiteConn.Dispose();
						SQLCmd.Dispose();
						SQLConn.Close();
						SQLConn.Dispose();
						return "exp_" + "ParamGeral" + " " + EE.Message;
					}
				}
				// The reader is closed before the next step opens another reader on SQLConn.
				SQLReader.Close();
			}
			catch (Exception EE)
			{
				SQLiteCmd.Dispose();
				SQLiteConn.Close();
				SQLiteConn.Dispose();
				SQLCmd.Dispose();
				SQLConn.Close();
				SQLConn.Dispose();
				return "exp_" + "ParamGeral" + " " + EE.Message;
			}
			
			// UtilConfGeral rows are copied with the login data of the matching Utilizador.
			SQL1 = new StringBuilder();
			SQL_Dest = new StringBuilder();
			// The LEFT JOIN keeps UtilConfGeral rows that have no matching Utilizador. IsNull
			// turns their missing Login and Password into '', so the SQLite copy gets empty
			// strings rather than NULL.
			SQL1.Append("Select Utilizador,  IsNull(Utilizador.Login,'') as Login, IsNull(Utilizador.Password,'') as Password, ");
			SQL1.Append("ArmazemVendedor as ArmazemOrigem, Armazem as ArmazemDestino, VendedorUtil as Vendedor, AltArmazem ");
			SQL1.Append("From UtilConfGeral with (nolock) ");
			SQL1.Append("Left Outer Join Utilizador on Utilizador.Codigo = UtilConfGeral.Utilizador ");
			SQLCmd.CommandText = SQL1.ToString();
			// From here on, parameters are declared once with their types, and only their values
			// change for each row. The same INSERT text is therefore run once per source record.
			SQLiteCmd.Parameters.Clear();
			SQLiteCmd.Parameters.Add("@Utilizador", DbType.String);
			SQLiteCmd.Parameters.Add("@Login", DbType.String);
			SQLiteCmd.Parameters.Add("@Password", DbType.String);
			SQLiteCmd.Parameters.Add("@Caixa", DbType.String);
			SQLiteCmd.Parameters.Add("@ArmazemOrigem", DbType.String);
			SQLiteCmd.Parameters.Add("@ArmazemDestino", DbType.String);
			SQLiteCmd.Parameters.Add("@Vendedor", DbType.String);
			SQLiteCmd.Parameters.Add("@AltArmazem", DbType.Int32);
			SQL_Dest.Append("Insert Into UtilConfGeral (");
			SQL_Dest.Append("Utilizador,  Login, Password, ArmazemOrigem, ArmazemDestino, Vendedor, AltArmazem ");
			SQL_Dest.Append(") Values (");
			SQL_Dest.Append("@Utilizador,  @Login, @Password, @ArmazemOrigem, @ArmazemDestino, @Vendedor, @AltArmazem");
			SQL_Dest.Append(")");
			SQLiteCmd.CommandText = SQL_Dest.ToString();
			try
			{
				SQLReader = SQLCmd.ExecuteReader();
				// One SQLite row is written per UtilConfGeral row, in reader order. An empty
				// source table inserts nothing and is not treated as an error.
				while (SQLReader.Read())
				{
					try
					{
						SQLiteCmd.Parameters["@Utilizador"].Value = SQLReader["Utilizador"].ToString();
						SQLiteCmd.Parameters["@Login"].Value = SQLReader["Login"].ToString();
						SQLiteCmd.Parameters["@Password"].Value = SQLReader["Password"].ToString();
						SQLiteCmd.Parameters["@ArmazemOrigem"].Value = SQLReader["ArmazemOrigem"].ToString();
						SQLiteCmd.Parameters["@ArmazemDestino"].Value = SQLReader["ArmazemDestino"].ToString();
						SQLiteCmd.Parameters["@Vendedor"].Value = SQLReader["Vendedor"].ToString();
						// AltArmazem is passed raw into an Int32 parameter, so a NULL stays NULL
						// in SQLite.
						SQLiteCmd.Parameters["@AltArmazem"].Value = SQLReader["AltArmazem"];
						SQLiteCmd.ExecuteNonQuery();
					}
					catch (Exception EE)
					{
						SQLReader.Close();
						SQLiteCmd.Dispose();
						SQLiteConn.Close();
						SQLiteConn.Dispose();
						SQLCmd.Dispose();
						SQLConn.Close();
						SQLConn.Dispose();
						return "exp_" + "UtilConfGeral" + " " + EE.Message;
					}
				}
				SQLReader.Close();
			}
			catch (Exception EE)
			{
				SQLiteCmd.Dispose();
				SQLiteConn.Close();
				SQLiteConn.Dispose();
				SQLCmd.Dispose();
				SQLConn.Close();
				SQLConn.Dispose();
				return "exp_" + "UtilConfGeral" + " " + EE.Message;
			}

			
			// The product copy: each Produtos row becomes one SQLite row, with an optional photo
			// and a per-product ListaCtrlExistencia value.
			SQL1 = new StringBuilder();
			SQL_Dest = new StringBuilder();
			// Only Produtos rows with NumRegisto>0 are copied. The LEFT JOIN to TabIva on
			// IvaTabVenda supplies Incluido. A product whose tax code has no TabIva row still gets
			// copied, with NULL in IvaIncluido.
			SQL1.Append("Select Produtos.Foto,Produtos.Observa, Produtos.Codigo, Produtos.Descricao, Produtos.Situacao, Grupo, Familia, SubFamilia, ");
			SQL1.Append("UnidadeCompra, ");
			SQL1.Append("UnidadeVenda, PrecoVenda1, PrecoVenda2, PrecoVenda3, PrecoVenda4,PrecoVenda5,PrecoVenda6,PrecoVenda7, ");
			SQL1.Append("IvaTaxaVenda, IvaTaxaCompra,Lote,Referencia,CodigoProForneceExterno,CodigoProForneceLocal, Medic, FormulaLote,ControlaDataValidade_Fabrico,TabIva.Incluido ");
			SQL1.Append(" From Produtos with (nolock) ");
			SQL1.Append(" Left outer join TabIva on TabIva.Codigo=Produtos.IvaTabVenda ");
			SQL1.Append("Where Produtos.NumRegisto>0 ");
			SQLCmd.CommandText = SQL1.ToString();
			SQLCmd.CommandTimeout = cmdTimeout;
			SQLiteCmd.Parameters.Clear();
			SQLiteCmd.Parameters.Add("@Codigo", DbType.String);
			SQLiteCmd.Parameters.Add("@Descricao", DbType.String);
			SQLiteCmd.Parameters.Add("@Situacao", DbType.String);
			SQLiteCmd.Parameters.Add("@Grupo", DbType.String);
			SQLiteCmd.Parameters.Add("@Familia", DbType.String);
			SQLiteCmd.Parameters.Add("@SubFamilia", DbType.String);
			SQLiteCmd.Parameters.Add("@UnidadeCompra", DbType.String);
			SQLiteCmd.Parameters.Add("@UnidadeVenda", DbType.String);
			SQLiteCmd.Parameters.Add("@PrecoVenda1", DbType.Decimal);
			SQLiteCmd.Parameters.Add("@PrecoVenda2", DbType.Decimal);
			SQLiteCmd.Parameters.Add("@PrecoVenda3", DbType.Decimal);
			SQLiteCmd.Parameters.Add("@PrecoVenda4", DbType.Decimal);
			SQLiteCmd.Parameters.Add("@PrecoVenda5", DbType.Decimal);
			SQLiteCmd.Parameters.Add("@PrecoVenda6", DbType.Decimal);
			SQLiteCmd.Parameters.Add("@PrecoVenda7", DbType.Decimal);
			SQLiteCmd.Parameters.Add("@IvaTaxaVenda", DbType.Decimal);
			SQLiteCmd.Parameters.Add("@IvaTaxaCompra", DbType.Decimal);
			SQLiteCmd.Parameters.Add("@Lote", DbType.Int32);
			SQLiteCmd.Parameters.Add("@Referencia", DbType.Int32);
			SQLiteCmd.Parameters.Add("@CodigoProForneceExterno", DbType.String);
			SQLiteCmd.Parameters.Add("@CodigoProForneceLocal", DbType.String);
			SQLiteCmd.Parameters.Add("@Medic", DbType.Int32);
			SQLiteCmd.Parameters.Add("@FormulaLote", DbType.Int32);
			SQLiteCmd.Parameters.Add("@ControlaDataValidade_Fabrico", DbType.Int32);
			SQLiteCmd.Parameters.Add("@IvaIncluido", DbType.Int32);
			// @ListaCtrlExistencia is not read from Produtos. It is computed for each product
			// inside the loop through RptSQLConn.
			SQLiteCmd.Parameters.Add("@ListaCtrlExistencia", DbType.String);
			// @Foto is typed Object because it receives either the raw Foto value or the bytes
			// produced by MainMod.ImageToDB.
			SQLiteCmd.Parameters.Add("@Foto", DbType.Object);
			SQLiteCmd.Parameters.Add("@Observa", DbType.String);
			SQL_Dest.Append("Insert Into Produtos (");
			SQL_Dest.Append("Codigo, Descricao, Situacao, Grupo, Familia, SubFamilia, ");
			SQL_Dest.Append("UnidadeCompra, ");
			SQL_Dest.Append("UnidadeVenda, PrecoVenda1, PrecoVenda2, PrecoVenda3, PrecoVenda4, PrecoVenda5, PrecoVenda6, PrecoVenda7, ");
			SQL_Dest.Append("IvaTaxaVenda, IvaTaxaCompra,Lote,Referencia,CodigoProForneceExterno,CodigoProForneceLocal,Medic,FormulaLote,ControlaDataValidade_Fabrico,IvaIncluido,ListaCtrlExistencia, Foto, Observa ");
			SQL_Dest.Append(") Values (");
			SQL_Dest.Append("@Codigo, @Descricao, @Situacao,@Grupo, @Familia, @SubFamilia, ");
			SQL_Dest.Append("@UnidadeCompra, ");
			SQL_Dest.Append("@UnidadeVenda, @PrecoVenda1, @PrecoVenda2, @PrecoVenda3, @PrecoVenda4, @PrecoVenda5, @PrecoVenda6, @PrecoVenda7, ");
			SQL_Dest.Append("@IvaTaxaVenda,  @IvaTaxaCompra, @Lote, @Referencia,@CodigoProForneceExterno,@CodigoProForneceLocal, @Medic,@FormulaLote,@ControlaDataValidade_Fabrico,@IvaIncluido, @ListaCtrlExistencia, @Foto, @Observa ");
			SQL_Dest.Append(")");
			SQLiteCmd.CommandText = SQL_Dest.ToString();

			// IMGBYTES and imgx are reused for every product, and imgx is disposed after each
			// resize.
			byte[] IMGBYTES;
			System.Drawing.Image imgx;

			try
			{
				// Each product row sets every parameter, runs the ListaCtrlExistencia call and
				// inserts, all inside the per-row try.
				SQLReader = SQLCmd.ExecuteReader();
				while (SQLReader.Read())
				{
					try
					{
						SQLiteCmd.Parameters["@Codigo"].Value = SQLReader["Codigo"].ToString();
						SQLiteCmd.Parameters["@Descricao"].Value = SQLReader["Descricao"].ToString();
						SQLiteCmd.Parameters["@Situacao"].Value = SQLReader["Situacao"].ToString();
						SQLiteCmd.Parameters["@Grupo"].Value = SQLReader["Grupo"].ToString();
						SQLiteCmd.Parameters["@Familia"].Value = SQLReader["Familia"].ToString();
						SQLiteCmd.Parameters["@SubFamilia"].Value = SQLReader["SubFamilia"].ToString();
						SQLiteCmd.Parameters["@UnidadeCompra"].Value = SQLReader["UnidadeCompra"].ToString();
						SQLiteCmd.Parameters["@UnidadeVenda"].Value = SQLReader["UnidadeVenda"].ToString();
						SQLiteCmd.Parameters["@PrecoVenda1"].Value = MainMod.drdecimal(SQLReader["PrecoVenda1"]); 
						SQLiteCmd.Parameters["@PrecoVenda2"].Value = MainMod.drdecimal(SQLReader["PrecoVenda2"]); 
						SQLiteCmd.Parameters["@PrecoVenda3"].Value = MainMod.drdecimal(SQLReader["PrecoVenda3"]); 
						SQLiteCmd.Parameters["@PrecoVenda4"].Value = MainMod.drdecimal(SQLReader["PrecoVenda4"]); 
						SQLiteCmd.Parameters["@PrecoVenda5"].Value = MainMod.drdecimal(SQLReader["PrecoVenda5"]); 
						SQLiteCmd.Parameters["@PrecoVenda6"].Value = MainMod.drdecimal(SQLReader["PrecoVenda6"]); 
						SQLiteCmd.Parameters["@PrecoVenda7"].Value = MainMod.drdecimal(SQLReader["PrecoVenda7"]); 
						SQLiteCmd.Parameters["@IvaTaxaVenda"].Value = MainMod.drdecimal(SQLReader["IvaTaxaVenda"]);
						SQLiteCmd.Parameters["@IvaTaxaCompra"].Value = MainMod.drdecimal(SQLReader["IvaTaxaCompra"]);
						SQLiteCmd.Parameters["@Lote"].Value = MainMod.drint(SQLReader["Lote"]);
						SQLiteCmd.Parameters["@Referencia"].Value = MainMod.drint(SQLReader["Referencia"]);
						SQLiteCmd.Parameters["@CodigoProForneceExterno"].Value = SQLReader["CodigoProForneceExterno"].ToString();
						SQLiteCmd.Parameters["@CodigoProForneceLocal"].Value = SQLReader["CodigoProForneceLocal"].ToString();
						SQLiteCmd.Parameters["@Medic"].Value = MainMod.drint(SQLReader["Medic"]);
						// FormulaLote, ControlaDataValidade_Fabrico and Incluido go raw into Int32
						// parameters. Lote, Referencia and Medic pass through MainMod.drint first.
						SQLiteCmd.Parameters["@FormulaLote"].Value = SQLReader["FormulaLote"];
						SQLiteCmd.Parameters["@ControlaDataValidade_Fabrico"].Value = SQLReader["ControlaDataValidade_Fabrico"];
						SQLiteCmd.Parameters["@IvaIncluido"].Value = SQLReader["Incluido"];
						// Photos are handled only when IMG is 1. With any other value, @Foto is
						// not assigned anywhere in this loop, so no photo value is set for any
						// product.
						if (IMG == 1)
							{
								// MainMod.ObjectToByteArray gives the size of the stored photo.
								// Above 50000 bytes, the blob is turned into an image, scaled to
								// the 320 by 320 target and re-encoded by MainMod.ImageToDB. For
								// example, a 120000-byte photo is stored resized, while a
								// 40000-byte photo is stored exactly as read.
								IMGBYTES = MainMod.ObjectToByteArray(SQLReader["Foto"]);
								if (IMGBYTES.Length > 50000) //Muito grande, logo vamos reduzir.
									{
										imgx = MainMod.ScaleImage(MainMod.BlobToImage(SQLReader["Foto"]), 320, 320);
										SQLiteCmd.Parameters["@Foto"].Value = MainMod.ImageToDB(imgx);
										imgx.Dispose();
									}
								else
									{
										SQLiteCmd.Parameters["@Foto"].Value = SQLReader["Foto"];
									}
							}
						SQLiteCmd.Parameters["@Observa"].Value = SQLReader["Observa"];
						// RptSQLConn is opened just for this call and closed straight after,
						// because SQLConn is still reading Produtos. The returned string becomes
						// this product's ListaCtrlExistencia.
						RptSQLConn.Open();
						SQLiteCmd.Parameters["@ListaCtrlExistencia"].Value = Eg.ListaCtrlExistenciaProduto(RptSQLConn, SQLReader["Codigo"].ToString());
						RptSQLConn.Close();
						SQLiteCmd.ExecuteNonQuery();
					}
					catch (Exception EE)
					{
						SQLReader.Close();
						SQLiteCmd.Dispose();
						SQLiteConn.Close();
						SQLiteConn.Dispose();
						SQLCmd.Dispose();
						SQLConn.Close();
						SQLConn.Dispose();
									// An exception between the Open and Close above leaves
									// RptSQLConn open, so this catch closes it before disposing
									// it.
									if (RptSQLConn.State==ConnectionState.Open) 
									{
										RptSQLConn.Close();
									}
								RptSQLConn.Dispose();
						return "exp_" + "Produtos" + " " + EE.Message;
					}
				}
				// All products have been inserted at this point, and SQLConn is free again for the
				// stock-take queries.
				SQLReader.Close();
			}
			catch (Exception EE)
			{
				SQLiteCmd.Dispose();
				SQLiteConn.Close();
				SQLiteConn.Dispose();
				SQLCmd.Dispose();
				SQLConn.Close();
				SQLConn.Dispose();
				return "exp_" + "Produtos" + " " + EE.Message;
			}

			SQL1 = new StringBuilder();
			SQL_Dest = new StringBuilder();
			// Builds the warehouse filter appended to each branch of the stock-take query.
			// listaarmazens is split on ';'. Each non-blank entry adds
			// MovProduto.Armazem=@armazemN, where N is the entry's position in the split array, so
			// blank entries leave gaps in the numbering. For example, "A1;;B2" gives arr
			// {"A1","","B2"} and the filter " and ( MovProduto.Armazem=@armazem0 or
			// MovProduto.Armazem=@armazem2 ) ".
			StringBuilder SQLfiltro = new StringBuilder();
			char[] separator = new char[] { ';' };
			string[] arr;
			int x1;
			int nfiltro = 0;
			arr = listaarmazens.Split(separator);
			// String.Split returns at least one element, so this test holds even for an empty
			// list. The nfiltro check below is what removes the filter in that case.
			if (arr.Length > 0)
			{
				SQLfiltro.Append(" and (");
				for (x1 = 0; x1 < arr.Length; x1++)
				{
					if (arr[x1].Trim().Length > 0)
					{
					if (nfiltro>0)
					{
					SQLfiltro.Append(" or ");
					}
					SQLfiltro.AppendFormat(" MovProduto.Armazem=@armazem{0}",x1);
					nfiltro++;
					}
				}
				SQLfiltro.Append(" ) ");
			}
			// When no entry is non-blank (e.g. "" or ";;"), nfiltro is 0. The half-built " and ( )
			// " is then discarded, and the query covers every warehouse.
			if (nfiltro == 0)
			{
				SQLfiltro = new StringBuilder();
			}
			// The first branch covers products with Lote=0 and Referencia='0'. It gives one row
			// per distinct product, warehouse and location, with '' in the lot and variant columns
			// and TipoProduto ''. MCodigoBarras is a non-empty barcode taken from one of the
			// product's movements, or '' when none has one.
			SQL1.Append(" Select distinct Arm.IgnoraCtrlExistencia ,PRDT.OutUnidades, PRDT.ctrlexistencia ,PRDT.servico,PRDT.portes,PRDT.Lote as prdt_lote,PRDT.Codigo,PRDT.Descricao,PRDT.IvaTabVenda,PRDT.IvaTabCompra,PRDT.Grupo,PRDT.Familia,PRDT.SubFamilia,'' as TipoProduto,MovProduto.Armazem,MovProduto.Localizacao,'' as Lote,'' as Estacao,'' as Sexo,'' as Referencia,'' as Modelo,'' as Cor,'' as Tamanho,'' as Comprimento,'' as Fornecedor ");
			SQL1.Append(",MCodigoBarras=IsNull((Select Top 1 MP.CodigoBarras from MovProduto as MP With (NoLock) where MP.Codigo=Movproduto.Codigo and IsNull(MP.CodigoBarras,'')<>''  ),'')");
			SQL1.Append(" From MovProduto with (nolock) ");
			SQL1.Append(" Inner Join Produtos as PRDT on PRDT.Codigo=MovProduto.Codigo ");
			SQL1.Append(" Inner Join Armazens as Arm on Arm.Codigo=MovProduto.Armazem   ");
			// Movements with AfectaSTK 'NA' are left out in all three branches, as is any movement
			// whose warehouse has no Armazens row, because of the inner join.
			SQL1.Append(" Where MovProduto.AfectaSTK<>'NA' and PRDT.Lote=0 and PRDT.Referencia='0'");
			SQL1.Append(SQLfiltro.ToString());
			SQL1.Append(" union all");
			// The second branch, TipoProduto 'L', covers products with PRDT.Lote=1. It gives one
			// row per distinct non-empty MovProduto.Lote in each warehouse and location, and its
			// barcode lookup also matches that Lote.
			SQL1.Append(" Select distinct Arm.IgnoraCtrlExistencia ,PRDT.OutUnidades, PRDT.ctrlexistencia ,PRDT.servico,PRDT.portes,PRDT.Lote as prdt_lote,PRDT.Codigo,PRDT.Descricao,PRDT.IvaTabVenda,PRDT.IvaTabCompra,PRDT.Grupo,PRDT.Familia,PRDT.SubFamilia,'L' as TipoProduto,MovProduto.Armazem,MovProduto.Localizacao,MovProduto.Lote,'' as Estacao,'' as Sexo,'' as Referencia,'' as Modelo,'' as Cor,'' as Tamanho,'' as Comprimento,'' as Fornecedor ");
			SQL1.Append(",MCodigoBarras=IsNull((Select Top 1 MP.CodigoBarras from MovProduto as MP With (NoLock) where MP.Codigo=Movproduto.Codigo and MP.Lote=Movproduto.Lote and IsNull(MP.CodigoBarras,'')<>'' ),'')");
			SQL1.Append(" From MovProduto with (nolock) ");
			SQL1.Append(" Inner Join Produtos as PRDT on PRDT.Codigo=MovProduto.Codigo ");
			SQL1.Append(" Inner Join Armazens as Arm on Arm.Codigo=MovProduto.Armazem   ");
			SQL1.Append(" Where MovProduto.AfectaSTK<>'NA'  and MovProduto.Lote<>'' and PRDT.Lote=1");
			SQL1.Append(SQLfiltro.ToString());
			SQL1.Append(" union all");
			// The third branch, TipoProduto 'R', covers products with PRDT.Referencia='1'. It
			// gives one row per distinct Estacao, Sexo, Referencia, Modelo, Cor, Tamanho,
			// Comprimento and Fornece combination, and the barcode lookup matches all eight. UNION
			// ALL pairs columns by position, so the three branches must keep the same count and
			// order; here the Lote position holds an unnamed ''.
			SQL1.Append(" Select distinct Arm.IgnoraCtrlExistencia ,PRDT.OutUnidades, PRDT.ctrlexistencia ,PRDT.servico,PRDT.portes,PRDT.Lote as prdt_lote,PRDT.Codigo,PRDT.Descricao,PRDT.IvaTabVenda,PRDT.IvaTabCompra,PRDT.Grupo,PRDT.Familia,PRDT.SubFamilia,'R' as TipoProduto,MovProduto.Armazem,MovProduto.Localizacao,'',MovProduto.Estacao,MovProduto.Sexo,MovProduto.Referencia,MovProduto.Modelo,MovProduto.Cor,MovProduto.Tamanho,MovProduto.Comprimento,MovProduto.Fornece ");
			SQL1.Append(",MCodigoBarras=IsNull((Select Top 1 MP.CodigoBarras from MovProduto as MP With (NoLock) where MP.Codigo=Movproduto.Codigo and  MP.Estacao=MovProduto.Estacao and MP.Sexo=MovProduto.Sexo and MP.Referencia=MovProduto.Referencia and MP.Modelo=MovProduto.Modelo and MP.Cor=MovProduto.Cor and MP.Tamanho=MovProduto.Tamanho and MP.Comprimento=MovProduto.Comprimento and MP.Fornece=MovProduto.Fornece and IsNull(MP.CodigoBarras,'')<>''  ),'')");
			SQL1.Append(" From MovProduto with (nolock) ");
			SQL1.Append(" Inner Join Produtos as PRDT on PRDT.Codigo=MovProduto.Codigo ");
			SQL1.Append(" Inner Join Armazens as Arm on Arm.Codigo=MovProduto.Armazem   ");
			SQL1.Append(" Where MovProduto.AfectaSTK<>'NA' and MovProduto.Chave<>'' and PRDT.Referencia='1'");
			SQL1.Append(SQLfiltro.ToString());
			// The ORDER BY sorts the whole union. Placing TipoProduto last puts the '' rows before
			// the 'L' rows and the 'L' rows before the 'R' rows within the same product,
			// description, group, family and subfamily.
			SQL1.Append(" order by PRDT.Codigo,PRDT.Descricao,PRDT.Grupo,PRDT.Familia,PRDT.SubFamilia, TipoProduto");
		    // TabelaParam is filled before the stock-take reader opens, because SQLConn cannot run
		    // this query while that reader is open. Only its first row is used, for every line. If
		    // ParamGeral returns no row, Rows[0] throws inside the loop and the method returns an
		    // exp_ProdutosInventario message.
		    DataTable TabelaParam = new DataTable();
		    SqlCommand cmdParamGeral = new SqlCommand();
		    cmdParamGeral.Connection = SQLConn ;
		    cmdParamGeral.CommandText = "Select proddiversos,proddiversos2,ControlaQuant,controlaQuant_Diversos,controlaQuant_Servicos,controlaQuant_Portes from ParamGeral With (NoLock)" ;
		    SqlDataAdapter daParamGeral = new SqlDataAdapter(cmdParamGeral);
		    try
		    {
		    daParamGeral.Fill(TabelaParam);
		    }
		    catch (Exception EE)
		    {
		    daParamGeral.Dispose();
		    cmdParamGeral.Dispose();
		    SQLiteCmd.Dispose();
		    SQLiteConn.Close();
		    SQLiteConn.Dispose();
		    SQLCmd.Dispose();
		    SQLConn.Close();
		    SQLConn.Dispose();
		    return "exp_" + "ParamGeral" + " " + EE.Message;
		    }
			// A fresh SqlCommand, so that the @armazemN parameters go onto a command with no
			// leftover parameters. It becomes the shared SQLCmd for the stock-take query.
			SQLCmd = new SqlCommand();
			SQLCmd.Connection = SQLConn;
			SQLCmd.CommandText = SQL1.ToString();
			SQLCmd.CommandTimeout = cmdTimeout;
			// Repeats the filter loop's blank test with the same index x1, so exactly the
			// parameters named in the filter are created. For "A1;;B2" these are @armazem0 = "A1"
			// and @armazem2 = "B2".
			for (x1 = 0; x1 < arr.Length; x1++)
			{
				if (arr[x1].Trim().Length > 0)
				{
					SQLCmd.Parameters.Add("@armazem" + x1.ToString(), SqlDbType.VarChar).Value = arr[x1];
				}
			}
			// The SQLite command is recreated here. The earlier tables only clear its parameters.
			SQLiteCmd.Dispose();
			SQLiteCmd = new SQLiteCommand();
			SQLiteCmd.Connection = SQLiteConn;
			
			SQLiteCmd.Parameters.Clear();
			SQLiteCmd.Parameters.Add("@Grupo", DbType.String);
			SQLiteCmd.Parameters.Add("@Familia", DbType.String);
			SQLiteCmd.Parameters.Add("@SubFamilia", DbType.String);
			SQLiteCmd.Parameters.Add("@TipoProduto", DbType.String);
			SQLiteCmd.Parameters.Add("@Codigo", DbType.String);
			SQLiteCmd.Parameters.Add("@CodigoBarras", DbType.String);
			SQLiteCmd.Parameters.Add("@Descricao", DbType.String);
			SQLiteCmd.Parameters.Add("@IvaTabVenda", DbType.String);
			SQLiteCmd.Parameters.Add("@IvaTabCompra", DbType.String);
			SQLiteCmd.Parameters.Add("@Armazem", DbType.String);
			SQLiteCmd.Parameters.Add("@Localizacao", DbType.String);
			SQLiteCmd.Parameters.Add("@Lote", DbType.String);
			SQLiteCmd.Parameters.Add("@Estacao", DbType.String);
			SQLiteCmd.Parameters.Add("@Sexo", DbType.String);
			SQLiteCmd.Parameters.Add("@Referencia", DbType.String);
			SQLiteCmd.Parameters.Add("@Modelo", DbType.String);
			SQLiteCmd.Parameters.Add("@Cor", DbType.String);
			SQLiteCmd.Parameters.Add("@Tamanho", DbType.String);
			SQLiteCmd.Parameters.Add("@Comprimento", DbType.String);
			SQLiteCmd.Parameters.Add("@Fornecedor", DbType.String);
			SQLiteCmd.Parameters.Add("@Existencia", DbType.Decimal);
			SQLiteCmd.Parameters.Add("@Identifica", DbType.String);
			SQLiteCmd.Parameters.Add("@CtrlExist", DbType.Int32);
			SQLiteCmd.Parameters.Add("@OutUnidades", DbType.Int32);
			// Inventariado is written as a literal 0 on every line. The other columns come from
			// the query row and from the balance, GUID and control-flag values worked out in the
			// loop.
			SQL_Dest.Append("Insert Into ProdutosInventario (");
			SQL_Dest.Append("  OutUnidades, CtrlExist, IvaTabVenda, IvaTabCompra, Grupo, Familia, SubFamilia, TipoProduto, Codigo,Descricao, Armazem, Localizacao, Lote, Estacao, Sexo, Referencia, Modelo, Cor, Tamanho, Comprimento, Fornecedor,CodigoBarras,Existencia,Identifica,Inventariado ");
			SQL_Dest.Append(") Values (");
			SQL_Dest.Append("  @OutUnidades, @CtrlExist, @IvaTabVenda, @IvaTabCompra, @Grupo, @Familia, @SubFamilia, @TipoProduto, @Codigo, @Descricao, @Armazem, @Localizacao, @Lote, @Estacao, @Sexo, @Referencia, @Modelo, @Cor, @Tamanho, @Comprimento, @Fornecedor, @CodigoBarras, @Existencia,@Identifica,0 ");
			SQL_Dest.Append(")");
			SQLiteCmd.CommandText = SQL_Dest.ToString();
			try
			{
				SQLReader = SQLCmd.ExecuteReader();
				// This loop has no per-row catch. Any failure, including a failed INSERT or
				// balance call, falls to the outer catch and is reported as ProdutosInventario.
				while (SQLReader.Read())
				{
				
					// Existencia is computed for each row from its product, warehouse, location,
					// lot and variant columns, with two empty strings and true as the last
					// arguments. For first-branch rows, the lot and variant values are the ''
					// placeholders from the query.
					decimal Existencia = Eg.SaldoProduto_STR_PRC(SQLReader["Codigo"].ToString(), SQLReader["Armazem"].ToString(), SQLReader["Localizacao"].ToString(), SQLReader["Lote"].ToString(), SQLReader["Estacao"].ToString(),
						SQLReader["Sexo"].ToString(), SQLReader["Referencia"].ToString(), SQLReader["Modelo"].ToString(), SQLReader["Cor"].ToString(), SQLReader["Tamanho"].ToString(),
						SQLReader["Comprimento"].ToString(), SQLReader["Fornecedor"].ToString(), "", "", true);
						SQLiteCmd.Parameters["@Codigo"].Value = SQLReader["Codigo"].ToString();
						// CodigoBarras takes the MCodigoBarras subquery result, so lines without
						// any barcoded movement get ''.
						SQLiteCmd.Parameters["@CodigoBarras"].Value = SQLReader["MCodigoBarras"].ToString();
						SQLiteCmd.Parameters["@Descricao"].Value = SQLReader["Descricao"].ToString();
						SQLiteCmd.Parameters["@IvaTabVenda"].Value = SQLReader["IvaTabVenda"].ToString();
						SQLiteCmd.Parameters["@IvaTabCompra"].Value = SQLReader["IvaTabCompra"].ToString();
						SQLiteCmd.Parameters["@Grupo"].Value = SQLReader["Grupo"].ToString();
						SQLiteCmd.Parameters["@Familia"].Value = SQLReader["Familia"].ToString();
						SQLiteCmd.Parameters["@SubFamilia"].Value = SQLReader["SubFamilia"].ToString();
						SQLiteCmd.Parameters["@TipoProduto"].Value = SQLReader["TipoProduto"].ToString();
						SQLiteCmd.Parameters["@Lote"].Value = SQLReader["Lote"].ToString();
						SQLiteCmd.Parameters["@Estacao"].Value = SQLReader["Estacao"].ToString();
						SQLiteCmd.Parameters["@Sexo"].Value = SQLReader["Sexo"].ToString();
						SQLiteCmd.Parameters["@Referencia"].Value = SQLReader["Referencia"].ToString();
						SQLiteCmd.Parameters["@Modelo"].Value = SQLReader["Modelo"].ToString();
						SQLiteCmd.Parameters["@Cor"].Value = SQLReader["Cor"].ToString();
						SQLiteCmd.Parameters["@Tamanho"].Value = SQLReader["Tamanho"].ToString();
						SQLiteCmd.Parameters["@Comprimento"].Value = SQLReader["Comprimento"].ToString();
						SQLiteCmd.Parameters["@Fornecedor"].Value = SQLReader["Fornecedor"].ToString();
						SQLiteCmd.Parameters["@Armazem"].Value = SQLReader["Armazem"].ToString();
						SQLiteCmd.Parameters["@Localizacao"].Value = SQLReader["Localizacao"].ToString();
						SQLiteCmd.Parameters["@OutUnidades"].Value = MainMod.drint(SQLReader["OutUnidades"]);
						SQLiteCmd.Parameters["@Existencia"].Value = Existencia; 
						// Identifica gets a new GUID for each line, upper-cased and wrapped in
						// braces: 38 characters in the shape
						// {XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX}.
						SQLiteCmd.Parameters["@Identifica"].Value = "{"+	Guid.NewGuid().ToString().ToUpper()+"}";
						// The control flag combines this row's IgnoraCtrlExistencia, Codigo,
						// ctrlexistencia, servico, portes and Lote with six ParamGeral settings
						// from TabelaParam's first row. The bool is stored as 1 or 0.
						bool ctrlprod=Eg.CtrlExistenciaProduto_semsql(SQLReader["Codigo"].ToString(),SQLReader["IgnoraCtrlExistencia"],TabelaParam.Rows[0]["proddiversos"],TabelaParam.Rows[0]["proddiversos2"],TabelaParam.Rows[0]["ControlaQuant"],TabelaParam.Rows[0]["controlaQuant_Diversos"],TabelaParam.Rows[0]["controlaQuant_Servicos"],TabelaParam.Rows[0]["controlaQuant_Portes"],SQLReader["ctrlexistencia"],SQLReader["servico"],SQLReader["portes"],SQLReader["Lote"]);
						if (ctrlprod)
							{
							SQLiteCmd.Parameters["@CtrlExist"].Value = 1;
							}
						else
							{
							SQLiteCmd.Parameters["@CtrlExist"].Value = 0;
							}
						SQLiteCmd.ExecuteNonQuery();
					
				}
				// The reader must be closed here, because the follow-up lookups below run on
				// SQLConn.
				SQLReader.Close();
				SQLReader.Dispose();
				// A second pass over the SQLite rows just written. For each distinct Codigo and
				// Armazem with OutUnidades=1, the latest MovProduto OutUniCod (highest NumRegisto)
				// is looked up on SQL Server. When that value is not blank, it is written to every
				// ProdutosInventario row of that pair.
				SQLiteCommand cmd = new SQLiteCommand();
				cmd.Connection = SQLiteConn;
				cmd.CommandText = "Select Distinct Codigo,Armazem from ProdutosInventario where OutUnidades=1 ";
					SQLiteDataAdapter cmda = new SQLiteDataAdapter(cmd);
					DataTable outtb = new DataTable();
					// The adapter loads all pairs into outtb first, so the same SQLite command can
					// then be switched to the UPDATE text inside the loop.
					cmda.Fill(outtb);
					foreach (DataRow outtbrows in outtb.Rows)
					{
						string outunicod="";
	        			SqlCommand outunicod_cmd = new SqlCommand();
	        			outunicod_cmd.Connection = SQLConn ;
	        			outunicod_cmd.Parameters.Clear();
	        			outunicod_cmd.CommandText = "select top 1 OutUniCod from movproduto With (NoLock) where codigo=@codigo and armazem=@armazem order by NumRegisto desc" ;
	        			outunicod_cmd.Parameters.Add("@codigo", SqlDbType.VarChar, 15).Value = outtbrows["Codigo"];
	        			outunicod_cmd.Parameters.Add("@armazem", SqlDbType.VarChar, 3).Value = outtbrows["Armazem"];
                        SqlDataReader outunicod_datareader = outunicod_cmd.ExecuteReader();
                        // A pair with no MovProduto rows leaves outunicod empty.
                        if (outunicod_datareader.Read())
                        	{
                        	outunicod = outunicod_datareader["OutUniCod"].ToString();
                        	}
                        outunicod_datareader.Close();
                        // An empty or whitespace-only OutUniCod is treated like no row: no UPDATE
                        // runs, and the rows of that pair are left as inserted.
                        if (outunicod.Trim().Length>0)
                        	{
							cmd.Parameters.Clear();
							cmd.CommandText = "Update ProdutosInventario set OutUniCod=@outunicod where Codigo=@codigo and Armazem=@armazem";
							cmd.Parameters.Add("@codigo", DbType.String).Value = outtbrows["Codigo"];
							cmd.Parameters.Add("@armazem", DbType.String).Value = outtbrows["Armazem"];
							cmd.Parameters.Add("@outunicod", DbType.String).Value = outunicod;
							cmd.ExecuteNonQuery();
                        	
                        	}
					}
					cmda.Dispose();
					cmd.Dispose();
			}
			catch (Exception EE)
			{
				SQLiteCmd.Dispose();
				SQLiteConn.Close();
				SQLiteConn.Dispose();
				SQLCmd.Dispose();
				SQLConn.Close();
				SQLConn.Dispose();
				return "exp_" + "ProdutosInventario" + " " + EE.Message;
			}

			// The lookup lists for the stock-take screens go into one shared SQLite table.
			SQL1 = new StringBuilder();
			SQL_Dest = new StringBuilder();

			// One query gathers code and description pairs from nineteen lookup tables, tagging
			// each row with a Tabela label so they can share ProdutosInventarioTabelas. UNION ALL
			// keeps duplicate rows. Unlike the per-table copies further down, these selects have
			// no NumRegisto>0 filter.
			SQL1.Append(" select 'Armazens' as Tabela,Codigo,Descricao from Armazens with (nolock) ");
			SQL1.Append(" union all");
			SQL1.Append(" select 'Localizacao' as Tabela,codigo,descricao from Localizacao with (nolock) ");
			SQL1.Append(" union all");
			SQL1.Append(" select 'GrupoPro' as Tabela,codigo,descricao from tabgrupopro with (nolock) ");
			SQL1.Append(" union all");
			SQL1.Append(" select 'FamPro' as Tabela,codigo,descricao from tabfampro with (nolock) ");
			SQL1.Append(" union all");
			SQL1.Append(" select 'SubFamPro' as Tabela,codigo,descricao from tabSubFamPro with (nolock) ");
			SQL1.Append(" union all");
			SQL1.Append(" select 'Vendedores' as Tabela,codigo,descricao from TabVendedor with (nolock) ");
			SQL1.Append(" union all");
			SQL1.Append(" select 'GrupoFor' as Tabela,codigo,descricao from tabgrupofor with (nolock) ");
			SQL1.Append(" union all");
			SQL1.Append(" select 'FamFor' as Tabela,codigo,descricao from tabfamfor with (nolock) ");
			SQL1.Append(" union all");
			SQL1.Append(" select 'SubFamFor' as Tabela,codigo,descricao from tabSubFamFor with (nolock) ");
			SQL1.Append(" union all");
			SQL1.Append(" select 'TabEstacao' as Tabela,codigo,descricao from TabEstacao with (nolock) ");
			SQL1.Append(" union all");
			SQL1.Append(" select 'TabSexo' as Tabela,codigo,descricao from TabSexo with (nolock) ");
			SQL1.Append(" union all");
			SQL1.Append(" select 'Referencias' as Tabela,codigo,descricao from Referencias with (nolock) ");
			SQL1.Append(" union all");
			SQL1.Append(" select 'Modelos' as Tabela,codigo,descricao from Modelos with (nolock) ");
			SQL1.Append(" union all");
			SQL1.Append(" select 'Cores' as Tabela,codigo,descricao from Cores with (nolock) ");
			SQL1.Append(" union all");
			SQL1.Append(" select 'Tamanhos' as Tabela,codigo,descricao from Tamanhos with (nolock) ");
			SQL1.Append(" union all");
			SQL1.Append(" select 'Comprimentos' as Tabela,codigo,descricao from Comprimentos with (nolock) ");
			SQL1.Append(" union all");
			SQL1.Append(" select 'GrupoCli' as Tabela,codigo,descricao from tabgrupocli with (nolock) ");
			SQL1.Append(" union all");
			SQL1.Append(" select 'FamCli' as Tabela,codigo,descricao from tabfamcli with (nolock) ");
			SQL1.Append(" union all");
			SQL1.Append(" select 'SubFamCli' as Tabela,codigo,descricao from tabSubFamCli with (nolock) ");

			// Another fresh SqlCommand, which drops the @armazemN parameters of the stock-take
			// query. The remaining tables reuse it and change only CommandText.
			SQLCmd = new SqlCommand();
			SQLCmd.Connection = SQLConn;
			SQLCmd.CommandTimeout = cmdTimeout;
			SQLCmd.CommandText = SQL1.ToString();
			SQLiteCmd.Dispose();
			SQLiteCmd = new SQLiteCommand();
			SQLiteCmd.Connection = SQLiteConn;
			
			SQLiteCmd.Parameters.Clear();
			SQLiteCmd.Parameters.Add("@Tabela", DbType.String);
			SQLiteCmd.Parameters.Add("@Codigo", DbType.String);
			SQLiteCmd.Parameters.Add("@Descricao", DbType.String);
			SQL_Dest.Append("Insert Into ProdutosInventarioTabelas (");
			SQL_Dest.Append(" Tabela, Codigo, Descricao ");
			SQL_Dest.Append(") Values (");
			SQL_Dest.Append(" @Tabela, @Codigo, @Descricao ");
			SQL_Dest.Append(")");
			SQLiteCmd.CommandText = SQL_Dest.ToString();
			try
			{
			SQLReader = SQLCmd.ExecuteReader();
			// There is no per-row catch here either. An INSERT failure goes to the outer catch and
			// is reported as ProdutosInventarioTabelas.
			while (SQLReader.Read())
			    {
        		SQLiteCmd.Parameters["@Tabela"].Value = SQLReader["Tabela"].ToString();
				SQLiteCmd.Parameters["@Codigo"].Value = SQLReader["Codigo"].ToString();
				SQLiteCmd.Parameters["@Descricao"].Value = SQLReader["Descricao"].ToString();
				SQLiteCmd.ExecuteNonQuery();
			    }
				SQLReader.Close();
				SQLReader.Dispose();
				}
			catch (Exception EE)
			{
			SQLiteCmd.Dispose();
			SQLiteConn.Close();
			SQLiteConn.Dispose();
			SQLCmd.Dispose();
			SQLConn.Close();
			SQLConn.Dispose();
			return "exp_"+"ProdutosInventarioTabelas"+" "+ EE.Message;
			}
		    
		    //Include Armazens
			SQL1 = new StringBuilder();
			// Armazens rows with NumRegisto>0 also get their own SQLite table, besides the
			// 'Armazens' entries already in ProdutosInventarioTabelas.
			SQL_Dest = new StringBuilder();
			SQL1.Append("Select Codigo, Descricao ");
			SQL1.Append("From Armazens with (nolock) ");
			SQL1.Append("Where NumRegisto>0 ");
			SQLCmd.CommandText = SQL1.ToString();
			SQLCmd.CommandTimeout = cmdTimeout;
			SQLiteCmd.Parameters.Clear();
			SQLiteCmd.Parameters.Add("@Codigo", DbType.String);
			SQLiteCmd.Parameters.Add("@Descricao", DbType.String);
			SQL_Dest.Append("Insert Into Armazens (");
			SQL_Dest.Append("Codigo, Descricao ");
			SQL_Dest.Append(") Values (");
			SQL_Dest.Append("@Codigo, @Descricao ");
			SQL_Dest.Append(")");
			SQLiteCmd.CommandText = SQL_Dest.ToString();
			try
			{
				SQLReader = SQLCmd.ExecuteReader();
				while (SQLReader.Read())
				{
					try
					{
        				SQLiteCmd.Parameters["@Codigo"].Value = SQLReader["Codigo"].ToString();
						SQLiteCmd.Parameters["@Descricao"].Value = SQLReader["Descricao"].ToString();
						SQLiteCmd.ExecuteNonQuery();
					}
					catch (Exception EE)
					{
						SQLReader.Close();
						SQLiteCmd.Dispose();
						SQLiteConn.Close();
						SQLiteConn.Dispose();
						SQLCmd.Dispose();
						SQLConn.Close();
						SQLConn.Dispose();
						return "exp_" + "Armazens" + " " + EE.Message;
					}
				}
				SQLReader.Close();
			}
			catch (Exception EE)
			{
				SQLiteCmd.Dispose();
				SQLiteConn.Close();
				SQLiteConn.Dispose();
				SQLCmd.Dispose();
				SQLConn.Close();
				SQLConn.Dispose();
				return "exp_" + "Armazens" + " " + EE.Message;
			}
			
			
		    //Include Fornecedores
			SQL1 = new StringBuilder();
			// Supplier rows with NumRegisto>0 are copied with their group, family and subfamily as
			// strings.
			SQL_Dest = new StringBuilder();
			SQL1.Append("Select Codigo, Descricao, Grupo, Familia, SubFamilia ");
			SQL1.Append("From Fornece with (nolock) ");
			SQL1.Append("Where NumRegisto>0 ");
			SQLCmd.CommandText = SQL1.ToString();
			SQLCmd.CommandTimeout = cmdTimeout;
			SQLiteCmd.Parameters.Clear();
			SQLiteCmd.Parameters.Add("@Codigo", DbType.String);
			SQLiteCmd.Parameters.Add("@Descricao", DbType.String);
			SQLiteCmd.Parameters.Add("@Grupo", DbType.String);
			SQLiteCmd.Parameters.Add("@Familia", DbType.String);
			SQLiteCmd.Parameters.Add("@SubFamilia", DbType.String);
			SQL_Dest.Append("Insert Into Fornecedores (");
			// ParaCriar is written as a literal 0 for every supplier taken from the server.
			SQL_Dest.Append("Codigo, Descricao, Grupo, Familia, SubFamilia, ParaCriar ");
			SQL_Dest.Append(") Values (");
			SQL_Dest.Append("@Codigo, @Descricao, @Grupo, @Familia, @SubFamilia,  0 ");
			SQL_Dest.Append(")");
			SQLiteCmd.CommandText = SQL_Dest.ToString();
			try
			{
				SQLReader = SQLCmd.ExecuteReader();
				while (SQLReader.Read())
				{
					try
					{
						SQLiteCmd.Parameters["@Codigo"].Value = SQLReader["Codigo"].ToString();
						SQLiteCmd.Parameters["@Descricao"].Value = SQLReader["Descricao"].ToString();
						SQLiteCmd.Parameters["@Grupo"].Value = SQLReader["Grupo"].ToString();
						SQLiteCmd.Parameters["@Familia"].Value = SQLReader["Familia"].ToString();
						SQLiteCmd.Parameters["@SubFamilia"].Value = SQLReader["SubFamilia"].ToString();
						SQLiteCmd.ExecuteNonQuery();
					}
					catch (Exception EE)
					{
						SQLReader.Close();
						SQLiteCmd.Dispose();
						SQLiteConn.Close();
						SQLiteConn.Dispose();
						SQLCmd.Dispose();
						SQLConn.Close();
						SQLConn.Dispose();
						return "exp_" + "Fornecedores" + " " + EE.Message;
					}
				}
				SQLReader.Close();
			}
			catch (Exception EE)
			{
				SQLiteCmd.Dispose();
				SQLiteConn.Close();
				SQLiteConn.Dispose();
				SQLCmd.Dispose();
				SQLConn.Close();
				SQLConn.Dispose();
				return "exp_" + "Fornecedores" + " " + EE.Message;
			}
			
		    //Include Clientes
			SQL1 = new StringBuilder();
			// Customer rows with NumRegisto>0 are copied, and ParaCriar is again written as a
			// literal 0.
			SQL_Dest = new StringBuilder();
			// The INNER JOIN with TabSituacao drops customers whose Situacao has no TabSituacao
			// row. Movimenta is taken from that situation row.
			SQL1.Append("Select Clientes.Codigo, Clientes.Descricao, Clientes.Grupo, Clientes.Familia, Clientes.SubFamilia,Clientes.TipoCli,Clientes.Diversos, TabSituacao.Movimenta, Clientes.Contribuinte ");
			SQL1.Append("From Clientes with (nolock) ");
			SQL1.Append("Inner Join TabSituacao on TabSituacao.Codigo=Clientes.Situacao ");
			SQL1.Append("Where Clientes.NumRegisto>0 ");
			SQLCmd.CommandText = SQL1.ToString();
			SQLCmd.CommandTimeout = cmdTimeout;
			SQLiteCmd.Parameters.Clear();
			SQLiteCmd.Parameters.Add("@Codigo", DbType.String);
			SQLiteCmd.Parameters.Add("@Descricao", DbType.String);
			SQLiteCmd.Parameters.Add("@Grupo", DbType.String);
			SQLiteCmd.Parameters.Add("@Familia", DbType.String);
			SQLiteCmd.Parameters.Add("@SubFamilia", DbType.String);
			SQLiteCmd.Parameters.Add("@TipoCli", DbType.String);
			SQLiteCmd.Parameters.Add("@Diversos", DbType.Int32);
			SQLiteCmd.Parameters.Add("@Movimenta", DbType.Int32);
			SQLiteCmd.Parameters.Add("@Contribuinte", DbType.String);
			SQL_Dest.Append("Insert Into Clientes (");
			SQL_Dest.Append("Codigo, Descricao, Grupo, Familia, SubFamilia, ParaCriar, TipoCli, Diversos, Movimenta, Contribuinte ");
			SQL_Dest.Append(") Values (");
			SQL_Dest.Append("@Codigo, @Descricao, @Grupo, @Familia, @SubFamilia,  0, @TipoCli, @Diversos, @Movimenta, @Contribuinte ");
			SQL_Dest.Append(")");
			SQLiteCmd.CommandText = SQL_Dest.ToString();
			try
			{
				SQLReader = SQLCmd.ExecuteReader();
				while (SQLReader.Read())
				{
					try
					{
						// Customer values are passed raw, so NULL columns stay NULL in SQLite.
						// Most earlier tables convert with ToString() and store empty strings
						// instead.
						SQLiteCmd.Parameters["@Codigo"].Value = SQLReader["Codigo"];
						SQLiteCmd.Parameters["@Descricao"].Value = SQLReader["Descricao"];
						SQLiteCmd.Parameters["@Grupo"].Value = SQLReader["Grupo"];
						SQLiteCmd.Parameters["@Familia"].Value = SQLReader["Familia"];
						SQLiteCmd.Parameters["@SubFamilia"].Value = SQLReader["SubFamilia"];
						SQLiteCmd.Parameters["@TipoCli"].Value = SQLReader["TipoCli"];
						SQLiteCmd.Parameters["@Diversos"].Value = SQLReader["Diversos"];
						SQLiteCmd.Parameters["@Movimenta"].Value = SQLReader["Movimenta"];
						SQLiteCmd.Parameters["@Contribuinte"].Value = SQLReader["Contribuinte"];
						SQLiteCmd.ExecuteNonQuery();
					}
					catch (Exception EE)
					{
						SQLReader.Close();
						SQLiteCmd.Dispose();
						SQLiteConn.Close();
						SQLiteConn.Dispose();
						SQLCmd.Dispose();
						SQLConn.Close();
						SQLConn.Dispose();
						return "exp_" + "Clientes" + " " + EE.Message;
					}
				}
				SQLReader.Close();
			}
			catch (Exception EE)
			{
				SQLiteCmd.Dispose();
				SQLiteConn.Close();
				SQLiteConn.Dispose();
				SQLCmd.Dispose();
				SQLConn.Close();
				SQLConn.Dispose();
				return "exp_" + "Clientes" + " " + EE.Message;
			}
			
			
		    //Include Codigos de Barras
			SQL1 = new StringBuilder();
			// Every ProdutosCodigosBarras row with NumRegisto>0 is copied, with all three values
			// converted to strings.
			SQL_Dest = new StringBuilder();
			SQL1.Append("Select ProdutoBase, CodigoBarras, Observacao ");
			SQL1.Append("From ProdutosCodigosBarras with (nolock) ");
			SQL1.Append("Where NumRegisto>0 ");
			SQLCmd.CommandText = SQL1.ToString();
			SQLCmd.CommandTimeout = cmdTimeout;
			SQLiteCmd.Parameters.Clear();
			SQLiteCmd.Parameters.Add("@ProdutoBase", DbType.String);
			SQLiteCmd.Parameters.Add("@CodigoBarras", DbType.String);
			SQLiteCmd.Parameters.Add("@Observacao", DbType.String);
			SQL_Dest.Append("Insert Into ProdutosCodigosBarras (");
			SQL_Dest.Append("ProdutoBase, CodigoBarras,Observacao ");
			SQL_Dest.Append(") Values (");
			SQL_Dest.Append("@ProdutoBase, @CodigoBarras, @Observacao ");
			SQL_Dest.Append(")");
			SQLiteCmd.CommandText = SQL_Dest.ToString();
			try
			{
				SQLReader = SQLCmd.ExecuteReader();
				while (SQLReader.Read())
				{
					try
					{
						SQLiteCmd.Parameters["@ProdutoBase"].Value = SQLReader["ProdutoBase"].ToString();
						SQLiteCmd.Parameters["@CodigoBarras"].Value = SQLReader["CodigoBarras"].ToString();
						SQLiteCmd.Parameters["@Observacao"].Value = SQLReader["Observacao"].ToString();
						SQLiteCmd.ExecuteNonQuery();
					}
					catch (Exception EE)
					{
						SQLReader.Close();
						SQLiteCmd.Dispose();
						SQLiteConn.Close();
						SQLiteConn.Dispose();
						SQLCmd.Dispose();
						SQLConn.Close();
						SQLConn.Dispose();
						return "exp_" + "ProdutosCodigosBarras" + " " + EE.Message;
					}
				}
				SQLReader.Close();
			}
			catch (Exception EE)
			{
				SQLiteCmd.Dispose();
				SQLiteConn.Close();
				SQLiteConn.Dispose();
				SQLCmd.Dispose();
				SQLConn.Close();
				SQLConn.Dispose();
				return "exp_" + "ProdutosCodigosBarras" + " " + EE.Message;
			}

			//TIPO DE MOVIMENTO
			SQL1 = new StringBuilder();
			// Movement types are copied only in part.
			SQL_Dest = new StringBuilder();
			SQL1.Append("Select TabTipoMov.Codigo,TabTipoMov.Descricao,TabTipoMov.Modulo,TabTipoMov.AfectaCli,TabTipoMov.AfectaFor,TabTipoMov.AfectaStk, TabTipoMov.ControloHash, TabTipoMov.GuiaTransp ");
			SQL1.Append(" From TabTipoMov with (nolock) ");
			SQL1.Append(" Inner Join TabSituacao on TabSituacao.Codigo=TabTipoMov.Situacao ");
			// Only types of module FC or FF, with CopiaDocumentoOriginal=0 and a situation whose
			// Movimenta is 1, are copied. The join also drops types with no TabSituacao row.
			SQL1.Append(" Where (TabTipoMov.Modulo='FC' or TabTipoMov.Modulo='FF') and TabTipoMov.CopiaDocumentoOriginal=0 and TabSituacao.Movimenta=1 ");
			SQLCmd.CommandText = SQL1.ToString();
			SQLCmd.CommandTimeout = cmdTimeout;
			SQLiteCmd.Parameters.Clear();
			SQLiteCmd.Parameters.Add("@Codigo", DbType.String);
			SQLiteCmd.Parameters.Add("@Descricao", DbType.String);
			SQLiteCmd.Parameters.Add("@Modulo", DbType.String);
			SQLiteCmd.Parameters.Add("@AfectaCli", DbType.String);
			SQLiteCmd.Parameters.Add("@AfectaFor", DbType.String);
			SQLiteCmd.Parameters.Add("@AfectaStk", DbType.String);
			SQLiteCmd.Parameters.Add("@ControloHash", DbType.Int32);
			SQLiteCmd.Parameters.Add("@GuiaTransp", DbType.Int32);
			SQL_Dest.Append("Insert Into TabTipoMov (");
			SQL_Dest.Append("Codigo, Descricao,Modulo, AfectaCli, AfectaFor, AfectaStk,ControloHash,GuiaTransp ");
			SQL_Dest.Append(") Values (");
			SQL_Dest.Append("@Codigo, @Descricao,@Modulo, @AfectaCli, @AfectaFor, @AfectaStk, @ControloHash, @GuiaTransp ");
			SQL_Dest.Append(")");
			SQLiteCmd.CommandText = SQL_Dest.ToString();
			try
			{
				SQLReader = SQLCmd.ExecuteReader();
				while (SQLReader.Read())
				{
					try
					{
						SQLiteCmd.Parameters["@Codigo"].Value = SQLReader["Codigo"].ToString();
						SQLiteCmd.Parameters["@Descricao"].Value = SQLReader["Descricao"].ToString();
						SQLiteCmd.Parameters["@Modulo"].Value = SQLReader["Modulo"].ToString();
						SQLiteCmd.Parameters["@AfectaCli"].Value = SQLReader["AfectaCli"].ToString();
						SQLiteCmd.Parameters["@AfectaFor"].Value = SQLReader["AfectaFor"].ToString();
						SQLiteCmd.Parameters["@AfectaStk"].Value = SQLReader["AfectaStk"].ToString();
						// ControloHash and GuiaTransp go raw into Int32 parameters. The text
						// columns are converted with ToString().
						SQLiteCmd.Parameters["@ControloHash"].Value = SQLReader["ControloHash"];
						SQLiteCmd.Parameters["@GuiaTransp"].Value = SQLReader["GuiaTransp"];
						SQLiteCmd.ExecuteNonQuery();
					}
					catch (Exception EE)
					{
						SQLReader.Close();
						SQLiteCmd.Dispose();
						SQLiteConn.Close();
						SQLiteConn.Dispose();
						SQLCmd.Dispose();
						SQLConn.Close();
						SQLConn.Dispose();
						return "exp_" + "TabTipoMov" + " " + EE.Message;
					}
				}
				SQLReader.Close();
			}
			catch (Exception EE)
			{
				SQLiteCmd.Dispose();
				SQLiteConn.Close();
				SQLiteConn.Dispose();
				SQLCmd.Dispose();
				SQLConn.Close();
				SQLConn.Dispose();
				return "exp_" + "TabTipoMov" + " " + EE.Message;
			}
			
		    //Include Localizacoes
			SQL1 = new StringBuilder();
			// The source table Localizacao is written to the SQLite table Localizacoes, and
			// failure messages use the SQLite name.
			SQL_Dest = new StringBuilder();
			SQL1.Append("Select Codigo, Descricao ");
			SQL1.Append("From Localizacao with (nolock) ");
			SQL1.Append("Where NumRegisto>0 ");
			SQLCmd.CommandText = SQL1.ToString();
			SQLCmd.CommandTimeout = cmdTimeout;
			SQLiteCmd.Parameters.Clear();
			SQLiteCmd.Parameters.Add("@Codigo", DbType.String);
			SQLiteCmd.Parameters.Add("@Descricao", DbType.String);
			SQL_Dest.Append("Insert Into Localizacoes (");
			SQL_Dest.Append("Codigo, Descricao ");
			SQL_Dest.Append(") Values (");
			SQL_Dest.Append("@Codigo, @Descricao ");
			SQL_Dest.Append(")");
			SQLiteCmd.CommandText = SQL_Dest.ToString();
			try
			{
				SQLReader = SQLCmd.ExecuteReader();
				while (SQLReader.Read())
				{
					try
					{
						SQLiteCmd.Parameters["@Codigo"].Value = SQLReader["Codigo"].ToString();
						SQLiteCmd.Parameters["@Descricao"].Value = SQLReader["Descricao"].ToString();
						SQLiteCmd.ExecuteNonQuery();
					}
					catch (Exception EE)
					{
						SQLReader.Close();
						SQLiteCmd.Dispose();
						SQLiteConn.Close();
						SQLiteConn.Dispose();
						SQLCmd.Dispose();
						SQLConn.Close();
						SQLConn.Dispose();
						return "exp_" + "Localizacoes" + " " + EE.Message;
					}
				}
				SQLReader.Close();
			}
			catch (Exception EE)
			{
				SQLiteCmd.Dispose();
				SQLiteConn.Close();
				SQLiteConn.Dispose();
				SQLCmd.Dispose();
				SQLConn.Close();
				SQLConn.Dispose();
				return "exp_" + "Localizacoes" + " " + EE.Message;
			}
			
			
		    //Include Lotes
			SQL1 = new StringBuilder();
			// Lots with NumRegisto>0 are copied with their two dates, note and product.
			SQL_Dest = new StringBuilder();
			SQL1.Append("Select Codigo,Descricao,DataValidade,DataFabrico,Observa,Produto ");
			SQL1.Append("From TabLotes with (nolock) ");
			SQL1.Append("Where NumRegisto>0  ");
			SQLCmd.CommandText = SQL1.ToString();
			SQLCmd.CommandTimeout = cmdTimeout;
			SQLiteCmd.Parameters.Clear();
			SQLiteCmd.Parameters.Add("@Codigo", DbType.String);
			SQLiteCmd.Parameters.Add("@Descricao", DbType.String);
			SQLiteCmd.Parameters.Add("@DataValidade", DbType.String);
			SQLiteCmd.Parameters.Add("@DataFabrico", DbType.String);
			SQLiteCmd.Parameters.Add("@Observa", DbType.String);
			SQLiteCmd.Parameters.Add("@Produto", DbType.String);
			SQL_Dest.Append("Insert Into TabLotes (");
			SQL_Dest.Append("Codigo, Descricao,DataValidade, DataFabrico, Observa, Produto ");
			SQL_Dest.Append(") Values (");
			SQL_Dest.Append("@Codigo, @Descricao, @DataValidade, @DataFabrico, @Observa, @Produto ");
			SQL_Dest.Append(")");
			SQLiteCmd.CommandText = SQL_Dest.ToString();
			try
			{
				SQLReader = SQLCmd.ExecuteReader();
				while (SQLReader.Read())
				{
					try
					{
						SQLiteCmd.Parameters["@Codigo"].Value = SQLReader["Codigo"].ToString();
						SQLiteCmd.Parameters["@Descricao"].Value = SQLReader["Descricao"].ToString();
						// Both dates are stored as text from ToString(). If these columns hold
						// dates, the text follows the process's current culture. A NULL date
						// becomes an empty string.
						SQLiteCmd.Parameters["@DataValidade"].Value = SQLReader["DataValidade"].ToString();
						SQLiteCmd.Parameters["@DataFabrico"].Value = SQLReader["DataFabrico"].ToString();
						SQLiteCmd.Parameters["@Observa"].Value = SQLReader["Observa"].ToString();
						SQLiteCmd.Parameters["@Produto"].Value = SQLReader["Produto"].ToString();
						SQLiteCmd.ExecuteNonQuery();
					}
					catch (Exception EE)
					{
						SQLReader.Close();
						SQLiteCmd.Dispose();
						SQLiteConn.Close();
						SQLiteConn.Dispose();
						SQLCmd.Dispose();
						SQLConn.Close();
						SQLConn.Dispose();
						return "exp_" + "TabLotes" + " " + EE.Message;
					}
				}
				
				SQLReader.Close();
			}
			catch (Exception EE)
			{
				SQLiteCmd.Dispose();
				SQLiteConn.Close();
				SQLiteConn.Dispose();
				SQLCmd.Dispose();
				SQLConn.Close();
				SQLConn.Dispose();
				return "exp_" + "TabLotes" + " " + EE.Message;
			}


			//TipoObra
			SQL1 = new StringBuilder();
			// Works types are copied from TabTipoObra.
			SQL_Dest = new StringBuilder();
			// Select * returns every column, but only the six named ones are copied. If any named
			// column is missing, the reader indexer throws and the method ends with an
			// exp_TabTipoObra message.
			SQL1.Append("Select * ");
			SQL1.Append("From TabTipoObra with (nolock) ");
			SQL1.Append("Where NumRegisto>0  ");
			SQLCmd.CommandText = SQL1.ToString();
			SQLCmd.CommandTimeout = cmdTimeout;
			SQLiteCmd.Parameters.Clear();
			SQLiteCmd.Parameters.Add("@Codigo", DbType.String);
			SQLiteCmd.Parameters.Add("@Descricao", DbType.String);
			SQLiteCmd.Parameters.Add("@Precario", DbType.String);
			SQLiteCmd.Parameters.Add("@TipoSaida", DbType.String);
			SQLiteCmd.Parameters.Add("@TipoDev", DbType.String);
			SQLiteCmd.Parameters.Add("@TipoPrevisto", DbType.String);
			SQL_Dest.Append("Insert Into TabTipoObra (");
			SQL_Dest.Append("Codigo, Descricao,Precario, TipoSaida, TipoDev, TipoPrevisto ");
			SQL_Dest.Append(") Values (");
			SQL_Dest.Append("@Codigo, @Descricao,@Precario, @TipoSaida, @TipoDev, @TipoPrevisto ");
			SQL_Dest.Append(")");
			SQLiteCmd.CommandText = SQL_Dest.ToString();
			try
			{
				SQLReader = SQLCmd.ExecuteReader();
				while (SQLReader.Read())
				{
					try
					{
						SQLiteCmd.Parameters["@Codigo"].Value = SQLReader["Codigo"];
						SQLiteCmd.Parameters["@Descricao"].Value = SQLReader["Descricao"];
						SQLiteCmd.Parameters["@Precario"].Value = SQLReader["Precario"];
						SQLiteCmd.Parameters["@TipoSaida"].Value = SQLReader["TipoSaida"];
						SQLiteCmd.Parameters["@TipoDev"].Value = SQLReader["TipoDev"];
						// TipoPrevisto alone is converted with ToString(), so its NULL becomes '',
						// while NULLs in the other five columns stay NULL.
						SQLiteCmd.Parameters["@TipoPrevisto"].Value = SQLReader["TipoPrevisto"].ToString();
						SQLiteCmd.ExecuteNonQuery();
					}
					catch (Exception EE)
					{
						SQLReader.Close();
						SQLiteCmd.Dispose();
						SQLiteConn.Close();
						SQLiteConn.Dispose();
						SQLCmd.Dispose();
						SQLConn.Close();
						SQLConn.Dispose();
						return "exp_" + "TabTipoObra" + " " + EE.Message;
					}
				}
				
				SQLReader.Close();
			}
			catch (Exception EE)
			{
				SQLiteCmd.Dispose();
				SQLiteConn.Close();
				SQLiteConn.Dispose();
				SQLCmd.Dispose();
				SQLConn.Close();
				SQLConn.Dispose();
				return "exp_" + "TabTipoObra" + " " + EE.Message;
			}

			//TabMaquinas
			SQL1 = new StringBuilder();
			// Machines are copied from TabMaquinas with NumRegisto>0.
			SQL_Dest = new StringBuilder();
			SQL1.Append("Select * ");
			SQL1.Append("From TabMaquinas with (nolock) ");
			SQL1.Append("Where NumRegisto>0  ");
			SQLCmd.CommandText = SQL1.ToString();
			SQLCmd.CommandTimeout = cmdTimeout;
			SQLiteCmd.Parameters.Clear();
			SQLiteCmd.Parameters.Add("@Codigo", DbType.String);
			SQLiteCmd.Parameters.Add("@Descricao", DbType.String);
			SQLiteCmd.Parameters.Add("@Ano", DbType.String);
			SQLiteCmd.Parameters.Add("@Motor", DbType.String);
			SQLiteCmd.Parameters.Add("@Carrocaria", DbType.String);
			SQLiteCmd.Parameters.Add("@Peso", DbType.String);
			SQLiteCmd.Parameters.Add("@Pneumaticos", DbType.String);
			SQLiteCmd.Parameters.Add("@Cilindrada", DbType.String);
			SQLiteCmd.Parameters.Add("@Marca", DbType.String);
			SQLiteCmd.Parameters.Add("@Modelo", DbType.String);
			SQLiteCmd.Parameters.Add("@Cor", DbType.String);
			SQLiteCmd.Parameters.Add("@Situacao", DbType.String);
			SQLiteCmd.Parameters.Add("@SituacaoObserva", DbType.String);
			SQLiteCmd.Parameters.Add("@TipoMaquina", DbType.String);
			SQL_Dest.Append("Insert Into TabMaquinas (");
			SQL_Dest.Append("Codigo, Descricao,Ano, Motor, Carrocaria, Peso, Pneumaticos, Cilindrada, Marca, Modelo, Cor, Situacao, SituacaoObserva, TipoMaquina ");
			SQL_Dest.Append(") Values (");
			SQL_Dest.Append("@Codigo, @Descricao,@Ano, @Motor, @Carrocaria, @Peso, @Pneumaticos, @Cilindrada, @Marca, @Modelo, @Cor, @Situacao, @SituacaoObserva, @TipoMaquina ");
			SQL_Dest.Append(")");
			SQLiteCmd.CommandText = SQL_Dest.ToString();
			try
			{
				SQLReader = SQLCmd.ExecuteReader();
				while (SQLReader.Read())
				{
					try
					{
						// All fourteen columns are passed raw into String-typed parameters, so
						// NULLs stay NULL.
						SQLiteCmd.Parameters["@Codigo"].Value = SQLReader["Codigo"] ;
						SQLiteCmd.Parameters["@Descricao"].Value = SQLReader["Descricao"] ;
						SQLiteCmd.Parameters["@Ano"].Value = SQLReader["Ano"];
						SQLiteCmd.Parameters["@Motor"].Value = SQLReader["Motor"];
						SQLiteCmd.Parameters["@Carrocaria"].Value = SQLReader["Carrocaria"];
						SQLiteCmd.Parameters["@Peso"].Value = SQLReader["Peso"] ;
						SQLiteCmd.Parameters["@Pneumaticos"].Value = SQLReader["Pneumaticos"];
						SQLiteCmd.Parameters["@Cilindrada"].Value = SQLReader["Cilindrada"] ;
						SQLiteCmd.Parameters["@Marca"].Value = SQLReader["Marca"];
						SQLiteCmd.Parameters["@Modelo"].Value = SQLReader["Modelo"];
						SQLiteCmd.Parameters["@Cor"].Value = SQLReader["Cor"] ;
						SQLiteCmd.Parameters["@Situacao"].Value = SQLReader["Situacao"];
						SQLiteCmd.Parameters["@SituacaoObserva"].Value = SQLReader["SituacaoObserva"];
						SQLiteCmd.Parameters["@TipoMaquina"].Value = SQLReader["TipoMaquina"];
						SQLiteCmd.ExecuteNonQuery();
					}
					catch (Exception EE)
					{
						SQLReader.Close();
						SQLiteCmd.Dispose();
						SQLiteConn.Close();
						SQLiteConn.Dispose();
						SQLCmd.Dispose();
						SQLConn.Close();
						SQLConn.Dispose();
						return "exp_" + "TabMaquinas" + " " + EE.Message;
					}
				}
				
				SQLReader.Close();
			}
			catch (Exception EE)
			{
				SQLiteCmd.Dispose();
				SQLiteConn.Close();
				SQLiteConn.Dispose();
				SQLCmd.Dispose();
				SQLConn.Close();
				SQLConn.Dispose();
				return "exp_" + "TabMaquinas" + " " + EE.Message;
			}

		    //TabFasesObra
			SQL1 = new StringBuilder();
			// TabFasesObra and TabAutos, below, share the same two-column copy. Codigo and
			// Descricao are passed raw, and only rows with NumRegisto>0 are taken.
			SQL_Dest = new StringBuilder();
			SQL1.Append("Select * ");
			SQL1.Append("From TabFasesObra with (nolock) ");
			SQL1.Append("Where NumRegisto>0  ");
			SQLCmd.CommandText = SQL1.ToString();
			SQLCmd.CommandTimeout = cmdTimeout;
			SQLiteCmd.Parameters.Clear();
			SQLiteCmd.Parameters.Add("@Codigo", DbType.String);
			SQLiteCmd.Parameters.Add("@Descricao", DbType.String);
			SQL_Dest.Append("Insert Into TabFasesObra (");
			SQL_Dest.Append("Codigo, Descricao ");
			SQL_Dest.Append(") Values (");
			SQL_Dest.Append("@Codigo, @Descricao ");
			SQL_Dest.Append(")");
			SQLiteCmd.CommandText = SQL_Dest.ToString();
			try
			{
				SQLReader = SQLCmd.ExecuteReader();
				while (SQLReader.Read())
				{
					try
					{
						SQLiteCmd.Parameters["@Codigo"].Value = SQLReader["Codigo"] ;
						SQLiteCmd.Parameters["@Descricao"].Value = SQLReader["Descricao"] ;
						SQLiteCmd.ExecuteNonQuery();
					}
					catch (Exception EE)
					{
						SQLReader.Close();
						SQLiteCmd.Dispose();
						SQLiteConn.Close();
						SQLiteConn.Dispose();
						SQLCmd.Dispose();
						SQLConn.Close();
						SQLConn.Dispose();
						return "exp_" + "TabFasesObra" + " " + EE.Message;
					}
				}
				
				SQLReader.Close();
			}
			catch (Exception EE)
			{
				SQLiteCmd.Dispose();
				SQLiteConn.Close();
				SQLiteConn.Dispose();
				SQLCmd.Dispose();
				SQLConn.Close();
				SQLConn.Dispose();
				return "exp_" + "TabFasesObra" + " " + EE.Message;
			}
			
		    //TabAutos
			SQL1 = new StringBuilder();
			// Same two-column copy as TabFasesObra above, with its own failure label.
			SQL_Dest = new StringBuilder();
			SQL1.Append("Select * ");
			SQL1.Append("From TabAutos with (nolock) ");
			SQL1.Append("Where NumRegisto>0  ");
			SQLCmd.CommandText = SQL1.ToString();
			SQLCmd.CommandTimeout = cmdTimeout;
			SQLiteCmd.Parameters.Clear();
			SQLiteCmd.Parameters.Add("@Codigo", DbType.String);
			SQLiteCmd.Parameters.Add("@Descricao", DbType.String);
			SQL_Dest.Append("Insert Into TabAutos (");
			SQL_Dest.Append("Codigo, Descricao ");
			SQL_Dest.Append(") Values (");
			SQL_Dest.Append("@Codigo, @Descricao ");
			SQL_Dest.Append(")");
			SQLiteCmd.CommandText = SQL_Dest.ToString();
			try
			{
				SQLReader = SQLCmd.ExecuteReader();
				while (SQLReader.Read())
				{
					try
					{
						SQLiteCmd.Parameters["@Codigo"].Value = SQLReader["Codigo"] ;
						SQLiteCmd.Parameters["@Descricao"].Value = SQLReader["Descricao"] ;
						SQLiteCmd.ExecuteNonQuery();
					}
					catch (Exception EE)
					{
						SQLReader.Close();
						SQLiteCmd.Dispose();
						SQLiteConn.Close();
						SQLiteConn.Dispose();
						SQLCmd.Dispose();
						SQLConn.Close();
						SQLConn.Dispose();
						return "exp_" + "TabAutos" + " " + EE.Message;
					}
				}
				
				SQLReader.Close();
			}
			catch (Exception EE)
			{
				SQLiteCmd.Dispose();
				SQLiteConn.Close();
				SQLiteConn.Dispose();
				SQLCmd.Dispose();
				SQLConn.Close();
				SQLConn.Dispose();
				return "exp_" + "TabAutos" + " " + EE.Message;
			}
			
			
		    //TabSeccoesObra
			SQL1 = new StringBuilder();
			// Works sections are copied with their Facturavel value.
			SQL_Dest = new StringBuilder();
			SQL1.Append("Select * ");
			SQL1.Append("From TabSeccoesObra with (nolock) ");
			SQL1.Append("Where NumRegisto>0  ");
			SQLCmd.CommandText = SQL1.ToString();
			SQLCmd.CommandTimeout = cmdTimeout;
			SQLiteCmd.Parameters.Clear();
			SQLiteCmd.Parameters.Add("@Codigo", DbType.String);
			SQLiteCmd.Parameters.Add("@Descricao", DbType.String);
			// Facturavel is declared as a String parameter and receives the raw reader value.
			SQLiteCmd.Parameters.Add("@Facturavel", DbType.String);
			SQL_Dest.Append("Insert Into TabSeccoesObra (");
			SQL_Dest.Append("Codigo, Descricao,Facturavel ");
			SQL_Dest.Append(") Values (");
			SQL_Dest.Append("@Codigo, @Descricao, @Facturavel ");
			SQL_Dest.Append(")");
			SQLiteCmd.CommandText = SQL_Dest.ToString();
			try
			{
				SQLReader = SQLCmd.ExecuteReader();
				while (SQLReader.Read())
				{
					try
					{
						SQLiteCmd.Parameters["@Codigo"].Value = SQLReader["Codigo"] ;
						SQLiteCmd.Parameters["@Descricao"].Value = SQLReader["Descricao"];
						SQLiteCmd.Parameters["@Facturavel"].Value = SQLReader["Facturavel"];
						SQLiteCmd.ExecuteNonQuery();
					}
					catch (Exception EE)
					{
						SQLReader.Close();
						SQLiteCmd.Dispose();
						SQLiteConn.Close();
						SQLiteConn.Dispose();
						SQLCmd.Dispose();
						SQLConn.Close();
						SQLConn.Dispose();
						return "exp_" + "TabSeccoesObra" + " " + EE.Message;
					}
				}
				
				SQLReader.Close();
			}
			catch (Exception EE)
			{
				SQLiteCmd.Dispose();
				SQLiteConn.Close();
				SQLiteConn.Dispose();
				SQLCmd.Dispose();
				SQLConn.Close();
				SQLConn.Dispose();
				return "exp_" + "TabSeccoesObra" + " " + EE.Message;
			}
			
			SQL1 = new StringBuilder();
			SQL_Dest = new StringBuilder();
			// The LEFT JOIN adds FormulaLote and ControlaDataValidade_Fabrico of the product in
			// Composicao.Produto. When there is no matching product, both arrive as NULL.
			// Composicao.* supplies the other sixteen copied columns by name.
			SQL1.Append("Select Produtos.FormulaLote, Produtos.ControlaDataValidade_Fabrico, Composicao.* ");
			SQL1.Append(" From Composicao with (nolock) ");
			SQL1.Append(" left outer join Produtos on Produtos.Codigo=Composicao.Produto");
			// NumRegisto is qualified with Composicao because Produtos also has a NumRegisto
			// column, and an unqualified name would be ambiguous to SQL Server.
			SQL1.Append(" Where Composicao.NumRegisto>0  ");
			SQLCmd.CommandText = SQL1.ToString();
			SQLCmd.CommandTimeout = cmdTimeout;
			SQLiteCmd.Parameters.Clear();
			SQLiteCmd.Parameters.Add("@Produto", DbType.String);
			SQLiteCmd.Parameters.Add("@ProdutoComp", DbType.String);
			SQLiteCmd.Parameters.Add("@Armazem", DbType.String);
			SQLiteCmd.Parameters.Add("@Quantidade", DbType.Double);
			SQLiteCmd.Parameters.Add("@Preco", DbType.String);
			SQLiteCmd.Parameters.Add("@PrecoValor", DbType.Double);
			SQLiteCmd.Parameters.Add("@ValorFinal", DbType.Double);
			SQLiteCmd.Parameters.Add("@Controla", DbType.String);
			SQLiteCmd.Parameters.Add("@Observa", DbType.String);
			SQLiteCmd.Parameters.Add("@PrecoVigora", DbType.Int32);
			SQLiteCmd.Parameters.Add("@InibirMensagemAviso", DbType.Int32);
			SQLiteCmd.Parameters.Add("@PrecoVigora_Comp", DbType.Int32);
			SQLiteCmd.Parameters.Add("@ArmazensConsiderar", DbType.String);
			SQLiteCmd.Parameters.Add("@DataInicial", DbType.String);
			SQLiteCmd.Parameters.Add("@DataFinal", DbType.String);
			SQLiteCmd.Parameters.Add("@QtyCtrl", DbType.Double);
			SQLiteCmd.Parameters.Add("@FormulaLote", DbType.Int32);
			SQLiteCmd.Parameters.Add("@ControlaDataValidade_Fabrico", DbType.Int32);
			SQL_Dest.Append("Insert Into Composicao (");
			SQL_Dest.Append("Produto, ProdutoComp, FormulaLote, ControlaDataValidade_Fabrico, Armazem, Quantidade, Preco, PrecoValor, ValorFinal, Controla, Observa, PrecoVigora, InibirMensagemAviso, PrecoVigora_Comp, ArmazensConsiderar, DataInicial, DataFinal, QtyCtrl");
			SQL_Dest.Append(") Values (");
			SQL_Dest.Append("@Produto, @ProdutoComp, @FormulaLote, @ControlaDataValidade_Fabrico, @Armazem, @Quantidade, @Preco, @PrecoValor, @ValorFinal, @Controla, @Observa, @PrecoVigora, @InibirMensagemAviso, @PrecoVigora_Comp, @ArmazensConsiderar, @DataInicial, @DataFinal, @QtyCtrl ");
			SQL_Dest.Append(")");
			SQLiteCmd.CommandText = SQL_Dest.ToString();
			try
			{
				SQLReader = SQLCmd.ExecuteReader();
				while (SQLReader.Read())
				{
					try
					{
						SQLiteCmd.Parameters["@Produto"].Value = SQLReader["Produto"];
						SQLiteCmd.Parameters["@ProdutoComp"].Value = SQLReader["ProdutoComp"];
						SQLiteCmd.Parameters["@Armazem"].Value = SQLReader["Armazem"] ;
						SQLiteCmd.Parameters["@Quantidade"].Value = SQLReader["Quantidade"] ;
						SQLiteCmd.Parameters["@Preco"].Value = SQLReader["Preco"] ;
						SQLiteCmd.Parameters["@PrecoValor"].Value = SQLReader["PrecoValor"] ;
						SQLiteCmd.Parameters["@ValorFinal"].Value = SQLReader["ValorFinal"];
						SQLiteCmd.Parameters["@Controla"].Value = SQLReader["Controla"];
						SQLiteCmd.Parameters["@Observa"].Value = SQLReader["Observa"];
						SQLiteCmd.Parameters["@PrecoVigora"].Value = SQLReader["PrecoVigora"] ;
						SQLiteCmd.Parameters["@InibirMensagemAviso"].Value = SQLReader["InibirMensagemAviso"] ;
						SQLiteCmd.Parameters["@PrecoVigora_Comp"].Value = SQLReader["PrecoVigora_Comp"];
						SQLiteCmd.Parameters["@ArmazensConsiderar"].Value = SQLReader["ArmazensConsiderar"];
						SQLiteCmd.Parameters["@DataInicial"].Value = SQLReader["DataInicial"];
						SQLiteCmd.Parameters["@DataFinal"].Value = SQLReader["DataFinal"];
						SQLiteCmd.Parameters["@QtyCtrl"].Value = SQLReader["QtyCtrl"];
						SQLiteCmd.Parameters["@FormulaLote"].Value = SQLReader["FormulaLote"];
						SQLiteCmd.Parameters["@ControlaDataValidade_Fabrico"].Value = SQLReader["ControlaDataValidade_Fabrico"];
						SQLiteCmd.ExecuteNonQuery();
					}
					catch (Exception EE)
					{
						SQLReader.Close();
						SQLiteCmd.Dispose();
						SQLiteConn.Close();
						SQLiteConn.Dispose();
						SQLCmd.Dispose();
						SQLConn.Close();
						SQLConn.Dispose();
						return "exp_" + "Composicao" + " " + EE.Message;
					}
				}
				
				SQLReader.Close();
			}
			catch (Exception EE)
			{
				SQLiteCmd.Dispose();
				SQLiteConn.Close();
				SQLiteConn.Dispose();
				SQLCmd.Dispose();
				SQLConn.Close();
				SQLConn.Dispose();
				return "exp_" + "Composicao" + " " + EE.Message;
			}

			// Alternative units are copied from OutUnidades with NumRegisto>0.
			SQL1 = new StringBuilder();
			SQL_Dest = new StringBuilder();
			SQL1.Append("Select Codigo, Descricao ");
			SQL1.Append("From OutUnidades with (nolock) ");
			SQL1.Append("Where NumRegisto>0 ");
			// Clears any parameters on the shared command. This query takes none.
			SQLCmd.Parameters.Clear();
			SQLCmd.CommandText = SQL1.ToString();
			SQLCmd.CommandTimeout = cmdTimeout;
			SQLiteCmd.Parameters.Clear();
			SQLiteCmd.Parameters.Add("@Codigo", DbType.String);
			SQLiteCmd.Parameters.Add("@Descricao", DbType.String);
			SQL_Dest.Append("Insert Into OutUnidades (");
			SQL_Dest.Append("Codigo, Descricao ");
			SQL_Dest.Append(") Values (");
			SQL_Dest.Append("@Codigo, @Descricao ");
			SQL_Dest.Append(")");
			SQLiteCmd.CommandText = SQL_Dest.ToString();
			try
			{
				SQLReader = SQLCmd.ExecuteReader();
				while (SQLReader.Read())
				{
					try
					{
						SQLiteCmd.Parameters["@Codigo"].Value = SQLReader["Codigo"].ToString();
						SQLiteCmd.Parameters["@Descricao"].Value = SQLReader["Descricao"].ToString();
						SQLiteCmd.ExecuteNonQuery();
					}
					catch (Exception EE)
					{
						SQLReader.Close();
						SQLiteCmd.Dispose();
						SQLiteConn.Close();
						SQLiteConn.Dispose();
						SQLCmd.Dispose();
						SQLConn.Close();
						SQLConn.Dispose();
						return "exp_" + "OutUnidades" + " " + EE.Message;
					}
				}
				SQLReader.Close();
			}
			catch (Exception EE)
			{
				SQLiteCmd.Dispose();
				SQLiteConn.Close();
				SQLiteConn.Dispose();
				SQLCmd.Dispose();
				SQLConn.Close();
				SQLConn.Dispose();
				return "exp_" + "OutUnidades" + " " + EE.Message;
			}

		    //Include ProdutosImpostos
			SQL1 = new StringBuilder();
			// Product tax rows with NumRegisto>0 are copied.
			SQL_Dest = new StringBuilder();
			SQL1.Append("Select * ");
			SQL1.Append("From ProdutosImpostos with (nolock) ");
			SQL1.Append("Where NumRegisto>0 ");
			SQLCmd.Parameters.Clear();
			SQLCmd.CommandText = SQL1.ToString();
			SQLCmd.CommandTimeout = cmdTimeout;
			SQLiteCmd.Parameters.Clear();
			SQLiteCmd.Parameters.Add("@Produto", DbType.String);
			SQLiteCmd.Parameters.Add("@Codigo", DbType.String);
			SQLiteCmd.Parameters.Add("@ValorUnitario", DbType.Double);
			SQLiteCmd.Parameters.Add("@Factor1", DbType.Double);
			SQLiteCmd.Parameters.Add("@Factor2", DbType.Double);
			SQLiteCmd.Parameters.Add("@Factor3", DbType.Double);
			SQLiteCmd.Parameters.Add("@Incid_Iliquido", DbType.Int32);
			SQLiteCmd.Parameters.Add("@Incid_Desconto", DbType.Int32);
			SQLiteCmd.Parameters.Add("@ValorResulSujeitoIVA", DbType.Int32);
			SQLiteCmd.Parameters.Add("@Utilizador", DbType.String);
			// DataSys goes into a DateTime parameter. The seven ConvertePV factors and the three
			// Factor columns go into Double parameters, and all twenty values pass raw.
			SQLiteCmd.Parameters.Add("@DataSys", DbType.DateTime);
			SQLiteCmd.Parameters.Add("@CalculaPrecoZero", DbType.Int32);
			SQLiteCmd.Parameters.Add("@ConvertePV1", DbType.Double);
			SQLiteCmd.Parameters.Add("@ConvertePV2", DbType.Double);
			SQLiteCmd.Parameters.Add("@ConvertePV3", DbType.Double);
			SQLiteCmd.Parameters.Add("@ConvertePV4", DbType.Double);
			SQLiteCmd.Parameters.Add("@ConvertePV5", DbType.Double);
			SQLiteCmd.Parameters.Add("@ConvertePV6", DbType.Double);
			SQLiteCmd.Parameters.Add("@ConvertePV7", DbType.Double);
			SQLiteCmd.Parameters.Add("@MotivoIseIva", DbType.String);
			SQL_Dest.Append("Insert Into ProdutosImpostos (");
			SQL_Dest.Append("Produto, Codigo, ValorUnitario, Factor1, Factor2, Factor3, Incid_Iliquido, Incid_Desconto, ValorResulSujeitoIVA, Utilizador, DataSys, CalculaPrecoZero, ConvertePV1, ConvertePV2, ConvertePV3, ConvertePV4, ConvertePV5, ConvertePV6, ConvertePV7, MotivoIseIva ");
			SQL_Dest.Append(") Values (");
			SQL_Dest.Append(" @Produto, @Codigo, @ValorUnitario, @Factor1, @Factor2, @Factor3, @Incid_Iliquido, @Incid_Desconto, @ValorResulSujeitoIVA, @Utilizador, @DataSys, @CalculaPrecoZero, @ConvertePV1, @ConvertePV2, @ConvertePV3, @ConvertePV4, @ConvertePV5, @ConvertePV6, @ConvertePV7, @MotivoIseIva ");
			SQL_Dest.Append(")");
			SQLiteCmd.CommandText = SQL_Dest.ToString();
			try
			{
				SQLReader = SQLCmd.ExecuteReader();
				while (SQLReader.Read())
				{
					try
					{
						SQLiteCmd.Parameters["@Produto"].Value = SQLReader["Produto"];
						SQLiteCmd.Parameters["@Codigo"].Value = SQLReader["Codigo"];
						SQLiteCmd.Parameters["@ValorUnitario"].Value = SQLReader["ValorUnitario"];
						SQLiteCmd.Parameters["@Factor1"].Value = SQLReader["Factor1"];
						SQLiteCmd.Parameters["@Factor2"].Value = SQLReader["Factor2"];
						SQLiteCmd.Parameters["@Factor3"].Value = SQLReader["Factor3"];
						SQLiteCmd.Parameters["@Incid_Iliquido"].Value = SQLReader["Incid_Iliquido"];
						SQLiteCmd.Parameters["@Incid_Desconto"].Value = SQLReader["Incid_Desconto"];
						SQLiteCmd.Parameters["@ValorResulSujeitoIVA"].Value = SQLReader["ValorResulSujeitoIVA"];
						SQLiteCmd.Parameters["@Utilizador"].Value = SQLReader["Utilizador"];
						SQLiteCmd.Parameters["@DataSys"].Value = SQLReader["DataSys"] ;
						SQLiteCmd.Parameters["@CalculaPrecoZero"].Value = SQLReader["CalculaPrecoZero"];
						SQLiteCmd.Parameters["@ConvertePV1"].Value = SQLReader["ConvertePV1"];
						SQLiteCmd.Parameters["@ConvertePV2"].Value = SQLReader["ConvertePV2"];
						SQLiteCmd.Parameters["@ConvertePV3"].Value = SQLReader["ConvertePV3"];
						SQLiteCmd.Parameters["@ConvertePV4"].Value = SQLReader["ConvertePV4"];
						SQLiteCmd.Parameters["@ConvertePV5"].Value = SQLReader["ConvertePV5"];
						SQLiteCmd.Parameters["@ConvertePV6"].Value = SQLReader["ConvertePV6"];
						SQLiteCmd.Parameters["@ConvertePV7"].Value = SQLReader["ConvertePV7"];
						SQLiteCmd.Parameters["@MotivoIseIva"].Value = SQLReader["MotivoIseIva"];
						SQLiteCmd.ExecuteNonQuery();
					}
					catch (Exception EE)
					{
						SQLReader.Close();
						SQLiteCmd.Dispose();
						SQLiteConn.Close();
						SQLiteConn.Dispose();
						SQLCmd.Dispose();
						SQLConn.Close();
						SQLConn.Dispose();
						return "exp_" + "ProdutosImpostos" + " " + EE.Message;
					}
				}
				
				SQLReader.Close();
			}
			catch (Exception EE)
			{
				SQLiteCmd.Dispose();
				SQLiteConn.Close();
				SQLiteConn.Dispose();
				SQLCmd.Dispose();
				SQLConn.Close();
				SQLConn.Dispose();
				return "exp_" + "ProdutosImpostos" + " " + EE.Message;
			}


			// The success path closes and releases every object still held, including RptSQLConn,
			// before the rename.
			SQLiteCmd.Dispose();
			SQLiteConn.Close();
			SQLiteConn.Dispose();
			SQLCmd.Dispose();
			SQLConn.Close();
			SQLConn.Dispose();
			RptSQLConn.Dispose();
			// Renames db_filename by dropping its last three characters, e.g. "pda.dbtmp" becomes
			// "pda.db". File.Move throws if the target name already exists, and Substring throws
			// for a name shorter than three characters. Such exceptions are not caught here, so
			// they reach the caller instead of an exp_ string.
			System.IO.File.Move(db_filename,db_filename.Substring(0,db_filename.Length-3));
			
			// An empty string signals that every step completed.
			return "";
		}
		
		
	}
}
