-- Sellers family: the ECN hub's received files TemRecibosPorProcessar counts (emissor SE1, receptor SF1).
INSERT INTO FicheirosRecebe (Emissor, Receptor, Tipo, Processada) VALUES ('SE1', 'SF1', '5015', 'N')
INSERT INTO FicheirosRecebe (Emissor, Receptor, Tipo, Processada) VALUES ('SE1', 'SF1', '5015', 'N')
INSERT INTO FicheirosRecebe (Emissor, Receptor, Tipo, Processada) VALUES ('SE1', 'SF1', '5015', 'S')
INSERT INTO FicheirosRecebe (Emissor, Receptor, Tipo, Processada) VALUES ('SE1', 'SF1', '5016', 'N')
