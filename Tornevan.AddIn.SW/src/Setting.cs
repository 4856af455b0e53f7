using System.Linq;
using System.Windows.Forms;

namespace Tornevan.AddIn.SW
{
    /// <summary>
    /// The Setting dialog: start point, translator, axis type, precision and the imported paths to
    /// show. SwAddin.OpenSetting reads these members after OK.
    /// </summary>
    public class Setting : Form
    {
        public TextBox tbStartX = new TextBox { Text = "27" };
        public TextBox tbStartY = new TextBox { Text = "27" };
        public TextBox tbStartZ = new TextBox { Text = "279" };
        public TextBox tbPrecision = new TextBox { Text = "0.005" };
        /// <summary>
        /// "" or one of "iTNC(*.h)", "Hypermill18(*.pof)", "Fanuc(*.nc)".
        /// </summary>
        public string selectedTranslator = "";
        /// <summary>
        /// "" until an axis type is chosen, then "3D" or "5D".
        /// </summary>
        public string selectedAxis = "";
        /// <summary>
        /// One row an imported path: its HSM object path, the converted file and, in SubItems[2],
        /// its HSM object id. Checked rows are shown.
        /// </summary>
        public ListView lvPathsToShow = new ListView { CheckBoxes = true, View = View.Details, FullRowSelect = true, Dock = DockStyle.Fill };

        private ComboBox cbTranslator = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private ComboBox cbAxis = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };

        public Setting()
        {
            Text = "Setting";
            Width = 520;
            Height = 420;
            StartPosition = FormStartPosition.CenterParent;

            cbTranslator.Items.AddRange(new object[] { "", "iTNC(*.h)", "Hypermill18(*.pof)", "Fanuc(*.nc)" });
            cbTranslator.SelectedIndexChanged += (s, e) => selectedTranslator = cbTranslator.Text;
            cbAxis.Items.AddRange(new object[] { "3D", "5D" });
            cbAxis.SelectedIndexChanged += (s, e) => selectedAxis = cbAxis.Text;
            lvPathsToShow.Columns.Add("Path", 180);
            lvPathsToShow.Columns.Add("Converted file", 220);
            lvPathsToShow.Columns.Add("Id", 60);

            TableLayoutPanel fields = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Top, AutoSize = true };
            AddField(fields, "Start X", tbStartX);
            AddField(fields, "Start Y", tbStartY);
            AddField(fields, "Start Z", tbStartZ);
            AddField(fields, "Translator", cbTranslator);
            AddField(fields, "Axis", cbAxis);
            AddField(fields, "Precision", tbPrecision);

            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            AcceptButton = ok;
            CancelButton = cancel;

            Controls.Add(lvPathsToShow);
            Controls.Add(buttons);
            Controls.Add(fields);
        }

        private static void AddField(TableLayoutPanel panel, string label, Control field)
        {
            panel.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            panel.Controls.Add(field);
        }

        /// <summary>
        /// Adds a checked row for an imported path.
        /// </summary>
        public void AddListViewItem(string objectPath, string objectId, string convertedPath)
        {
            lvPathsToShow.Items.Add(new ListViewItem(new[] { objectPath, convertedPath, objectId }) { Checked = true });
        }

        /// <summary>
        /// Drops the rows that are not checked.
        /// </summary>
        public void DeleteInactivePaths()
        {
            foreach (ListViewItem item in lvPathsToShow.Items.Cast<ListViewItem>().ToList())
                if (!item.Checked)
                    lvPathsToShow.Items.Remove(item);
        }
    }
}
