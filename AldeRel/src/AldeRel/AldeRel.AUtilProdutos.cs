/*
 * Builds temporary SQLite databases and returns each one to the caller as Base64 text. One
 * database holds the data of a single product: its record, warehouse stock, lots, references and
 * taxes. The other holds a product list filtered by code and description. Both public methods
 * first check the licence and open SQL Server, then loop on CriaDBAUtilTransf until it yields a
 * new file rather than exp_exists. Rows are copied by reading SQL Server and inserting into SQLite
 * through one reused, parameterized command per table. The Copia helpers take both open
 * connections and return a blank string or exp_ text, and the finished file is read whole, encoded
 * and deleted.
 */
using System;
using System.Text;
using System.Web.Services;
using System.Data;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;

namespace AldeRel
{
   public partial class AldeRel : EN_IAndroidImport
   {
      /// <summary>
      /// Returns Base64 of a new SQLite file filled with the data of the single product Produto, or
      /// exp_ text on failure. sl, ul and pl go only to the licence lookup; the other four
      /// arguments build the SQL Server connection string.
      /// </summary>
      public string GetAUtilDadosProduto(string sqlServer, string dbName, string uid, string pwd, string Produto
                                        , string sl, string ul, string pl)
      {
         string ret = "";
         try
         {
            CWEuroLic CWE = new CWEuroLic();
            // The licence is read with the fixed arguments shown, and the application entry is
            // looked up by its code. A missing entry ends the call with exp_Unsupported
            // application!.
            LicencasMan.Licenca_File licf = CWE.LicInfo(154826, sl, ul, pl);
            LicencasMan.Aplicacao app = null;
            app = licf.Lic.GetAplicacao("GES123");
            if (app != null)
            {
               // The dates are compared as strings against today formatted as yyyy-MM-dd, which
               // orders them correctly only when DataFimContrato uses the same form. An end date
               // earlier than today returns exp_Expired agreement with that date.
               if (app.DataFimContrato.CompareTo(System.DateTime.Now.ToString("yyyy-MM-dd")) < 0)
               {
                  // Contrato expirado
                  ret = string.Format("exp_Expired agreement on {0}", app.DataFimContrato);
                  return ret;
               }
            }
            else
            {
               ret = "exp_Unsupported application!";
               return ret;
            }
         }
         catch (Exception ex)
         {
            // Any exception from the licence lookup is returned as exp_ plus its message,
            // including the NullReferenceException that a null licence or Lic object would raise.
            ret = string.Format("exp_{0}", ex.Message);
            return ret;
         }

         // The server connection is opened once and shared by every copy step below; a failure to
         // open it is returned as exp_ text before any file is created.
         string connString = MainMod.ConnStrManual(sqlServer, dbName, uid, pwd);
         SqlConnection connSQL = new SqlConnection(connString);
         try
         {
            connSQL.Open();
         }
         catch (Exception ex)
         {
            ret = string.Format("exp_{0}", ex.Message);
            return ret;
         }

         // The loop runs again only when CriaDBAUtilTransf reports exp_exists; every other outcome
         // leaves through break or return.
         while (true)
         {
            string strDBFile = "";
            // strDBFile receives the path of the new file, which is read and deleted at the end.
            string ConnString = CriaDBAUtilTransf(dbName, uid, ref strDBFile);

            if (ConnString.StartsWith("exp_"))
            {
               // exp_exists, matched without regard to case, leads to another call. Other exp_
               // results close the server connection and are returned as they are.
               if (ConnString.ToLower() == "exp_exists")
               {
                  continue;
               }
               connSQL.Close();
               connSQL.Dispose();
               ret = ConnString;
            }
            else
            {
               SqlCommand cmdSQL = new SqlCommand();
               cmdSQL.Connection = connSQL;
               SQLiteConnection connSQLite = new SQLiteConnection(ConnString);
               try
               {
                  connSQLite.Open();
               }
               catch (Exception ex)
               {
                  ret = string.Format("exp_{0}", ex.Message);
                  break;
               }

               SQLiteCommand cmdSQLite = new SQLiteCommand();
               cmdSQLite.Connection = connSQLite;
               try
               {
                  // Turning journaling off and setting synchronous to 0 skip the rollback journal
                  // and the disk syncs, which speeds up the many single-row inserts into a file
                  // that is deleted once encoded.
                  cmdSQLite.CommandText = "PRAGMA journal_mode = OFF";
                  cmdSQLite.ExecuteNonQuery();

                  cmdSQLite.CommandText = "PRAGMA synchronous = 0";
                  cmdSQLite.ExecuteNonQuery();
               }
               catch (Exception ex)
               {
                  cmdSQLite.Dispose();
                  connSQLite.Close();
                  connSQLite.Dispose();

                  cmdSQL.Dispose();

                  connSQL.Close();
                  connSQL.Dispose();
                  ret = string.Format("exp_{0}", ex.Message);
                  break;
               }
               //======================================================
               //              Copia para SQLite
               //======================================================

               ret = CopiaProdutoAUtil(connSQL, connSQLite, Produto);
               // Each copy step returns a blank string on success. The first non-blank result goes
               // straight back to the caller, and the later steps are skipped. The order is
               // product, warehouses, lots, references, then taxes.
               if (ret.Trim() != "")
               {
                  return ret;
               }

               // When CopiaArmazensAUtil or CopiaLotesAUtil fails, it closes and disposes both
               // connections itself before returning its exp_ text.
               ret = CopiaArmazensAUtil(connSQL, connSQLite, Produto);
               if (ret.Trim() != "")
               {
                  return ret;
               }

               ret = CopiaLotesAUtil(connSQL, connSQLite, Produto);
               if (ret.Trim() != "")
               {
                  return ret;
               }

               ret = CopiaReferenciasAUtil(connSQL, connSQLite, Produto);
               if (ret.Trim() != "")
               {
                  return ret;
               }

               /*
               Impostos do produto
               */
               StringBuilder sbSQLSel = new StringBuilder();
               // Taxes are copied inline: every ProdutosImpostos row of the product with
               // NumRegisto above 0, read with nolock.
               StringBuilder sbSQLIns = new StringBuilder();

               sbSQLSel.Append("Select * ");
               sbSQLSel.Append("From ProdutosImpostos with (nolock) ");
               sbSQLSel.Append("Where NumRegisto>0 and Produto=@produto ");

               cmdSQL.Parameters.Clear();
               // VarChar 15 matches the size the helper queries use for Produto; a longer value is
               // cut to 15 characters.
               cmdSQL.Parameters.Add("@produto", System.Data.SqlDbType.VarChar, 15).Value = Produto;
               cmdSQL.CommandText = sbSQLSel.ToString();
               // cmdTimeout bounds only this tax query. The commands in CopiaArmazensAUtil and
               // CopiaLotesAUtil set no timeout of their own.
               cmdSQL.CommandTimeout = cmdTimeout;

               // The parameters are declared once with types only. Each row fills in their values
               // and runs the same insert again.
               cmdSQLite.Parameters.Clear();
               cmdSQLite.Parameters.Add("@Produto", DbType.String);
               cmdSQLite.Parameters.Add("@Codigo", DbType.String);
               cmdSQLite.Parameters.Add("@ValorUnitario", DbType.Double);
               cmdSQLite.Parameters.Add("@Factor1", DbType.Double);
               cmdSQLite.Parameters.Add("@Factor2", DbType.Double);
               cmdSQLite.Parameters.Add("@Factor3", DbType.Double);
               cmdSQLite.Parameters.Add("@Incid_Iliquido", DbType.Int32);
               cmdSQLite.Parameters.Add("@Incid_Desconto", DbType.Int32);
               cmdSQLite.Parameters.Add("@ValorResulSujeitoIVA", DbType.Int32);
               cmdSQLite.Parameters.Add("@Utilizador", DbType.String);
               cmdSQLite.Parameters.Add("@DataSys", DbType.DateTime);

               cmdSQLite.Parameters.Add("@CalculaPrecoZero", DbType.Int32);
               cmdSQLite.Parameters.Add("@ConvertePV1", DbType.Double);
               cmdSQLite.Parameters.Add("@ConvertePV2", DbType.Double);
               cmdSQLite.Parameters.Add("@ConvertePV3", DbType.Double);
               cmdSQLite.Parameters.Add("@ConvertePV4", DbType.Double);
               cmdSQLite.Parameters.Add("@ConvertePV5", DbType.Double);
               cmdSQLite.Parameters.Add("@ConvertePV6", DbType.Double);
               cmdSQLite.Parameters.Add("@ConvertePV7", DbType.Double);
               cmdSQLite.Parameters.Add("@MotivoIseIva", DbType.String);

               sbSQLIns.Append("Insert Into ProdutosImpostos (");
               sbSQLIns.Append("Produto, Codigo, ValorUnitario, Factor1, Factor2, Factor3, Incid_Iliquido, Incid_Desconto, ValorResulSujeitoIVA, Utilizador, DataSys, CalculaPrecoZero, ConvertePV1, ConvertePV2, ConvertePV3, ConvertePV4, ConvertePV5, ConvertePV6, ConvertePV7, MotivoIseIva ");
               sbSQLIns.Append(") Values (");
               sbSQLIns.Append(" @Produto, @Codigo, @ValorUnitario, @Factor1, @Factor2, @Factor3, @Incid_Iliquido, @Incid_Desconto, @ValorResulSujeitoIVA, @Utilizador, @DataSys, @CalculaPrecoZero, @ConvertePV1, @ConvertePV2, @ConvertePV3, @ConvertePV4, @ConvertePV5, @ConvertePV6, @ConvertePV7, @MotivoIseIva ");
               sbSQLIns.Append(")");
               cmdSQLite.CommandText = sbSQLIns.ToString();

               try
               {
                  SqlDataReader drSQL = cmdSQL.ExecuteReader();
                  while (drSQL.Read())
                  {
                     try
                     {
                        // Values pass from the reader unchanged, so the SQLite columns receive
                        // whatever the server returned, NULLs included.
                        cmdSQLite.Parameters["@Produto"].Value = drSQL["Produto"];
                        cmdSQLite.Parameters["@Codigo"].Value = drSQL["Codigo"];
                        cmdSQLite.Parameters["@ValorUnitario"].Value = drSQL["ValorUnitario"];
                        cmdSQLite.Parameters["@Factor1"].Value = drSQL["Factor1"];
                        cmdSQLite.Parameters["@Factor2"].Value = drSQL["Factor2"];
                        cmdSQLite.Parameters["@Factor3"].Value = drSQL["Factor3"];
                        cmdSQLite.Parameters["@Incid_Iliquido"].Value = drSQL["Incid_Iliquido"];
                        cmdSQLite.Parameters["@Incid_Desconto"].Value = drSQL["Incid_Desconto"];
                        cmdSQLite.Parameters["@ValorResulSujeitoIVA"].Value = drSQL["ValorResulSujeitoIVA"];
                        cmdSQLite.Parameters["@Utilizador"].Value = drSQL["Utilizador"];
                        cmdSQLite.Parameters["@DataSys"].Value = drSQL["DataSys"];

                        cmdSQLite.Parameters["@CalculaPrecoZero"].Value = drSQL["CalculaPrecoZero"];
                        cmdSQLite.Parameters["@ConvertePV1"].Value = drSQL["ConvertePV1"];
                        cmdSQLite.Parameters["@ConvertePV2"].Value = drSQL["ConvertePV2"];
                        cmdSQLite.Parameters["@ConvertePV3"].Value = drSQL["ConvertePV3"];
                        cmdSQLite.Parameters["@ConvertePV4"].Value = drSQL["ConvertePV4"];
                        cmdSQLite.Parameters["@ConvertePV5"].Value = drSQL["ConvertePV5"];
                        cmdSQLite.Parameters["@ConvertePV6"].Value = drSQL["ConvertePV6"];
                        cmdSQLite.Parameters["@ConvertePV7"].Value = drSQL["ConvertePV7"];
                        cmdSQLite.Parameters["@MotivoIseIva"].Value = drSQL["MotivoIseIva"];

                        cmdSQLite.ExecuteNonQuery();

                     }
                     catch (Exception ex)
                     {
                        // A failure on any row closes the reader and both connections and returns
                        // exp_ProdutosImpostos with the message; no file data is returned.
                        drSQL.Close();
                        cmdSQLite.Dispose();
                        connSQLite.Close();
                        connSQLite.Dispose();

                        cmdSQL.Dispose();

                        connSQL.Close();
                        connSQL.Dispose();

                        ret = string.Format("exp_{0} {1}", "ProdutosImpostos", ex.Message);
                        return ret;
                     }
                  }
                  drSQL.Close();
               }
               catch (Exception ex)
               {
                  // A failure from ExecuteReader closes everything and leaves the loop through
                  // break, returning the same exp_ProdutosImpostos text.
                  cmdSQLite.Dispose();
                  connSQLite.Close();
                  connSQLite.Dispose();

                  cmdSQL.Dispose();

                  connSQL.Close();
                  connSQL.Dispose();

                  ret = string.Format("exp_{0} {1}", "ProdutosImpostos", ex.Message);
                  break;
               }
               //======================================================
               //              Fim de Copia para SQLite
               //======================================================
               connSQL.Close();
               connSQL.Dispose();

               // The SQLite connection is closed and disposed before the file is opened for
               // reading and deleted below.
               connSQLite.Close();
               connSQLite.Dispose();

               string strB64 = "";
               FileStream DbFile;
               // The whole file is read into a buffer of its own length with one Read call and
               // then converted to Base64.
               DbFile = File.Open(strDBFile, FileMode.Open);
               byte[] fileData = new byte[DbFile.Length];
               DbFile.Read(fileData, 0, (int)(DbFile.Length));
               strB64 = System.Convert.ToBase64String(fileData);
               DbFile.Close();

               try
               {
                  // Deletion errors are ignored, and the encoded data is returned either way.
                  File.Delete(strDBFile);
               }
               catch (Exception ex) { }

               ret = strB64;
            }

            // Reaching this point ends the loop after a single pass; only the continue above
            // repeats it.
            break;
         } // While true

         return ret;
      }

