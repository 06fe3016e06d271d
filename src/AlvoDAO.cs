/*
 * Reads and writes tAlvo rows keyed by their Nome and keeps their vehicle links in tAlvoVeic, all
 * through the static sql_princSE connection, which must be set before any call. A lookup that
 * finds nothing or fails yields 0. In that case gravar inserts a new row; otherwise it updates the
 * row it found.
 */
using System;

namespace ConsumidorIASWS
{
    class AlvoDAO
    {
        public static CSQL sql_princSE;
        public static CLog Log;

        /// <summary>
        /// Order matters: each name pairs with the value at the same position in gravar's call to
        /// Grava, so a new field must go into both lists at the same index.
        /// </summary>
        private static readonly String[] CAMPOS = { "idGrupoAlvo", "Nome", "Latitude", "Longitude", "RuaAvenida", "Bairro", "Cidade", "UF", "CEP",
            "Numero", "Fone1", "Fone2", "Fax", "Email", "Nabert_Alvo", "Tabert_Alvo", "Deseng_Alvo", "Tmanobra_Alvo", "Dmanobra_Alvo",
            "Tolerancia_Alvo", "PAbertBau", "PManobra" };

        public bool buscar(Alvo alvo)
        {
            alvo.idAlvo = buscarId(alvo.nome);
            return alvo.idAlvo > 0;
        }

        public bool buscarPorNome(String nomeAlvo)
        {
            return buscarId(nomeAlvo) > 0;
        }

        private int buscarId(String nome)
        {
            return (int)sql_princSE.ExecSqlRetLong(String.Format("select idAlvo from tAlvo where Nome = '{0}'", (nome ?? "").Replace("'", "''")));
        }

        internal void gravar(Alvo alvo)
        {
            // Sets alvo.idAlvo, overwriting whatever the caller put there. That value makes Grava
            // update (id > 0) or insert (0).
            buscar(alvo);
            sql_princSE.Grava("tAlvo", "idAlvo", alvo.idAlvo, CAMPOS, alvo.idGrupoAlvo, alvo.nome, alvo.latitude, alvo.longitude,
                alvo.ruaAvenida, alvo.bairro, alvo.cidade, alvo.UF, alvo.CEP, alvo.numero, alvo.fone1, alvo.fone2, alvo.fax, alvo.email,
                alvo.Nabert_Alvo, alvo.Tabert_Alvo, alvo.Deseng_Alvo, alvo.Tmanobra_Alvo, alvo.Dmanobra_Alvo, alvo.Tolerancia_Alvo,
                alvo.PAbertBau, alvo.PManobra);
        }

        internal void associarAlvoVeiculo(int idAlvo, int idterminal)
        {
            sql_princSE.ExecSqlCmd(String.Format("insert into tAlvoVeic (idAlvo, idVeiculo) select {0}, {1} where not exists (select 1 from tAlvoVeic where idAlvo = {0} and idVeiculo = {1})", idAlvo, idterminal));
        }

        internal void removerAssociacaoAlvoVeiculo(int idterminal)
        {
            sql_princSE.ExecSqlCmd(String.Format("delete from tAlvoVeic where idVeiculo = {0}", idterminal));
        }

        internal bool buscarAssociacaoAlvoVeiculo(int idAlvo, int idterminal)
        {
            return sql_princSE.ExecSqlRetLong(String.Format("select count(1) from tAlvoVeic where idAlvo = {0} and idVeiculo = {1}", idAlvo, idterminal)) > 0;
        }
    }
}
