/*
 * Declares a segment record, direct bindings to OpenGL drawing functions, and a submenu of two
 * toggle commands. Curve bundles a line number, type and plane strings, four 3D points and a
 * color. OpenGL lets a caller open a primitive with glBegin, send normals and vertices, close it
 * with glEnd, and enable alpha blending for translucent colors. SubCommands_e attaches its toggles
 * to the Commands_e group.
 */
using CodeStack.SwEx.AddIn.Attributes;
using CodeStack.SwEx.AddIn.Enums;
using CodeStack.SwEx.Common.Attributes;
using SolidWorks.Interop.swconst;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Media.Media3D;

namespace Tornevan.AddIn.SW
{
    /// <summary>
    /// Value type, so each copy is independent; unset points stay at the origin and color stays an
    /// empty Color.
    /// </summary>
    public struct Curve
    {
        public int line_num;
        public string type;
        public string plane;
        public Point3D first;
        public Point3D last;
        public Point3D center;
        public Point3D normal;
        public Color color;
    }

    public static class OpenGL
    {

        //Primitives for glBegin
        public const int


            GL_POINTS = 0x0000,
            GL_LINES = 0x0001,
            GL_LINE_LOOP = 0x0002,
            GL_LINE_STRIP = 0x0003,
            GL_TRIANGLES = 0x0004,
            GL_TRIANGLE_STRIP = 0x0005,
            GL_TRIANGLE_FAN = 0x0006,
            GL_QUADS = 0x0007,
            GL_QUAD_STRIP = 0x0008,
            GL_POLYGON = 0x0009;

        /// <summary>
        /// Declared uint so it passes straight to glEnable or glDisable without a cast.
        /// </summary>
        public const uint

            //Lighting
            GL_LIGHTING = 0x0B50;

        /// <summary>
        /// Unlike GL_LIGHTING these are ints, so glEnable((uint)GL_BLEND) needs a cast; glBlendFunc
        /// with GL_SRC_ALPHA and GL_ONE_MINUS_SRC_ALPHA mixes by source alpha.
        /// </summary>
        public const int
            //Blend
            GL_BLEND = 0x0BE2,
            GL_SRC_ALPHA = 0x0302,
            GL_ONE_MINUS_SRC_ALPHA = 0x0303;

        /// <summary>
        /// Every binding needs a current OpenGL context on the calling thread; vertex, normal and
        /// texture-coordinate calls only take effect between glBegin and glEnd.
        /// </summary>
        [DllImport("opengl32", EntryPoint = "glBegin")]
        public static extern void glBegin(uint mode);

        [DllImport("opengl32", EntryPoint = "glEnd")]
        public static extern void glEnd();

        [DllImport("opengl32", EntryPoint = "glVertex3d")]
        public static extern void glVertex3d(double x, double y, double z);

        [DllImport("opengl32", EntryPoint = "glNormal3d")]
        public static extern void glNormal3d(double x, double y, double z);

        [DllImport("opengl32", EntryPoint = "glTexCoord2d")]
        public static extern void glTexCoord2d(double x, double y);

        [DllImport("opengl32", EntryPoint = "glLineWidth")]
        public static extern void glLineWidth(float w);

        [DllImport("opengl32.dll", EntryPoint = "glDisable")]
        public static extern void glDisable(uint cap);

        /// <summary>
        /// Channels run from 0 to 1, so a System.Drawing.Color byte of 128 becomes 128/255, about
        /// 0.502; alpha below 1 shows only while GL_BLEND is enabled.
        /// </summary>
        [DllImport("opengl32.dll", EntryPoint = "glColor4f")]
        public static extern void glColor4f(float R, float G, float B, float A);

        [DllImport("opengl32.dll", EntryPoint = "glEnable")]
        public static extern void glEnable(uint cap);

        [DllImport("opengl32.dll", EntryPoint = "glBlendFunc")]
        public static extern void glBlendFunc(uint sfactor, uint dfactor);

    }



    /// <summary>
    /// Ties this group to Commands_e, so these toggles appear as a submenu under the main Tornevan
    /// group.
    /// </summary>
    [CommandGroupInfo(typeof(Commands_e))]
    [Title("Show Options")]
    public enum SubCommands_e
    {
        [Title("Show ToolPath"), Description("Show/Hide the toolpath"), CommandIcon(typeof(Properties.Resources), nameof(Properties.Resources.show), nameof(Properties.Resources.show))]
        [CommandItemInfo(true, true, swWorkspaceTypes_e.All, true, swCommandTabButtonTextDisplay_e.swCommandTabButton_TextBelow)]
        SubCommand1,

        [Title("Show Vector"), Description("Show/Hide the normal vector for 5D only"), CommandIcon(typeof(Properties.Resources), nameof(Properties.Resources.vector), nameof(Properties.Resources.vector))]
        [CommandItemInfo(true, true, swWorkspaceTypes_e.All, true, swCommandTabButtonTextDisplay_e.swCommandTabButton_TextBelow)]
        SubCommand2,
    }
}