      public string GetAUtilListaProdutos(string sqlServer, string dbName, string uid, string pwd, string Codigo, string Descricao
                                          , string sl, string ul, string pl)
      {
         string ret = "";
         try
         {
            CWEuroLic CWE = new CWEuroLic();
            LicencasMan.Licenca_File licf = CWE.LicInfo(154826, sl, ul, pl);
            LicencasMan.Aplicacao app = null;
            app = licf.Lic.GetAplicacao("GES123");
            if (app != null)
            {
               if (app.DataFimContrato.CompareTo(System.DateTime.Now.ToString("yyyy-MM-dd")) < 0)
               {
                  // Contrato expirado
                  ret = string.Format("exp_Expired agreement on {0}", app.DataFimContrato);
                  return ret;
               }
            }
            else
            {
               ret = "exp_Unsupported application!";
               return ret;
            }
         }
         catch (Exception ex)
         {
            ret = string.Format("exp_{0}", ex.Message);
            return ret;
         }

         string connString = MainMod.ConnStrManual(sqlServer, dbName, uid, pwd);
         SqlConnection connSQL = new SqlConnection(connString);

         try
         {
            connSQL.Open();
         }
         catch (Exception ex)
         {
            ret = string.Format("exp_{0}", ex.Message);
            return ret;
         }

         while (true)
         {
            string strDBFile = "";
            string ConnString;
            ConnString = CriaDBAUtilTransf(dbName, uid, ref strDBFile);
            if (ConnString.StartsWith("exp_"))
            {
               if (ConnString.ToLower() == "exp_exists")
               {
                  continue;
               }
               connSQL.Close();
               connSQL.Dispose();
               ret = ConnString;
            }
            else
            {
               string Codigo6 = "";
               string Codigo5 = "";
               string Codigo4 = "";
               string Codigo3 = "";
               string Codigo2 = "";
               string Codigo1 = "";
               string Codigo0 = "";
               string Familia = "";
               string SubFamilia = "";
               bool PaddingStk = false;

               SqlCommand cmdSQL = new SqlCommand();
               cmdSQL.Connection = connSQL;

               SQLiteConnection connSQLite = new SQLiteConnection(ConnString);
               try
               {
                  connSQLite.Open();
               }
               catch (Exception ex)
               {
                  ret = string.Format("exp_{0}", ex.Message);
                  break;
               }

               SQLiteCommand cmdSQLite = new SQLiteCommand();
               cmdSQLite.Connection = connSQLite;
               try
               {
                  cmdSQLite.CommandText = "PRAGMA journal_mode = OFF";
                  cmdSQLite.ExecuteNonQuery();

                  cmdSQLite.CommandText = "PRAGMA synchronous = 0";
                  cmdSQLite.ExecuteNonQuery();
               }
               catch (Exception ex)
               {
                  cmdSQLite.Dispose();
                  connSQLite.Close();
                  connSQLite.Dispose();

                  cmdSQL.Dispose();

                  connSQL.Close();
                  connSQL.Dispose();
                  ret = string.Format("exp_{0}", ex.Message);
                  break;
               }

               /*
               Conversão do código de barras/Artigo para preparar a pesquisa
               */
               if (Codigo.Trim().Length > 0)
               {
                  // A non-blank Codigo is first passed through
                  // CWAlreRo.ConverteCodigoProduto654321 with the server login, and the value it
                  // returns replaces Codigo in the filter below.
                  Codigo = CWAlreRo.ConverteCodigoProduto654321(sqlServer, dbName, uid, pwd
                                       , Codigo, ref Familia, ref SubFamilia, ref Codigo6, ref Codigo5, ref Codigo4, ref Codigo3
                                       , ref Codigo2, ref Codigo1, ref Codigo0, ref PaddingStk);
               }
               //======================================================
               //              Copia para SQLite
               //======================================================
               StringBuilder sbSQLSel = new StringBuilder();
               StringBuilder sbSQLIns = new StringBuilder();

               // The left join on TabIva adds Incluido and Taxa for the product's IvaTabVenda and
               // keeps products that have no match there.
               sbSQLSel.Append(" Select Produtos.Codigo,Produtos.Descricao, Produtos.PrecoVenda1, Produtos.PrecoVenda2, Produtos.PrecoVenda3, Produtos.PrecoVenda4, ");
               sbSQLSel.Append(" Produtos.PrecoVenda5, Produtos.PrecoVenda6, Produtos.PrecoVenda7, Produtos.Lote, Produtos.Referencia, TabIva.Incluido, TabIva.Taxa ");
               // where 1=1 lets each optional filter below be appended with and, whether or not
               // the other one is present.
               sbSQLSel.Append(" From Produtos with (nolock)  Left outer join TabIva on TabIva.Codigo=Produtos.IvaTabVenda  where 1=1 ");

               // cmdSQL is replaced by a fresh command here, so the filter parameters start from
               // an empty list.
               cmdSQL = new SqlCommand();
               cmdSQL.Connection = connSQL;
               if (Codigo.Trim().Length > 0)
               {
                  // The filters match anywhere in the column: a Codigo of AB becomes %AB%. A size
                  // of 17 leaves room for the two % signs around a 15-character code; longer
                  // values are cut.
                  cmdSQL.Parameters.Add("@Codigo", System.Data.SqlDbType.VarChar, 17).Value = "%" + Codigo + "%";
                  sbSQLSel.Append(" and Produtos.Codigo like @Codigo ");
               }
               if (Descricao.Trim().Length > 0)
               {
                  // Descricao is matched the same way. With both filters blank, every product is
                  // copied.
                  cmdSQL.Parameters.Add("@Descricao", System.Data.SqlDbType.VarChar, 52).Value = "%" + Descricao + "%";
                  sbSQLSel.Append(" and Produtos.Descricao like @Descricao ");
               }
               cmdSQL.CommandText = sbSQLSel.ToString();

               cmdSQLite = new SQLiteCommand();
               cmdSQLite.Connection = connSQLite;
               // The parameters are typed once and refilled for each row read.
               cmdSQLite.Parameters.Clear();
               cmdSQLite.Parameters.Add("@Codigo", DbType.String);
               cmdSQLite.Parameters.Add("@Descricao", DbType.String);
               cmdSQLite.Parameters.Add("@PrecoVenda1", DbType.Decimal);
               cmdSQLite.Parameters.Add("@PrecoVenda2", DbType.Decimal);
               cmdSQLite.Parameters.Add("@PrecoVenda3", DbType.Decimal);
               cmdSQLite.Parameters.Add("@PrecoVenda4", DbType.Decimal);
               cmdSQLite.Parameters.Add("@PrecoVenda5", DbType.Decimal);
               cmdSQLite.Parameters.Add("@PrecoVenda6", DbType.Decimal);
               cmdSQLite.Parameters.Add("@PrecoVenda7", DbType.Decimal);
               cmdSQLite.Parameters.Add("@Lote", DbType.Int32);
               cmdSQLite.Parameters.Add("@Referencia", DbType.String);
               cmdSQLite.Parameters.Add("@IvaIncluido", DbType.Int32);
               cmdSQLite.Parameters.Add("@TaxaIva", DbType.Decimal);

               sbSQLIns.Append("Insert Into Produtos (");
               sbSQLIns.Append(" Codigo, Descricao, PrecoVenda1, PrecoVenda2, PrecoVenda3, PrecoVenda4, PrecoVenda5, PrecoVenda6, PrecoVenda7, Lote, Referencia ");
               sbSQLIns.Append(") Values (");
               sbSQLIns.Append(" @Codigo, @Descricao, @PrecoVenda1, @PrecoVenda2, @PrecoVenda3, @PrecoVenda4, @PrecoVenda5, @PrecoVenda6, @PrecoVenda7, @Lote, @Referencia");
               sbSQLIns.Append(")");
               cmdSQLite.CommandText = sbSQLIns.ToString();

               try
               {
                  SqlDataReader drSQL = cmdSQL.ExecuteReader();
                  while (drSQL.Read())
                  {
                     // Values are converted on the way in: text through ToString, which turns a
                     // NULL into an empty string, prices through MainMod.drdecimal and Lote
                     // through MainMod.drint.
                     cmdSQLite.Parameters["@Codigo"].Value = drSQL["Codigo"].ToString();
                     cmdSQLite.Parameters["@Descricao"].Value = drSQL["Descricao"].ToString();
                     cmdSQLite.Parameters["@PrecoVenda1"].Value = MainMod.drdecimal(drSQL["PrecoVenda1"]);
                     cmdSQLite.Parameters["@PrecoVenda2"].Value = MainMod.drdecimal(drSQL["PrecoVenda2"]);
                     cmdSQLite.Parameters["@PrecoVenda3"].Value = MainMod.drdecimal(drSQL["PrecoVenda3"]);
                     cmdSQLite.Parameters["@PrecoVenda4"].Value = MainMod.drdecimal(drSQL["PrecoVenda4"]);
                     cmdSQLite.Parameters["@PrecoVenda5"].Value = MainMod.drdecimal(drSQL["PrecoVenda5"]);
                     cmdSQLite.Parameters["@PrecoVenda6"].Value = MainMod.drdecimal(drSQL["PrecoVenda6"]);
                     cmdSQLite.Parameters["@PrecoVenda7"].Value = MainMod.drdecimal(drSQL["PrecoVenda7"]);
                     cmdSQLite.Parameters["@Lote"].Value = MainMod.drint(drSQL["Lote"]);
                     cmdSQLite.Parameters["@Referencia"].Value = drSQL["Referencia"].ToString();
                     cmdSQLite.ExecuteNonQuery();
                  }
                  drSQL.Close();
                  drSQL.Dispose();
               }
               catch (Exception ex)
               {
                  // Any failure in reading or inserting closes both connections and returns
                  // exp_Produtos with the message.
                  cmdSQLite.Dispose();
                  connSQLite.Close();
                  connSQLite.Dispose();

                  cmdSQL.Dispose();

                  connSQL.Close();
                  connSQL.Dispose();


                  ret = string.Format("exp_{0} {1}", "Produtos", ex.Message);
                  break;
               }
               //======================================================
               //              Fim de Copia para SQLite
               //======================================================
               cmdSQLite.Dispose();

               cmdSQL.Dispose();

               connSQL.Close();
               connSQL.Dispose();

               connSQLite.Close();
               connSQLite.Dispose();

               string strB64 = "";
               FileStream DbFile;
               // As in GetAUtilDadosProduto, the file is read with one Read call, encoded to
               // Base64 and then deleted, with deletion errors ignored.
               DbFile = File.Open(strDBFile, FileMode.Open);
               byte[] fileData = new byte[DbFile.Length];
               DbFile.Read(fileData, 0, (int)(DbFile.Length));
               strB64 = System.Convert.ToBase64String(fileData);
               DbFile.Close();

               try
               {
                  File.Delete(strDBFile);
               }
               catch (Exception ex) { }
               ret = strB64;
            }
            break;
         } // While true

         return ret;
      }

