-- AUtil offline jobs (tests/AUtilOfflineTests.cs): products AUP1 (plain), AUP2 (lot), AUP3 (variant), warehouses AU1/AU2, user AU.
INSERT INTO ParamGeral (ZerarProduto, CasaDec, CasaDecPreco, CasaDecQuant, NomeEmpresa, ControlaQuant, ControlaQuant_Diversos, ControlaQuant_Servicos, ControlaQuant_Portes) VALUES (0, 2, 2, 2, 'Empresa', 1, 0, 0, 0)
GO
INSERT INTO TabIva (Codigo, Taxa, Incluido, TaxaCustos) VALUES ('AU', 23, 0, 0)
INSERT INTO Armazens (Codigo, Descricao, IgnoraCtrlExistencia) VALUES ('AU1', 'Armazem AU1', 0)
INSERT INTO Armazens (Codigo, Descricao, IgnoraCtrlExistencia) VALUES ('AU2', 'Armazem AU2', 1)
INSERT INTO Utilizador (Codigo, Login, Password) VALUES ('AU', 'autil', 'x')
INSERT INTO UtilConfGeral (Utilizador, Armazem, ArmazemVendedor, VendedorUtil, AltArmazem) VALUES ('AU', 'AU2', 'AU1', 'AU', 1)
INSERT INTO Produtos (Codigo, Descricao, UnidadeVenda, PrecoVenda1, IvaTabVenda, Lote, Referencia, Medic, FormulaLote, ControlaDataValidade_Fabrico, OutUnidades, CtrlExistencia, Servico, Portes, Observa) VALUES ('AUP1', 'Parafuso AU', 'UN', 1.5, 'AU', 0, '0', 0, 0, 0, 0, 1, 0, 0, 'obs AUP1')
INSERT INTO Produtos (Codigo, Descricao, UnidadeVenda, PrecoVenda1, IvaTabVenda, Lote, Referencia, Medic, FormulaLote, ControlaDataValidade_Fabrico, OutUnidades, CtrlExistencia, Servico, Portes) VALUES ('AUP2', 'Tinta AU', 'LT', 9.9, 'AU', 1, '0', 0, 0, 1, 0, 1, 0, 0)
INSERT INTO Produtos (Codigo, Descricao, UnidadeVenda, PrecoVenda1, IvaTabVenda, Lote, Referencia, Medic, FormulaLote, ControlaDataValidade_Fabrico, OutUnidades, CtrlExistencia, Servico, Portes) VALUES ('AUP3', 'Camisa AU', 'UN', 20, 'AU', 0, '1', 0, 0, 0, 0, 1, 0, 0)
INSERT INTO ProdutosImpostos (Produto, Codigo, ValorUnitario, Factor1, Factor2, Factor3, Incid_Iliquido, Incid_Desconto, ValorResulSujeitoIVA, CalculaPrecoZero) VALUES ('AUP1', 'AUI', 0.1, 1, 1, 1, 0, 0, 1, 0)
INSERT INTO TabLotes (Codigo, Descricao, Produto, DataValidade, DataFabrico) VALUES ('AUL1', 'Lote AUL1', 'AUP2', '2027-12-31', '2026-01-01')
INSERT INTO MovProduto (Codigo, Tipo, Armazem, Localizacao, Lote, Estacao, Sexo, Referencia, Modelo, Cor, Tamanho, Comprimento, Fornece, Chave, QuantNormal, AfectaStk) VALUES ('AUP1', 'AUE', 'AU1', '', '', '', '', '', '', '', '', '', '', '', 10, 'E+')
INSERT INTO MovProduto (Codigo, Tipo, Armazem, Localizacao, Lote, Estacao, Sexo, Referencia, Modelo, Cor, Tamanho, Comprimento, Fornece, Chave, QuantNormal, AfectaStk) VALUES ('AUP1', 'AUS', 'AU1', '', '', '', '', '', '', '', '', '', '', '', 3, 'E-')
INSERT INTO MovProduto (Codigo, Tipo, Armazem, Localizacao, Lote, DataFabrico, DataValidade, Estacao, Sexo, Referencia, Modelo, Cor, Tamanho, Comprimento, Fornece, Chave, QuantNormal, AfectaStk) VALUES ('AUP2', 'AUE', 'AU1', '', 'AUL1', '2026-01-01', '2027-12-31', '', '', '', '', '', '', '', '', '', 5, 'E+')
INSERT INTO MovProduto (Codigo, Tipo, Armazem, Localizacao, Lote, Estacao, Sexo, Referencia, Modelo, Cor, Tamanho, Comprimento, Fornece, Chave, QuantNormal, AfectaStk) VALUES ('AUP3', 'AUE', 'AU2', '', '', '', '', 'R1', '', 'AZ', 'M', '', '', 'AUP3R1AZM', 4, 'E+')
GO
