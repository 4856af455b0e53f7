/*
 * Supplies the add-in's command icons from images embedded in the assembly.
 */
using System.Drawing;

namespace Tornevan.AddIn.SW.Properties
{
    /// <summary>
    /// The command icons, embedded from the Resources folder as Tornevan.AddIn.SW.Resources.*.png.
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// Nothing is cached: each property read opens the stream again and returns a new Bitmap.
        /// </summary>
        private static Bitmap Load(string name)
        {
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("Tornevan.AddIn.SW.Resources." + name + ".png"));
        }

        internal static Bitmap show { get { return Load("show"); } }

        internal static Bitmap vector { get { return Load("vector"); } }

        internal static Bitmap Tornevan_ikona { get { return Load("Tornevan_ikona"); } }

        internal static Bitmap import { get { return Load("import"); } }

        internal static Bitmap editor { get { return Load("editor"); } }
    }
}
