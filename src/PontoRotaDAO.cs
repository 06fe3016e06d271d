/*
 * Deletes all tPontoRota rows of rota.idRota, then inserts each point with Ordem counting from 1.
 * An empty point list therefore leaves the route with no points.
 */
using System;

namespace ConsumidorIASWS
{
    class PontoRotaDAO
    {
        public static CSQL sql_princSE;
        public static CLog Log;

        // os pontos gravados substituem os pontos anteriores da rota, na ordem do XML
        internal void gravar(Rota rota)
        {
            sql_princSE.ExecSqlCmd(String.Format("delete from tPontoRota where idRota = {0}", rota.idRota));
            for (int ordem = 0; ordem < rota.pontos.Count; ordem++)
            {
                sql_princSE.Grava("tPontoRota", "idRota", 0, new String[] { "idRota", "Ordem", "Latitude", "Longitude" },
                    rota.idRota, ordem + 1, rota.pontos[ordem].latitude, rota.pontos[ordem].longitude);
            }
        }
    }
}
