/*
 * Parses tool path text files into lists of straight and arc segments and draws them with
 * immediate-mode OpenGL calls. ReadToolPath turns each recognised line into a Curve that carries
 * its file line number, color and end points, and the objectId overload stores the result in the
 * static path_group map. OnBufferSwapNotify is the drawing entry point: it hands either the
 * path_editor list or the groups listed in active_objectIds to RenderOpenGL. RenderOpenGL sends
 * lines to RenderLine and arcs to RenderArc, which uses GetArcPts to split the arc into short
 * chords. All display switches and selections are static fields shared by every instance, so any
 * change to them shows on the next draw.
 */
using CodeStack.SwEx.AddIn.Base;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Media.Media3D;

namespace Tornevan.AddIn.SW
{
    public partial class OpenGlDocumentHandler : IDocumentHandler, IDisposable
    {
        /// <summary>
        /// When false, OnBufferSwapNotify draws none of the path_group lists; path editor mode
        /// ignores this switch.
        /// </summary>
        public static bool isPathShow = false;
        /// <summary>
        /// Controls the green normal stub drawn at the end of linear moves that carry a nonzero
        /// normal.
        /// </summary>
        public static bool isNormalShow = true;
        /// <summary>
        /// When true, only path_editor is drawn and the red and orange highlight colors in
        /// RenderOpenGL apply.
        /// </summary>
        public static bool isActivePathEditor = false;
        /// <summary>
        /// File line number drawn red in editor mode; -1 matches no curve because line numbers
        /// start at 1.
        /// </summary>
        public static int active_line_num = -1;
        /// <summary>
        /// Together with active_last_line, an inclusive range of file line numbers drawn orange in
        /// editor mode; with both at -1 nothing falls in range.
        /// </summary>
        public static int active_first_line = -1;
        public static int active_last_line = -1;
        /// <summary>
        /// Target chord length between arc points, in the same scaled units as the coordinates;
        /// GetArcPts divides it by the radius to get its sweep step.
        /// </summary>
        public static double precision = 0.005f;
        public ModelView m_View;
        /// <summary>
        /// Curves drawn in editor mode instead of the path groups.
        /// </summary>
        public static List<Curve> path_editor = new List<Curve>();
        /// <summary>
        /// Ids of path_group entries to draw; an id without an entry is skipped.
        /// </summary>
        public static List<int> active_objectIds = new List<int>();
        /// <summary>
        /// Parsed paths keyed by object id, filled by ReadToolPath(int, string).
        /// </summary>
        public static Dictionary<int, List<Curve>> path_group = new Dictionary<int, List<Curve>>();

        /// <summary>
        /// Draws each curve in its own color unless editor mode overrides it; a curve whose type is
        /// neither Linear nor Arc is skipped.
        /// </summary>
        public static void RenderOpenGL(List<Curve> curves)
        {
            foreach (Curve curve in curves)
            {
                System.Drawing.Color color = curve.color;
                if (isActivePathEditor)
                {
                    if (active_line_num == curve.line_num) color = System.Drawing.Color.FromArgb(200, System.Drawing.Color.Red);
                    // This test runs after the red one, so the active line turns orange when it
                    // also lies in the range.
                    if (curve.line_num >= active_first_line && curve.line_num <= active_last_line) color = System.Drawing.Color.FromArgb(200, System.Drawing.Color.Orange);
                }
                if (curve.type == "Linear")
                {
                    RenderLine(curve.first, curve.last, color);
                    if (isNormalShow && curve.normal != new Point3D(0, 0, 0))
                    {
                        Point3D end_normal = new Point3D();
                        // The stub is 0.001 times the normal as stored, so its length follows the
                        // normal's magnitude: a normal of (0,0,1) at a last point of (0.01,0,0)
                        // ends at (0.01,0,0.001).
                        end_normal.X = curve.last.X + curve.normal.X * 0.001;
                        end_normal.Y = curve.last.Y + curve.normal.Y * 0.001;
                        end_normal.Z = curve.last.Z + curve.normal.Z * 0.001;
                        RenderLine(curve.last, end_normal, System.Drawing.Color.FromArgb(200, System.Drawing.Color.Green));
                    }
                }
                else if (curve.type == "Arc")
                {
                    RenderArc(curve.first, curve.last, curve.center, curve.plane, color);
                }
            }
        }

