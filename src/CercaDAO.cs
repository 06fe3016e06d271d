/*
 * Finds tCerca rows by Nome, inserts or updates them, and maintains their vehicle links in
 * tCercaVeic, using the static sql_princSE, which must be set first. A name lookup that finds
 * nothing or fails yields 0, so gravar inserts in that case and updates otherwise. If two rows
 * share a Nome, the lookup takes the first value the query returns.
 */
using System;

namespace ConsumidorIASWS
{
    class CercaDAO
    {
        public static CSQL sql_princSE;
        public static CLog Log;

        /// <summary>
        /// Each name pairs with the value at the same position in gravar's call to Grava, from
        /// idGrupoCerca through saiAcao. Reordering either list alone puts values into the wrong
        /// columns.
        /// </summary>
        private static readonly String[] CAMPOS = { "idGrupoCerca", "Nome", "Latitude", "Longitude", "RuaAvenida", "Bairro", "Cidade", "UF", "CEP",
            "Numero", "Fone1", "Fone2", "Fax", "Formato", "LadoA", "LadoB", "TipoCerca", "EntDeslacreBau", "EntDeslacreCabine", "EntDeslacreCarreta",
            "EntLibPortas", "EntDestrava", "EntLibMov", "EntLacreBau", "EntLacreCabine", "EntLacreCarreta", "EntAcao", "SaiLacreBau", "SaiLacreCabine",
            "SaiLacreCarreta", "SaiAtivaRastreador", "SaiAcao" };

        public bool buscar(Cerca cerca)
        {
            cerca.idCerca = buscarId(cerca.nome);
            return cerca.idCerca > 0;
        }

        public bool buscarPorNome(String nomeCerca)
        {
            return buscarId(nomeCerca) > 0;
        }

        private int buscarId(String nome)
        {
            // Apostrophes are doubled so a name such as Rua d'Ajuda still forms one valid SQL
            // literal. A null name is looked up as an empty one.
            return (int)sql_princSE.ExecSqlRetLong(String.Format("select idCerca from tCerca where Nome = '{0}'", (nome ?? "").Replace("'", "''")));
        }

        internal void gravar(Cerca cerca)
        {
            buscar(cerca);
            sql_princSE.Grava("tCerca", "idCerca", cerca.idCerca, CAMPOS, cerca.idGrupoCerca, cerca.nome, cerca.latitude, cerca.longitude,
                cerca.ruaAvenida, cerca.bairro, cerca.cidade, cerca.UF, cerca.CEP, cerca.numero, cerca.fone1, cerca.fone2, cerca.fax,
                cerca.formato, cerca.ladoA, cerca.ladoB, cerca.tipoCerca, cerca.entDeslacreBau, cerca.entDeslacreCabine, cerca.entDeslacreCarreta,
                cerca.entLibPortas, cerca.entDestrava, cerca.entLibMov, cerca.entLacreBau, cerca.entLacreCabine, cerca.entLacreCarreta,
                cerca.entAcao, cerca.saiLacreBau, cerca.saiLacreCabine, cerca.saiLacreCarreta, cerca.saiAtivaRastreador, cerca.saiAcao);
        }

        internal void associarCercaVeiculo(int idCerca, int idterminal)
        {
            // The insert runs only when the pair is absent, so the call can be repeated: linking
            // cerca 5 to terminal 12 twice leaves one row.
            sql_princSE.ExecSqlCmd(String.Format("insert into tCercaVeic (idCerca, idVeiculo) select {0}, {1} where not exists (select 1 from tCercaVeic where idCerca = {0} and idVeiculo = {1})", idCerca, idterminal));
        }

        internal void removerAssociacaoCercaVeiculo(int idterminal)
        {
            // Removes every cerca link of that vehicle at once, whichever cerca it points to.
            sql_princSE.ExecSqlCmd(String.Format("delete from tCercaVeic where idVeiculo = {0}", idterminal));
        }

        internal bool buscarAssociacaoCercaVeiculo(int idCerca, int idterminal)
        {
            return sql_princSE.ExecSqlRetLong(String.Format("select count(1) from tCercaVeic where idCerca = {0} and idVeiculo = {1}", idCerca, idterminal)) > 0;
        }
    }
}
