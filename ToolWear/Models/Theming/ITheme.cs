/*
 * Theme contract supplying font names and the colour palette as methods.
 */
using Xamarin.Forms;

namespace ToolWear.Models.Theming
{
    public interface ITheme
    {
        string MainFont();

        string MainBoldFont();

        Color MainTextColor();

        Color TintColor();

        Color LightTintColor();

        Color LightGreyColor();

        Color MediumGreyColor();

        Color DarkTintColor();

        Color DefaultBackgroundColor();
    }
}