        /// <summary>
        /// Called on each buffer swap and returns 0 on every path. Editor mode returns early, so
        /// the path groups are not drawn alongside the editor list.
        /// </summary>
        public static int OnBufferSwapNotify()
        { 
            if(isActivePathEditor)
            {
                RenderOpenGL(path_editor);
                return 0;
            }
            if (!isPathShow) return 0;
            foreach (int objectId in active_objectIds)
                if (path_group.ContainsKey(objectId))
                {
                    RenderOpenGL(path_group[objectId]); 
                }
            return 0;
        }

        /// <summary>
        /// Draws the vertices as one triangle strip; each entry needs at least three values, read
        /// as X, Y and Z.
        /// </summary>
        private void RenderTriangleStrip(double[][] vertices, System.Drawing.Color color)
        {
            OpenGL.glDisable(OpenGL.GL_LIGHTING);
            OpenGL.glEnable(OpenGL.GL_BLEND);
            OpenGL.glBlendFunc(OpenGL.GL_SRC_ALPHA, OpenGL.GL_ONE_MINUS_SRC_ALPHA);
            OpenGL.glBegin(OpenGL.GL_TRIANGLE_STRIP);
            OpenGL.glColor4f((float)color.R / byte.MaxValue, (float)color.G / byte.MaxValue, (float)color.B / byte.MaxValue, (float)color.A / byte.MaxValue);
            foreach (double[] vertex in vertices)
                OpenGL.glVertex3d(vertex[0], vertex[1], vertex[2]);
            OpenGL.glEnd();
        }
        /// <summary>
        /// Returns one Curve per recognised line in file order. If anything throws, such as a
        /// missing file or a token that does not parse, it returns an empty list, so a single bad
        /// value drops the whole path.
        /// </summary>
        public static List<Curve> ReadToolPath(string fileName)
        {
            List<Curve> Curves = new List<Curve>();
            try
            {
                // Current position carried from line to line: each move starts where the previous
                // one ended, and the first move starts at this fixed point. Point3D is a struct,
                // so assigning it to first or last stores a copy.
                Point3D curPt = new Point3D(0.0270, 0.0270, 0.2790);
                char[] charSeparators = new char[] { ' ', '\t' };
                using StreamReader reader = new StreamReader(fileName);
                string line = reader.ReadLine();
                // Counts every file line, including unrecognised ones, so line_num matches the
                // 1-based line in the file.
                int line_num = 1;
                while (line != null)
                {
                    // Repeated separators produce empty tokens, which contain no letter and are
                    // ignored by the loops below.
                    string[] values = line.Split('\n', '\t', ' ');
                    Curve curve = new Curve();
                    // Lines are matched by substring anywhere in the text and the groups are tried
                    // in this order, so a line holding codes from two groups takes the first
                    // match.
                    if (line.Contains("E99") || line.Contains("E00") || line.Contains("E01"))
                    {
                        curve.line_num = line_num;
                        curve.type = "Linear";
                        curve.first = curPt;
                        curve.color = System.Drawing.Color.FromArgb(200, System.Drawing.Color.Yellow);
                        if (line.Contains("E01"))
                            curve.color = System.Drawing.Color.FromArgb(200, System.Drawing.Color.Blue);
                        // Axes missing from the line keep their previous value. Each value drops
                        // its letter, turns a decimal comma into a point and is divided by 1000:
                        // X12,5 gives 0.0125.
                        foreach (string s in values)
                        {
                            if (s.Contains("X"))
                                curPt.X = Convert.ToDouble(s.Replace("X", "").Replace(",", "."), CultureInfo.InvariantCulture) / 1000;
                            else if (s.Contains("Y"))
                                curPt.Y = Convert.ToDouble(s.Replace("Y", "").Replace(",", "."), CultureInfo.InvariantCulture) / 1000;
                            else if (s.Contains("Z"))
                                curPt.Z = Convert.ToDouble(s.Replace("Z", "").Replace(",", "."), CultureInfo.InvariantCulture) / 1000;
                        }
                        curve.last = curPt;
                        Curves.Add(curve);
                    }
                    else if (line.Contains("E21") || line.Contains("E31") || line.Contains("E32") || line.Contains("E22") || line.Contains("E23") || line.Contains("E33"))
                    {
                        curve.line_num = line_num;
                        curve.type = "Arc";
                        // The plane code is the first token after splitting on space or tab;
                        // GetArcPts uses a fixed axis only when this token is exactly one of the
                        // arc codes.
                        curve.plane = line.Split(charSeparators)[0];
                        curve.first = curPt;
                        curve.color = System.Drawing.Color.FromArgb(200, System.Drawing.Color.Blue);
                        // I, J and K are read as the center's own coordinates, not as offsets from
                        // the current point; any of them missing stays 0.
                        Point3D center = new Point3D();
                        foreach (string s in values)
                        {
                            if (s.Contains("X"))
                                curPt.X = Convert.ToDouble(s.Replace("X", "").Replace(",", "."), CultureInfo.InvariantCulture) / 1000;
                            else if (s.Contains("Y"))
                                curPt.Y = Convert.ToDouble(s.Replace("Y", "").Replace(",", "."), CultureInfo.InvariantCulture) / 1000;
                            else if (s.Contains("Z"))
                                curPt.Z = Convert.ToDouble(s.Replace("Z", "").Replace(",", "."), CultureInfo.InvariantCulture) / 1000;
                            else if (s.Contains("I"))
                                center.X = Convert.ToDouble(s.Replace("I", "").Replace(",", "."), CultureInfo.InvariantCulture) / 1000;
                            else if (s.Contains("J"))
                                center.Y = Convert.ToDouble(s.Replace("J", "").Replace(",", "."), CultureInfo.InvariantCulture) / 1000;
                            else if (s.Contains("K"))
                                center.Z = Convert.ToDouble(s.Replace("K", "").Replace(",", "."), CultureInfo.InvariantCulture) / 1000;
                        }
                        curve.last = curPt;
                        curve.center = center;
                        Curves.Add(curve);

                    }
                    else if (line.Contains("E98") || line.Contains("E50") || line.Contains("E51"))
                    {
                        curve.line_num = line_num;
                        curve.type = "Linear";
                        curve.first = curPt;
                        curve.color = System.Drawing.Color.FromArgb(200, System.Drawing.Color.Yellow);
                        // U, V and W are stored without the 1000 divisor; a line without them
                        // leaves the normal at zero, which RenderOpenGL treats as having no
                        // normal.
                        Point3D normal = new Point3D();
                        if(line.Contains("E51"))
                            curve.color = System.Drawing.Color.FromArgb(200, System.Drawing.Color.Blue);
                        foreach (string s in values)
                        {
                            if (s.Contains("X"))
                                curPt.X = Convert.ToDouble(s.Replace("X", "").Replace(",", "."), CultureInfo.InvariantCulture) / 1000;
                            else if (s.Contains("Y"))
                                curPt.Y = Convert.ToDouble(s.Replace("Y", "").Replace(",", "."), CultureInfo.InvariantCulture) / 1000;
                            else if (s.Contains("Z"))
                                curPt.Z = Convert.ToDouble(s.Replace("Z", "").Replace(",", "."), CultureInfo.InvariantCulture) / 1000;
                            else if (s.Contains("U"))
                                normal.X = Convert.ToDouble(s.Replace("U", "").Replace(",", "."), CultureInfo.InvariantCulture);
                            else if (s.Contains("V"))
                                normal.Y = Convert.ToDouble(s.Replace("V", "").Replace(",", "."), CultureInfo.InvariantCulture);
                            else if (s.Contains("W"))
                                normal.Z = Convert.ToDouble(s.Replace("W", "").Replace(",", "."), CultureInfo.InvariantCulture);
                        }
                        curve.last = curPt;
                        curve.normal = normal;
                        Curves.Add(curve);
                    }
                    line = reader.ReadLine();
                    line_num++;
                }
             }
            catch(Exception)
            {
                return new List<Curve>();
            }
            return Curves;
        }
        
