/*
 * Exposes the name of an HTML source through one read-only property.
 */
namespace ToolWear.Interfaces
{
    public interface IInformationFormat
    {
        string HtmlSourceName { get; }
    }
}
