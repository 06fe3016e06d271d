/*
 * Holds the data of one tAlvo row. AlvoDAO.gravar writes every field except idAlvo, which is the
 * key. The getters turn the decimal-degree coordinate text into degrees, minutes and seconds
 * through Metodos.ConverteCoordenada.
 */
using System;

namespace ConsumidorIASWS
{
    class Alvo
    {
        public int idAlvo;
        public int idGrupoAlvo;
        public String nome, latitude, longitude, ruaAvenida, bairro, cidade, UF, CEP, numero, fone1, fone2, fax, email;

        // perfil de definição
        public int Nabert_Alvo, Tabert_Alvo, Deseng_Alvo, Tmanobra_Alvo, Dmanobra_Alvo, Tolerancia_Alvo, PAbertBau, PManobra;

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
