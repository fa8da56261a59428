/*
 * Picks the length and speed units for a unit system: Imperial gets feet-based units and any other
 * value gets metric ones.
 */
namespace SELVEREN.Common.Units
{
    public static class UnitSystemExtensions
    {
        public static Unit GetLengthUnit(this UnitSystem unitSystem)
        {
            return unitSystem == UnitSystem.Imperial ? Unit.Feet : Unit.Meter;
        }

        public static Unit GetSpeedUnit(this UnitSystem unitSystem)
        {
            return unitSystem == UnitSystem.Imperial ? Unit.FeetPerSecond : Unit.MetersPerSecond;
        }
    }
}
