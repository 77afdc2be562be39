/*
 * Reads, validates and writes work ("Obras") records and their stock movements in SQL Server.
 * TotaisDocumentosAbertos totals the user's open MovProduto rows for one third party. UpdateObra
 * and CriaObra check the machine, the client's overdue documents and the planned type, then update
 * or insert an Obras row. EliminaLinhaObra removes one movement line, and EliminarObra removes a
 * work together with its dependent rows. Reads run on conn, while every write runs on the shared
 * cmdTrans, whose Parameters are cleared before each new statement. The public methods return a
 * string that starts with "exp_" on rejection or error; otherwise it is the work number or empty.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace AldeRel
{
	public partial class CWAlreRo
	{

		/// <summary>
		/// Aggregates the open MovProduto rows into at most four VAT buckets keyed by IvaTabela,
		/// rounds each bucket, and writes merchandise, discount, VAT and document totals to the ref
		/// arguments. For example, two rows with code "A" and ValorIliq 100 and 50, with no extra
		/// taxes, give bucket 0 a net value of 150.
		/// </summary>
		public void TotaisDocumentosAbertos(System.Data.SqlClient.SqlConnection conn, string clifor, string terceiro, string tipo, string utilizador, ref decimal refcurTotalMerc, ref decimal refcurTotalDesc, ref decimal refcurTotalIVA, ref decimal refcurTotalDoc)
		{
			int formulaiva = 0;
			decimal totalimpostosiva = 0;
			decimal totalimpostosiliq = 0;
			decimal impostoiva = 0;
			decimal totalincidirs = 0;
			decimal totalirs = 0;
			// The arrays have length 5, but every loop touches only indices 0–3. A row whose code
			// is a fifth distinct one finds no matching or free slot, so its amounts reach no
			// bucket, although its IRS values are still summed.
			decimal[] matrizilic = new decimal[5];
			decimal[] matrizdesc = new decimal[5];
			decimal[] matrizivaliq = new decimal[5];
			decimal[] matrizivapercent = new decimal[5];
			string[] matrizivacodigo = new string[5];

			// An empty code marks a slot as free; the slot search below depends on this.
			for (int j = 0; j <= 3; j++)
			{
				matrizilic[j] = 0;
				matrizdesc[j] = 0;
				matrizivaliq[j] = 0;
				matrizivapercent[j] = 0;
				matrizivacodigo[j] = "";
			}

			// "C" reads FormulaIVA from Clientes, and any other value reads it from Fornece. A
			// formula of 1 makes the VAT be recomputed from the rounded bases further down.
			if (clifor.Equals("C"))
			{
				formulaiva = MainMod.drint(ResultaCampo("Clientes", "FormulaIVA", "Codigo", terceiro, "", conn));
			}
			else
			{
				formulaiva = MainMod.drint(ResultaCampo("Fornece", "FormulaIVA", "Codigo", terceiro, "", conn));
			}

			DataTable RstMovProd = new DataTable();
			SqlCommand cmdBDLBInner = new SqlCommand();
			cmdBDLBInner.Connection = conn;
			// Only rows with fechado='N' for this third party, side, document type and user are
			// included.
			cmdBDLBInner.CommandText = "Select " + " NumRegisto,Armazem,IvaTabela,IvaTaxa,ValorIliq,TotalDesconto,ValorIva,NumOrdemGuias,QuantNormal,QtyBase,Codigo,Identifica, ValorIRS, IncidIRS,TipoGuia,NumGuia,Ano" + " from MovProduto " + "Where Terceiro=@terceiro and Clifor=@clifor and tipo=@tipo and fechado='N' and utilizador=@utilizador ";
			cmdBDLBInner.Parameters.Add("@terceiro", SqlDbType.VarChar, 10).Value = terceiro;
			cmdBDLBInner.Parameters.Add("@clifor", SqlDbType.VarChar, 1).Value = clifor;
			cmdBDLBInner.Parameters.Add("@tipo", SqlDbType.VarChar, 3).Value = tipo;
			cmdBDLBInner.Parameters.Add("@utilizador", SqlDbType.VarChar, 2).Value = utilizador;
			SqlDataAdapter tmpAdapter = new SqlDataAdapter(cmdBDLBInner);
			tmpAdapter.Fill(RstMovProd);

			foreach (DataRow DtRowRstMovProd in RstMovProd.Rows)
			{

				// The two per-row tax amounts are assigned again for each row and added into that
				// row's bucket. impostoiva, fetched with different flags, accumulates across all
				// rows and is added only to the document total.
				totalimpostosiliq = Get_Imposto_ImpostosMovProduto(conn, DtRowRstMovProd["Codigo"].ToString(), DtRowRstMovProd["Identifica"].ToString(), clifor, terceiro, tipo, "", DtRowRstMovProd["Ano"].ToString(), true, "", false);
				totalimpostosiva = Get_IVA_ImpostosMovProduto(conn, DtRowRstMovProd["Codigo"].ToString(), DtRowRstMovProd["Identifica"].ToString(), clifor, terceiro, tipo, "", DtRowRstMovProd["Ano"].ToString(), false);

				impostoiva += Get_Imposto_ImpostosMovProduto(conn, DtRowRstMovProd["Codigo"].ToString(), DtRowRstMovProd["Identifica"].ToString(), clifor, terceiro, tipo, "", DtRowRstMovProd["Ano"].ToString(), false, "", false);

				// The first slot with the same code accumulates the row. Otherwise the first empty
				// slot is claimed. Because slots fill in order, a matching slot always comes
				// before the first empty one. Codes A, B, A place both A rows in slot 0 and B in
				// slot 1.
				for (int j = 0; j <= 3; j++)
				{
					if (DtRowRstMovProd["IvaTabela"].ToString() == matrizivacodigo[j])
					{
						matrizilic[j] += MainMod.drdecimal(DtRowRstMovProd["ValorIliq"]) + totalimpostosiliq;
						matrizdesc[j] += MainMod.drdecimal(DtRowRstMovProd["TotalDesconto"]);
						matrizivaliq[j] += MainMod.drdecimal(DtRowRstMovProd["ValorIva"]) + totalimpostosiva;
						break;
					}
					else
					{
						if (matrizivacodigo[j].Trim().Length == 0)
						{
							matrizilic[j] = MainMod.drdecimal(DtRowRstMovProd["ValorIliq"]) + totalimpostosiliq;
							matrizdesc[j] = MainMod.drdecimal(DtRowRstMovProd["TotalDesconto"]);
							matrizivaliq[j] = MainMod.drdecimal(DtRowRstMovProd["ValorIva"]) + totalimpostosiva;
							// The rate is stored only when a slot is claimed, so later rows with
							// the same code never change it.
							matrizivapercent[j] = MainMod.drdecimal(DtRowRstMovProd["IvaTaxa"]);
							matrizivacodigo[j] = DtRowRstMovProd["IvaTabela"].ToString();
							break;
						}
					}
				}

				// IRS incidence and value are summed over every row, whatever its slot.
				totalincidirs += MainMod.drdecimal(DtRowRstMovProd["IncidIRS"]);
				totalirs += MainMod.drdecimal(DtRowRstMovProd["ValorIRS"]);
			}


			// Net and discount are rounded per slot before the VAT is recomputed, so formula 1
			// works on rounded bases. Example: net 150, discount 10 and rate 23 give (140) * 0.23
			// = 32.2, which is then rounded. With any other formula the summed row VAT is kept and
			// only rounded. Unused slots stay 0.
			for (int j = 0; j <= 3; j++)
			{
				matrizilic[j] = Arredonda_Valores(conn, clifor, terceiro, matrizilic[j], TipoArredondamento.Valor_Iliquido);
				matrizdesc[j] = Arredonda_Valores(conn, clifor, terceiro, matrizdesc[j], TipoArredondamento.Valor_Desconto);

				if (formulaiva == 1)
				{
					matrizivaliq[j] = (matrizilic[j] - matrizdesc[j]) * (matrizivapercent[j] / 100);
				}

				matrizivaliq[j] = Arredonda_Valores(conn, clifor, terceiro, matrizivaliq[j], TipoArredondamento.Valor_IVA);
			}

			// The document total is merchandise minus discount plus VAT, built from the per-slot
			// rounded values.
			refcurTotalMerc = matrizilic[0] + matrizilic[1] + matrizilic[2] + matrizilic[3];
			refcurTotalDesc = matrizdesc[0] + matrizdesc[1] + matrizdesc[2] + matrizdesc[3];
			refcurTotalIVA = matrizivaliq[0] + matrizivaliq[1] + matrizivaliq[2] + matrizivaliq[3];
			refcurTotalDoc = refcurTotalMerc - refcurTotalDesc + refcurTotalIVA;


			// IRS is subtracted only when non-zero, after rounding it with the Total_Total rule.
			// The accumulated impostoiva is added afterwards.
			if (totalirs != 0)
			{
				totalirs = Arredonda_Valores(conn, clifor, terceiro, totalirs, TipoArredondamento.Total_Total);
				refcurTotalDoc = refcurTotalDoc - totalirs;
			}

			refcurTotalDoc = refcurTotalDoc + impostoiva;

			// Each total is rounded on its own. The rounded document total is therefore not
			// re-derived from the other three rounded totals.
			refcurTotalMerc = Arredonda_Valores(conn, clifor, terceiro, refcurTotalMerc, TipoArredondamento.Total_Iliquido);
			refcurTotalDesc = Arredonda_Valores(conn, clifor, terceiro, refcurTotalDesc, TipoArredondamento.Total_Desconto);
			refcurTotalIVA = Arredonda_Valores(conn, clifor, terceiro, refcurTotalIVA, TipoArredondamento.Total_IVA);
			refcurTotalDoc = Arredonda_Valores(conn, clifor, terceiro, refcurTotalDoc, TipoArredondamento.Total_Total);

		}

		/// <summary>
		/// Validates in a fixed order: closed work, mandatory machine, machine situation, then
		/// overdue documents. It then rewrites the editable columns of the Obras row through
		/// cmdTrans. It returns numobra on success or an "exp_" message.
		/// </summary>
		public string UpdateObra(System.Data.SqlClient.SqlConnection conn, System.Data.SqlClient.SqlCommand cmdTrans, string numobra, string descricao, string cliente, string descliente, string datainicio, string dataprevista, string vendedor, string tipoobra, string maquina, string maquinaano, string observacoes)
		{
			string tmpResultados = "";

			bool fechada = false;

			SqlCommand cmdBDLBInner = new SqlCommand();
			cmdBDLBInner.Connection = conn;
			cmdBDLBInner.CommandText = "Select DataFim from Obras With (NoLock) Where numobra=@numobra";
			cmdBDLBInner.Parameters.Add("@numobra", SqlDbType.VarChar, 10).Value = numobra;
			// The reader is closed before any further query on conn, because a SqlConnection
			// without multiple active result sets cannot run another command while a reader is
			// open.
			SqlDataReader RstDataFim = cmdBDLBInner.ExecuteReader();

			// Any non-blank DataFim marks the work as closed. If no row is found, the work counts
			// as open, and the UPDATE then matches nothing.
			if (RstDataFim.Read())
			{
				if (RstDataFim["DataFim"].ToString().Trim().Length > 0)
				{
					fechada = true;
				}
			}

			RstDataFim.Close();



			if (fechada == true)
			{
				tmpResultados = "exp_This work is closed!\nCan't post anything else!";
				return tmpResultados;
			}

			// ConfigObras.MaquinaObrigatorio equal to "1" makes a blank machine a rejection.
			if (ResultaCampo("ConfigObras", "MaquinaObrigatorio", "", "", "", conn).ToString() == "1")
			{
				if (maquina.Trim().Length == 0)
				{
					tmpResultados = "exp_Machine number must be set!";
					return tmpResultados;
				}
			}

				// Any non-blank machine is checked through SituacaoMaquinas, whatever the setting.
				// A false result returns the message it filled in, prefixed with "exp_".
				if (maquina.Trim().Length > 0)
				{
					string mensagem = "";
					if (SituacaoMaquinas(conn, maquina, ref mensagem) == false)
					{
						tmpResultados = string.Format("exp_{0}", mensagem);
						return tmpResultados;
					}
				}

			// The check writes its own message into tmpResultados by ref. On false, that text is
			// returned unchanged.
			if (! Controlo_Doc_Vencidos_SoObras(conn, cliente, "OBRAS", true, ref tmpResultados))
			{
				return tmpResultados;
			}

			string textoprevisto = "";

			// The planned type comes from the work type. If that is null or blank, it falls back
			// to ConfigObras.TipoResult.
			object objResultado = ResultaCampo("TabTipoObra", "TipoPrevisto", "Codigo", tipoobra, "", conn);
			if (objResultado == null)
			{
				textoprevisto = "";
			}
			else
			{
				textoprevisto = objResultado.ToString();
			}

			if (textoprevisto.Trim().Length == 0)
			{
				textoprevisto = ResultaCampo("ConfigObras", "TipoResult", "", "", "", conn).ToString();
			}

			// The description passed in is kept only for clients whose Diversos is "1". For any
			// other client, the stored Clientes.Descricao replaces it.
			string nomedocli = descliente;
			if (ResultaCampo("Clientes", "Diversos", "Codigo", cliente, "", conn).ToString() != "1")
			{
				nomedocli = ResultaCampo("Clientes", "Descricao", "Codigo", cliente, "", conn).ToString();
			}

			StringBuilder cmdInsSQL = new StringBuilder();

			cmdInsSQL.Append("UPDATE Obras SET ");
			cmdInsSQL.Append(" TipoPrevisto=@TipoPrevisto,Descricao=@Descricao,Cliente=@Cliente,DesCliente=@DesCliente,Proprietario=@Proprietario,DataInicio=@DataInicio,DataPrevista=@DataPrevista,Observa=@Observa,Maquina=@Maquina,MaquinaAno=@MaquinaAno,Vendedor=@Vendedor,TipoObra=@TipoObra ");
			cmdInsSQL.Append(" WHERE numobra=@numobra ");

			// cmdTrans is shared with other writes, so its old parameters are cleared before this
			// statement's set is added.
			cmdTrans.Parameters.Clear();
			cmdTrans.CommandText = cmdInsSQL.ToString();

			cmdTrans.Parameters.Add("@NumObra", SqlDbType.VarChar, 10).Value = numobra;
			cmdTrans.Parameters.Add("@TipoPrevisto", SqlDbType.VarChar, 3).Value = textoprevisto;
			cmdTrans.Parameters.Add("@Descricao", SqlDbType.VarChar, 50).Value = descricao;
			cmdTrans.Parameters.Add("@Cliente", SqlDbType.VarChar, 10).Value = cliente;
			cmdTrans.Parameters.Add("@DesCliente", SqlDbType.VarChar, 50).Value = nomedocli;
			// The owner column is always set to the same client code.
			cmdTrans.Parameters.Add("@Proprietario", SqlDbType.VarChar, 10).Value = cliente;
			cmdTrans.Parameters.Add("@DataInicio", SqlDbType.VarChar, 10).Value = datainicio;
			cmdTrans.Parameters.Add("@DataPrevista", SqlDbType.VarChar, 10).Value = dataprevista;
			cmdTrans.Parameters.Add("@Observa", SqlDbType.Text).Value = observacoes;
			cmdTrans.Parameters.Add("@Maquina", SqlDbType.VarChar, 12).Value = maquina;
			cmdTrans.Parameters.Add("@MaquinaAno", SqlDbType.VarChar, 4).Value = maquinaano;
			cmdTrans.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = vendedor;
			cmdTrans.Parameters.Add("@TipoObra", SqlDbType.VarChar, 2).Value = tipoobra;

			// Only the UPDATE is wrapped. Its failure comes back as an "exp_" string instead of an
			// exception, while exceptions from the earlier reads still propagate.
			try
			{
				cmdTrans.ExecuteNonQuery();
				tmpResultados = numobra;
			}
			catch (System.Exception excep)
			{
				tmpResultados = string.Format("exp_{0}", excep.Message);
			}

			return tmpResultados;
		}


		/// <summary>
		/// Removes one movement line of an open work. It deletes MovProduto, ImpostosMovProduto and
		/// MovObra rows that share identifica, then optionally writes a log entry. It returns an
		/// empty string on success.
		/// </summary>
		public string EliminaLinhaObra(System.Data.SqlClient.SqlConnection conn, System.Data.SqlClient.SqlCommand cmdTrans, string numobra, string identifica, bool loggeral)
		{
			string tmpResultados = "";

			// A blank identifier or blank work number is rejected before any query runs. Both
			// cases give the same message.
			if (identifica.Trim().Length == 0)
			{
				tmpResultados = "exp_Invalid identifier!";
				return tmpResultados;
			}

			if (numobra.Trim().Length == 0)
			{
				tmpResultados = "exp_Invalid identifier!";
				return tmpResultados;
			}

			DataTable rstMovObra = new DataTable();
			SqlCommand cmdBDLBInner = new SqlCommand();
			cmdBDLBInner.Connection = conn;
			cmdBDLBInner.CommandText = "Select * from MovObra Where identifica=@identifica and numobra=@numobra";
			cmdBDLBInner.Parameters.Add("@identifica", SqlDbType.VarChar, 50).Value = identifica;
			cmdBDLBInner.Parameters.Add("@numobra", SqlDbType.VarChar, 10).Value = numobra;
			SqlDataAdapter tmpAdapter = new SqlDataAdapter(cmdBDLBInner);
			tmpAdapter.Fill(rstMovObra);


			// The line must exist for this exact identifica and work pair. Otherwise nothing is
			// deleted.
			if (rstMovObra.Rows.Count == 0)
			{
				tmpResultados = "exp_The record was not found!";
				return tmpResultados;

			}

			DataTable rstObra = new DataTable();
			cmdBDLBInner = new SqlCommand();
			cmdBDLBInner.Connection = conn;
			cmdBDLBInner.CommandText = "Select * from Obras Where numObra=@numobra ";
			cmdBDLBInner.Parameters.Add("@numobra", SqlDbType.VarChar, 10).Value = numobra;
			tmpAdapter = new SqlDataAdapter(cmdBDLBInner);
			tmpAdapter.Fill(rstObra);
			
			if (rstObra.Rows.Count == 0)
			{
				tmpResultados = "exp_The work was not found!";
				return tmpResultados;
			}

			// A non-blank DataFim on the work blocks deletion of its lines.
			if (rstObra.Rows[0]["DataFim"].ToString().Trim().Length > 0)
			{
				tmpResultados = "exp_This work is closed!";
				return tmpResultados;
			}

			
			// VerDatas receives the line's date and warehouse. A non-empty result rejects the
			// deletion and is returned as is. An empty result lets the method go on and also
			// becomes the success value.
			tmpResultados = VerDatas(rstMovObra.Rows[0]["Data"].ToString(), rstMovObra.Rows[0]["Armazem"].ToString(), conn);
			
			if (tmpResultados.Trim().Length > 0)
			{
				return tmpResultados;
			}


			// Lines with AutoFechado equal to 2 cannot be deleted.
			if (MainMod.drint(rstMovObra.Rows[0]["AutoFechado"]) == 2)
			{
				tmpResultados = "exp_This post is closed (reports)";
				return tmpResultados;
			}


			cmdTrans.Parameters.Clear();
			// @identifica is added once. The next two deletes change only CommandText and reuse
			// it.
			cmdTrans.CommandText = "Delete from MovProduto Where identifica=@identifica";
			cmdTrans.Parameters.Add("@identifica", SqlDbType.VarChar, 50).Value = identifica;
			cmdTrans.ExecuteNonQuery();

			cmdTrans.CommandText = "Delete from ImpostosMovProduto Where identifica=@identifica";
			cmdTrans.ExecuteNonQuery();

			// The product code comes from the already loaded MovObra DataTable. That copy stays
			// readable after the database row is deleted, and so does the log entry below.
			ActPMC_FichaProduto(rstMovObra.Rows[0]["Produto"].ToString(), true, conn, cmdTrans);

			cmdTrans.CommandText = "Delete from MovObra Where identifica=@identifica";
			cmdTrans.ExecuteNonQuery();

			if (loggeral)
			{
				// Data must have at least four characters, or Substring throws. Those first four
				// characters are logged together with the line's type, number, product, the work's
				// client and the price.
				LancLogGeral(conn, cmdTrans, "ST", "E", rstMovObra.Rows[0]["Tipo"].ToString(), rstMovObra.Rows[0]["Numero"].ToString(), rstMovObra.Rows[0]["Data"].ToString().Substring(0, 4), rstMovObra.Rows[0]["Produto"].ToString(), rstObra.Rows[0]["Cliente"].ToString(), string.Format("Obra nº{0}", rstObra.Rows[0]["NumObra"]), "AUTIL", MainMod.drdecimal(rstMovObra.Rows[0]["Preco"]), "");
			}

			return tmpResultados;


		}


		/// <summary>
		/// Deletes a work and everything keyed to it, with no validation. It returns an empty
		/// string, or throws on failure.
		/// </summary>
		public string EliminarObra(System.Data.SqlClient.SqlConnection conn, System.Data.SqlClient.SqlCommand cmdTrans, string numobra)
		{
			string tmpResultados = "";

			// The client is read before the Obras row is deleted because the log at the end needs
			// it. If the work does not exist, Rows[0] there throws.
			DataTable rstObra = new DataTable();
			SqlCommand cmdBDLBInner = new SqlCommand();
			cmdBDLBInner.Connection = conn;
			cmdBDLBInner.CommandText = "Select Obras.Cliente,Obras.DesCliente from Obras " + "Where NumObra=@numobra";
			cmdBDLBInner.Parameters.Add("@numobra", SqlDbType.VarChar, 10).Value = numobra;
			SqlDataAdapter tmpAdapter = new SqlDataAdapter(cmdBDLBInner);
			tmpAdapter.Fill(rstObra);

			// One @numobra parameter serves every delete up to the order section. Only CommandText
			// changes between them.
			cmdTrans.Parameters.Clear();
			cmdTrans.Parameters.Add("@numobra", SqlDbType.VarChar, 10).Value = numobra;

			cmdTrans.CommandText = "Delete from movobra where numobra=@numobra";
			cmdTrans.ExecuteNonQuery();

			cmdTrans.CommandText = "Delete from obras where numobra=@numobra";
			cmdTrans.ExecuteNonQuery();

			cmdTrans.CommandText = "Delete from HistReclamacao where ObraReclama=@numobra";
			cmdTrans.ExecuteNonQuery();

			cmdTrans.CommandText = "Delete from HistReclamacao where ObraSubs=@numobra";
			cmdTrans.ExecuteNonQuery();

			cmdTrans.CommandText = "Delete from MovRelogioPonto where Obra=@numobra";
			cmdTrans.ExecuteNonQuery();

			cmdTrans.CommandText = "Delete from MovRelogioPontoNotas where Obra=@numobra";
			cmdTrans.ExecuteNonQuery();

			cmdTrans.CommandText = "Delete from ObrasTrabalhosRealizar where NumObra=@numobra";
			cmdTrans.ExecuteNonQuery();

			cmdTrans.CommandText = "Delete from Obras_OutrosDados where NumObra=@numobra";
			cmdTrans.ExecuteNonQuery();

			cmdTrans.CommandText = "Delete from PDA_ObrasRecolhas where ObraNumero=@numobra";
			cmdTrans.ExecuteNonQuery();

			cmdTrans.CommandText = "Delete from MovObraHorario where NumObra=@numobra";
			cmdTrans.ExecuteNonQuery();

			cmdTrans.CommandText = "Delete from MovObra_Impressao where NumObra=@numobra";
			cmdTrans.ExecuteNonQuery();

			cmdTrans.CommandText = "Delete from MovObraProvisao where NumObra=@numobra";
			cmdTrans.ExecuteNonQuery();

			cmdTrans.CommandText = "Delete from ObrasDocumentos where NumObra=@numobra";
			cmdTrans.ExecuteNonQuery();

			cmdTrans.CommandText = "Delete from movobra_Copia where NumObra=@numobra";
			cmdTrans.ExecuteNonQuery();


			{
				// The order numbers are read on conn while the headers still exist. Their lines in
				// ObrForLinEnc are then deleted one order at a time, before the ObrForMovEnc
				// headers.
				DataTable rstTemp = new DataTable();

				SqlCommand cmdSqlAux = new SqlCommand();
				cmdSqlAux.Connection = conn;
				cmdSqlAux.CommandText = "Select NumEnc from ObrForMovEnc where NumObra=@numobra";
				cmdSqlAux.Parameters.Add("@numobra", SqlDbType.VarChar, 10).Value = numobra;
				SqlDataAdapter tmpDataAdapter = new SqlDataAdapter(cmdSqlAux);
				tmpDataAdapter.Fill(rstTemp);

				foreach (DataRow Dr_rstTemp in rstTemp.Rows)
				{
					// Clearing the parameters inside the loop removes @numobra, so it is added
					// again before the header delete.
					cmdTrans.Parameters.Clear();
					cmdTrans.Parameters.Add("@numenc", SqlDbType.VarChar, 10).Value = Dr_rstTemp["NumEnc"];
					cmdTrans.CommandText = "Delete from ObrForLinEnc where NumEnc=@numenc";
					cmdTrans.ExecuteNonQuery();
				}
			}

			cmdTrans.Parameters.Clear();
			cmdTrans.Parameters.Add("@numobra", SqlDbType.VarChar, 10).Value = numobra;
			cmdTrans.CommandText = "Delete from ObrForMovEnc where NumObra=@numobra";
			cmdTrans.ExecuteNonQuery();


			{

				DataTable rstTemp = new DataTable();

				SqlCommand cmdSqlAux = new SqlCommand();
				cmdSqlAux.Parameters.Clear();
				cmdSqlAux.Connection = conn;
				cmdSqlAux.CommandText = "Select NumeroMov from HistDocBin Where Chave=@chave";
				// The document-bin key is "O" followed by the work number; for work 0000000012 it
				// is "O0000000012".
				cmdSqlAux.Parameters.Add("@chave", SqlDbType.VarChar, 100).Value = string.Format("O{0}", numobra);
				SqlDataAdapter tmpDataAdapter = new SqlDataAdapter(cmdSqlAux);
				tmpDataAdapter.Fill(rstTemp);

				foreach (DataRow Dr_rstTemp in rstTemp.Rows)
				{
					cmdTrans.Parameters.Clear();
					// Documents are deleted for each NumeroMov found under the key. The HistDocBin
					// rows themselves are deleted afterwards, because the lookup needs them.
					cmdTrans.Parameters.Add("@numeromov", SqlDbType.Int).Value = Dr_rstTemp["NumeroMov"];
					cmdTrans.CommandText = "Delete from HistDocBinDocs where NumeroMov=@numeromov";
					cmdTrans.ExecuteNonQuery();
				}

				cmdTrans.Parameters.Clear();
				cmdTrans.Parameters.Add("@chave", SqlDbType.VarChar, 100).Value = string.Format("O{0}", numobra);
				cmdTrans.CommandText = "Delete from HistDocBin  where chave=@chave";
				cmdTrans.ExecuteNonQuery();

			}

			// The log entry uses the client code and name captured before the deletes, with a zero
			// amount.
			LancLogGeral(conn, cmdTrans, "TB", "E", "", "", "", "", rstObra.Rows[0]["Cliente"].ToString(), string.Format("Eliminação da obra nº{0} do cliente {1}", numobra, rstObra.Rows[0]["DesCliente"]), "AUTIL", 0, "");

			return tmpResultados;

		}

		


		/// <summary>
		/// Runs the same machine and overdue-document checks as UpdateObra, without the closed-work
		/// check. It then picks a new work number and inserts the row. It returns the new number or
		/// an "exp_" message.
		/// </summary>
		public string CriaObra(System.Data.SqlClient.SqlConnection conn, System.Data.SqlClient.SqlCommand cmdTrans, string ultnumobra, string descricao, string cliente, string descliente, string datainicio, string dataprevista, string vendedor, string tipoobra, string maquina, string maquinaano, string observacoes)
		{
			string tmpResultados = "";

			if (ResultaCampo("ConfigObras", "MaquinaObrigatorio", "", "", "", conn).ToString() == "1")
			{
				if (maquina.Trim().Length == 0)
				{
					tmpResultados = "exp_Machine number must be defined!";
					return tmpResultados;
				}
			}

				if (maquina.Trim().Length > 0)
				{

					string mensagem = "";
					if (SituacaoMaquinas(conn, maquina, ref mensagem) == false)
					{
						tmpResultados = string.Format("exp_{0}", mensagem);
						return tmpResultados;
					}
				}

			if (! Controlo_Doc_Vencidos_SoObras(conn, cliente, "OBRAS", true, ref tmpResultados))
			{
				return tmpResultados;
			}

			// The next code is normalised with MainMod.Zerar to width 10 and fill "0". If it does
			// not compare greater than ultnumobra, ultnumobra plus one is used instead and
			// normalised the same way. Example: ultnumobra "0000000007" and a next code of
			// "0000000005" give 8, passed through Zerar.
			string numobranova = GetProximoCodigo(conn, "obras", "numobra", "");

			numobranova = MainMod.Zerar(numobranova, 10, "0");

			// This is a string comparison, so it reflects numeric order only when both values have
			// the same width and fill.
			if (numobranova.CompareTo(ultnumobra) > 0 == false)
			{
				numobranova = (MainMod.drint(ultnumobra) + 1).ToString();
				numobranova = MainMod.Zerar(numobranova, 10, "0");
			}

			string textoprevisto = "";

			object objResultado = ResultaCampo("TabTipoObra", "TipoPrevisto", "Codigo", tipoobra, "", conn);
			if (objResultado == null)
			{
				textoprevisto = "";
			}
			else
			{
				textoprevisto = objResultado.ToString();
			}

			if (textoprevisto.Trim().Length == 0)
			{
				textoprevisto = ResultaCampo("ConfigObras", "TipoResult", "", "", "", conn).ToString();
			}

			string nomedocli = descliente;
			if (ResultaCampo("Clientes", "Diversos", "Codigo", cliente, "", conn).ToString() != "1")
			{
				nomedocli = ResultaCampo("Clientes", "Descricao", "Codigo", cliente, "", conn).ToString();
			}

			StringBuilder cmdInsSQL = new StringBuilder();

			cmdInsSQL.Append("INSERT into Obras ");
			cmdInsSQL.Append("(NumObra,ValorDebitado,FranquiaTipo,FranquiaNumero,FranquiaData,DataFim,Tipo,Numero,TipoLista,NumeroLista,DataLista,FacPeloOrcamento,UtilizadorCriacao,TipoPrevisto,PasswordRP,Serie,Descricao,Cliente,DesCliente,ClienteTransp,Proprietario,DataInicio,DataPrevista,Orcamentado,Material,Servico,Revisao,UnidadeFase,Franquia, Observa,Maquina,MaquinaAno,Vendedor,NumeroDocOrcamento,AnoDocOrcamento,TipoObra,Cambio,ContaRazaoAnalitica,CCusto,PocSnc,ObraTotalmenteExecutada,CriadapeloRP,AguardarRequisicao)");
			cmdInsSQL.Append(" VALUES ");
			cmdInsSQL.Append("(@NumObra,@ValorDebitado,@FranquiaTipo,@FranquiaNumero,@FranquiaData,@DataFim,@Tipo,@Numero,@TipoLista,@NumeroLista,@DataLista,@FacPeloOrcamento,@UtilizadorCriacao,@TipoPrevisto,@PasswordRP,@Serie,@Descricao,@Cliente,@DesCliente,@ClienteTransp,@Proprietario,@DataInicio,@DataPrevista,@Orcamentado,@Material,@Servico,@Revisao,@UnidadeFase,@Franquia, @Observa,@Maquina,@MaquinaAno,@Vendedor,@NumeroDocOrcamento,@AnoDocOrcamento,@TipoObra,@Cambio,@ContaRazaoAnalitica,@CCusto,@PocSnc,@ObraTotalmenteExecutada,@CriadapeloRP,@AguardarRequisicao)");

			cmdTrans.Parameters.Clear();
			cmdTrans.CommandText = cmdInsSQL.ToString();

			// Columns not supplied by the caller start blank or zero. The creator comes from
			// m_gstrUtilizador and the currency from m_gstrCambio. PocSnc is "SNC", and
			// FacPeloOrcamento and ObraTotalmenteExecutada are "N".
			cmdTrans.Parameters.Add("@NumObra", SqlDbType.VarChar, 10).Value = numobranova;
			cmdTrans.Parameters.Add("@ValorDebitado", SqlDbType.Money).Value = 0;
			cmdTrans.Parameters.Add("@TipoPrevisto", SqlDbType.VarChar, 3).Value = textoprevisto;
			cmdTrans.Parameters.Add("@FranquiaTipo", SqlDbType.VarChar, 3).Value = "";
			cmdTrans.Parameters.Add("@FranquiaNumero", SqlDbType.VarChar, 8).Value = "";
			cmdTrans.Parameters.Add("@FranquiaData", SqlDbType.VarChar, 10).Value = "";
			cmdTrans.Parameters.Add("@DataFim", SqlDbType.VarChar, 10).Value = "";
			cmdTrans.Parameters.Add("@Tipo", SqlDbType.VarChar, 3).Value = "";
			cmdTrans.Parameters.Add("@Numero", SqlDbType.VarChar, 8).Value = "";
			cmdTrans.Parameters.Add("@TipoLista", SqlDbType.VarChar, 3).Value = "";
			cmdTrans.Parameters.Add("@NumeroLista", SqlDbType.VarChar, 8).Value = "";
			cmdTrans.Parameters.Add("@DataLista", SqlDbType.VarChar, 10).Value = "";
			cmdTrans.Parameters.Add("@FacPeloOrcamento", SqlDbType.VarChar, 1).Value = "N";
			cmdTrans.Parameters.Add("@UtilizadorCriacao", SqlDbType.VarChar, 2).Value = m_gstrUtilizador;
			cmdTrans.Parameters.Add("@PasswordRP", SqlDbType.VarChar, 30).Value = "";
			cmdTrans.Parameters.Add("@Serie", SqlDbType.VarChar, 1).Value = "";
			cmdTrans.Parameters.Add("@Descricao", SqlDbType.VarChar, 50).Value = descricao;
			cmdTrans.Parameters.Add("@Cliente", SqlDbType.VarChar, 10).Value = cliente;
			cmdTrans.Parameters.Add("@DesCliente", SqlDbType.VarChar, 50).Value = nomedocli;
			cmdTrans.Parameters.Add("@ClienteTransp", SqlDbType.VarChar, 10).Value = "";
			cmdTrans.Parameters.Add("@Proprietario", SqlDbType.VarChar, 10).Value = cliente;
			cmdTrans.Parameters.Add("@DataInicio", SqlDbType.VarChar, 10).Value = datainicio;
			cmdTrans.Parameters.Add("@DataPrevista", SqlDbType.VarChar, 10).Value = dataprevista;
			cmdTrans.Parameters.Add("@Orcamentado", SqlDbType.Money).Value = 0;
			cmdTrans.Parameters.Add("@Material", SqlDbType.Money).Value = 0;
			cmdTrans.Parameters.Add("@Servico", SqlDbType.Money).Value = 0;
			cmdTrans.Parameters.Add("@Revisao", SqlDbType.Money).Value = 0;
			cmdTrans.Parameters.Add("@UnidadeFase", SqlDbType.Money).Value = 0;
			cmdTrans.Parameters.Add("@Franquia", SqlDbType.Money).Value = 0;
			cmdTrans.Parameters.Add("@Observa", SqlDbType.Text).Value = observacoes;
			cmdTrans.Parameters.Add("@Maquina", SqlDbType.VarChar, 12).Value = maquina;
			cmdTrans.Parameters.Add("@MaquinaAno", SqlDbType.VarChar, 4).Value = maquinaano;
			cmdTrans.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = vendedor;
			cmdTrans.Parameters.Add("@NumeroDocOrcamento", SqlDbType.VarChar, 8).Value = "";
			cmdTrans.Parameters.Add("@AnoDocOrcamento", SqlDbType.VarChar, 4).Value = "";
			cmdTrans.Parameters.Add("@TipoObra", SqlDbType.VarChar, 2).Value = tipoobra;
			cmdTrans.Parameters.Add("@Cambio", SqlDbType.VarChar, 1).Value = m_gstrCambio;
			cmdTrans.Parameters.Add("@ContaRazaoAnalitica", SqlDbType.VarChar, 2).Value = "";
			cmdTrans.Parameters.Add("@CCusto", SqlDbType.VarChar, 3).Value = "";
			cmdTrans.Parameters.Add("@PocSnc", SqlDbType.VarChar, 3).Value = "SNC";
			cmdTrans.Parameters.Add("@ObraTotalmenteExecutada", SqlDbType.VarChar, 1).Value = "N";
			cmdTrans.Parameters.Add("@CriadapeloRP", SqlDbType.SmallInt).Value = 0;
			cmdTrans.Parameters.Add("@AguardarRequisicao", SqlDbType.SmallInt).Value = 0;


			// On success the caller gets the number actually inserted, which can differ from
			// ultnumobra plus one.
			try
			{
				cmdTrans.ExecuteNonQuery();
				tmpResultados = numobranova;
			}
			catch (System.Exception excep)
			{
				tmpResultados = string.Format("exp_{0}", excep.Message);
			}

			return tmpResultados;
		}

	}
}
