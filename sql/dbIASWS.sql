CREATE TABLE tCmdCtrlIASWS01 (IdCmd int IDENTITY(1,1) PRIMARY KEY, TipoImportacao int, NumeroSequenciaCtrl varchar(20), Xml nvarchar(max), DHProcessamento datetime NULL);
CREATE TABLE tEvtPostCtrlIASWS01 (IdEvt int IDENTITY(1,1) PRIMARY KEY, IdBase int, ModCom varchar(20), DHEntrada datetime, Post nvarchar(max));
