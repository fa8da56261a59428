/*
 * Selects imperial or metric units; Imperial, valued zero, is the enum's default.
 */
namespace SELVEREN.Common.Core.Units
{
    public enum UnitSystem
    {
        Imperial,
        Metric
    }
}
