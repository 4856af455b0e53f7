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
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                    if (dialog == null)
                        return;
                    FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    seen.Add(text == null ? dialog.Text : (string)text.GetValue(dialog));
                    if (seen.Count <= answers.Length)
                        answers[seen.Count - 1](dialog);
                    else
                        dialog.Close();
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
    /// The add-in loaded into the SOLIDWORKS stand-in as SOLIDWORKS loads it, the licence dialog
    /// cancelled, with a copy of the sample assembly open. Made on the UI thread.
    /// </summary>
    internal class Session
    {
        public readonly SldWorks App = new SldWorks();
        public readonly SwAddin AddIn = new SwAddin();
        public readonly SldAssembly Doc;

        public Session()
        {
            // The trial's count of made paths lasts a SOLIDWORKS run; each session is a new run.
            Tornevan.AddIn.HSMWorks.generated_path_count = 0;
            Ui.Answering(() => AddIn.ConnectToSW(App, 1), Ui.Click("Cancel"));
            Doc = App.OpenDoc(Data.Copy("sample.sldasm"));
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
            string text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", sample));
            return Temp(sample, text + string.Concat(extraLines.Select(l => l + "\n")));
        }
    }
}
