/*
 * Tests the start-up parts. The diagnostic row for program 37 in tDiagnostico is checked for its
 * load marking and its heartbeat. The log file gets a line, and the message loop is run over
 * tCmdCtrlIASWS01. The heartbeat and the loop run on their own threads and are stopped by setting
 * Finaliza and joining, so each test ends with its thread finished.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace ConsumidorIASWS.Tests
{
    public class InicioTests : Base
    {
        /// <summary>
        /// The log file is expected next to the test binaries under this name.
        /// </summary>
        private static String ArquivoLog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConsumidorIASWS.log");

        [Fact]
        public void DiagnosticoMarcaCargaEBateAoVivo()
        {
            CDiagnostico diagnostico = new CDiagnostico();
            diagnostico.sql_princMR = Conecta("dbZalnono");
            diagnostico.Versao = "1.00.004";
            diagnostico.CodigoPrograma = 37;
            diagnostico.TempoAtualizacao = 5;
            // After marking the load, the row must show the version with Ativo 1 and a
            // DataHoraCarga within two seconds of the server clock. A NULL gives 99, which fails
            // the range check.
            diagnostico.SetaDataHoraCarga();
            Assert.Equal("1.00.004|1", Le(mr, "select versao, Ativo from tDiagnostico where CodigoPrograma = 37"));
            Assert.InRange(mr.ExecSqlRetLong("select isnull(datediff(ss, DataHoraCarga, GetDate()), 99) from tDiagnostico where CodigoPrograma = 37"), 0, 2);

            Thread batimento = new Thread(diagnostico.SetaDataHoraUltimaAtualizacao);
            batimento.Start();
            // The wait gives the heartbeat thread time to write at least once, and a recent update
            // then counts as another running instance.
            Thread.Sleep(2500);
            Assert.True(diagnostico.TemOutraInstanciaNoAr());

            // Backdating the last update by a minute makes it stale, so the check turns false
            // while the thread is still running.
            mr.ExecSqlCmd(String.Format("update tDiagnostico set DataHoraUltimaAtualizacao = '{0:yyyy-MM-dd HH:mm:ss}' where CodigoPrograma = 37", DateTime.Now.AddMinutes(-1)));
            Assert.False(diagnostico.TemOutraInstanciaNoAr());
            diagnostico.Finaliza = true;
            batimento.Join();
        }

        [Fact]
        public void LogGravaLinhaComDataNoArquivo()
        {
            String texto = Unico("linha de teste");
            Log.GravaLogNivel1(1, texto);
            String[] linhas = File.ReadAllLines(ArquivoLog);
            // The last line starts with today's date as dd/MM/yyyy plus a space, which is 11
            // characters, and ends with the text.
            Assert.Equal(DateTime.Now.ToString("dd/MM/yyyy") + " ", linhas[linhas.Length - 1].Substring(0, 11));
            Assert.EndsWith(" " + texto, linhas[linhas.Length - 1]);
        }

        [Fact]
        public void LoopingTrataMensagensPendentesEMarcaProcessadas()
        {
            String grupo = Unico("Grupo loop");
            String xml = Grupo("Rota", grupo, 0, 0, Rota(Unico("Rota loop"), 10, "-23.5", "-23.6"), "00A1");
            // Three pending rows are added: a NULL type that fails int.Parse, a route message, and
            // type 99 with no importer. All three must end up stamped.
            iasws.ExecSqlCmd("insert into tCmdCtrlIASWS01 (TipoImportacao, NumeroSequenciaCtrl, Xml) values (null, '500', '<x/>')");
            iasws.ExecSqlCmd(String.Format("insert into tCmdCtrlIASWS01 (TipoImportacao, NumeroSequenciaCtrl, Xml) values (3, '501', '{0}')", xml));
            iasws.ExecSqlCmd("insert into tCmdCtrlIASWS01 (TipoImportacao, NumeroSequenciaCtrl, Xml) values (99, '502', '<x/>')");

            CTrataMensagem trataMensagem = new CTrataMensagem();
            trataMensagem.sql_princBase = Conecta("dbIASWS");
            trataMensagem.sql_princBase2 = Conecta("dbIASWS");
            trataMensagem.Log = Log;
            Thread mensagens = new Thread(trataMensagem.LoopingMensagens);
            mensagens.Start();
            // Polls up to 50 times at 200 ms, about ten seconds, until no row is pending.
            for (int i = 0; i < 50 && iasws.ExecSqlRetLong("select count(1) from tCmdCtrlIASWS01 where DHProcessamento is null") > 0; i++)
                Thread.Sleep(200);
            trataMensagem.Finaliza = true;
            mensagens.Join();

            Assert.Equal(0, iasws.ExecSqlRetLong("select count(1) from tCmdCtrlIASWS01 where DHProcessamento is null"));
            Assert.Contains("<NumeroSequenciaCtrl>501</NumeroSequenciaCtrl><DataHoraEm>", Le(iasws, "select Post from tEvtPostCtrlIASWS01"));
            Assert.Contains("<NomeGrupo>" + grupo + "</NomeGrupo>", Le(iasws, "select Post from tEvtPostCtrlIASWS01"));
            // The missing-importer case shows up only in the log file, not in the status posts.
            Assert.Contains("TipoImportacao 99 sem importador", File.ReadAllText(ArquivoLog));
        }
    }
}
