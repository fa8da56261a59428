/*
 * Checks that Imperial gives feet and feet per second and Metric gives metres and metres per
 * second, by unit name.
 */
using SELVEREN.Common.Units;
using Xunit;

namespace SELVEREN.Common.Tests.Core
{
    public class UnitSystemTests
    {
        [Theory]
        [InlineData(UnitSystem.Imperial, "ft", "ft/s")]
        [InlineData(UnitSystem.Metric, "m", "m/s")]
        public void EachSystemGivesItsLengthAndSpeedUnit(UnitSystem system, string length, string speed)
        {
            Assert.Equal(length, system.GetLengthUnit().Name);
            Assert.Equal(speed, system.GetSpeedUnit().Name);
        }
    }
}
