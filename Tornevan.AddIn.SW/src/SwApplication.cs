/*
 * Wraps the SOLIDWORKS application object and creates an SwAssemblyDocument wrapper for the active
 * document on each request. Disconnect releases the COM object.
 */
using SolidWorks.Interop.sldworks;
using System;

namespace Tornevan.AddIn.SW
{
    public class SwApplication
    {
        #region Window API-s

        [System.Runtime.InteropServices.DllImport("USER32.DLL")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [System.Runtime.InteropServices.DllImport("USER32.DLL")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        #endregion

        #region Properties

        private ISldWorks Application { get; set; }

        private TaskpaneView TaskPane { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// A null application is rejected at once, so every created wrapper starts with an
        /// application set.
        /// </summary>
        public SwApplication(ISldWorks application)
        {
            if (application == null)
            {
                throw new ArgumentNullException("Invalid argument: Solidworks Application instance is null");
            }
            Application = application;
        }

        #endregion

        #region Public Methods
        public SwAssemblyDocument GetCurrentAssemblyDocument()
        {
            // The `as` cast gives null when no document is open or the active one is not an
            // assembly; the SwAssemblyDocument constructor then throws ArgumentNullException.
            AssemblyDoc doc = Application.ActiveDoc as AssemblyDoc;
            return new SwAssemblyDocument(doc);
        }

        public void Disconnect()
        {
            // After this call the wrapper holds no application.
            System.Runtime.InteropServices.Marshal.ReleaseComObject(Application);
            Application = null;
        }

        #endregion
    }
}
