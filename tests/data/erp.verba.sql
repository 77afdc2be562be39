-- Verb@/AVVendedor family (keys VA*): customers and postal codes in two districts for the AVVendedor file and its pre-import.
INSERT INTO TabPostal (Codigo, Descricao, Distrito) VALUES ('4700-001', 'Braga', 'Verba Norte')
INSERT INTO TabPostal (Codigo, Descricao, Distrito) VALUES ('4710-002', 'Braga', 'Verba Norte')
INSERT INTO TabPostal (Codigo, Descricao, Distrito) VALUES ('1000-001', 'Lisboa', 'Verba Sul')
INSERT INTO Clientes (Codigo, Descricao, CodPost, Contribuinte, Situacao, LimiteCredito) VALUES ('VA1', 'Cliente Verba Norte', '4700-001', '509111111', 'V1', 250)
INSERT INTO Clientes (Codigo, Descricao, CodPost, Contribuinte, Situacao, LimiteCredito) VALUES ('VA2', 'Cliente Verba Sul', '1000-001', '509222222', 'V1', 100)
