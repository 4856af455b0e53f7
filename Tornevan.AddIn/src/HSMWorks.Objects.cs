/*
 * Wraps Module1's native HSMWorks_* calls for one SolidWorks model document. Each method gets an
 * IUnknown pointer for the model from DocumentFromModelDoc, makes one Module1 call with it and
 * releases it before returning, so the local pointer never outlives the call. Jobs are found by
 * name, and the uint ids that CreateObject, GetObjectId and SetToolpath give back are what the
 * object setters and getters take. Only SetToolpath keeps state across calls, in isLicensed and
 * generated_path_count.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Tornevan.AddIn
{
    public partial class HSMWorks
    {
        /// <summary>
        /// How many toolpaths a run that is not licensed may make.
        /// </summary>
        public const uint TrialPathCount = 5;

        /// <summary>
        /// Makes a toolpath object from a move-code file and writes its id to objectId. Returns 0
        /// on success, uint.MaxValue when HSM could not make the toolpath, and 1, making nothing,
        /// once a run that is not licensed has made TrialPathCount paths.
        /// </summary>
        public unsafe uint SetToolpath(SolidWorks.Interop.sldworks.ModelDoc2 modelDoc, string file, bool isLicensed, uint* objectId)
        {
            // The flag is stored before the limit check, so the last value passed is kept even
            // when this call makes nothing.
            HSMWorks.isLicensed = isLicensed;
            // With TrialPathCount 5 and no license, the sixth call after five successful ones
            // returns 1; failed imports are not counted, so they don't use up the trial.
            if (!isLicensed && generated_path_count >= TrialPathCount)
                return 1;

            // The pointer is released right after the import and before the result is checked, so
            // both the failure and the success return let it go.
            IUnknown* document = DocumentFromModelDoc(modelDoc);
            uint result = Module1.HSMWorks_importToolpath(document, file, objectId);
            Marshal.Release((System.IntPtr)document);
            if (result != 0)
                return uint.MaxValue;

            // Counted only after a zero result, so generated_path_count tracks toolpaths HSM
            // reported as made.
            generated_path_count++;
            return 0;
        }

        /// <summary>
        /// A null coordinate system is passed on as a null pointer.
        /// </summary>
        public unsafe void SetJobWCS(SolidWorks.Interop.sldworks.ModelDoc2 modelDoc, uint jobId, SolidWorks.Interop.sldworks.Feature coordSys)
        {
            IUnknown* document = DocumentFromModelDoc(modelDoc);
            // GetIUnknownForObject hands back a reference that has to be released, which is why
            // the Release below sits behind the same null test.
            IUnknown* wcs = coordSys == null ? null : (IUnknown*)Marshal.GetIUnknownForObject(coordSys).ToPointer();
            Module1.HSMWorks_setJobWCS(document, jobId, wcs);
            if (wcs != null)
                Marshal.Release((System.IntPtr)wcs);
            Marshal.Release((System.IntPtr)document);
        }

        public unsafe void SetJobName(SolidWorks.Interop.sldworks.ModelDoc2 modelDoc, uint jobId, string jobName)
        {
            IUnknown* document = DocumentFromModelDoc(modelDoc);
            Module1.HSMWorks_setJobName(document, jobId, jobName);
            Marshal.Release((System.IntPtr)document);
        }

        /// <summary>
        /// excludeFolders is marshalled as a single byte (U1); the ids returned belong to the job
        /// found by jobName.
        /// </summary>
        public unsafe IList<uint> GetJobChildObjectIds(SolidWorks.Interop.sldworks.ModelDoc2 modelDoc, string jobName, [MarshalAs(UnmanagedType.U1)] bool excludeFolders)
        {
            IUnknown* document = DocumentFromModelDoc(modelDoc);
            IList<uint> ids = Module1.HSMWorks_getJobChildObjectIds(document, jobName, excludeFolders);
            Marshal.Release((System.IntPtr)document);
            return ids;
        }

        /// <summary>
        /// objectId is an int here while the other methods take uint, so it is reinterpreted
        /// without an overflow check: -1 becomes 4294967295 and 5 stays 5.
        /// </summary>
        public unsafe string GetObjectPath(SolidWorks.Interop.sldworks.ModelDoc2 modelDoc, int objectId)
        {
            IUnknown* document = DocumentFromModelDoc(modelDoc);
            string path = Module1.HSMWorks_getObjectPath(document, unchecked((uint)objectId));
            Marshal.Release((System.IntPtr)document);
            return path;
        }

        public unsafe IList<string> GetJobNames(SolidWorks.Interop.sldworks.ModelDoc2 modelDoc)
        {
            IUnknown* document = DocumentFromModelDoc(modelDoc);
            IList<string> names = Module1.HSMWorks_getJobNames(document);
            Marshal.Release((System.IntPtr)document);
            return names;
        }

        /// <summary>
        /// Returns 0 when no object has that name.
        /// </summary>
        public unsafe uint GetObjectId(SolidWorks.Interop.sldworks.ModelDoc2 modelDoc, string name)
        {
            IUnknown* document = DocumentFromModelDoc(modelDoc);
            uint id = Module1.HSMWorks_getObjectId(document, name);
            Marshal.Release((System.IntPtr)document);
            return id;
        }

        /// <summary>
        /// The id returned is what SetObjectParameter, GetObjectParameterValue and SetObjectToolId
        /// take as objectId.
        /// </summary>
        public unsafe uint CreateObject(SolidWorks.Interop.sldworks.ModelDoc2 modelDoc, string strategy, string description, uint jobId)
        {
            IUnknown* document = DocumentFromModelDoc(modelDoc);
            uint id = Module1.HSMWorks_createObject(document, strategy, description, jobId);
            Marshal.Release((System.IntPtr)document);
            return id;
        }

        /// <summary>
        /// Values go in and come back as strings, so a number has to be formatted by the caller
        /// before this call.
        /// </summary>
        public unsafe void SetObjectParameter(SolidWorks.Interop.sldworks.ModelDoc2 modelDoc, uint objectId, string name, string value)
        {
            IUnknown* document = DocumentFromModelDoc(modelDoc);
            Module1.HSMWorks_setObjectParameter(document, objectId, name, value);
            Marshal.Release((System.IntPtr)document);
        }

        public unsafe string GetObjectParameterValue(SolidWorks.Interop.sldworks.ModelDoc2 modelDoc, uint objectId, string name)
        {
            IUnknown* document = DocumentFromModelDoc(modelDoc);
            string value = Module1.HSMWorks_getObjectParameterValue(document, objectId, name);
            Marshal.Release((System.IntPtr)document);
            return value;
        }

        /// <summary>
        /// toolId is the string id that GetToolId returns and HasToolId checks, not the uint tool
        /// number GetToolId takes.
        /// </summary>
        public unsafe void SetObjectToolId(SolidWorks.Interop.sldworks.ModelDoc2 modelDoc, uint objectId, string toolId)
        {
            IUnknown* document = DocumentFromModelDoc(modelDoc);
            Module1.HSMWorks_setObjectToolId(document, objectId, toolId);
            Marshal.Release((System.IntPtr)document);
        }

        /// <summary>
        /// The count bounds toolNumber for GetToolId: with 3 tools the valid numbers are 0, 1 and
        /// 2.
        /// </summary>
        public unsafe uint GetNumberOfTools(SolidWorks.Interop.sldworks.ModelDoc2 modelDoc)
        {
            IUnknown* document = DocumentFromModelDoc(modelDoc);
            uint count = Module1.HSMWorks_getNumberOfTools(document);
            Marshal.Release((System.IntPtr)document);
            return count;
        }

        /// <summary>
        /// toolNumber counts from 0.
        /// </summary>
        public unsafe string GetToolId(SolidWorks.Interop.sldworks.ModelDoc2 modelDoc, uint toolNumber)
        {
            IUnknown* document = DocumentFromModelDoc(modelDoc);
            string toolId = Module1.HSMWorks_getToolId(document, toolNumber);
            Marshal.Release((System.IntPtr)document);
            return toolId;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool HasToolId(SolidWorks.Interop.sldworks.ModelDoc2 modelDoc, string toolId)
        {
            IUnknown* document = DocumentFromModelDoc(modelDoc);
            bool result = Module1.HSMWorks_hasToolId(document, toolId);
            Marshal.Release((System.IntPtr)document);
            return result;
        }

        /// <summary>
        /// Copies the tool with that id from a tool library file into the document and returns
        /// the new tool's id, or 0 when the library has no such tool.
        /// </summary>
        public unsafe uint ImportToolById(SolidWorks.Interop.sldworks.ModelDoc2 modelDoc, string libraryFile, string toolId)
        {
            IUnknown* document = DocumentFromModelDoc(modelDoc);
            uint id = Module1.HSMWorks_importToolById(document, libraryFile, toolId);
            Marshal.Release((System.IntPtr)document);
            return id;
        }

        /// <summary>
        /// Drops the document reference kept in the static field, when one is kept.
        /// </summary>
        private unsafe void ReleaseResources()
        {
            // Guarded so a call with nothing kept, or a second call, does nothing.
            if (document == null)
                return;
            Marshal.Release((System.IntPtr)document);
            // Nulling the field after Release keeps a later call from releasing the same pointer
            // again.
            document = null;
        }
    }
}
