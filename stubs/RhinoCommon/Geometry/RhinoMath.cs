// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: RhinoMath constants and unit scaling, UnitSystem.
namespace Rhino
{
    /// <summary>Length units of a document.</summary>
    public enum UnitSystem
    {
        Millimeters = 2,
        Meters = 4,
        Inches = 8,
    }

    /// <summary>Tolerances, unset markers and unit conversion.</summary>
    public static class RhinoMath
    {
        public const double ZeroTolerance = 2.3283064365386963e-10;
        public const double UnsetValue = -1.23432101234321e+308;
        public const int UnsetIntIndex = int.MinValue + 1;

        /// <summary>True for a finite number that is not UnsetValue.</summary>
        public static bool IsValidDouble(double x) => double.IsFinite(x) && x != UnsetValue;

        /// <summary>The factor that turns a length in units "from" into one in units "to".</summary>
        public static double UnitScale(UnitSystem from, UnitSystem to) => Meters(from) / Meters(to);

        private static double Meters(UnitSystem units) => units switch
        {
            UnitSystem.Millimeters => 0.001,
            UnitSystem.Inches => 0.0254,
            _ => 1,
        };
    }
}
