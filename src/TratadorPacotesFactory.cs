/*
 * Lazily created singleton that maps a numeric package type to the matching importer singleton.
 */
using System.Data.SqlClient;
using System.Security.Cryptography;

namespace ConsumidorIASWS
{
    public class TratadorPacotesFactory
    {
        #region Constantes

        private const int TP_IMPORTADOR_CERCA = 1;
        private const int TP_IMPORTADOR_ALVO = 2;
        private const int TP_IMPORTADOR_ROTA = 3;

        #endregion

        private static TratadorPacotesFactory tratadorPacote = null;

        private TratadorPacotesFactory()
        {
            
        }

        public static TratadorPacotesFactory getInstance()
        {
            if (tratadorPacote == null)
            {
                tratadorPacote = new TratadorPacotesFactory();
            }
            return tratadorPacote;
        }

        /// <summary>
        /// Type 1 gives the fence importer, 2 the alvo importer and 3 the rota importer; any other
        /// value returns null, which callers must check.
        /// </summary>
        public Importador getImportador(int tipo)
        {
            if (tipo == TP_IMPORTADOR_CERCA)
                return ImportadorCerca.getInstance();
            else if (tipo == TP_IMPORTADOR_ALVO)
                return ImportadorAlvo.getInstance();
            else if (tipo == TP_IMPORTADOR_ROTA)
                return ImportadorRota.getInstance();
            else
                return null;
        }
    }

}
