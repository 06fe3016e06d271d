/*
 * Checks whether a terminal id exists in the vehicle table reached through sql_princMR, and logs
 * any query error without rethrowing it.
 */
using System;
using System.Linq;
using System.Data.SqlClient;

namespace ConsumidorIASWS
{
    class VeiculoDAO
    {
        public static CSQL sql_princMR = null;
        public static CLog Log = null;

        public bool buscar(int idTerminal)
        {

            SqlCommand command;

            SqlDataReader reader = null;
            String query;

            // The query is built before idTerminal is reset, so it still holds the caller's id.
            // From then on the parameter holds the id read back.
            query = String.Format("select idTerminal from tVeiculo where idTerminal = {0} ", idTerminal);
            idTerminal = -1;

                 try
                 {
                     command = new SqlCommand(query, sql_princMR.conn);

                     reader = command.ExecuteReader();
                     while (reader.Read())
                     {
                         idTerminal = int.Parse(reader["idTerminal"].ToString());
                     }

                     reader.Close();
                 }
                 catch (Exception e)
                 {
                     Log.GravaLogNivel1(1, "[VeiculoDAO] [buscar] - ERRO]" + e.Message);
                     Log.GravaLogNivel1(1, "[VeiculoDAO] [buscar] - ERRO]" + query);
                 }
                 finally
                 {
                     if (reader != null)
                     {
                         reader.Close();
                     }
                 }

            // The terminal counts as found only if the id read back is positive. buscar(0) returns
            // false even when a row with 0 exists, and an error before any row leaves -1.
            return idTerminal > 0;
        }
    }
}
