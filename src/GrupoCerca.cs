/*
 * Group of Cerca records with its numeric key, extending Grupo.
 */
using System.Collections.Generic;

namespace ConsumidorIASWS
{
    class GrupoCerca : Grupo
    {
        public int idGrupoCerca;
        public List<Cerca> cercas = new List<Cerca>();
    }
}
