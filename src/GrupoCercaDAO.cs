/*
 * Finds or creates fence groups by name, and copies a fence definition profile's nineteen settings
 * into the caller's ref strings. buscar puts the looked-up id on the group and returns true only
 * for an id above zero. inserir adds a row holding just the name and does not set idGrupoCerca, so
 * the id is known only after another buscar. obtemPerfil queries by parameterised id, fills the
 * strings from the first row found, logs and rethrows any error, and always closes the reader.
 */
using System;
using System.Data.SqlClient;

namespace ConsumidorIASWS
{
    class GrupoCercaDAO
    {
        public static CSQL sql_princSE;
        public static CLog Log;

        public bool buscar(GrupoCerca grupo)
        {
            // Single quotes are doubled so the name stays one SQL literal. A null name is looked
            // up as the empty name rather than throwing.
            grupo.idGrupoCerca = (int)sql_princSE.ExecSqlRetLong(String.Format("select idGrupoCerca from tGrupoCerca where Nome = '{0}'", (grupo.nomeGrupo ?? "").Replace("'", "''")));
            return grupo.idGrupoCerca > 0;
        }

        public void inserir(GrupoCerca grupo)
        {
            // Only Nome is written here, and the group object is not updated with the new key.
            sql_princSE.Grava("tGrupoCerca", "idGrupoCerca", 0, new String[] { "Nome" }, grupo.nomeGrupo);
        }

        public void obtemPerfil(String IdPerfilDefinicao, ref String formato, ref String ladoA, ref String ladoB,
                                ref String tipoCerca, ref String entDeslacreBau,
                                ref String entDeslacreCabine, ref String entDeslacreCarreta,
                                ref String entLibPortas, ref String entDestrava, ref String entLibMov,
                                ref String entLacreBau, ref String entLacreCabine,
                                ref String entLacreCarreta, ref String entAcao, ref String saiLacreBau,
                                ref String saiLacreCabine, ref String saiLacreCarreta,
                                ref String saiAtivaRastreador, ref String saiAcao)
        {
            SqlDataReader reader = null;
            String query = "select * from tPerfilDefinicaoCerca where IdPerfilDefinicao = @Id";

            try
            {
                SqlCommand command = new SqlCommand(query, sql_princSE.conn);
                // IdPerfilDefinicao is parsed as an int before the query runs. Text that is not a
                // number throws, and the catch logs it and rethrows.
                command.Parameters.AddWithValue("@Id", int.Parse(IdPerfilDefinicao));

                reader = command.ExecuteReader();
                // Only the first matching row is read. With no match, all nineteen ref strings
                // keep whatever the caller passed in.
                if (reader.Read())
                {
                    // ToString on a NULL column gives an empty string, so missing settings come
                    // back as empty text instead of raising an error.
                    formato = reader["Formato"].ToString();
                    ladoA = reader["LadoA"].ToString();
                    ladoB = reader["LadoB"].ToString();
                    tipoCerca = reader["TipoCerca"].ToString();
                    entDeslacreBau = reader["EntDeslacreBau"].ToString();
                    entDeslacreCabine = reader["EntDeslacreCabine"].ToString();
                    entDeslacreCarreta = reader["EntDeslacreCarreta"].ToString();
                    entLibPortas = reader["EntLibPortas"].ToString();
                    entDestrava = reader["EntDestrava"].ToString();
                    entLibMov = reader["EntLibMov"].ToString();
                    entLacreBau = reader["EntLacreBau"].ToString();
                    entLacreCabine = reader["EntLacreCabine"].ToString();
                    entLacreCarreta = reader["EntLacreCarreta"].ToString();
                    entAcao = reader["EntAcao"].ToString();
                    saiLacreBau = reader["SaiLacreBau"].ToString();
                    saiLacreCabine = reader["SaiLacreCabine"].ToString();
                    saiLacreCarreta = reader["SaiLacreCarreta"].ToString();
                    saiAtivaRastreador = reader["SaiAtivaRastreador"].ToString();
                    saiAcao = reader["SaiAcao"].ToString();
                }
            }
            catch (Exception e)
            {
                Log.GravaLogNivel1(1, "[GrupoCercaDAO] [obtemPerfil] - ERRO]" + e.Message);
                Log.GravaLogNivel1(1, "[GrupoCercaDAO] [obtemPerfil] - ERRO]" + query);
                // The exception is rethrown unchanged after both log lines, so the caller's
                // handling still applies.
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    // Closing in finally releases the shared sql_princSE connection even after an
                    // error, so it can run the next command.
                    reader.Close();
                }
            }
        }
    }
}
