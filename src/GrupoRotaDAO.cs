/*
 * buscar finds a tGrupoRota row by Nome and stores its id in the group, or 0 when absent. inserir
 * adds a row holding only the name; it passes id 0, so Grava always builds an insert.
 */
using System;

namespace ConsumidorIASWS
{
    class GrupoRotaDAO
    {
        public static CSQL sql_princSE;
        public static CLog Log;

        public bool buscar(GrupoRota grupo)
        {
            grupo.idGrupoRota = (int)sql_princSE.ExecSqlRetLong(String.Format("select idGrupoRota from tGrupoRota where Nome = '{0}'", (grupo.nomeGrupo ?? "").Replace("'", "''")));
            return grupo.idGrupoRota > 0;
        }

        public void inserir(GrupoRota grupo)
        {
            sql_princSE.Grava("tGrupoRota", "idGrupoRota", 0, new String[] { "Nome" }, grupo.nomeGrupo);
        }
    }
}
