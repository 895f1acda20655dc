/*
 * Contract for reading and setting the app culture; TranslateExtension obtains it through
 * DependencyService.
 */
using System.Globalization;

namespace ToolWear.Helpers
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
}
