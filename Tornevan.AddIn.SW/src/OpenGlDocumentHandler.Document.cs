using SolidWorks.Interop.sldworks;

namespace Tornevan.AddIn.SW
{
    public partial class OpenGlDocumentHandler
    {
        /// <summary>
        /// Called by the framework for each open document: the paths are drawn whenever its active
        /// view swaps its buffers.
        /// </summary>
        public void Init(ISldWorks app, IModelDoc2 model)
        {
            m_View = (ModelView)model.ActiveView;
            m_View.BufferSwapNotify += OnBufferSwapNotify;
        }

        /// <summary>
        /// Called by the framework when the document closes.
        /// </summary>
        public void Dispose()
        {
            m_View.BufferSwapNotify -= OnBufferSwapNotify;
        }
    }
}
