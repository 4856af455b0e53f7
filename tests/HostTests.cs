/*
 * Drives the add-in through MainWindow on the shared UI thread. Each test clicks menu items and
 * answers every modal dialog in order with Ui.Answering, then checks the dialogs' texts and the
 * add-in's state. Much of that state is static on OpenGlDocumentHandler and HSMWorks and carries
 * over between tests. Session zeroes the trial counter, and tests that set a flag by hand put it
 * back before they end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SldWorksHost;
using SolidWorks.Interop.sldworks;
using Tornevan.AddIn;
using Tornevan.AddIn.Base.DataTypes;
using Tornevan.AddIn.SW;
using Xunit;

namespace Tornevan.Tests
{
    /// <summary>The add-in's jobs as the stand-in SOLIDWORKS program starts them.</summary>
    public class HostTests
    {
        private static readonly string[] Setting = { "Tornevan", "Setting" };

        /// <summary>
        /// The answer types the path of a fresh copy of the sample into the file dialog and opens
        /// it.
        /// </summary>
        private static Action<Form> Import(string sample)
        {
            return Ui.OpenFile(Data.Copy(sample));
        }

        [Fact]
        public void LoadingRegistersTheCommandsAndARefusedKeyLeavesATrial()
        {
            Ui.Run(() =>
            {
                MainWindow window = null;
                // Three answers cover three dialogs in order: a key is typed into the licence
                // dialog, the refusal message gets OK, and the reopened licence dialog is
                // cancelled, which leaves the add-in in its trial.
                List<string> dialogs = Ui.Answering(() => window = new MainWindow(Data.Copy("sample.sldasm")),
                    form => { Ui.Find<TextBox>(form).Single().Text = "ABCD-1234"; Ui.Click("OK")(form); }, Ui.Click("OK"), Ui.Click("Cancel"));

                Assert.Equal(new[] { "Tornevan licence", "The licence key was refused", "Tornevan licence" }, dialogs);
                ToolStripMenuItem menu = window.MenuBar.Items.OfType<ToolStripMenuItem>().Single(m => m.Text == "Tornevan");
                // The empty title is the menu's separator, and index 4 is Show Options, whose
                // submenu is checked next.
                Assert.Equal(new[] { "Setting", "Import", "", "Path Editor", "Show Options" }, menu.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
                Assert.Equal(new[] { "Show ToolPath", "Show Vector" }, ((ToolStripMenuItem)menu.DropDownItems[4]).DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
                Assert.Equal(5, window.Toolbar.Items.OfType<ToolStripButton>().Count(b => b.Image != null));

                // Pretending the trial is used up makes the next import's second dialog, after the
                // file browser, report the limit.
                HSMWorks.generated_path_count = HSMWorks.TrialPathCount;
                List<string> import = Ui.Answering(menu.DropDownItems[1].PerformClick, Import("sample.txt"), Ui.Click("OK"));
                Assert.Equal("Exceeded the path count for the trial license", import[1]);
            });
        }

        [Fact]
        public void SettingDialogSetsTheAddInAndTheShownPaths()
        {
            Ui.Run(() =>
            {
                Session session = new Session();
                // OK with no axis chosen brings a second dialog warning that the default is used,
                // and axis_type becomes "3D".
                Assert.Equal(new[] { "Setting", "You didn't set the axis type. The default 3D axis type will be used" }, session.Click(Setting, Ui.Click("OK"), Ui.Click("OK")));
                Assert.Equal("3D", session.AddIn.axis_type);

                // Three imports make three toolpaths for the dialog's path list. Two of them are
                // unchecked below.
                session.Click(new[] { "Tornevan", "Import" }, Import("sample.txt"), Ui.Click("OK"));
                session.Click(new[] { "Tornevan", "Import" }, Import("sample.txt"), Ui.Click("OK"));
                session.Click(new[] { "Tornevan", "Import" }, Import("sample.txt"), Ui.Click("OK"));
                session.Click(Setting, form =>
                {
                    Setting setting = (Setting)form;
                    // A comma decimal is read as 10.5, as the assertion after OK shows.
                    setting.tbStartX.Text = "10,5";
                    setting.tbStartY.Text = "20";
                    setting.tbStartZ.Text = "30";
                    setting.tbPrecision.Text = "0.01";
                    // Find walks the controls depth first; here the first combo sets the
                    // translator and the second sets the axis type.
                    ComboBox[] combos = Ui.Find<ComboBox>(setting).ToArray();
                    combos[0].SelectedItem = "Hypermill18(*.pof)";
                    combos[1].SelectedItem = "5D";
                    setting.lvPathsToShow.Items[0].Checked = false;
                    setting.lvPathsToShow.Items[1].Checked = false;
                    Ui.Click("OK")(form);
                });

                Assert.Equal(new[] { 10.5, 20, 30 }, new[] { session.AddIn._start_X, session.AddIn._start_Y, session.AddIn._start_Z });
                Assert.Equal((int)TranslatorType.Hypermill18, session.AddIn.translator_type);
                Assert.Equal("5D", session.AddIn.axis_type);
                Assert.Equal(0.01, OpenGlDocumentHandler.precision);
                // Only the still-checked path stays active, and its object id is 4.
                Assert.Equal(new[] { 4 }, OpenGlDocumentHandler.active_objectIds);
                int rows = 0;
                // Reopening the dialog lists one row; the two unchecked paths no longer appear.
                session.Click(Setting, form => { rows = ((Setting)form).lvPathsToShow.Items.Count; Ui.Click("Cancel")(form); });
                Assert.Equal(1, rows);
            });
        }

        [Fact]
        public void ShowVectorIsEnabledOnlyFor5D()
        {
            Ui.Run(() =>
            {
                Session session = new Session();
                ToolStripMenuItem showVector = session.Item("Tornevan", "Show Options", "Show Vector");
                // Enabled is only recomputed by UpdateEnabled, so it is called before each check.
                // With no axis set, Show Vector starts disabled.
                session.Window.UpdateEnabled();
                Assert.False(showVector.Enabled);

                // The last combo is the axis type; choosing 5D enables Show Vector.
                session.Click(Setting, form => { Ui.Find<ComboBox>(form).Last().SelectedItem = "5D"; Ui.Click("OK")(form); });
                session.Window.UpdateEnabled();
                Assert.True(showVector.Enabled);
            });
        }

        [Fact]
        public void PathEditorMarksTheCaretsLineAndTheSelectedLines()
        {
            Ui.Run(() =>
            {
                Session session = new Session();
                session.Item("Tornevan", "Path Editor").PerformClick();
                PathEditor editor = Application.OpenForms.OfType<PathEditor>().Single();
                ToolStripMenuItem file = editor.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single();
                // The editor's File menu opens a program, and sample.txt yields five curves in
                // path_editor.
                Ui.Answering(file.DropDownItems[0].PerformClick, Import("sample.txt"));
                Assert.Equal(5, OpenGlDocumentHandler.path_editor.Count);

                TextBox code = Ui.Find<TextBox>(editor).Single();
                int line5 = code.Text.IndexOf("E01");
                Ui.Caret(code, line5, 0);
                Assert.Equal(new[] { 5, -1, -1 }, new[] { OpenGlDocumentHandler.active_line_num, OpenGlDocumentHandler.active_first_line, OpenGlDocumentHandler.active_last_line });
                Ui.Caret(code, line5, code.Text.IndexOf("E51") - line5);
                Assert.Equal(new[] { -1, 5, 6 }, new[] { OpenGlDocumentHandler.active_line_num, OpenGlDocumentHandler.active_first_line, OpenGlDocumentHandler.active_last_line });

                // Closing the editor clears its curves, its active flag and the selected range.
                editor.Close();
                Assert.False(OpenGlDocumentHandler.isActivePathEditor);
                Assert.Empty(OpenGlDocumentHandler.path_editor);
                Assert.Equal(-1, OpenGlDocumentHandler.active_first_line);
            });
        }

        [Fact]
        public void ClosingADocumentResetsTheSharedDisplayState()
        {
            Ui.Run(() =>
            {
                Session session = new Session();
                session.Click(new[] { "Tornevan", "Import" }, Import("sample.txt"), Ui.Click("OK"));
                session.Item("Tornevan", "Show Options", "Show ToolPath").PerformClick();
                // This flag is cleared by hand so the test can show that closing the document puts
                // it back to true.
                OpenGlDocumentHandler.isNormalShow = false;
                Assert.True(OpenGlDocumentHandler.isPathShow);

                // Closing the document resets the show flags, empties path_group and leaves no
                // active document.
                session.Item("File", "Close").PerformClick();

                Assert.False(OpenGlDocumentHandler.isPathShow);
                Assert.True(OpenGlDocumentHandler.isNormalShow);
                Assert.Empty(OpenGlDocumentHandler.path_group);
                Assert.Null(session.App.ActiveDoc);
            });
        }

        [Fact]
        public void ClosingTheWindowUnloadsTheAddIn()
        {
            Ui.Run(() =>
            {
                Session session = new Session();
                // The path editor's state is set directly so the view has paths to draw before the
                // window closes.
                OpenGlDocumentHandler.isActivePathEditor = true;
                OpenGlDocumentHandler.path_editor = OpenGlDocumentHandler.ReadToolPath(Data.Copy("sample.txt"));
                ModelView view = (ModelView)session.Doc.ActiveView;

                session.Window.Show();
                session.Window.Close();

                Assert.Empty(session.App.CommandManager.Groups);
                // After the add-in unloads, the rendered view holds at most two distinct pixel
                // values.
                Assert.True(view.Render(400, 400).Distinct().Count() <= 2);
                // The flag is static, so it is put back for the tests that follow.
                OpenGlDocumentHandler.isActivePathEditor = false;
            });
        }
    }
}
