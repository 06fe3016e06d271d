/*
 * Finds or creates target groups by name, and copies a target definition profile's eight integer
 * settings into the caller's ref variables. buscar stores the looked-up id on the group and
 * returns whether it is above zero. inserir writes only the name and leaves idGrupoAlvo as it was.
 * obtemPerfil reads with a parameterised id, logs and rethrows any failure, and closes its reader
 * in every case.
 */
using System;
using System.Data.SqlClient;

namespace ConsumidorIASWS
{
    class GrupoAlvoDAO
    {
        public static CSQL sql_princSE;
        public static CLog Log;

        public bool buscar(GrupoAlvo grupo)
        {
            // Apostrophes are doubled to keep the name inside the string literal, and a null name
            // is searched as the empty name. Any id not above zero counts as not found.
            grupo.idGrupoAlvo = (int)sql_princSE.ExecSqlRetLong(String.Format("select idGrupoAlvo from tGrupoAlvo where Nome = '{0}'", (grupo.nomeGrupo ?? "").Replace("'", "''")));
            return grupo.idGrupoAlvo > 0;
        }

        public void inserir(GrupoAlvo grupo)
        {
            sql_princSE.Grava("tGrupoAlvo", "idGrupoAlvo", 0, new String[] { "Nome" }, grupo.nomeGrupo);
        }

        public void obtemPerfil(String IdPerfilDefinicao, ref int Nabert_Alvo, ref int Tabert_Alvo, ref int Deseng_Alvo, ref int Tmanobra_Alvo,
                                ref int Dmanobra_Alvo, ref int Tolerancia_Alvo, ref int PAbertBau, ref int PManobra)
        {
            SqlDataReader reader = null;
            String query = "select * from tPerfilDefinicaoAlvo where IdPerfilDefinicao = @Id";

            try
            {
                SqlCommand command = new SqlCommand(query, sql_princSE.conn);
                // The id arrives as text. A non-numeric value throws before the query runs, and
                // that error is logged and rethrown like any other.
                command.Parameters.AddWithValue("@Id", int.Parse(IdPerfilDefinicao));

                reader = command.ExecuteReader();
                // Only the first row is used. If no profile has this id, every ref argument keeps
                // the caller's value.
                if (reader.Read())
                {
                    // Convert.ToInt32 throws on a NULL column, so a profile with an empty setting
                    // fails the whole call.
                    Nabert_Alvo = Convert.ToInt32(reader["Nabert_Alvo"]);
                    Tabert_Alvo = Convert.ToInt32(reader["Tabert_Alvo"]);
                    Deseng_Alvo = Convert.ToInt32(reader["Deseng_Alvo"]);
                    Tmanobra_Alvo = Convert.ToInt32(reader["Tmanobra_Alvo"]);
                    Dmanobra_Alvo = Convert.ToInt32(reader["Dmanobra_Alvo"]);
                    Tolerancia_Alvo = Convert.ToInt32(reader["Tolerancia_Alvo"]);
                    PAbertBau = Convert.ToInt32(reader["PAbertBau"]);
                    PManobra = Convert.ToInt32(reader["PManobra"]);
                }
            }
            catch (Exception e)
            {
                Log.GravaLogNivel1(1, "[GrupoAlvoDAO] [obtemPerfil] - ERRO]" + e.Message);
                Log.GravaLogNivel1(1, "[GrupoAlvoDAO] [obtemPerfil] - ERRO]" + query);
                // The bare throw keeps the original stack trace, so the caller still sees the
                // failure after it is logged.
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }
    }
}
