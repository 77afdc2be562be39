-- Version of the ERP library that GetListaActualizacoes compares with a package's ParentVersion (5.3.0).
INSERT INTO Actualiza (Versao) VALUES ('000500030000')
