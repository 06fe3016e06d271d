CREATE TABLE tVeiculo (idTerminal int PRIMARY KEY);
CREATE TABLE tDiagnostico (CodigoPrograma int PRIMARY KEY, versao varchar(20), Ativo int, DataHoraCarga datetime NULL, DataHoraUltimaAtualizacao datetime NULL);
INSERT INTO tVeiculo (idTerminal) VALUES (161);
INSERT INTO tDiagnostico (CodigoPrograma) VALUES (37);
