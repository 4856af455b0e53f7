using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using SolidWorks.Interop.sldworks;
using SldWorksHost;
using Tornevan.AddIn.SW;

namespace Tornevan.Tests
{
    /// <summary>
    /// Runs test bodies on one UI thread, as Mono's Windows Forms wants, and answers the dialogs
    /// they open as a user would.
    /// </summary>
    internal static class Ui
    {
        private static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        static Ui()
        {
            Thread thread = new Thread(() => { foreach (Action action in queue.GetConsumingEnumerable()) action(); }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action body)
        {
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            queue.Add(() =>
            {
                try { body(); }
                catch (Exception e) { error = e; }
                done.Set();
            });
            if (!done.Wait(TimeSpan.FromMinutes(1)))
                throw new TimeoutException("the UI thread did not finish");
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Runs body, answering each modal dialog it opens with the next answer (one with no answer
        /// left is closed), and returns the dialogs' texts in the order they opened.
        /// </summary>
        public static List<string> Answering(Action body, params Action<Form>[] answers)
        {
            List<string> seen = new List<string>();
            // A dialog whose answer runs; the answer is posted, so that a dialog it opens in turn
            // is answered by a later tick.
            HashSet<Form> answering = new HashSet<Form>();
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                    if (dialog == null || answering.Contains(dialog))
                        return;
                    FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    seen.Add(text == null ? dialog.Text : (string)text.GetValue(dialog));
                    Action<Form> answer = seen.Count <= answers.Length ? answers[seen.Count - 1] : f => f.Close();
                    answering.Add(dialog);
                    dialog.BeginInvoke((Action)(() =>
                    {
                        answer(dialog);
                        answering.Remove(dialog);
                        // Mono's finalizer of an owned form lays its owner out, which fails once
                        // the owner's font is finalized: an answered dialog keeps no owner.
                        dialog.Owner = null;
                    }));
                };
                timer.Start();
                body();
            }
            return seen;
        }

        public static Action<Form> Click(string button)
        {
            return form => Find<Button>(form).First(b => b.Text == button).PerformClick();
        }

        /// <summary>Types the file's path into a file dialog and opens it.</summary>
        public static Action<Form> OpenFile(string path)
        {
            return form =>
            {
                Label label = Find<Label>(form).First(l => l.Text == "File name:");
                Find<ComboBox>(form).First(c => Math.Abs(c.Top - label.Top) < 10).Text = path;
                Click("Open")(form);
            };
        }

        /// <summary>Moves the caret or the selection as the keyboard does: the selection, then the key's release.</summary>
        public static void Caret(TextBox box, int start, int length)
        {
            box.Select(start, length);
            typeof(Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyEventArgs(Keys.Down) });
        }

        public static IEnumerable<T> Find<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T)
                    yield return (T)child;
                foreach (T found in Find<T>(child))
                    yield return found;
            }
        }
    }

    /// <summary>
    /// The stand-in SOLIDWORKS program started with a copy of the sample assembly, the licence
    /// dialog cancelled. Made on the UI thread.
    /// </summary>
    internal class Session
    {
        public MainWindow Window;

        public Session()
        {
            // The trial's count of made paths lasts a SOLIDWORKS run; each session is a new run.
            Tornevan.AddIn.HSMWorks.generated_path_count = 0;
            Ui.Answering(() => Window = new MainWindow(Data.Copy("sample.sldasm")), Ui.Click("Cancel"));
        }

        public SldWorks App { get { return Window.App; } }
        public SwAddin AddIn { get { return Window.AddIn; } }
        public SldAssembly Doc { get { return (SldAssembly)App.ActiveDoc; } }

        /// <summary>The menu item at the path of titles, as "Tornevan", "Show Options", "Show Vector".</summary>
        public ToolStripMenuItem Item(params string[] path)
        {
            ToolStripItemCollection items = Window.MenuBar.Items;
            ToolStripMenuItem item = null;
            foreach (string title in path)
            {
                item = items.OfType<ToolStripMenuItem>().Single(i => i.Text == title);
                items = item.DropDownItems;
            }
            return item;
        }

        /// <summary>Clicks the menu item, answering the dialogs it opens; returns their texts.</summary>
        public List<string> Click(string[] path, params Action<Form>[] answers)
        {
            return Ui.Answering(Item(path).PerformClick, answers);
        }
    }

    internal static class Data
    {
        /// <summary>Writes text to a new file in a fresh temporary folder and returns its path.</summary>
        public static string Temp(string name, string text)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>A copy of a sample file of tests/data, with extra lines appended.</summary>
        public static string Copy(string sample, params string[] extraLines)
        {
            string text = File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(Data).Assembly.Location), "data", sample));
            return Temp(sample, text + string.Concat(extraLines.Select(l => l + "\n")));
        }
    }
}
