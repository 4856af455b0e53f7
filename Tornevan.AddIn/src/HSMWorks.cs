/*
 * Forwards SolidWorks document operations to native HSMWorks functions on Module1. The document
 * methods turn a ModelDoc2 into its COM IUnknown pointer, pass it to one or two native calls, then
 * release that reference. Dispose follows the standard pattern and runs ReleaseResources only on
 * an explicit call.
 */
using System;
using System.Runtime.InteropServices;

namespace Tornevan.AddIn
{
    public partial class HSMWorks : System.IDisposable
    {
        public static bool isLicensed = false;
        public static uint generated_path_count = 0;

        public void EnableLogging()
        {
            Module1.HSMWorks_writeAPILog(true);
        }

        public unsafe void UpdateOperationManager(SolidWorks.Interop.sldworks.ModelDoc2 modelDoc)
        {
            // GetIUnknownForObject adds a COM reference, which is released only after the native
            // call, so the pointer stays valid for that call.
            IntPtr docHandle = Marshal.GetIUnknownForObject(modelDoc);
            IUnknown* document = (IUnknown*)docHandle.ToPointer();

            Module1.HSMWorks_updateOperationManager(document);
            Marshal.Release(docHandle);
        }

        public unsafe static IUnknown* document;

        public unsafe void RegenerateAll(SolidWorks.Interop.sldworks.ModelDoc2 modelDoc, [MarshalAs(UnmanagedType.U1)] bool waitForTasks)
        {
            IntPtr docHandle = Marshal.GetIUnknownForObject(modelDoc);
            IUnknown* document = (IUnknown*)docHandle.ToPointer();

            Module1.HSMWorks_regenerateAll(document, waitForTasks);
            Module1.HSMWorks_checkTasks(document);
            // Drops the reference GetIUnknownForObject added, once both calls are done with it.
            Marshal.Release(docHandle);
        }

        public static string toolFilePath;
        public unsafe void CheckToolPath(SolidWorks.Interop.sldworks.ModelDoc2 modelDoc)
        {
            IntPtr docHandle = Marshal.GetIUnknownForObject(modelDoc);
            IUnknown* document = (IUnknown*)docHandle.ToPointer();

            Module1.HSMWorks_checkAllToolpath(document);
            Marshal.Release(docHandle);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SelectItem(SolidWorks.Interop.sldworks.ModelDoc2 modelDoc, uint id)
        {
            IntPtr docHandle = Marshal.GetIUnknownForObject(modelDoc);
            IUnknown* document = (IUnknown*)docHandle.ToPointer();

            // True only when makeDefault returns zero; setSelected still runs either way.
            bool result = Module1.HSMWorks_makeDefault(document, id) == 0;
            Module1.HSMWorks_setSelected(document, id, true);
            Marshal.Release(docHandle);
            return result;
        }

        unsafe IUnknown* DocumentFromModelDoc(SolidWorks.Interop.sldworks.ModelDoc2 modelDoc)
        {
            // Returns the pointer with the added reference still held, so the caller must call
            // Marshal.Release on it.
            return (IUnknown*)Marshal.GetIUnknownForObject(modelDoc).ToPointer();
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // When disposing is false, nothing is released.
            if (disposing)
            {
                ReleaseResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Stops a finalizer from running for this object once its resources are released.
            System.GC.SuppressFinalize(this);
        }
    }
}
