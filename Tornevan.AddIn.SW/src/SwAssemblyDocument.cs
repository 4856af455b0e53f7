/*
 * Wraps one assembly document and exposes HSMWorks CAM calls on it; each method creates its own
 * HSMWorks instance and passes the document as ModelDoc2. Most methods throw when that cast is
 * null, but GetHSMJobNames, SelectHSMJob and SetHSMParameter return null or false, or do nothing.
 * CreateToolPath reports its outcome in a message box and returns the status and object id in a
 * dictionary that SwAddin.ImportToolPath reads by the keys "status" and "objectId". ImportHSMTool
 * resolves tool library files under the common application data folder before importing.
 */
using SolidWorks.Interop.sldworks;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
namespace Tornevan.AddIn.SW
{
    public class SwAssemblyDocument
    {
        #region Private

        /// <summary>
        /// Never null, because the constructor rejects a null document.
        /// </summary>
        private AssemblyDoc AssemblyDocument { get; }
        private MathUtility MathUtility { get; }
        private HSMWorks HSMWorks { get; }
        #endregion

        #region Properties
        /// <summary>
        /// Both Path and Title return null when the ModelDoc2 cast fails.
        /// </summary>
        public string Path
        {
            get
            {
                return ModelDocument?.GetPathName();
            }
        }

        public string Title
        {
            get
            {
                return ModelDocument?.GetTitle();
            }
        }

        /// <summary>
        /// Uses an `as` cast, so this is null when the assembly object does not also expose
        /// ModelDoc2; the null checks in the methods below test this property.
        /// </summary>
        private ModelDoc2 ModelDocument
        {
            get
            {
                return AssemblyDocument as ModelDoc2;
            }
        }
        #endregion
        public void Rebuild()
        {
            Rebuild(ModelDocument);
        }
        /// <summary>
        /// A null model is ignored instead of throwing.
        /// </summary>
        public static void Rebuild(IModelDoc2 model)
        {
            if (model == null)
                return;
            model.EditRebuild3();
        }
        public SwAssemblyDocument(AssemblyDoc assemblyDocument)
        {
            if (assemblyDocument == null)
            {
                throw new ArgumentNullException("Invalid argument: Solidworks Application document instance is null");
            }

            AssemblyDocument = assemblyDocument;
        }

        public void Redraw()
        {
                ModelDocument.GraphicsRedraw2();
        }

        #region HSMWorks API-s
        public void EnableHSMLogging()
        {
            HSMWorks hsm = new HSMWorks();
            hsm.EnableLogging();

        }
        public void UpdateHSMOperationManager()
        {
            HSMWorks hsm = new HSMWorks();
            hsm.UpdateOperationManager(ModelDocument);
        }
        
        /// <summary>
        /// Regenerates every tool path first, waiting for tasks if asked, and then runs
        /// CheckToolPath on the regenerated results.
        /// </summary>
        public void RegenerateAllHSMToolpaths(bool waitForTasks)
        {
            HSMWorks hsm = new HSMWorks();
            hsm.RegenerateAll(ModelDocument, waitForTasks);
            hsm.CheckToolPath(ModelDocument);
        }

