// Stand-in for Revit's API (RevitAPI.dll / RevitAPIUI.dll): not Revit. It holds only the types and
// members the add-in calls, doing plain work in memory. Geometry: points, transforms, colours,
// curves and the box solids that spaces and rooms give.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }

        public XYZ(double x, double y, double z)
        {
            X = x; Y = y; Z = z;
        }

        public static XYZ Zero { get { return new XYZ(0, 0, 0); } }
        public static XYZ BasisX { get { return new XYZ(1, 0, 0); } }
        public static XYZ BasisY { get { return new XYZ(0, 1, 0); } }
        public static XYZ BasisZ { get { return new XYZ(0, 0, 1); } }

        public static XYZ operator +(XYZ a, XYZ b) { return new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static XYZ operator *(XYZ a, double d) { return new XYZ(a.X * d, a.Y * d, a.Z * d); }
        public static XYZ operator /(XYZ a, double d) { return new XYZ(a.X / d, a.Y / d, a.Z / d); }
    }

    public class UV
    {
        public double U { get; private set; }
        public double V { get; private set; }

        public UV(double u, double v)
        {
            U = u; V = v;
        }
    }

    /// <summary>
    /// A rigid transform: three basis vectors and an origin.
    /// </summary>
    public class Transform
    {
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }
        public XYZ Origin { get; set; }

        public static Transform Identity
        {
            get { return new Transform { BasisX = XYZ.BasisX, BasisY = XYZ.BasisY, BasisZ = XYZ.BasisZ, Origin = XYZ.Zero }; }
        }

        public static Transform CreateTranslation(XYZ offset)
        {
            Transform transform = Identity;
            transform.Origin = offset;
            return transform;
        }

        /// <summary>
        /// Rotation by angle (radians) about an axis through the origin (Rodrigues' formula).
        /// </summary>
        public static Transform CreateRotation(XYZ axis, double angle)
        {
            double length = Math.Sqrt(axis.X * axis.X + axis.Y * axis.Y + axis.Z * axis.Z);
            double x = axis.X / length, y = axis.Y / length, z = axis.Z / length;
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            return new Transform
            {
                BasisX = new XYZ(t * x * x + c, t * x * y + s * z, t * x * z - s * y),
                BasisY = new XYZ(t * x * y - s * z, t * y * y + c, t * y * z + s * x),
                BasisZ = new XYZ(t * x * z + s * y, t * y * z - s * x, t * z * z + c),
                Origin = XYZ.Zero
            };
        }

        public XYZ OfVector(XYZ v)
        {
            return BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
        }

        public XYZ OfPoint(XYZ p)
        {
            return OfVector(p) + Origin;
        }

        /// <summary>
        /// this * right: right is applied first.
        /// </summary>
        public Transform Multiply(Transform right)
        {
            return new Transform
            {
                BasisX = OfVector(right.BasisX),
                BasisY = OfVector(right.BasisY),
                BasisZ = OfVector(right.BasisZ),
                Origin = OfPoint(right.Origin)
            };
        }
    }

    public class Color
    {
        public byte Red { get; private set; }
        public byte Green { get; private set; }
        public byte Blue { get; private set; }
        public bool IsValid { get; private set; }

        public Color(byte red, byte green, byte blue)
        {
            Red = red; Green = green; Blue = blue; IsValid = true;
        }

        internal static Color Invalid { get { return new Color(0, 0, 0) { IsValid = false }; } }
    }

    public class Curve
    {
        private readonly XYZ[] _ends;

        internal Curve(XYZ start, XYZ end)
        {
            _ends = new[] { start, end };
        }

        public XYZ GetEndPoint(int index)
        {
            return _ends[index];
        }
    }

    public class MeshTriangle
    {
        private readonly XYZ[] _vertices;

        internal MeshTriangle(XYZ a, XYZ b, XYZ c)
        {
            _vertices = new[] { a, b, c };
        }

        public XYZ get_Vertex(int index)
        {
            return _vertices[index];
        }
    }

    public class Mesh
    {
        private readonly List<MeshTriangle> _triangles;

        internal Mesh(List<MeshTriangle> triangles)
        {
            _triangles = triangles;
        }

        public int NumTriangles { get { return _triangles.Count; } }

        public MeshTriangle get_Triangle(int index)
        {
            return _triangles[index];
        }
    }

    /// <summary>
    /// A planar quadrilateral face of a box.
    /// </summary>
    public class Face
    {
        private readonly XYZ[] _corners;

        internal Face(params XYZ[] corners)
        {
            _corners = corners;
        }

        /// <summary>
        /// Always two triangles from the four corners, while Revit tessellates a face of any shape
        /// into as many triangles as it needs.
        /// </summary>
        public Mesh Triangulate()
        {
            return new Mesh(new List<MeshTriangle>
            {
                new MeshTriangle(_corners[0], _corners[1], _corners[2]),
                new MeshTriangle(_corners[0], _corners[2], _corners[3])
            });
        }
    }

    public class Edge
    {
    }

    public class FaceArray : IEnumerable<Face>
    {
        internal readonly List<Face> Items = new List<Face>();
        public int Size { get { return Items.Count; } }
        public IEnumerator<Face> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class EdgeArray
    {
        /// <summary>
        /// Only a count: this stub's EdgeArray holds no edges to read, unlike Revit's.
        /// </summary>
        internal int Count;
        public int Size { get { return Count; } }
    }

    /// <summary>
    /// An axis-aligned box: six faces, twelve edges.
    /// </summary>
    public class Solid
    {
        internal XYZ Min { get; private set; }
        internal XYZ Max { get; private set; }
        public FaceArray Faces { get; private set; }
        public EdgeArray Edges { get; private set; }

        internal Solid(XYZ min, XYZ max)
        {
            Min = min;
            Max = max;
            XYZ[] p = new XYZ[8];
            for (int i = 0; i < 8; i++)
            {
                p[i] = new XYZ((i & 1) == 0 ? min.X : max.X, (i & 2) == 0 ? min.Y : max.Y, (i & 4) == 0 ? min.Z : max.Z);
            }
            Faces = new FaceArray();
            Faces.Items.Add(new Face(p[0], p[2], p[3], p[1]));
            Faces.Items.Add(new Face(p[4], p[5], p[7], p[6]));
            Faces.Items.Add(new Face(p[0], p[1], p[5], p[4]));
            Faces.Items.Add(new Face(p[2], p[6], p[7], p[3]));
            Faces.Items.Add(new Face(p[0], p[4], p[6], p[2]));
            Faces.Items.Add(new Face(p[1], p[3], p[7], p[5]));
            Edges = new EdgeArray { Count = 12 };
        }

        internal bool Contains(XYZ p)
        {
            const double tolerance = 1e-9;
            return p.X >= Min.X - tolerance && p.X <= Max.X + tolerance && p.Y >= Min.Y - tolerance && p.Y <= Max.Y + tolerance
                && p.Z >= Min.Z - tolerance && p.Z <= Max.Z + tolerance;
        }
    }
}
