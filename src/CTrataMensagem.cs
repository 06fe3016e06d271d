/*
 * Polls tCmdCtrlIASWS01 for rows with no DHProcessamento, in IdCmd order. Each row's Xml and
 * NumeroSequenciaCtrl go to the importer that the factory returns for its TipoImportacao, and the
 * row is then stamped as processed. A pass repeats about once a second until Finaliza is set. Two
 * connections are needed: sql_princBase keeps the reader open for the whole pass, while
 * sql_princBase2 runs the updates. A row is stamped even when it has no importer or its import
 * throws, so a failing message is not picked up again.
 */
using System;
using System.Data.SqlClient;
using System.Threading;

namespace ConsumidorIASWS
{
    class CTrataMensagem
    {
        public CSQL sql_princBase;
        public CSQL sql_princBase2;
        public CLog Log;

        //flag para finalizar a thread das mensagens
        public bool Finaliza;

        public void LoopingMensagens()
        {
            // Finaliza is read only between passes, so the loop stops after the current batch and
            // its one-second sleep.
            while (!Finaliza)
            {
                SqlDataReader reader = null;
                try
                {
                    SqlCommand command = new SqlCommand("select IdCmd, TipoImportacao, NumeroSequenciaCtrl, Xml from tCmdCtrlIASWS01 where DHProcessamento is null order by IdCmd", sql_princBase.conn);
                    reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        try
                        {
                            // A NULL TipoImportacao reads as an empty string, so int.Parse throws
                            // here. The inner catch logs it, and the row is still stamped below.
                            int tipo = int.Parse(reader["TipoImportacao"].ToString());
                            Importador importador = TratadorPacotesFactory.getInstance().getImportador(tipo);
                            if (importador == null)
                                Log.GravaLogNivel1(1, String.Format("[CTrataMensagem] Mensagem {0} com TipoImportacao {1} sem importador", reader["IdCmd"], tipo));
                            else
                            {
                                importador.executar(reader["Xml"].ToString(), reader["NumeroSequenciaCtrl"].ToString());
                                Log.GravaLogNivel1(1, String.Format("[CTrataMensagem] Mensagem {0} tratada, TipoImportacao {1}", reader["IdCmd"], tipo));
                            }
                        }
                        catch (Exception e)
                        {
                            Log.GravaLogNivel1(1, String.Format("[CTrataMensagem] [LoopingMensagens] - ERRO] Mensagem {0}: {1}", reader["IdCmd"], e.Message));
                        }
                        // This sits outside the inner try so that rows with no importer or a
                        // failed import are also marked. It uses the second connection because
                        // this one is still reading.
                        sql_princBase2.ExecSqlCmd("update tCmdCtrlIASWS01 set DHProcessamento=GetDate() where IdCmd=" + reader["IdCmd"]);
                    }
                }
                catch (Exception e)
                {
                    Log.GravaLogNivel1(1, "[CTrataMensagem] [LoopingMensagens] - ERRO]" + e.Message);
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                }
                // The pause also spaces out attempts after an outer error, such as a failed query.
                Thread.Sleep(1000);
            }
        }
    }
}