        /// <summary>
        /// Replaces any earlier path for the id. It returns true even when the read failed, and in
        /// that case the stored list is empty.
        /// </summary>
        public static bool ReadToolPath(int objectId, string fileName)
        {
            if(path_group.ContainsKey(objectId)) path_group.Remove(objectId);
            path_group.Add(objectId, ReadToolPath(fileName));
            return true;
        }

        /// <summary>
        /// Draws the arc as separate GL_LINES segments between consecutive points from GetArcPts,
        /// so n points give n-1 segments.
        /// </summary>
        private static void RenderArc(Point3D start_pt, Point3D end_pt, Point3D center, string plane, System.Drawing.Color color)
        {
            List<Point3D> arc_pts = GetArcPts(start_pt, end_pt, center, plane);

            OpenGL.glDisable(OpenGL.GL_LIGHTING);
            OpenGL.glEnable(OpenGL.GL_BLEND);
            OpenGL.glBlendFunc(OpenGL.GL_SRC_ALPHA, OpenGL.GL_ONE_MINUS_SRC_ALPHA);
            // The line width is set before glBegin because OpenGL does not accept it between
            // glBegin and glEnd.
            OpenGL.glLineWidth(30);
            OpenGL.glBegin(OpenGL.GL_LINES);
            OpenGL.glColor4f((float)color.R / byte.MaxValue, (float)color.G / byte.MaxValue, (float)color.B / byte.MaxValue, (float)color.A / byte.MaxValue);
            for (int i = 0; i < arc_pts.Count - 1; i++)
            {
                OpenGL.glVertex3d(arc_pts[i].X, arc_pts[i].Y, arc_pts[i].Z);
                OpenGL.glVertex3d(arc_pts[i + 1].X, arc_pts[i + 1].Y, arc_pts[i + 1].Z);
            }
            OpenGL.glEnd();
        }

