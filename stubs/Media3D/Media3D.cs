// Stand-in for System.Windows.Media.Media3D from PresentationCore (WPF's assembly, which Mono does
// not have): the members the add-in uses, with the real math. A positive angle turns
// counter-clockwise looking down the axis towards the origin (the right-hand rule).
using System;

namespace System.Windows.Media.Media3D
{
    public struct Point3D
    {
        public Point3D(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static bool operator ==(Point3D a, Point3D b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Point3D a, Point3D b) { return !(a == b); }
        /// <summary>
        /// Uses == here, so a point holding NaN is unequal to itself; WPF's Equals compares with
        /// double.Equals.
        /// </summary>
        public override bool Equals(object o) { return o is Point3D && this == (Point3D)o; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode(); }
    }

    public struct Vector3D
    {
        public Vector3D(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public double Length { get { return Math.Sqrt(X * X + Y * Y + Z * Z); } }

        public void Normalize()
        {
            double length = Length;
            X /= length;
            Y /= length;
            Z /= length;
        }

        public static double DotProduct(Vector3D a, Vector3D b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }

        public static Vector3D CrossProduct(Vector3D a, Vector3D b)
        {
            return new Vector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }
    }

    public abstract class Rotation3D { }

    /// <summary>A rotation by Angle degrees about Axis.</summary>
    public class AxisAngleRotation3D : Rotation3D
    {
        public AxisAngleRotation3D(Vector3D axis, double angle) { Axis = axis; Angle = angle; }

        /// <summary>
        /// Read-only here; WPF lets Axis and Angle be set after construction.
        /// </summary>
        public Vector3D Axis { get; }
        public double Angle { get; }
    }

    /// <summary>Rotates points about the origin.</summary>
    public class RotateTransform3D
    {
        private readonly AxisAngleRotation3D rotation;

        /// <summary>
        /// Any Rotation3D but AxisAngleRotation3D throws InvalidCastException here; WPF also
        /// accepts QuaternionRotation3D.
        /// </summary>
        public RotateTransform3D(Rotation3D rotation) { this.rotation = (AxisAngleRotation3D)rotation; }

        /// <summary>Rodrigues' rotation formula.</summary>
        public Point3D Transform(Point3D p)
        {
            Vector3D k = rotation.Axis;
            k.Normalize();
            Vector3D v = new Vector3D(p.X, p.Y, p.Z);
            double angle = rotation.Angle * Math.PI / 180, cos = Math.Cos(angle), sin = Math.Sin(angle);
            Vector3D kv = Vector3D.CrossProduct(k, v);
            double kDotV = Vector3D.DotProduct(k, v) * (1 - cos);
            return new Point3D(v.X * cos + kv.X * sin + k.X * kDotV, v.Y * cos + kv.Y * sin + k.Y * kDotV, v.Z * cos + kv.Z * sin + k.Z * kDotV);
        }
    }
}
