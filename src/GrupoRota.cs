/*
 * Group of Rota records with its numeric key, extending Grupo.
 */
using System.Collections.Generic;

namespace ConsumidorIASWS
{
    class GrupoRota : Grupo
    {
        public int idGrupoRota;
        public List<Rota> rotas = new List<Rota>();
    }
}
