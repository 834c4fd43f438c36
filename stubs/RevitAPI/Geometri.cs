// Stand-in of the Revit API (Revit, the host CAD program, is not rebuilt): geometry math that the add-in calls.
namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public XYZ() { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);
        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator -(XYZ a) => new XYZ(-a.X, -a.Y, -a.Z);
        public static XYZ operator *(XYZ a, double k) => new XYZ(a.X * k, a.Y * k, a.Z * k);
        public static XYZ operator *(double k, XYZ a) => a * k;
        public static XYZ operator /(XYZ a, double k) => new XYZ(a.X / k, a.Y / k, a.Z / k);
        public XYZ Add(XYZ b) => this + b;
        public XYZ Subtract(XYZ b) => this - b;
        public XYZ Multiply(double k) => this * k;
        public XYZ Divide(double k) => this / k;
        public XYZ Negate() => -this;
        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public bool IsZeroLength() => GetLength() < 1e-9;
        public XYZ Normalize() { double l = GetLength(); return l < 1e-12 ? Zero : this / l; }
        public double DotProduct(XYZ b) => X * b.X + Y * b.Y + Z * b.Z;
        public XYZ CrossProduct(XYZ b) => new XYZ(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X);
        public double DistanceTo(XYZ b) => (this - b).GetLength();
        public bool IsAlmostEqualTo(XYZ b) => DistanceTo(b) < 1e-9;
        public bool IsAlmostEqualTo(XYZ b, double tol) => DistanceTo(b) <= tol;
        public double AngleTo(XYZ b) => Math.Acos(Math.Max(-1, Math.Min(1, Normalize().DotProduct(b.Normalize()))));
        public double this[int i] => i == 0 ? X : i == 1 ? Y : Z;
        public override string ToString() => $"({X:0.000000000}, {Y:0.000000000}, {Z:0.000000000})";
    }

    public class UV
    {
        public double U { get; }
        public double V { get; }
        public UV() { }
        public UV(double u, double v) { U = u; V = v; }
        public override string ToString() => $"({U:0.000000000}, {V:0.000000000})";
    }

    public class IntersectionResult
    {
        public XYZ XYZPoint { get; internal set; }
        public double Parameter { get; internal set; }
        public double Distance { get; internal set; }
    }

    public abstract class GeometryObject
    {
        public ElementId GraphicsStyleId => ElementId.InvalidElementId;
    }

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
        public abstract double Length { get; }
        /// <summary>
        /// Every curve reports itself bound here, even a line made by CreateUnbound, whereas Revit
        /// gives false for an unbound curve.
        /// </summary>
        public bool IsBound => true;
        public abstract XYZ Evaluate(double parameter, bool normalized);
        public abstract Curve CreateTransformed(Transform t);
        public abstract Curve CreateReversed();
        public IntersectionResult Project(XYZ p)
        {
            // Nearest point found by sampling then refining the normalized parameter.
            double best = 0, bd = double.MaxValue;
            for (int i = 0; i <= 200; i++)
            {
                double t = i / 200.0, d = Evaluate(t, true).DistanceTo(p);
                if (d < bd) { bd = d; best = t; }
            }
            double step = 1 / 200.0;
            for (int k = 0; k < 40; k++)
            {
                step /= 2;
                foreach (double t in new[] { best - step, best + step })
                {
                    if (t < 0 || t > 1) continue;
                    double d = Evaluate(t, true).DistanceTo(p);
                    if (d < bd) { bd = d; best = t; }
                }
            }
            return new IntersectionResult { XYZPoint = Evaluate(best, true), Parameter = best * Length, Distance = bd };
        }
    }

    public class Line : Curve
    {
        private readonly XYZ a, b;
        private Line(XYZ a, XYZ b) { this.a = a; this.b = b; }
        public static Line CreateBound(XYZ a, XYZ b)
        {
            if (a == null || b == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("point");
            if (a.DistanceTo(b) < 1.0 / 256)
                throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance.");
            return new Line(a, b);
        }
        /// <summary>
        /// The unbound line is kept as the unit segment from origin to origin plus the normalized
        /// direction, so Length is 1 and Evaluate, GetEndPoint and Project (which clamps to that
        /// segment) all act on a finite piece; in Revit an unbound line runs without end, and
        /// projecting a point onto it can land anywhere along the line.
        /// </summary>
        public static Line CreateUnbound(XYZ origin, XYZ dir) => new Line(origin, origin + dir.Normalize());
        public XYZ Direction => (b - a).Normalize();
        public XYZ Origin => a;
        public override XYZ GetEndPoint(int i) => i == 0 ? a : b;
        public override double Length => a.DistanceTo(b);
        public override XYZ Evaluate(double p, bool normalized) => a + (b - a) * (normalized ? p : p / Math.Max(Length, 1e-12));
        public override Curve CreateTransformed(Transform t) => new Line(t.OfPoint(a), t.OfPoint(b));
        public override Curve CreateReversed() => new Line(b, a);
    }

    public class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> egriler = new();
        public void Append(Curve c)
        {
            if (egriler.Count > 0 && !egriler[^1].GetEndPoint(1).IsAlmostEqualTo(c.GetEndPoint(0), 1e-6))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The curve is not contiguous with the loop.");
            egriler.Add(c);
        }
        public static CurveLoop Create(IList<Curve> curves) { var l = new CurveLoop(); foreach (var c in curves) l.Append(c); return l; }
        public double GetExactLength() => egriler.Sum(c => c.Length);
        public int NumberOfCurves() => egriler.Count;
        public bool IsOpen() => egriler.Count == 0 || !egriler[^1].GetEndPoint(1).IsAlmostEqualTo(egriler[0].GetEndPoint(0), 1e-6);
        public IEnumerator<Curve> GetEnumerator() => egriler.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CurveArray : IEnumerable<Curve>
    {
        private readonly List<Curve> egriler = new();
        public void Append(Curve c) => egriler.Add(c);
        public int Size => egriler.Count;
        public bool IsEmpty => egriler.Count == 0;
        public Curve get_Item(int i) => egriler[i];
        public IEnumerator<Curve> GetEnumerator() => egriler.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Plane : GeometryObject
    {
        public XYZ Origin { get; private set; }
        public XYZ Normal { get; private set; }
        public XYZ XVec { get; private set; }
        public XYZ YVec { get; private set; }
        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            if (normal.IsZeroLength()) throw new Autodesk.Revit.Exceptions.ArgumentException("The normal is zero.");
            XYZ n = normal.Normalize();
            XYZ x = Math.Abs(n.Z) > 0.9 ? XYZ.BasisX : XYZ.BasisZ.CrossProduct(n).Normalize();
            return new Plane { Origin = origin, Normal = n, XVec = x, YVec = n.CrossProduct(x) };
        }
        public static Plane CreateByThreePoints(XYZ a, XYZ b, XYZ c) => CreateByNormalAndOrigin((b - a).CrossProduct(c - a), a);
    }

    public class Transform
    {
        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ BasisX { get; set; } = XYZ.BasisX;
        public XYZ BasisY { get; set; } = XYZ.BasisY;
        public XYZ BasisZ { get; set; } = XYZ.BasisZ;
        public static Transform Identity => new Transform();
        public static Transform CreateTranslation(XYZ v) => new Transform { Origin = v };
        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ point)
        {
            XYZ k = axis.Normalize();
            XYZ Dondur(XYZ v) => v * Math.Cos(angle) + k.CrossProduct(v) * Math.Sin(angle) + k * (k.DotProduct(v) * (1 - Math.Cos(angle)));
            var t = new Transform { BasisX = Dondur(XYZ.BasisX), BasisY = Dondur(XYZ.BasisY), BasisZ = Dondur(XYZ.BasisZ) };
            t.Origin = point - t.OfVector(point);
            return t;
        }
        public static Transform CreateReflection(Plane p)
        {
            XYZ n = p.Normal;
            XYZ Yansit(XYZ v) => v - n * (2 * v.DotProduct(n));
            var t = new Transform { BasisX = Yansit(XYZ.BasisX), BasisY = Yansit(XYZ.BasisY), BasisZ = Yansit(XYZ.BasisZ) };
            t.Origin = p.Origin - t.OfVector(p.Origin);
            return t;
        }
        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);
        public double Determinant => BasisX.DotProduct(BasisY.CrossProduct(BasisZ));
        public Transform Inverse
        {
            get
            {
                // Rows of the inverse of an orthonormal basis are its columns.
                var t = new Transform
                {
                    BasisX = new XYZ(BasisX.X, BasisY.X, BasisZ.X),
                    BasisY = new XYZ(BasisX.Y, BasisY.Y, BasisZ.Y),
                    BasisZ = new XYZ(BasisX.Z, BasisY.Z, BasisZ.Z),
                };
                // The basis is only transposed, so for a scaled or skewed transform the result is
                // not a true inverse; Revit inverts any invertible transform. For example, a basis
                // of 2·BasisX stays 2·BasisX here, where the inverse needs 0.5·BasisX.
                t.Origin = -t.OfVector(Origin);
                return t;
            }
        }
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
        public Transform Transform { get; set; } = Transform.Identity;
        public bool Enabled { get; set; } = true;
    }

    public class BoundingBoxUV
    {
        public UV Min { get; set; }
        public UV Max { get; set; }
        public BoundingBoxUV() { Min = new UV(); Max = new UV(); }
        public BoundingBoxUV(double minU, double minV, double maxU, double maxV) { Min = new UV(minU, minV); Max = new UV(maxU, maxV); }
    }

    public class Options
    {
        public bool ComputeReferences { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
        public View View { get; set; }
    }

    public class Reference
    {
        public ElementId ElementId { get; }
        internal Face Face { get; }
        internal Reference(ElementId id, Face face = null) { ElementId = id; Face = face; }
    }

    /// <summary>Planar face of an element's box solid.</summary>
    public class Face : GeometryObject
    {
        public XYZ FaceNormal { get; internal set; }
        public XYZ Origin { get; internal set; }
        public double Area { get; internal set; }
        public Reference Reference { get; internal set; }
        public ElementId MaterialElementId { get; internal set; } = ElementId.InvalidElementId;
        internal int Sira { get; set; }
    }

    public class PlanarFace : Face { }

    public class FaceArray : IEnumerable<Face>
    {
        internal readonly List<Face> Liste = new();
        public int Size => Liste.Count;
        public IEnumerator<Face> GetEnumerator() => Liste.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Solid : GeometryObject
    {
        public FaceArray Faces { get; } = new FaceArray();
        public double Volume { get; internal set; }
        public double SurfaceArea => Faces.Sum(f => f.Area);
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        internal readonly List<GeometryObject> Nesneler = new();
        public IEnumerator<GeometryObject> GetEnumerator() => Nesneler.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
