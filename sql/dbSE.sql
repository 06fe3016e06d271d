CREATE TABLE tGrupoCerca (idGrupoCerca int IDENTITY(1,1) PRIMARY KEY, Nome varchar(100));
CREATE TABLE tCerca (idCerca int IDENTITY(1,1) PRIMARY KEY, idGrupoCerca int, Nome varchar(100), Latitude varchar(20), Longitude varchar(20),
    RuaAvenida varchar(100), Bairro varchar(50), Cidade varchar(50), UF varchar(2), CEP varchar(9), Numero varchar(10), Fone1 varchar(20), Fone2 varchar(20), Fax varchar(20),
    Formato varchar(10), LadoA varchar(10), LadoB varchar(10), TipoCerca varchar(10), EntDeslacreBau varchar(10), EntDeslacreCabine varchar(10), EntDeslacreCarreta varchar(10),
    EntLibPortas varchar(10), EntDestrava varchar(10), EntLibMov varchar(10), EntLacreBau varchar(10), EntLacreCabine varchar(10), EntLacreCarreta varchar(10), EntAcao varchar(10),
    SaiLacreBau varchar(10), SaiLacreCabine varchar(10), SaiLacreCarreta varchar(10), SaiAtivaRastreador varchar(10), SaiAcao varchar(10));
CREATE TABLE tPerfilDefinicaoCerca (IdPerfilDefinicao int IDENTITY(1,1) PRIMARY KEY,
    Formato varchar(10), LadoA varchar(10), LadoB varchar(10), TipoCerca varchar(10), EntDeslacreBau varchar(10), EntDeslacreCabine varchar(10), EntDeslacreCarreta varchar(10),
    EntLibPortas varchar(10), EntDestrava varchar(10), EntLibMov varchar(10), EntLacreBau varchar(10), EntLacreCabine varchar(10), EntLacreCarreta varchar(10), EntAcao varchar(10),
    SaiLacreBau varchar(10), SaiLacreCabine varchar(10), SaiLacreCarreta varchar(10), SaiAtivaRastreador varchar(10), SaiAcao varchar(10));
CREATE TABLE tCercaVeic (idCerca int, idVeiculo int);
CREATE TABLE tGrupoAlvo (idGrupoAlvo int IDENTITY(1,1) PRIMARY KEY, Nome varchar(100));
CREATE TABLE tAlvo (idAlvo int IDENTITY(1,1) PRIMARY KEY, idGrupoAlvo int, Nome varchar(100), Latitude varchar(20), Longitude varchar(20),
    RuaAvenida varchar(100), Bairro varchar(50), Cidade varchar(50), UF varchar(2), CEP varchar(9), Numero varchar(10), Fone1 varchar(20), Fone2 varchar(20), Fax varchar(20), Email varchar(100),
    Nabert_Alvo int, Tabert_Alvo int, Deseng_Alvo int, Tmanobra_Alvo int, Dmanobra_Alvo int, Tolerancia_Alvo int, PAbertBau int, PManobra int);
CREATE TABLE tPerfilDefinicaoAlvo (IdPerfilDefinicao int IDENTITY(1,1) PRIMARY KEY,
    Nabert_Alvo int, Tabert_Alvo int, Deseng_Alvo int, Tmanobra_Alvo int, Dmanobra_Alvo int, Tolerancia_Alvo int, PAbertBau int, PManobra int);
CREATE TABLE tAlvoVeic (idAlvo int, idVeiculo int);
CREATE TABLE tGrupoRota (idGrupoRota int IDENTITY(1,1) PRIMARY KEY, Nome varchar(100));
CREATE TABLE tRota (idRota int IDENTITY(1,1) PRIMARY KEY, idGrupoRota int, Nome varchar(100), Tolerancia int);
CREATE TABLE tPontoRota (idRota int, Ordem int, Latitude varchar(20), Longitude varchar(20));
CREATE TABLE tRotaVeic (idRota int, idVeiculo int);
GO
CREATE PROCEDURE spGravarRota @idGrupoRota int, @Nome varchar(100), @Tolerancia int AS
UPDATE tRota SET idGrupoRota = @idGrupoRota, Tolerancia = @Tolerancia WHERE Nome = @Nome;
INSERT INTO tRota (idGrupoRota, Nome, Tolerancia) SELECT @idGrupoRota, @Nome, @Tolerancia WHERE NOT EXISTS (SELECT 1 FROM tRota WHERE Nome = @Nome);
GO
CREATE PROCEDURE spAssociaRotaVeiculo @idVeiculo int, @idRota int AS
INSERT INTO tRotaVeic (idRota, idVeiculo) SELECT @idRota, @idVeiculo WHERE NOT EXISTS (SELECT 1 FROM tRotaVeic WHERE idRota = @idRota AND idVeiculo = @idVeiculo);
GO
CREATE PROCEDURE spRemoverAssociacaoRotaVeiculo @idVeiculo int AS
DELETE FROM tRotaVeic WHERE idVeiculo = @idVeiculo;
