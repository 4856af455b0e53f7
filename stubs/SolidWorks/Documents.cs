// Stand-in for the SOLIDWORKS API interop (SolidWorks.Interop.sldworks): the document types the
// add-in calls. SOLIDWORKS is a CAD system that can't be had here; this plain stand-in holds an
// assembly as a text file, one feature a line, "<type> <name>" (e.g. "CoordSys job-wcs").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SolidWorks.Interop.sldworks
{
    public interface IModelDoc2
    {
        string GetPathName();
        string GetTitle();
        bool EditRebuild3();
        void GraphicsRedraw2();
        FeatureManager FeatureManager { get; }
        object ActiveView { get; }
    }

    public interface ModelDoc2 : IModelDoc2 { }

    public interface AssemblyDoc { }

    /// <summary>The stand-in's assembly document: it is both a ModelDoc2 and an AssemblyDoc.</summary>
    public class SldAssembly : ModelDoc2, AssemblyDoc
    {
        private readonly string path;

        public SldAssembly(string path)
        {
            this.path = path;
            FeatureManager = new FeatureManager();
            ActiveView = new ModelView();
            EditRebuild3();
        }

        public FeatureManager FeatureManager { get; }
        public object ActiveView { get; }

        public string GetPathName() { return path; }

        public string GetTitle() { return Path.GetFileName(path); }

        /// <summary>Rebuilds the feature tree from the file.</summary>
        public bool EditRebuild3()
        {
            FeatureManager.Features = File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0)
                .Select(l => l.Split(new[] { ' ', '\t' }, 2))
                .Select(p => new Feature(p[0], p.Length > 1 ? p[1].Trim() : "")).ToList();
            return true;
        }

        public void GraphicsRedraw2()
        {
            ((ModelView)ActiveView).Redraw();
        }

        /// <summary>Writes the feature tree back to the file.</summary>
        public void Save()
        {
            File.WriteAllLines(path, FeatureManager.Features.Select(f => f.GetTypeName2() + " " + f.Name));
        }
    }

    public class FeatureManager
    {
        internal List<Feature> Features = new List<Feature>();

        public object GetFeatures(bool topOnly)
        {
            return Features.Cast<object>().ToArray();
        }
    }

    public class Feature
    {
        private readonly string typeName;

        public Feature(string typeName, string name)
        {
            this.typeName = typeName;
            Name = name;
        }

        public string Name { get; set; }

        public string GetTypeName2() { return typeName; }
    }

    public class MathUtility { }

    public class TaskpaneView { }
}
