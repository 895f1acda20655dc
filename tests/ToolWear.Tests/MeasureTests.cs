/*
 * Checks the text a Measure gives for its distance in each unit, and that UnitsHelper's millimetre
 * and inch conversions undo each other.
 */
using System.Globalization;
using ToolWear.Models.Entities;
using Xunit;

namespace ToolWear.Tests
{
    public class MeasureTests
    {
        /// <summary>
        /// 1.5 and 1.0 mm stay in millimetres with five decimals, while 0.25 mm is shown as 250.00
        /// μm with two decimals; 0.25 in inches stays in inches.
        /// </summary>
        [Theory]
        [InlineData("MM", 1.5, "1.50000 mm")]
        [InlineData("MM", 1.0, "1.00000 mm")]
        [InlineData("MM", 0.25, "250.00 μm")]
        [InlineData("INCHES", 0.25, "0.25000 inches")]
        public void DistanceTextFollowsTheUnit(string uom, double distance, string expected)
        {
            // An invariant culture keeps the decimal separator a dot whatever the machine's
            // culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Equal(expected, new Measure { UOM = (UnitsOfMeasurement)System.Enum.Parse(typeof(UnitsOfMeasurement), uom), Distance = distance }.ToString());
        }

        [Fact]
        public void NoDistanceIsNotCalculated()
        {
            // A Measure whose Distance is never set prints a fixed phrase instead of a number.
            Assert.Equal("Not calculated", new Measure { UOM = UnitsOfMeasurement.MM }.ToString());
        }

        [Fact]
        public void InchConversionsAreInverse()
        {
            Assert.Equal(1.0, UnitsHelper.MmToInches(25.4), 9);
            Assert.Equal(25.4, UnitsHelper.InchesToMm(1.0), 9);
            // Converting 3.2 mm to inches and back must return 3.2 to nine decimals.
            Assert.Equal(3.2, UnitsHelper.InchesToMm(UnitsHelper.MmToInches(3.2)), 9);
        }
    }
}
