/*
 * Pairs an optional distance with its unit and formats it for display. Millimetre values under one
 * are shown in micrometres.
 */
namespace ToolWear.Models.Entities
{
    public class Measure
    {
        public UnitsOfMeasurement UOM { get; set; }

        /// <summary>
        /// Null means no distance has been calculated; ToString then returns "Not calculated".
        /// </summary>
        public double? Distance { get; set; }

        /// <summary>
        /// Uses five decimals by default, for example 2.5 mm gives "2.50000 mm".
        /// </summary>
        public override string ToString()
        {
            return ToString("N5");
        }

        public string ToString(string format)
        {
            if (Distance.HasValue)
            {
                string unit = "";
                var distance = Distance.Value;
                if (UOM == UnitsOfMeasurement.INCHES)
                {
                    unit = "inches";
                }
                else if (UOM == UnitsOfMeasurement.MM)
                {
                    // Sub-millimetre values are scaled and shown with two decimals, ignoring the
                    // caller's format: 0.0123 mm becomes "12.30 μm".
                    if (distance < 1.0)
                    {
                        unit = "μm";
                        distance = distance * 1000.0;
                        format = "N2";
                    }
                    else
                    {
                        unit = "mm";
                    }
                }

                // Uses the current culture's number format, so group and decimal separators vary
                // by locale.
                return distance.ToString(format) + " " + unit;
            }
            else
            {
                return "Not calculated";
            }
        }
    }
}
