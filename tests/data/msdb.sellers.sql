-- Sellers family: the SQL Agent job SQLToDevice starts for seller S2 when TabJobs holds no step for it.
INSERT INTO sysjobs (job_id, name) VALUES ('5e11e500-0000-0000-0000-000000000002', 'erp - Export to PDA - (Vendedor S2)')
INSERT INTO sysjobsteps (job_id, step_id, database_name, command) VALUES ('5e11e500-0000-0000-0000-000000000002', 1, 'erp', 'Insert into PDA_Config (Vendedor, NomeEmpresa, VendedorDescricao, DecimaisPreco) Values (''S2'', ''Sellers Lda'', ''Vendedor S2'', 2)')
