/*
 * Shared fields of the group classes. The three setters use int.Parse, so null or non-numeric text
 * throws instead of leaving the default. IdTerminal starts as an empty list, not null.
 */
using System;
using System.Collections.Generic;

namespace ConsumidorIASWS
{
    // o que os grupos de cercas, alvos e rotas têm em comum
    class Grupo
    {
        public String nomeGrupo;
        public String numSequenciaCtrl;
        public int acaoNovos;
        public int acaoCadastrados;
        public int associacaoVeiculos;
        public List<int> IdTerminal = new List<int>();

        public void setAcaoNovos(String valor)
        {
            acaoNovos = int.Parse(valor);
        }

        public void setAcaoCadastrados(String valor)
        {
            acaoCadastrados = int.Parse(valor);
        }

        public void setAssociacaoVeiculo(String valor)
        {
            associacaoVeiculos = int.Parse(valor);
        }
    }
}
