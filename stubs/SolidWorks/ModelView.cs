// Stand-in for the SOLIDWORKS model view (SolidWorks.Interop.sldworks.ModelView). SOLIDWORKS's
// renderer is not rebuilt: Debian's OSMesa draws the view off screen, with a current GL context
// while BufferSwapNotify is raised, as SOLIDWORKS has one while an add-in draws.
using System;
using System.Runtime.InteropServices;

namespace SolidWorks.Interop.sldworks
{
    public delegate int DModelViewEvents_BufferSwapNotifyEventHandler();

    public class ModelView
    {
        public event DModelViewEvents_BufferSwapNotifyEventHandler BufferSwapNotify;

        /// <summary>Raised by GraphicsRedraw2: the window showing this view draws it again.</summary>
        public event Action Redrawn;

        internal void Redraw()
        {
            Redrawn?.Invoke();
        }

        /// <summary>
        /// Clears the view, sets a fixed orthographic top view of X and Y from -50 to 350 mm (the
        /// add-in draws in metres), raises BufferSwapNotify and returns the pixels as RGBA, the
        /// bottom row first.
        /// </summary>
        public byte[] Render(int width, int height)
        {
            IntPtr buffer = Marshal.AllocHGlobal(width * height * 4);
            IntPtr context = OSMesaCreateContextExt(GL_RGBA, 16, 0, 0, IntPtr.Zero);
            try
            {
                OSMesaMakeCurrent(context, buffer, GL_UNSIGNED_BYTE, width, height);
                glViewport(0, 0, width, height);
                glClearColor(0.5f, 0.5f, 0.5f, 1f);
                glClear(GL_COLOR_BUFFER_BIT | GL_DEPTH_BUFFER_BIT);
                glMatrixMode(GL_PROJECTION);
                glLoadIdentity();
                glOrtho(-0.05, 0.35, -0.05, 0.35, -1000, 1000);
                glMatrixMode(GL_MODELVIEW);
                glLoadIdentity();
                BufferSwapNotify?.Invoke();
                glFinish();
                byte[] pixels = new byte[width * height * 4];
                Marshal.Copy(buffer, pixels, 0, pixels.Length);
                return pixels;
            }
            finally
            {
                OSMesaDestroyContext(context);
                Marshal.FreeHGlobal(buffer);
            }
        }

        private const uint GL_RGBA = 0x1908, GL_UNSIGNED_BYTE = 0x1401, GL_PROJECTION = 0x1701, GL_MODELVIEW = 0x1700,
            GL_COLOR_BUFFER_BIT = 0x4000, GL_DEPTH_BUFFER_BIT = 0x0100;
        private const string OSMesa = "libOSMesa.so.8";

        [DllImport(OSMesa)] private static extern IntPtr OSMesaCreateContextExt(uint format, int depthBits, int stencilBits, int accumBits, IntPtr shareList);
        [DllImport(OSMesa)] private static extern byte OSMesaMakeCurrent(IntPtr context, IntPtr buffer, uint type, int width, int height);
        [DllImport(OSMesa)] private static extern void OSMesaDestroyContext(IntPtr context);
        [DllImport(OSMesa)] private static extern void glViewport(int x, int y, int width, int height);
        [DllImport(OSMesa)] private static extern void glClearColor(float r, float g, float b, float a);
        [DllImport(OSMesa)] private static extern void glClear(uint mask);
        [DllImport(OSMesa)] private static extern void glMatrixMode(uint mode);
        [DllImport(OSMesa)] private static extern void glLoadIdentity();
        [DllImport(OSMesa)] private static extern void glOrtho(double left, double right, double bottom, double top, double near, double far);
        [DllImport(OSMesa)] private static extern void glFinish();
    }
}
