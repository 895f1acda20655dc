/*
 * Exposes version number, build number and a display version string as read-only values.
 */
namespace ToolWear.Interfaces
{
    public interface IApplicationMetadata
    {
        string VersionNumber { get; }
        string BuildNumber { get; }
        string VersionDisplayName { get; }
    }
}
