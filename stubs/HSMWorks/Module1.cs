// Stand-in for the HSMWorks CAM API (the native HSMWorks_* entry points, Module1). HSMWorks can't
// be had here; this plain stand-in keeps the CAM bookkeeping of each document for real: its jobs
// (a new document has job 1), objects (strategy, description, job, parameters, tool, selected) and
// tools. It computes no toolpath: a toolpath object is made from a move-code file that holds at
// least one move line. A tool library is a text file, one tool a line, "<tool id> <description>".
// Under Mono, Marshal.GetObjectForIUnknown gives the document back from its pointer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Tornevan.AddIn
{
    public static unsafe class Module1
    {
        private class CamObject
        {
            public uint Id, Job;
            public string Strategy, Description, ToolId = "";
            public bool Selected, Valid;
            public Dictionary<string, string> Parameters = new Dictionary<string, string>();
        }

        private class CamDocument
        {
            public List<CamObject> Objects = new List<CamObject>();
            public List<CamObject> Tools = new List<CamObject>();
            public uint NextId = 1, DefaultId;

            public CamObject Add(string strategy, string description, uint job)
            {
                CamObject o = new CamObject { Id = NextId++, Strategy = strategy, Description = description, Job = job };
                Objects.Add(o);
                return o;
            }

            public CamObject Find(uint id)
            {
                return Objects.FirstOrDefault(o => o.Id == id);
            }

            public CamObject Job(string name)
            {
                return Objects.FirstOrDefault(o => o.Strategy == "job" && o.Description == name);
            }
        }

        private static readonly ConditionalWeakTable<object, CamDocument> documents = new ConditionalWeakTable<object, CamDocument>();
        private static bool logging;

        /// <summary>Move-code lines that move the tool: rapids, feeds, arcs and 5-axis moves.</summary>
        private static readonly string[] moveCodes = { "E00", "E01", "E21", "E22", "E23", "E31", "E32", "E33", "E50", "E51", "E98", "E99" };

        private static readonly string LogFile = Path.Combine(Path.GetTempPath(), "HSMWorks_API.log");

        private static CamDocument Document(IUnknown* document, string arguments = "", [CallerMemberName] string call = "")
        {
            if (logging)
                File.AppendAllText(LogFile, call + "(" + arguments + ")" + Environment.NewLine);
            object model = Marshal.GetObjectForIUnknown((IntPtr)document);
            return documents.GetValue(model, m =>
            {
                CamDocument cam = new CamDocument();
                cam.Add("job", "Job1", 0);
                return cam;
            });
        }

        public static void HSMWorks_writeAPILog(bool enable)
        {
            logging = enable;
        }

        public static void HSMWorks_updateOperationManager(IUnknown* document)
        {
            Document(document);
        }

        /// <summary>Marks every object regenerated. Returns 0.</summary>
        public static uint HSMWorks_regenerateAll(IUnknown* document, bool waitForTasks)
        {
            foreach (CamObject o in Document(document, waitForTasks.ToString()).Objects)
                o.Valid = true;
            return 0;
        }

        /// <summary>No task runs in the background here: returns 0.</summary>
        public static uint HSMWorks_checkTasks(IUnknown* document)
        {
            Document(document);
            return 0;
        }

        /// <summary>Returns how many toolpaths are not regenerated since they last changed.</summary>
        public static uint HSMWorks_checkAllToolpath(IUnknown* document)
        {
            return (uint)Document(document).Objects.Count(o => o.Strategy != "job" && !o.Valid);
        }

        /// <summary>Makes the object the default one. Returns 0, or 1 for an unknown id.</summary>
        public static int HSMWorks_makeDefault(IUnknown* document, uint id)
        {
            CamDocument cam = Document(document, id.ToString());
            if (cam.Find(id) == null)
                return 1;
            cam.DefaultId = id;
            return 0;
        }

        public static void HSMWorks_setSelected(IUnknown* document, uint id, bool selected)
        {
            CamObject o = Document(document, id + ", " + selected).Find(id);
            if (o != null)
                o.Selected = selected;
        }

        /// <summary>
        /// Makes a toolpath object in job 1 from a move-code file and writes its id. Returns 0, or 1,
        /// making nothing, when the file holds no move line.
        /// </summary>
        public static uint HSMWorks_importToolpath(IUnknown* document, string file, uint* objectId)
        {
            CamDocument cam = Document(document, file);
            int moves = File.ReadLines(file).Count(l => moveCodes.Contains(l.Trim().Split(' ', '\t')[0]));
            if (moves == 0)
                return 1;
            CamObject o = cam.Add("toolpath", Path.GetFileNameWithoutExtension(file), 1);
            o.Parameters["file"] = file;
            o.Parameters["moves"] = moves.ToString();
            *objectId = o.Id;
            return 0;
        }

        /// <summary>Keeps the coordinate system's name in the job's parameter "wcs"; a null pointer clears it.</summary>
        public static uint HSMWorks_setJobWCS(IUnknown* document, uint jobId, IUnknown* coordSys)
        {
            CamObject job = Document(document, jobId.ToString()).Find(jobId);
            if (job == null)
                return 1;
            job.Parameters["wcs"] = coordSys == null ? "" : ((SolidWorks.Interop.sldworks.Feature)Marshal.GetObjectForIUnknown((IntPtr)coordSys)).Name;
            job.Valid = false;
            return 0;
        }

        public static uint HSMWorks_setJobName(IUnknown* document, uint jobId, string name)
        {
            CamObject job = Document(document, jobId + ", " + name).Find(jobId);
            if (job == null)
                return 1;
            job.Description = name;
            return 0;
        }

        public static uint[] HSMWorks_getJobChildObjectIds(IUnknown* document, string jobName, bool excludeFolders)
        {
            CamDocument cam = Document(document, jobName);
            CamObject job = cam.Job(jobName);
            if (job == null)
                return new uint[0];
            return cam.Objects.Where(o => o.Job == job.Id && !(excludeFolders && o.Strategy == "folder")).Select(o => o.Id).ToArray();
        }

        /// <summary>The object's description after its job's, as "Job1/Toolpath1"; "" for an unknown id.</summary>
        public static string HSMWorks_getObjectPath(IUnknown* document, uint id)
        {
            CamDocument cam = Document(document, id.ToString());
            CamObject o = cam.Find(id);
            if (o == null)
                return "";
            CamObject job = cam.Find(o.Job);
            return job == null ? o.Description : job.Description + "/" + o.Description;
        }

        public static string[] HSMWorks_getJobNames(IUnknown* document)
        {
            return Document(document).Objects.Where(o => o.Strategy == "job").Select(o => o.Description).ToArray();
        }

        /// <summary>The id of the first object with that description, or 0.</summary>
        public static uint HSMWorks_getObjectId(IUnknown* document, string name)
        {
            CamObject o = Document(document, name).Objects.FirstOrDefault(x => x.Description == name);
            return o == null ? 0 : o.Id;
        }

        /// <summary>Returns the new object's id, or 0 when the job does not exist.</summary>
        public static uint HSMWorks_createObject(IUnknown* document, string strategy, string description, uint jobId)
        {
            CamDocument cam = Document(document, strategy + ", " + description + ", " + jobId);
            if (jobId != 0 && cam.Find(jobId) == null)
                return 0;
            return cam.Add(strategy, description, jobId).Id;
        }

        public static uint HSMWorks_setObjectParameter(IUnknown* document, uint id, string name, string value)
        {
            CamObject o = Document(document, id + ", " + name + ", " + value).Find(id);
            if (o == null)
                return 1;
            o.Parameters[name] = value;
            o.Valid = false;
            return 0;
        }

        /// <summary>The parameter's value, or "" when the object or the parameter is unknown.</summary>
        public static string HSMWorks_getObjectParameterValue(IUnknown* document, uint id, string name)
        {
            CamObject o = Document(document, id + ", " + name).Find(id);
            string value;
            return o != null && o.Parameters.TryGetValue(name, out value) ? value : "";
        }

        /// <summary>Returns 1 when the object or the tool is unknown.</summary>
        public static uint HSMWorks_setObjectToolId(IUnknown* document, uint id, string toolId)
        {
            CamDocument cam = Document(document, id + ", " + toolId);
            CamObject o = cam.Find(id);
            if (o == null || !cam.Tools.Any(t => t.ToolId == toolId))
                return 1;
            o.ToolId = toolId;
            o.Valid = false;
            return 0;
        }

        public static uint HSMWorks_getNumberOfTools(IUnknown* document)
        {
            return (uint)Document(document).Tools.Count;
        }

        /// <summary>The id of tool number toolNumber, counted from 0, or "".</summary>
        public static string HSMWorks_getToolId(IUnknown* document, uint toolNumber)
        {
            List<CamObject> tools = Document(document, toolNumber.ToString()).Tools;
            return toolNumber < tools.Count ? tools[(int)toolNumber].ToolId : "";
        }

        public static bool HSMWorks_hasToolId(IUnknown* document, string toolId)
        {
            return Document(document, toolId).Tools.Any(t => t.ToolId == toolId);
        }

        /// <summary>
        /// Copies the tool from the library file into the document. Returns its new id, or 0 when
        /// the library has no such tool.
        /// </summary>
        public static uint HSMWorks_importToolById(IUnknown* document, string libraryFile, string toolId)
        {
            CamDocument cam = Document(document, libraryFile + ", " + toolId);
            string[] entry = File.ReadLines(libraryFile).Select(l => l.Trim().Split(new[] { ' ', '\t' }, 2))
                .FirstOrDefault(p => p[0] == toolId);
            if (entry == null)
                return 0;
            CamObject tool = new CamObject { Id = cam.NextId++, Strategy = "tool", ToolId = toolId, Description = entry.Length > 1 ? entry[1] : "" };
            cam.Tools.Add(tool);
            return tool.Id;
        }
    }
}
