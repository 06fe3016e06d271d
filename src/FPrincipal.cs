/*
 * Main window, whose full-size list shows log lines; closing it ends the application. Once the
 * window handle exists, Adiciona hands additions to the UI thread with BeginInvoke. Before that,
 * it adds them directly.
 */
using System;
using System.Windows.Forms;

namespace ConsumidorIASWS
{
    class FPrincipal : Form
    {
        private ListBox lstLog = new ListBox();

        public FPrincipal()
        {
            Text = "ConsumidorIASWS";
            Width = 800;
            Height = 450;
            lstLog.Dock = DockStyle.Fill;
            Controls.Add(lstLog);
            FormClosed += (sender, e) => Application.Exit();
        }

        // pode ser chamado de qualquer thread
        public void Adiciona(String linha)
        {
            if (IsHandleCreated)
                BeginInvoke((Action)(() => lstLog.Items.Add(linha)));
            else
                lstLog.Items.Add(linha);
        }
    }
}
