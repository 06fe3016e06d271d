/*
 * Group of Alvo records with its numeric key, extending Grupo.
 */
using System.Collections.Generic;

namespace ConsumidorIASWS
{
    class GrupoAlvo : Grupo
    {
        public int idGrupoAlvo;
        public List<Alvo> alvos = new List<Alvo>();
    }
}
