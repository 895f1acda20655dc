/*
 * Defines response statuses and measurement units; NotFound and MM, being first, are the default
 * values.
 */
namespace ToolWear.Models.Entities
{
    public enum ResponseStatus
    {
        NotFound,
        DeviceError,
        ServerError,
        Conflict,
        Unauthorized,
        InValid,
        Success
    }

    public enum UnitsOfMeasurement
    {
        MM,
        INCHES
    }
}
