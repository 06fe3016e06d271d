/*
 * Appends timestamped lines to ConsumidorIASWS.log in the program folder and shows them in the
 * main window. Lines logged before frmPrinc is assigned are buffered and replayed in order at
 * assignment. Both paths lock the instance, so no line can slip between the replay and the switch
 * to direct display.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ConsumidorIASWS
{
    class CLog
    {
        // linhas gravadas antes de a janela principal existir
        private List<String> linhasAnteriores = new List<String>();
        private FPrincipal janela;

        public FPrincipal frmPrinc
        {
            get { return janela; }
            set
            {
                lock (this)
                {
                    janela = value;
                    foreach (String linha in linhasAnteriores)
                        janela.Adiciona(linha);
                    linhasAnteriores.Clear();
                }
            }
        }

        public void GravaLogNivel1(int nivel, String texto)
        {
            String linha = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + texto;
            lock (this)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConsumidorIASWS.log"), linha + Environment.NewLine);
                if (janela == null)
                    linhasAnteriores.Add(linha);
                else
                    janela.Adiciona(linha);
            }
        }
    }
}
