/*
 * Tracks this program's liveness in the tDiagnostico row selected by CodigoPrograma.
 * SetaDataHoraCarga records load time and version and clears Finaliza.
 * SetaDataHoraUltimaAtualizacao then refreshes a heartbeat every 10 seconds until Finaliza is set,
 * and TemOutraInstanciaNoAr judges another instance by that heartbeat's age.
 */
using System;
using System.Linq;
using System.Threading;

namespace ConsumidorIASWS {
    class CDiagnostico
    {


        public CSQL sql_princMR;

        public UInt16 TempoAtualizacao;
        public UInt16 CodigoPrograma;
        public String Versao;

        //flag para finalizar a thread do diagnostico
        public bool Finaliza;


        public Boolean TemOutraInstanciaNoAr()
        {
            String StrSql;
            long r = 0;
            StrSql = "select isnull(datediff(ss,DataHoraUltimaAtualizacao,GetDate()),0) from tdiagnostico where CodigoPrograma=" + CodigoPrograma.ToString();
            r = sql_princMR.ExecSqlRetLong(StrSql);
            // r is the heartbeat age in seconds, and a null timestamp reads as 0; e.g. with
            // TempoAtualizacao 30, an age of 12 gives true and 45 gives false, so TempoAtualizacao
            // must exceed the 10 s refresh interval.
            if ((r > TempoAtualizacao) || (r == 0))
            {
                return false;
            }
            return true;
        }

        public void SetaDataHoraUltimaAtualizacao()
        {
            while (true)
            {
                String StrSql = "update tDiagnostico set DataHoraUltimaAtualizacao=GetDate() where CodigoPrograma=" + CodigoPrograma.ToString();
                sql_princMR.ExecSqlCmd(StrSql);

                Thread.Sleep(10000);
                // Finaliza is checked only after the sleep, so stopping can take up to 10 seconds.
                if (Finaliza)
                    break;
            }
        }

        public void SetaDataHoraCarga()
        {
            String StrSql = "update tDiagnostico set DataHoraCarga=GetDate(),versao='" + (Versao ?? "").Replace("'", "''") + "',Ativo=1 where CodigoPrograma=" + CodigoPrograma.ToString();
            sql_princMR.ExecSqlCmd(StrSql);

            Finaliza = false;
        }

    }
}