      /// <summary>
      /// Copies each warehouse in which one product has movements into the SQLite Armazens table,
      /// with the warehouse description and the computed stock. Returns a blank string on success.
      /// On failure it closes and disposes both of the connections it was given and returns
      /// exp_Armazens plus the message.
      /// </summary>
      private string CopiaArmazensAUtil(SqlConnection connSQL, SQLiteConnection connSQLite, string Produto)
      {
         StringBuilder sbSQLSel = new StringBuilder();
         StringBuilder sbSQLIns = new StringBuilder();

         // Distinct over warehouse and description leaves one row per warehouse, even though the
         // outer query scans every movement of the product.
         sbSQLSel.Append("select Distinct Movproduto.Armazem,Armazens.Descricao");
         // Existencia adds the QuantNormal of movements marked E+ or S- and subtracts those marked
         // E- or S+. Each sum covers the same product and warehouse, and IsNull turns an empty sum
         // into 0. Example: E+ 10, S- 2 and S+ 3 in one warehouse give 10 + 2 - 3 = 9.
         sbSQLSel.Append(",Existencia=IsNull((Select sum(MP.QuantNormal) from MovProduto as MP With (NoLock) where Mp.Codigo=Movproduto.Codigo and Mp.Armazem=Movproduto.Armazem and (Mp.AfectaStk='E+' or Mp.AfectaStk='S-')),0)");
         sbSQLSel.Append("-IsNull((Select sum(MP.QuantNormal) from MovProduto as MP With (NoLock) where Mp.Codigo=Movproduto.Codigo  and Mp.Armazem=Movproduto.Armazem and (Mp.AfectaStk='E-' or Mp.AfectaStk='S+')),0)");
         sbSQLSel.Append(" from Movproduto With (NoLock) ");
         sbSQLSel.Append(" Left Outer Join Armazens on Armazens.Codigo=MovProduto.Armazem ");
         // Movements with an empty warehouse code are left out.
         sbSQLSel.Append(" where Movproduto.codigo=@Produto and len(Movproduto.Armazem)>0 ");
         sbSQLSel.Append(" order by MovProduto.Armazem ");

         SqlCommand cmdSQL = new SqlCommand();
         cmdSQL.Connection = connSQL;
         cmdSQL.Parameters.Add("@Produto", System.Data.SqlDbType.VarChar, 15).Value = Produto;
         cmdSQL.CommandText = sbSQLSel.ToString();

         SQLiteCommand cmdSQLite = new SQLiteCommand();
         cmdSQLite.Connection = connSQLite;
         cmdSQLite.Parameters.Clear();
         cmdSQLite.Parameters.Add("@NumRegisto", DbType.Int32);
         cmdSQLite.Parameters.Add("@Codigo", DbType.String);
         cmdSQLite.Parameters.Add("@Descricao", DbType.String);
         cmdSQLite.Parameters.Add("@Existencia", DbType.Decimal);

         sbSQLIns.Append("Insert Into Armazens (");
         sbSQLIns.Append(" NumRegisto,Codigo, Descricao, Existencia ");
         sbSQLIns.Append(") Values (");
         sbSQLIns.Append("@NumRegisto, @Codigo, @Descricao, @Existencia ");
         sbSQLIns.Append(")");
         cmdSQLite.CommandText = sbSQLIns.ToString();

         try
         {
            // NumRegisto is numbered from 1 in the order of the warehouse codes returned by the
            // query; for example, warehouses A1 and B2 become 1 and 2.
            int NumRegisto = 1;
            SqlDataReader drSQL = cmdSQL.ExecuteReader();
            while (drSQL.Read())
            {
               cmdSQLite.Parameters["@NumRegisto"].Value = NumRegisto;
               cmdSQLite.Parameters["@Codigo"].Value = drSQL["Armazem"].ToString();
               cmdSQLite.Parameters["@Descricao"].Value = drSQL["Descricao"].ToString();
               cmdSQLite.Parameters["@Existencia"].Value = MainMod.drdecimal(drSQL["Existencia"]);
               cmdSQLite.ExecuteNonQuery();
               NumRegisto++;
            }
            drSQL.Close();
            drSQL.Dispose();
         }
         catch (Exception ex)
         {
            cmdSQLite.Dispose();
            connSQLite.Close();
            connSQLite.Dispose();

            cmdSQL.Dispose();

            connSQL.Close();
            connSQL.Dispose();

            return string.Format("exp_{0} {1}", "Armazens", ex.Message);
         }

         // On success only the commands are disposed. The connections stay open for the next copy
         // step in the caller.
         cmdSQLite.Dispose();
         cmdSQL.Dispose();
         return ""; // ok
      }

