/*
 * Starts the service. It logs the version, gives every database connection the shared logger and
 * opens them through IniciaSQL, then hands connections and logger to the static DAO fields. It
 * stops if CDiagnostico finds another running instance, otherwise it starts a diagnostic thread
 * and the message loop thread, shows the main form and runs the Windows Forms loop. When the loop
 * ends it sets Finaliza on both workers and waits for them.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;

namespace ConsumidorIASWS
{
    static class Program
    {
        /// <summary>
        /// Separate connections by use: the first two for TrataMensagem, the third for
        /// StatusImportacaoDAO, SE for the fence, alvo and rota DAOs, MR for VeiculoDAO, MRDC for
        /// diagnostics.
        /// </summary>
        private static CSQL sql_princBase = new CSQL();
        private static CSQL sql_princBase2 = new CSQL();
        private static CSQL sql_princBase3 = new CSQL();
        private static CSQL sql_princSE = new CSQL();
        private static CSQL sql_princMR = new CSQL();
        private static CSQL sql_princMRDC = new CSQL();
        private static CLog Log = new CLog();
        private static CTrataMensagem TrataMensagem = new CTrataMensagem();

        /// <summary>
        /// Logged at start-up and passed to CDiagnostico.
        /// </summary>
        private const String VERSAO = "1.00.004";

        #region Funcoes API - User32

        /// <summary>
        /// Used only to show the main form's window by handle with SW_SHOW.
        /// </summary>
        [DllImport("User32")]
        private static extern int ShowWindow(int hwnd, int nCmdShow);

        private const int SW_HIDE = 0;
        private const int SW_SHOW = 1;

        #endregion


        /// <summary>
        /// Ponto de entrada principal para o aplicativo.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Log.GravaLogNivel1(1, "INICIANDO PROGRAMA VERSAO " + VERSAO);
            sql_princBase.Log = Log;
            sql_princBase2.Log = Log;
            sql_princBase3.Log = Log;
            sql_princSE.Log = Log;
            sql_princMR.Log = Log;
            sql_princMRDC.Log = Log;

            // If any connection fails, Main returns before the DAOs, threads or form are set up,
            // ending the program.
            if (!IniciaSQL())
                return;

            // DAOs use static connection and log fields, so they must be set before any thread
            // starts importing.
            CercaDAO.sql_princSE = sql_princSE;
            CercaDAO.Log = Log;
            GrupoCercaDAO.sql_princSE = sql_princSE;
            GrupoCercaDAO.Log = Log;
            VeiculoDAO.sql_princMR = sql_princMR;
            VeiculoDAO.Log = Log;
            // StatusImportacaoDAO gets its own IASWS connection, apart from the two given to
            // TrataMensagem.
            StatusImportacaoDAO.sql_princBase = sql_princBase3;
            StatusImportacaoDAO.Log = Log;
            AlvoDAO.sql_princSE = sql_princSE;
            AlvoDAO.Log = Log;
            GrupoAlvoDAO.sql_princSE = sql_princSE;
            GrupoAlvoDAO.Log = Log;
            RotaDAO.sql_princSE = sql_princSE;
            RotaDAO.Log = Log;
            PontoRotaDAO.sql_princSE = sql_princSE;
            PontoRotaDAO.Log = Log;
            GrupoRotaDAO.sql_princSE = sql_princSE;
            GrupoRotaDAO.Log = Log;


            CDiagnostico objDiagnostico = new CDiagnostico();
            objDiagnostico.sql_princMR = sql_princMRDC;
            objDiagnostico.Versao = VERSAO;
            objDiagnostico.CodigoPrograma = 37;
            objDiagnostico.TempoAtualizacao = 5;

            // Checked before any thread starts, so a second instance exits without doing work.
            if (objDiagnostico.TemOutraInstanciaNoAr())
                return;

            objDiagnostico.SetaDataHoraCarga();
            Thread Diagnostico = new Thread(objDiagnostico.SetaDataHoraUltimaAtualizacao);
            Diagnostico.Name = "Diagnostico";
            Diagnostico.Start();

            TrataMensagem.sql_princBase = sql_princBase;
            TrataMensagem.sql_princBase2 = sql_princBase2;
            TrataMensagem.Log = Log;
            Thread ThreadTrataMensagem = new Thread(TrataMensagem.LoopingMensagens);
            ThreadTrataMensagem.Name = "TrataMensagem";
            ThreadTrataMensagem.Start();
           
            
            // The form is reached through Log.frmPrinc.
            Log.frmPrinc = new FPrincipal();  
            Log.frmPrinc.Show();
            ShowWindow(Log.frmPrinc.Handle.ToInt32(), SW_SHOW);

            // Run without a form returns only when the application is told to exit.
            Application.Run();
            // Finaliza asks both loops to end; Join blocks until each thread returns.
            objDiagnostico.Finaliza = true;
            TrataMensagem.Finaliza = true;
            Diagnostico.Join();
            ThreadTrataMensagem.Join();

        }


        /// <summary>
        /// Reads server and database names from ConsumidorIASWS.xml and connects in order. A
        /// non-zero result from Conecta counts as failure and stops at once, leaving later
        /// connections unopened. The three IASWS connections share one server and database, while
        /// both MR connections use a fixed database name with servers from the file.
        /// </summary>
        private static bool IniciaSQL()
        {
            CTrataXML l_TrataXML = new CTrataXML("ConsumidorIASWS.xml");
            String l_strServidor = l_TrataXML.LePropriedadeTipoString("/ConsumidorIASWS/Config/ServidorIASWS");
            String l_strBanco = l_TrataXML.LePropriedadeTipoString("/ConsumidorIASWS/Config/NomeBancoIASWS");

            Log.GravaLogNivel1(1, "Iniciando banco IASWS [" + l_strServidor + "]");
            if (sql_princBase.Conecta(l_strBanco, "<usuario_iasws>", "<senha_iasws>", l_strServidor) != 0)
                return false;

            Log.GravaLogNivel1(1, "Iniciando banco IASWSS [" + l_strServidor + "]");
            if (sql_princBase2.Conecta(l_strBanco, "<usuario_iasws>", "<senha_iasws>", l_strServidor) != 0)
                return false;            

            if (sql_princBase3.Conecta(l_strBanco, "<usuario_iasws>", "<senha_iasws>", l_strServidor) != 0)
                return false;

            //Conecta no Banco de Segurança Eletrônica
            l_strServidor = l_TrataXML.LePropriedadeTipoString("/ConsumidorIASWS/Config/ServidorSE");
            String l_strBancoSE = l_TrataXML.LePropriedadeTipoString("/ConsumidorIASWS/Config/NomeBancoSE");
            Log.GravaLogNivel1(1, "Iniciando banco Segurança Eletrônica [" + l_strServidor + "]");
            if (sql_princSE.Conecta(l_strBancoSE, "<usuario_aplicacao>", "<senha_aplicacao>", l_strServidor) != 0)
                return false;

            l_strServidor = l_TrataXML.LePropriedadeTipoString("/ConsumidorIASWS/Config/ServidorMRLocal");
            Log.GravaLogNivel1(1, "Iniciando banco MR Local [" + l_strServidor + "]");
            if (sql_princMR.Conecta("dbZalnono", "<usuario_aplicacao>", "<senha_aplicacao>", l_strServidor) != 0)
                return false;

            l_strServidor = l_TrataXML.LePropriedadeTipoString("/ConsumidorIASWS/Config/ServidorMRDC");
            Log.GravaLogNivel1(1, "Iniciando banco MR DC [" + l_strServidor + "]");
            if (sql_princMRDC.Conecta("dbZalnono", "<usuario_aplicacao>", "<senha_aplicacao>", l_strServidor) != 0)
                return false;

            return true;
        }


    }
}