        /// <summary>
        /// Returns the start point, then intermediate points made by rotating the start radius
        /// about the center, then the end point.
        /// </summary>
        private static List<Point3D> GetArcPts(Point3D start_pt, Point3D end_pt, Point3D center, string plane)
        {
            Vector3D v_start = new Vector3D(start_pt.X - center.X, start_pt.Y - center.Y, start_pt.Z - center.Z);
            Vector3D v_end = new Vector3D(end_pt.X - center.X, end_pt.Y - center.Y, end_pt.Z - center.Z);
            // This is the unsigned angle between the start and end radii, from 0 to pi. It cannot
            // tell which way round the arc goes, so the plane code below fixes the rotation axis
            // and the sweep is turned that way round after it.
            double angle = Math.Acos(Vector3D.DotProduct(v_start, v_end) / (v_start.Length * v_end.Length));
            // For these two codes the sweep is measured on the XY projection, so a change in Z
            // between start and end does not enlarge the angle.
            if (plane == "E31" || plane == "E21")
            {
                Vector3D v_start2 = new Vector3D(start_pt.X - center.X, start_pt.Y - center.Y, 0);
                Vector3D v_end2 = new Vector3D(end_pt.X - center.X, end_pt.Y - center.Y, 0);
                angle = Math.Acos(Vector3D.DotProduct(v_start2, v_end2) / (v_start2.Length * v_end2.Length));
            }
            angle = angle * 180 / System.Math.PI;
            // Chord length over radius gives the step, which AxisAngleRotation3D reads as degrees:
            // a radius of 0.01 and a precision of 0.005 give a 0.5 step, so a 90 degree sweep
            // yields about 180 intermediate points.
            double r_precision = precision / v_start.Length;

            // The cross product serves as the axis only when the plane code matches none of the
            // cases below.
            Vector3D rotation_vector = Vector3D.CrossProduct(v_start, v_end);
            rotation_vector.Normalize();
            if (plane == "E21")
                rotation_vector = new Vector3D(0, 0, -1);
            else if (plane == "E31")
                rotation_vector = new Vector3D(0, 0, 1);
            else if (plane == "E32")
                rotation_vector = new Vector3D(0, 1, 0);
            else if (plane == "E22")
                rotation_vector = new Vector3D(0, -1, 0);
            else if (plane == "E23")
                rotation_vector = new Vector3D(1, 0, 0);
            else if (plane == "E33")
                rotation_vector = new Vector3D(-1, 0, 0);

            // Acos returns NaN when rounding pushes its argument past 1 or -1, or when a radius
            // has zero length; such cases and exact half turns are drawn as 180 degrees.
            if ((double.IsNaN(angle) == true) || (System.Math.Abs(angle) == 180))
            { 
                angle = 180;
            }
            // An end behind the start in the code's direction sweeps past 180 degrees, and an end
            // that meets the start sweeps a full turn.
            if (start_pt == end_pt)
                angle = 360;
            else if (Vector3D.DotProduct(Vector3D.CrossProduct(v_start, v_end), rotation_vector) < 0)
                angle = 360 - angle;

            List<Point3D> arc_pts = new List<Point3D>();
            arc_pts.Add(start_pt);

            // Each point rotates the start radius by the whole angle i measured from the start,
            // not by one step from the previous point.
            for (double i = r_precision; i <= angle; i += r_precision)
            {
                RotateTransform3D myRotateTransform3D = new RotateTransform3D(
                    new AxisAngleRotation3D(rotation_vector, i)
                );
                Point3D p = myRotateTransform3D.Transform(new Point3D(v_start.X, v_start.Y, v_start.Z));
                // For these codes Z moves linearly with the swept angle, from the start's Z offset
                // to the end's, so the points follow a helix: halfway through the sweep, Z is
                // halfway between them.
                if (plane == "E31" || plane == "E21")
                    p.Z = v_start.Z + i * (v_end.Z - v_start.Z) / angle;
                p.X += center.X;
                p.Y += center.Y;
                p.Z += center.Z;
                arc_pts.Add(p);
            }
            // The end is appended explicitly so the last chord lands on it even when the step does
            // not divide the sweep evenly.
            arc_pts.Add(end_pt);

            return arc_pts;
        }