        /// <summary>
        /// Marked unsafe because SetToolpath receives the address of the local objectId and writes
        /// the created object's id into it; a stack local needs no pinning.
        /// </summary>
        public unsafe Dictionary<string, int> CreateToolPath(string toolPathFile, bool isLicensed)
        {
            if (ModelDocument == null)
                throw new Exception("Cannot set name for job without model document");


            HSMWorks hsm = new HSMWorks();
            uint objectId = 0;
            uint status = hsm.SetToolpath(ModelDocument,toolPathFile, isLicensed, &objectId);           

            // Only uint.MaxValue, 0 and 1 show a message; any other status returns silently.
            if (status == uint.MaxValue)
                MessageBox.Show("Failed to generate the toolpath", "Tornevan", MessageBoxButtons.OK, MessageBoxIcon.Error);
            else if (status == 0)
                MessageBox.Show("Succeeded to generated the toolpath", "Tornevan", MessageBoxButtons.OK, MessageBoxIcon.None);
            else if (status == 1)
                MessageBox.Show("Exceeded the path count for the trial license", "Tornevan", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

            // unchecked casts keep the bits, so uint.MaxValue becomes -1, which is the value
            // ImportToolPath tests.
            return new Dictionary<string, int>() { {"status", unchecked((int)status) }, {"objectId", unchecked((int)objectId)} };
        }

        public void SetJobWCS(string coordinateSystemName, uint jobId)
        {
            if (ModelDocument == null)
            {
                throw new Exception("Cannot set wcs for job without model document");
            }

            FeatureManager featureManager = ModelDocument.FeatureManager;
            var features = featureManager.GetFeatures(false) as object[];

            // Takes the first feature whose type is "CoordSys" and whose name matches, both
            // compared case-insensitively; if none matches, coordSys is null and is passed on as
            // is.
            var coordSys = features.Select(f => f as Feature).
                FirstOrDefault(f => f.GetTypeName2().Equals("CoordSys", StringComparison.OrdinalIgnoreCase) &&
                f.Name.Equals(coordinateSystemName, StringComparison.OrdinalIgnoreCase));

            HSMWorks hsm = new HSMWorks();
            hsm.SetJobWCS(ModelDocument, jobId, coordSys);
        }



        public void SetJobName(string jobName, uint jobId)
        {
            if (ModelDocument == null)
            {
                throw new Exception("Cannot set name for job without model document");
            }

            HSMWorks hsm = new HSMWorks();

            hsm.SetJobName(ModelDocument, jobId, jobName);
        }


        public IList<uint> GetJobChildObjectIds(string jobName, bool excludeFolders = true)
        {
            if (ModelDocument == null)
                throw new Exception("Cannot create hsm object without model document");

            HSMWorks hsm = new HSMWorks();

            return hsm.GetJobChildObjectIds(ModelDocument, jobName, excludeFolders);
        }

        public string GetObjectPath(int objectId)
        {
            if (ModelDocument == null)
                throw new Exception("Cannot create hsm object without model document");

            HSMWorks hsm = new HSMWorks();
            return hsm.GetObjectPath(ModelDocument, objectId);
        }

        public IList<string> GetHSMJobNames()
        {
            if (ModelDocument != null)
            {
                HSMWorks hsm = new HSMWorks();
                // Returns null rather than throwing when there is no model document.
                return hsm.GetJobNames(ModelDocument);
            }

            return null;
        }
        public bool SelectHSMJob(string jobName)
        {
            if (ModelDocument != null)
            {
                HSMWorks hsm = new HSMWorks();
                // The job name is first turned into an object id, and that id is then selected.
                uint objectId = hsm.GetObjectId(ModelDocument, jobName);
                return hsm.SelectItem(ModelDocument, objectId);
            }

            return false;
        }

        public uint CreateHSMObject(string strategy, string description, uint jobId = 0)
        {
            if (ModelDocument == null)
            {
                throw new Exception("Cannot create hsm object without model document");
            }

            HSMWorks hsm = new HSMWorks();

            return hsm.CreateObject(ModelDocument, strategy, description, jobId);
        }

        public void SetHSMParameter(uint objectId, string name, string value)
        {
            if (ModelDocument != null)
            {
                HSMWorks hsm = new HSMWorks();
                hsm.SetObjectParameter(ModelDocument, objectId, name, value);
            }
        }

        public IEnumerable<string> GetHSMParameters(uint objectId, IList<string> parameters)
        {
            if (ModelDocument == null)
            {
                throw new Exception("Cannot set hsm tool without model document");
            }

            HSMWorks hsm = new HSMWorks();

            // Select is deferred, so the HSMWorks calls run only when the caller enumerates the
            // result, and each call reads ModelDocument again at that time.
            return parameters.Select(p => hsm.GetObjectParameterValue(ModelDocument, objectId, p));
        }
        public void SetHSMTool(uint objectId, string toolId)
        {
            if (ModelDocument == null)
            {
                throw new Exception("Cannot set hsm tool without model document");
            }

            HSMWorks hsm = new HSMWorks();

            hsm.SetObjectToolId(ModelDocument, objectId, toolId);
        }
        public uint GetHSMToolCount()
        {
            if (ModelDocument == null)
            {
                throw new Exception("Cannot get hsm tool count without model document");
            }

            HSMWorks hsm = new HSMWorks();

            return hsm.GetNumberOfTools(ModelDocument);
        }
        public string GetHSMToolId(uint toolNumber)
        {
            if (ModelDocument == null)
            {
                throw new Exception("Cannot get hsm tool id without model document");
            }

            HSMWorks hsm = new HSMWorks();

            return hsm.GetToolId(ModelDocument, toolNumber);
        }
        public bool HasHSMTool(string toolId)
        {
            if (ModelDocument == null)
            {
                throw new Exception("Cannot set hsm tool without model document");
            }

            HSMWorks hsm = new HSMWorks();

            return hsm.HasToolId(ModelDocument, toolId);
        }

        public void ImportHSMTool(string libDir, string libName, string toolId)
        {
            if (ModelDocument == null)
            {
                throw new Exception("Cannot set hsm tool without model document");
            }

            // Libraries are looked up under Tornevan\CamWow in the common application data folder.
            // libDir and libName are relative to it.
            string hsmLibFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tornevan\\CamWow");


            // Both the directory and the file are checked before importing, so a missing folder
            // and a missing library file throw different messages naming the full path.
            string fullLibDir = System.IO.Path.Combine(hsmLibFolder, libDir);

            if (!Directory.Exists(fullLibDir))
            {
                throw new Exception("Tool Library directory not found: " + fullLibDir);
            }

            string fullLibFile = System.IO.Path.Combine(fullLibDir, libName);

            if (!File.Exists(fullLibFile))
            {
                throw new Exception("Tool Library not found: " + fullLibFile);
            }

            HSMWorks hsm = new HSMWorks();

            var objectId = hsm.ImportToolById(ModelDocument, fullLibFile, toolId);

            // Debug.WriteLine is compiled only into DEBUG builds, so release builds do not log the
            // imported object id.
            Debug.WriteLine("ImportHSMTool: " + objectId.ToString());
        }

        #endregion
    }
}
