/*
 * Holds the data of one tCerca row, which CercaDAO.gravar writes in CAMPOS order with idCerca as
 * the key. All profile fields are kept as text, and the getters render decimal-degree coordinates
 * as degrees, minutes and seconds.
 */
using System;

namespace ConsumidorIASWS
{
    class Cerca
    {
        public int idCerca;
        public int idGrupoCerca;
        public String nome, latitude, longitude, ruaAvenida, bairro, cidade, UF, CEP, numero, fone1, fone2, fax;

        // perfil de definição
        public String formato, ladoA, ladoB, tipoCerca, entDeslacreBau, entDeslacreCabine, entDeslacreCarreta, entLibPortas,
            entDestrava, entLibMov, entLacreBau, entLacreCabine, entLacreCarreta, entAcao, saiLacreBau, saiLacreCabine,
            saiLacreCarreta, saiAtivaRastreador, saiAcao;

        public String getLatitude()
        {
            return Metodos.ConverteCoordenada(latitude, TipoCoordenada.latitude);
        }

        public String getLongitude()
        {
            return Metodos.ConverteCoordenada(longitude, TipoCoordenada.longitude);
        }
    }
}
