// Stand-in for the SOLIDWORKS program. SOLIDWORKS is a CAD system that can't be had here; this
// small Windows Forms program plays its part for the add-in and no more: it loads the add-in as
// SOLIDWORKS does, shows the command groups the add-in registers as menus and a toolbar, calls
// their callbacks by name, opens, saves and closes the stand-in's assembly files (one feature a
// line, "<type> <name>") and shows the active document's model view, drawn with OSMesa.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Tornevan.AddIn.SW;

namespace SldWorksHost
{
    public class MainWindow : Form
    {
        public readonly SldWorks App = new SldWorks();
        public readonly SwAddin AddIn = new SwAddin();
        public readonly MenuStrip MenuBar = new MenuStrip();
        public readonly ToolStrip Toolbar = new ToolStrip();
        private readonly PictureBox view = new PictureBox { Dock = DockStyle.Fill };

        /// <summary>Loads the add-in, then opens the assembly file, if one is given.</summary>
        public MainWindow(string assemblyFile)
        {
            Text = "SOLIDWORKS stand-in";
            Width = 800;
            Height = 700;

            ToolStripMenuItem file = new ToolStripMenuItem("File");
            file.DropDownItems.Add("Open", null, (s, e) => OpenDialog());
            file.DropDownItems.Add("Save", null, (s, e) => App.SaveDoc());
            file.DropDownItems.Add("Close", null, (s, e) => Run(App.CloseDoc));
            MenuBar.Items.Add(file);
            Controls.Add(view);
            Controls.Add(Toolbar);
            Controls.Add(MenuBar);
            MainMenuStrip = MenuBar;
            view.Resize += (s, e) => Redraw();
            FormClosed += (s, e) => Run(() => AddIn.DisconnectFromSW());

            App.DocumentLoadNotify += doc => ((ModelView)doc.ActiveView).Redrawn += Redraw;
            App.ActiveDocChangeNotify += doc => Redraw();
            Run(() => AddIn.ConnectToSW(App, 1));
            foreach (CommandGroup group in App.CommandManager.Groups.Where(g => g.Active))
                AddGroup(group);
            if (assemblyFile != null)
                Open(assemblyFile);
        }

        public SldAssembly Open(string assemblyFile)
        {
            SldAssembly doc = App.OpenDoc(assemblyFile);
            Text = "SOLIDWORKS stand-in - " + doc.GetTitle();
            return doc;
        }

        private void OpenDialog()
        {
            OpenFileDialog dialog = new OpenFileDialog { Title = "Open an assembly" };
            if (dialog.ShowDialog() == DialogResult.OK)
                Run(() => Open(dialog.FileName));
        }

        /// <summary>A group's menu, under its parent's menu when titled "Parent\Child", and its toolbar buttons.</summary>
        private void AddGroup(CommandGroup group)
        {
            string[] path = group.Title.Split('\\');
            ToolStripMenuItem menu = new ToolStripMenuItem(path.Last());
            ToolStripItemCollection parent = path.Length == 1 ? MenuBar.Items
                : MenuBar.Items.OfType<ToolStripMenuItem>().First(m => m.Text == path[0]).DropDownItems;
            parent.Add(menu);
            menu.DropDownOpening += (s, e) => UpdateEnabled();

            Bitmap icons = group.IconList is string[] ? new Bitmap(((string[])group.IconList)[0]) : null;
            foreach (CommandItem item in group.Items)
            {
                if (item == null)
                {
                    menu.DropDownItems.Add(new ToolStripSeparator());
                    Toolbar.Items.Add(new ToolStripSeparator());
                    continue;
                }
                if ((item.MenuTBOption & (int)swCommandItemType_e.swMenuItem) != 0)
                    menu.DropDownItems.Add(new ToolStripMenuItem(item.Name, null, (s, e) => Run(() => App.Invoke(item.Callback))) { Tag = item, ToolTipText = item.Hint });
                if ((item.MenuTBOption & (int)swCommandItemType_e.swToolbarItem) != 0)
                    Toolbar.Items.Add(new ToolStripButton(item.Name, IconOf(icons, item.ImageListIndex), (s, e) => Run(() => App.Invoke(item.Callback)))
                    { Tag = item, ToolTipText = item.ToolTip, DisplayStyle = ToolStripItemDisplayStyle.Image });
            }
        }

        private static Image IconOf(Bitmap icons, int index)
        {
            if (icons == null || index < 0 || (index + 1) * 16 > icons.Width)
                return null;
            return icons.Clone(new Rectangle(index * 16, 0, 16, 16), icons.PixelFormat);
        }

        /// <summary>Asks each item's enable callback whether it is enabled (1 or 3) or not (0 or 2).</summary>
        public void UpdateEnabled()
        {
            foreach (ToolStripItem item in MenuBar.Items.OfType<ToolStripMenuItem>().SelectMany(AllItems).Concat(Toolbar.Items.Cast<ToolStripItem>()))
            {
                CommandItem command = item.Tag as CommandItem;
                if (command != null && command.EnableMethod != "")
                    Run(() => item.Enabled = ((int)App.Invoke(command.EnableMethod) & 1) == 1);
            }
        }

        private static System.Collections.Generic.IEnumerable<ToolStripItem> AllItems(ToolStripMenuItem menu)
        {
            return menu.DropDownItems.Cast<ToolStripItem>().Concat(menu.DropDownItems.OfType<ToolStripMenuItem>().SelectMany(AllItems));
        }

        /// <summary>Runs an add-in call; an exception out of it is printed and the program goes on.</summary>
        private void Run(Action call)
        {
            try
            {
                call();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
            Redraw();
        }

        /// <summary>Draws the active document's view: OSMesa renders it, BufferSwapNotify lets the add-in draw.</summary>
        private void Redraw()
        {
            SldAssembly doc = App.ActiveDoc as SldAssembly;
            int width = view.ClientSize.Width, height = view.ClientSize.Height;
            if (doc == null || width <= 0 || height <= 0)
            {
                view.Image = null;
                return;
            }
            byte[] pixels = ((ModelView)doc.ActiveView).Render(width, height);
            Bitmap image = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            BitmapData data = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, image.PixelFormat);
            byte[] row = new byte[width * 4];
            for (int y = 0; y < height; y++)
            {
                Array.Copy(pixels, (height - 1 - y) * width * 4, row, 0, row.Length);
                for (int x = 0; x < row.Length; x += 4)
                {
                    byte red = row[x];
                    row[x] = row[x + 2];
                    row[x + 2] = red;
                }
                Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
            }
            image.UnlockBits(data);
            view.Image?.Dispose();
            view.Image = image;
        }

        [STAThread]
        private static void Main(string[] args)
        {
            Application.Run(new MainWindow(args.Length > 0 ? args[0] : null));
        }
    }
}
