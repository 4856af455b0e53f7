/*
 * Lets the user open, edit and save a move-code text file while SolidWorks shows the toolpath read
 * from it. Opening or saving stores the result of OpenGlDocumentHandler.ReadToolPath in the shared
 * path_editor field. Caret moves write the active line or range into OpenGlDocumentHandler's
 * static fields, and closing resets them all. Each change ends with a redraw of the current
 * assembly document.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Tornevan.AddIn.SW
{
    /// <summary>
    /// Edits a move-code file while the view shows its path. The caret's line is drawn red and a
    /// selection over several lines orange; closing the editor hides its path again.
    /// </summary>
    public class PathEditor : Form
    {
        /// <summary>
        /// HideSelection is off so the selected lines stay marked while focus is in the model view.
        /// </summary>
        private TextBox tbCode = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, HideSelection = false, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 10) };
        private string fileName;

        public PathEditor(SwAddin swAddin)
        {
            Text = "Path Editor";
            Width = 500;
            Height = 600;

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("File");
            file.DropDownItems.Add("Open", null, OnOpen);
            file.DropDownItems.Add("Save", null, OnSave);
            menu.Items.Add(file);

            tbCode.KeyUp += OnCaretMoved;
            tbCode.MouseUp += OnCaretMoved;
            FormClosed += OnClosed;

            // The text box goes in before the menu so the top-docked menu takes its strip first
            // and the Fill box gets only the rest.
            Controls.Add(tbCode);
            Controls.Add(menu);
            MainMenuStrip = menu;
        }

        private void OnOpen(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog { Title = "Open a move-code file", Filter = "path files (*.txt)|*.txt", CheckFileExists = true };
            if (dialog.ShowDialog() != DialogResult.OK)
                return;
            fileName = dialog.FileName;
            Text = "Path Editor - " + Path.GetFileName(fileName);
            tbCode.Lines = File.ReadAllLines(fileName);
            LoadPath();
        }

        private void OnSave(object sender, EventArgs e)
        {
            if (fileName == null)
                return;
            // The path is read back from disk after writing, so the view shows only saved text and
            // unsaved edits never change it.
            File.WriteAllLines(fileName, tbCode.Lines);
            LoadPath();
        }

        private void LoadPath()
        {
            OpenGlDocumentHandler.path_editor = OpenGlDocumentHandler.ReadToolPath(fileName);
            Redraw();
        }

        /// <summary>
        /// Line numbers count from 1, as ReadToolPath counts them.
        /// </summary>
        private void OnCaretMoved(object sender, EventArgs e)
        {
            int first = LineOf(tbCode.SelectionStart);
            // Length minus one points at the last selected character, and Max keeps an empty
            // selection at the caret; for text "G0\r\nG1" with start 0 and length 6 the index is
            // 5, one '\n' lies before it, so first is 1 and last is 2.
            int last = LineOf(tbCode.SelectionStart + Math.Max(tbCode.SelectedText.Length - 1, 0));
            // One line goes into active_line_num and clears the range, while a range clears
            // active_line_num, so only one of the two is set.
            OpenGlDocumentHandler.active_line_num = first == last ? first : -1;
            OpenGlDocumentHandler.active_first_line = first == last ? -1 : first;
            OpenGlDocumentHandler.active_last_line = first == last ? -1 : last;
            Redraw();
        }

        private int LineOf(int charIndex)
        {
            return tbCode.Text.Substring(0, charIndex).Count(c => c == '\n') + 1;
        }

        private void OnClosed(object sender, FormClosedEventArgs e)
        {
            OpenGlDocumentHandler.isActivePathEditor = false;
            OpenGlDocumentHandler.active_line_num = -1;
            OpenGlDocumentHandler.active_first_line = -1;
            OpenGlDocumentHandler.active_last_line = -1;
            OpenGlDocumentHandler.path_editor.Clear();
            Redraw();
        }

        private static void Redraw()
        {
            SwAddin.Application.GetCurrentAssemblyDocument().Redraw();
        }
    }
}