        /// <summary>
        /// Draws a fixed half circle of radius 0.03 around the origin in the XY plane, as chords
        /// stepping 0.157 in angle from 0 up to about 3.14.
        /// </summary>
        private void RenderArc(System.Drawing.Color color)
        {
            OpenGL.glDisable(OpenGL.GL_LIGHTING);
            OpenGL.glEnable(OpenGL.GL_BLEND);
            OpenGL.glBlendFunc(OpenGL.GL_SRC_ALPHA, OpenGL.GL_ONE_MINUS_SRC_ALPHA);
            OpenGL.glBegin(OpenGL.GL_LINES);
            OpenGL.glColor4f((float)color.R / byte.MaxValue, (float)color.G / byte.MaxValue, (float)color.B / byte.MaxValue, (float)color.A / byte.MaxValue);
            double z = 0;
            for (double t = 0.0; t <= 3.14; t += 0.157)
            {
                double x1 = 0.03 * System.Math.Cos(t);
                double y1 = 0.03 * System.Math.Sin(t);
                OpenGL.glVertex3d(x1, y1, z);
                double x2 = 0.03 * System.Math.Cos(t + 0.157);
                double y2 = 0.03 * System.Math.Sin(t + 0.157);
                OpenGL.glVertex3d(x2, y2, z);
            }
            OpenGL.glEnd();
        }

        /// <summary>
        /// Draws one blended segment from start to end with lighting turned off.
        /// </summary>
        private static void RenderLine(Point3D start_pt, Point3D end_pt, System.Drawing.Color color)
        {
            OpenGL.glDisable(OpenGL.GL_LIGHTING);
            OpenGL.glEnable(OpenGL.GL_BLEND);
            OpenGL.glBlendFunc(OpenGL.GL_SRC_ALPHA, OpenGL.GL_ONE_MINUS_SRC_ALPHA);
            OpenGL.glLineWidth(30);
            OpenGL.glBegin(OpenGL.GL_LINES);
            OpenGL.glColor4f((float)color.R / byte.MaxValue, (float)color.G / byte.MaxValue, (float)color.B / byte.MaxValue, (float)color.A / byte.MaxValue);
            OpenGL.glVertex3d(start_pt.X, start_pt.Y, start_pt.Z);
            OpenGL.glVertex3d(end_pt.X, end_pt.Y, end_pt.Z);
            OpenGL.glEnd();
        }

        /// <summary>
        /// Builds a cylinder along Z centered on the origin, from +height/2 down to -height/2, as
        /// numMajor bands, each one triangle strip of numMinor steps around. Unlike the other draw
        /// helpers, it sets radial normals and leaves lighting and blend state as they are.
        /// </summary>
        private static void drawCylinder(int numMajor, int numMinor, double height, double radius, System.Drawing.Color color)
        {
            double majorStep = height / numMajor;
            double minorStep = 6.28 / numMinor;

            for (int i = 0; i < numMajor; ++i)
            {
                // Example: a height of 0.1 with numMajor 2 gives bands from 0.05 to 0 and from 0
                // to -0.05.
                double z0 = 0.5f * height - i * majorStep;
                double z1 = z0 - majorStep;

                OpenGL.glBegin(OpenGL.GL_TRIANGLE_STRIP);
                OpenGL.glColor4f((float)color.R / byte.MaxValue, (float)color.G / byte.MaxValue, (float)color.B / byte.MaxValue, (float)color.A / byte.MaxValue);

                // j runs to numMinor inclusive so the strip comes back to its first angle; 6.28 is
                // used as the full turn.
                for (int j = 0; j <= numMinor; ++j)
                {
                    double angle = j * minorStep;
                    double x = radius * System.Math.Cos(angle);
                    double y = radius * System.Math.Sin(angle);
                    OpenGL.glNormal3d(x / radius, y / radius, 0);
                    OpenGL.glVertex3d(x, y, z0);
                    OpenGL.glNormal3d(x / radius, y / radius, 0);
                    OpenGL.glVertex3d(x, y, z1);
                }
                OpenGL.glEnd();
            }
        }
    }
}
