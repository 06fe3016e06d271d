/*
 * One route point with its coordinates kept as text, stored by PontoRotaDAO.
 */
using System;

namespace ConsumidorIASWS
{
    class PontoRota
    {
        public String latitude, longitude;
    }
}
