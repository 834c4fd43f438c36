// Stand-in of the Revit API (Revit, the host CAD program, is not rebuilt): units by ForgeTypeId.
// Internal units are feet, square feet, cubic feet and radians, as in the host.
namespace Autodesk.Revit.DB
{
    public class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        public string TypeId { get; }
        public ForgeTypeId() : this("") { }
        public ForgeTypeId(string typeId) { TypeId = typeId ?? ""; }
        public bool Empty() => TypeId.Length == 0;
        public bool Equals(ForgeTypeId o) => o is not null && TypeId == o.TypeId;
        public override bool Equals(object o) => Equals(o as ForgeTypeId);
        public override int GetHashCode() => TypeId.GetHashCode();
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
        public override string ToString() => TypeId;
    }

    public static class SpecTypeId
    {
        public static ForgeTypeId Length { get; } = new("autodesk.spec.aec:length-2.0.0");
        public static ForgeTypeId Area { get; } = new("autodesk.spec.aec:area-2.0.0");
        public static ForgeTypeId Volume { get; } = new("autodesk.spec.aec:volume-2.0.0");
        public static ForgeTypeId Angle { get; } = new("autodesk.spec.aec:angle-2.0.0");
        public static ForgeTypeId Number { get; } = new("autodesk.spec:number-2.0.0");
        public static ForgeTypeId String { get; } = new("autodesk.spec:string-2.0.0");
        public static ForgeTypeId Int { get; } = new("autodesk.spec:int-2.0.0");
        public static ForgeTypeId Boolean { get; } = new("autodesk.spec:boolean-2.0.0");
        public static ForgeTypeId Reference { get; } = new("autodesk.spec:reference-2.0.0");
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId Millimeters { get; } = new("autodesk.unit.unit:millimeters-1.0.1");
        public static ForgeTypeId Centimeters { get; } = new("autodesk.unit.unit:centimeters-1.0.1");
        public static ForgeTypeId Meters { get; } = new("autodesk.unit.unit:meters-1.0.1");
        public static ForgeTypeId Feet { get; } = new("autodesk.unit.unit:feet-1.0.1");
        public static ForgeTypeId Inches { get; } = new("autodesk.unit.unit:inches-1.0.1");
        public static ForgeTypeId SquareMeters { get; } = new("autodesk.unit.unit:squareMeters-1.0.1");
        public static ForgeTypeId SquareFeet { get; } = new("autodesk.unit.unit:squareFeet-1.0.1");
        public static ForgeTypeId CubicMeters { get; } = new("autodesk.unit.unit:cubicMeters-1.0.1");
        public static ForgeTypeId CubicFeet { get; } = new("autodesk.unit.unit:cubicFeet-1.0.1");
        public static ForgeTypeId Degrees { get; } = new("autodesk.unit.unit:degrees-1.0.1");
        public static ForgeTypeId Radians { get; } = new("autodesk.unit.unit:radians-1.0.1");
        public static ForgeTypeId General { get; } = new("autodesk.unit.unit:general-1.0.1");
    }

    public static class UnitUtils
    {
        // Size of one unit in internal units.
        private static readonly Dictionary<string, double> carpan = new()
        {
            [UnitTypeId.Millimeters.TypeId] = 1 / 304.8,
            [UnitTypeId.Centimeters.TypeId] = 1 / 30.48,
            [UnitTypeId.Meters.TypeId] = 1 / 0.3048,
            [UnitTypeId.Feet.TypeId] = 1,
            [UnitTypeId.Inches.TypeId] = 1 / 12.0,
            [UnitTypeId.SquareMeters.TypeId] = 1 / (0.3048 * 0.3048),
            [UnitTypeId.SquareFeet.TypeId] = 1,
            [UnitTypeId.CubicMeters.TypeId] = 1 / (0.3048 * 0.3048 * 0.3048),
            [UnitTypeId.CubicFeet.TypeId] = 1,
            [UnitTypeId.Degrees.TypeId] = Math.PI / 180,
            [UnitTypeId.Radians.TypeId] = 1,
            [UnitTypeId.General.TypeId] = 1,
        };
        /// <summary>
        /// Only the twelve units in the table are known here, and any other unit or null throws,
        /// unlike Revit, which converts many more units.
        /// </summary>
        private static double Carpan(ForgeTypeId unit) =>
            unit != null && carpan.TryGetValue(unit.TypeId, out double k) ? k
            : throw new Autodesk.Revit.Exceptions.ArgumentException("Unknown unit: " + unit);
        public static double ConvertToInternalUnits(double value, ForgeTypeId unit) => value * Carpan(unit);
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unit) => value / Carpan(unit);
        public static bool IsMeasurableSpec(ForgeTypeId spec) =>
            spec == SpecTypeId.Length || spec == SpecTypeId.Area || spec == SpecTypeId.Volume || spec == SpecTypeId.Angle || spec == SpecTypeId.Number;
        public static bool IsUnit(ForgeTypeId id) => id != null && carpan.ContainsKey(id.TypeId);
    }

    public enum UnitSystem { Metric, Imperial }

    public class FormatOptions
    {
        private readonly ForgeTypeId birim;
        public FormatOptions(ForgeTypeId unit) { birim = unit; }
        public ForgeTypeId GetUnitTypeId() => birim;
        public double Accuracy { get; set; } = 0.01;
    }

    public class Units
    {
        private readonly Dictionary<ForgeTypeId, ForgeTypeId> bicim = new();
        public Units(UnitSystem sistem)
        {
            bool m = sistem == UnitSystem.Metric;
            bicim[SpecTypeId.Length] = m ? UnitTypeId.Millimeters : UnitTypeId.Feet;
            bicim[SpecTypeId.Area] = m ? UnitTypeId.SquareMeters : UnitTypeId.SquareFeet;
            bicim[SpecTypeId.Volume] = m ? UnitTypeId.CubicMeters : UnitTypeId.CubicFeet;
            bicim[SpecTypeId.Angle] = UnitTypeId.Degrees;
            bicim[SpecTypeId.Number] = UnitTypeId.General;
        }
        public FormatOptions GetFormatOptions(ForgeTypeId spec) =>
            bicim.TryGetValue(spec, out var u) ? new FormatOptions(u)
            : throw new Autodesk.Revit.Exceptions.ArgumentException("The spec is not measurable.");
    }
}
