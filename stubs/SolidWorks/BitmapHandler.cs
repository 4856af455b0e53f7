// Stand-in for SolidWorksTools.File.BitmapHandler (SOLIDWORKS's add-in tools): writes an embedded
// resource to a temporary file for a command group's icons; Dispose deletes the files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace SolidWorksTools.File
{
    public class BitmapHandler : IDisposable
    {
        private readonly List<string> files = new List<string>();

        public string CreateFileFromResourceBitmap(string resourceName, Assembly assembly)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + Path.GetExtension(resourceName));
            using (Stream resource = assembly.GetManifestResourceStream(resourceName))
            using (FileStream file = System.IO.File.Create(path))
                resource.CopyTo(file);
            files.Add(path);
            return path;
        }

        public void Dispose()
        {
            foreach (string path in files)
                System.IO.File.Delete(path);
            files.Clear();
        }
    }
}
