// Stand-in for Windows' certificate selection dialog (System.Security's X509Certificate2UI),
// which Mono does not implement. A plain WinForms dialog lists the certificates' subjects;
// OK returns the one chosen, Cancel an empty collection.
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace CTe_Util
{
    internal static class X509Certificate2UI
    {
        /// <summary>
        /// selectionFlag is ignored, so at most one certificate comes back even for MultiSelection,
        /// unlike the Windows dialog, which then lets several be chosen.
        /// </summary>
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag)
        {
            X509Certificate2Collection escolhidos = new X509Certificate2Collection();
            using (Form janela = new Form())
            {
                Label texto = new Label();
                texto.Text = message;
                texto.Dock = DockStyle.Top;
                ListBox lista = new ListBox();
                lista.Dock = DockStyle.Fill;
                foreach (X509Certificate2 cert in certificates)
                {
                    lista.Items.Add(cert.Subject);
                }
                if (lista.Items.Count > 0)
                {
                    lista.SelectedIndex = 0;
                }
                Button ok = new Button();
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.Dock = DockStyle.Bottom;
                Button cancelar = new Button();
                cancelar.Text = "Cancelar";
                cancelar.DialogResult = DialogResult.Cancel;
                cancelar.Dock = DockStyle.Bottom;
                janela.Text = title;
                janela.Width = 480;
                janela.Height = 320;
                janela.Controls.Add(lista);
                janela.Controls.Add(texto);
                janela.Controls.Add(ok);
                janela.Controls.Add(cancelar);
                janela.AcceptButton = ok;
                janela.CancelButton = cancelar;
                if (janela.ShowDialog() == DialogResult.OK && lista.SelectedIndex >= 0)
                {
                    escolhidos.Add(certificates[lista.SelectedIndex]);
                }
            }
            return escolhidos;
        }
    }
}
