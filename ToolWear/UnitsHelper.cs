/*
 * Converts lengths between millimetres and inches; the factor is 1/25.4, so 25.4 mm gives about 1
 * inch.
 */
namespace ToolWear
{
    public class UnitsHelper
    {
        public static double MmToInches(double mm)
        {
            return mm * 0.039370078740157;
        }

        public static double InchesToMm(double inches)
        {
            return inches / 0.039370078740157;
        }
    }
}
