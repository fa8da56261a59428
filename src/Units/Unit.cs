/*
 * A fixed set of units of measure: the constructor is private, so the four static instances are
 * the only ones and compare by reference.
 */
namespace SELVEREN.Common.Units
{
    /// <summary>
    /// A unit of measure, named by its symbol.
    /// </summary>
    public sealed class Unit
    {
        public static readonly Unit Feet            = new Unit("ft");
        public static readonly Unit Meter           = new Unit("m");
        public static readonly Unit FeetPerSecond   = new Unit("ft/s");
        public static readonly Unit MetersPerSecond = new Unit("m/s");

        private Unit(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
