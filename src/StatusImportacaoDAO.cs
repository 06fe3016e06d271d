/*
 * Stores a status XML as a new row with fixed base 600, module ModCom01 and the server's current
 * time, doubling its single quotes and sending null as empty.
 */
using System;

namespace ConsumidorIASWS
{
    class StatusImportacaoDAO
    {
        public static CSQL sql_princBase;
        public static CLog Log;

        public void gravar(string xml_status)
        {
            String query;     

            query = String.Format("INSERT INTO tEvtPostCtrlIASWS01 (IdBase,ModCom,DHEntrada,Post) VALUES (600, 'ModCom01', GETDATE(), '{0}')", (xml_status ?? "").Replace("'", "''"));

            sql_princBase.ExecSqlCmd(query);
        }
    }
}
