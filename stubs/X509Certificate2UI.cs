// Stand-in for X509Certificate2UI.SelectFromCollection, which Mono does not implement (it throws
// NotImplementedException): a Windows Forms dialog listing the certificates with the first one selected;
// OK or Enter returns the selection, Cancel or Esc an empty collection. Called from the socket's thread,
// it shows on the thread of the window whose handle it is given.
using System.Windows.Forms;

namespace System.Security.Cryptography.X509Certificates
{
    public static class X509Certificate2UI
    {
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag, IntPtr hwndParent)
        {
            Control owner = Control.FromHandle(hwndParent);
            if (owner != null && owner.InvokeRequired)
            {
                return (X509Certificate2Collection)owner.Invoke(new Func<X509Certificate2Collection>(
                    () => SelectFromCollection(certificates, title, message, selectionFlag, hwndParent)));
            }
            using (Form dialog = new Form { Text = title, Width = 560, Height = 320, StartPosition = FormStartPosition.CenterScreen })
            {
                ListBox list = new ListBox { Dock = DockStyle.Fill };
                foreach (X509Certificate2 certificate in certificates)
                {
                    list.Items.Add(certificate.GetNameInfo(X509NameType.SimpleName, false) + " | " + certificate.Issuer
                        + " | " + certificate.NotAfter.ToString("dd/MM/yyyy") + " | " + certificate.SerialNumber);
                }
                if (list.Items.Count > 0)
                {
                    list.SelectedIndex = 0;
                }
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
                Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 32 };
                buttons.Controls.Add(ok);
                buttons.Controls.Add(cancel);
                dialog.Controls.Add(list);
                dialog.Controls.Add(new Label { Text = message, Dock = DockStyle.Top });
                dialog.Controls.Add(buttons);
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;

                X509Certificate2Collection selected = new X509Certificate2Collection();
                if ((owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog()) == DialogResult.OK && list.SelectedIndex >= 0)
                {
                    selected.Add(certificates[list.SelectedIndex]);
                }
                return selected;
            }
        }
    }
}
