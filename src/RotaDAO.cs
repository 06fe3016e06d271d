/*
 * Writes and looks up routes and their vehicle links through the shared connection in sql_princSE.
 * Writes build stored-procedure calls as text and run them with ExecSqlCmd. Lookups open a reader
 * on sql_princSE.conn, keep the last value read and turn it into a bool. Lookup errors are logged
 * through Log and not rethrown, so a lookup that fails before any row is read returns false.
 */
using System;
using System.Linq;
using System.Data.SqlClient;

namespace ConsumidorIASWS
{
    class RotaDAO
    {
        /// <summary>
        /// Both fields are shared by every instance and must be assigned before any method runs,
        /// since no method checks them.
        /// </summary>
        public static CSQL sql_princSE;
        public static CLog Log;

        internal void gravar(Rota rota)
        {

            String query;

            // A null name is sent as an empty string, and each single quote is doubled so the name
            // stays inside its SQL literal: a'b is sent as 'a''b'. The other two values are
            // inserted exactly as they format.
            query = String.Format("EXEC spGravarRota {0},'{1}',{2}", rota.idGrupoRota, (rota.nome ?? "").Replace("'", "''"), rota.tolerancia);

            sql_princSE.ExecSqlCmd(query);
        }
        internal void associarRotaVeiculo(int idRota, int idterminal)
        {

            String query;

            // The procedure receives the terminal first and the route second, the reverse of this
            // method's parameter order.
            query = String.Format("EXEC spAssociaRotaVeiculo {0}, {1}", idterminal, idRota);

            sql_princSE.ExecSqlCmd(query);
        }

        internal void removerAssociacaoRotaVeiculo(int idterminal)
        {

            String query;

            query = String.Format("EXEC spRemoverAssociacaoRotaVeiculo {0}", idterminal);

            sql_princSE.ExecSqlCmd(query);
        }

        public bool buscar(Rota rota){

            SqlCommand command;

            SqlDataReader reader = null;
            String query;

            // The id is reset first, so a name with no match leaves -1 on the passed route, where
            // the caller can read it after the call.
            rota.idRota = -1;

            query = "select idRota from tRota where Nome = @Nome ";

                 try
                 {
                     command = new SqlCommand(query, sql_princSE.conn);
                     command.Parameters.AddWithValue("@Nome", (object)rota.nome ?? DBNull.Value);

                     reader = command.ExecuteReader();
                     // If several routes share the name, the id from the last row read is the one
                     // kept.
                     while (reader.Read())
                     {
                         rota.idRota = int.Parse(reader["idRota"].ToString());
                     }

                     reader.Close();
                 }
                 catch (Exception e)
                 {
                     Log.GravaLogNivel1(1, "[RotaDAO] [buscar] - ERRO]" + e.Message);
                     Log.GravaLogNivel1(1, "[RotaDAO] [buscar] - ERRO]" + query);
                 }
                 finally
                 {
                     if (reader != null)
                     {
                         reader.Close();
                     }
                 }

            // An id of 0 or below counts as not found, even when a row held that value.
            return rota.idRota > 0;
        }

        public bool buscarPorNome(string nomeRota)
        {

            SqlCommand command;

            SqlDataReader reader = null;
            String query;

            // This is the same lookup as buscar, but the id stays local, so only the bool reaches
            // the caller and no route object is changed.
            int idRota = -1;

            query = "select idRota from tRota where Nome = @Nome ";

            try
            {
                command = new SqlCommand(query, sql_princSE.conn);
                command.Parameters.AddWithValue("@Nome", (object)nomeRota ?? DBNull.Value);

                reader = command.ExecuteReader();
                while (reader.Read())
                {
                    idRota = int.Parse(reader["idRota"].ToString());
                }

                reader.Close();
            }
            catch (Exception e)
            {
                Log.GravaLogNivel1(1, "[RotaDAO] [buscarPorNome] - ERRO]" + e.Message);
                Log.GravaLogNivel1(1, "[RotaDAO] [buscarPorNome] - ERRO]" + query);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                 }
            }

            return idRota > 0;
        }

        internal bool buscarAssociacaoRotaVeiculo(int idRota, int idterminal)
        {
            SqlCommand command;

            SqlDataReader reader = null;
            String query;

            int total = 0;

            // count(1) returns one row, so total is 0 or the number of matching links, and any
            // positive count reads as linked.
            query = String.Format("select count(1) as total from tRotaVeic where idRota = {0} and idVeiculo = {1} ", idRota, idterminal);

            try
            {
                command = new SqlCommand(query, sql_princSE.conn);

                reader = command.ExecuteReader();
                while (reader.Read())
                {
                    total = int.Parse(reader["total"].ToString());
                }

                reader.Close();
            }
            catch (Exception e)
            {
                Log.GravaLogNivel1(1, "[AlvoDAO] [buscarAssociacaoRotaVeiculo] - ERRO]" + e.Message);
                Log.GravaLogNivel1(1, "[AlvoDAO] [buscarAssociacaoRotaVeiculo] - ERRO]" + query);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return total > 0;
        }
    }
}