      /// <summary>
      /// Copies the stock per warehouse, location and lot of one product into the SQLite Lotes
      /// table. The inner join keeps only products with Lote equal to 1 in Produtos, so other
      /// products produce no rows. Returns a blank string or exp_Lotes with the message, and closes
      /// both connections on failure.
      /// </summary>
      private string CopiaLotesAUtil(SqlConnection connSQL, SQLiteConnection connSQLite, string Produto)
      {
         StringBuilder sbSQLSel = new StringBuilder();
         StringBuilder sbSQLIns = new StringBuilder();

         sbSQLSel.Append("select Distinct Movproduto.Armazem,MovProduto.Localizacao,Movproduto.Lote,Movproduto.DataFabrico,Movproduto.DataValidade");
         // The sum is the same E+ and S- minus E- and S+ calculation as in CopiaArmazensAUtil,
         // narrowed to the row's lot and location. The dates are part of the Distinct but not of
         // the sums, so two rows of one lot that differ only in DataFabrico or DataValidade each
         // show the lot's full total.
         sbSQLSel.Append(",Existencia=IsNull((Select sum(MP.QuantNormal) from MovProduto as MP With (NoLock) where Mp.Codigo=Movproduto.Codigo and Mp.Armazem=Movproduto.Armazem and (Mp.AfectaStk='E+' or Mp.AfectaStk='S-') and MP.Lote=Movproduto.Lote and Mp.Localizacao=MovProduto.Localizacao ),0) ");
         sbSQLSel.Append("-IsNull((Select sum(MP.QuantNormal) from MovProduto as MP With (NoLock) where Mp.Codigo=Movproduto.Codigo  and Mp.Armazem=Movproduto.Armazem and (Mp.AfectaStk='E-' or Mp.AfectaStk='S+')and MP.Lote=Movproduto.Lote and Mp.Localizacao=MovProduto.Localizacao),0) ");
         sbSQLSel.Append("from Movproduto With (NoLock) ");
         sbSQLSel.Append(" inner join Produtos on (Produtos.Codigo=MovProduto.Codigo and produtos.Lote=1) ");
         sbSQLSel.Append(" where Movproduto.codigo=@Produto ");
         sbSQLSel.Append(" order by MovProduto.Armazem,MovProduto.Localizacao,Movproduto.Lote,Movproduto.DataFabrico,Movproduto.DataValidade ");

         SqlCommand cmdSQL = new SqlCommand();
         cmdSQL.Connection = connSQL;
         cmdSQL.Parameters.Add("@Produto", System.Data.SqlDbType.VarChar, 15).Value = Produto;
         cmdSQL.CommandText = sbSQLSel.ToString();

         SQLiteCommand cmdSQLite = new SQLiteCommand();
         cmdSQLite.Connection = connSQLite;
         cmdSQLite.Parameters.Clear();
         cmdSQLite.Parameters.Add("@Armazem", DbType.String);
         cmdSQLite.Parameters.Add("@Localizacao", DbType.String);
         cmdSQLite.Parameters.Add("@Lote", DbType.String);
         cmdSQLite.Parameters.Add("@DataFabrico", DbType.String);
         cmdSQLite.Parameters.Add("@DataValidade", DbType.String);
         cmdSQLite.Parameters.Add("@Existencia", DbType.Decimal);

         sbSQLIns.Append("Insert Into Lotes (");
         sbSQLIns.Append(" Armazem, Localizacao, Lote, DataFabrico, DataValidade, Existencia ");
         sbSQLIns.Append(") Values (");
         sbSQLIns.Append("@Armazem, @Localizacao, @Lote, @DataFabrico, @DataValidade, @Existencia ");
         sbSQLIns.Append(")");
         cmdSQLite.CommandText = sbSQLIns.ToString();

         try
         {
            SqlDataReader drSQL = cmdSQL.ExecuteReader();
            while (drSQL.Read())
            {
               cmdSQLite.Parameters["@Armazem"].Value = drSQL["Armazem"].ToString();
               cmdSQLite.Parameters["@Localizacao"].Value = drSQL["Localizacao"].ToString();
               // Every column, the dates included, is stored as text from ToString, so a NULL
               // becomes an empty string.
               cmdSQLite.Parameters["@Lote"].Value = drSQL["Lote"].ToString();
               cmdSQLite.Parameters["@DataFabrico"].Value = drSQL["DataFabrico"].ToString();
               cmdSQLite.Parameters["@DataValidade"].Value = drSQL["DataValidade"].ToString();
               cmdSQLite.Parameters["@Existencia"].Value = MainMod.drdecimal(drSQL["Existencia"]);
               cmdSQLite.ExecuteNonQuery();
            }
            drSQL.Close();
            drSQL.Dispose();
         }
         catch (Exception ex)
         {
            cmdSQLite.Dispose();
            connSQLite.Close();
            connSQLite.Dispose();

            cmdSQL.Dispose();

            connSQL.Close();
            connSQL.Dispose();

            return string.Format("exp_{0} {1}", "Lotes", ex.Message);
         }

         // As in CopiaArmazensAUtil, success leaves both connections open for the caller's next
         // step.
         cmdSQLite.Dispose();
         cmdSQL.Dispose();
         return ""; // ok
      }
   }
}
