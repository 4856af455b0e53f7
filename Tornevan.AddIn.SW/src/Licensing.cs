using System;
using System.IO;
using System.Windows.Forms;
using Tornevan.Licensing;

namespace Tornevan.AddIn.SW
{
    /// <summary>
    /// The licence dialog. OK asks the licence server to accept the key and closes, storing the
    /// key, only when it does; Cancel goes on without a licence (trial).
    /// </summary>
    public class Licensing : Form
    {
        private static readonly string keyFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Tornevan", "license.key");

        private TextBox tbKey = new TextBox { Dock = DockStyle.Top };

        public Licensing()
        {
            Text = "Tornevan licence";
            Width = 400;
            Height = 140;
            StartPosition = FormStartPosition.CenterScreen;

            Button ok = new Button { Text = "OK" };
            ok.Click += OnOk;
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            AcceptButton = ok;
            CancelButton = cancel;

            Controls.Add(tbKey);
            Controls.Add(new Label { Text = "Licence key (Cancel to go on as a trial):", Dock = DockStyle.Top });
            Controls.Add(buttons);
        }

        /// <summary>
        /// True only when a key is stored and the licence server accepts it.
        /// </summary>
        public bool checkLicense()
        {
            return File.Exists(keyFile) && LicenseServer.Accepts(File.ReadAllText(keyFile).Trim());
        }

        private void OnOk(object sender, EventArgs e)
        {
            string key = tbKey.Text.Trim();
            if (!LicenseServer.Accepts(key))
            {
                MessageBox.Show("The licence key was refused", "Tornevan", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(keyFile));
            File.WriteAllText(keyFile, key);
            DialogResult = DialogResult.OK;
        }
    }
}
