/*
 * One route: its keys, name, integer tolerance and an ordered list of points that starts empty.
 */
using System;
using System.Collections.Generic;

namespace ConsumidorIASWS
{
    class Rota
    {
        public int idRota;
        public int idGrupoRota;
        public String nome;
        public int tolerancia;
        public List<PontoRota> pontos = new List<PontoRota>();
    }
}
