/*
 * XAML markup extension that turns a Text key into a localized string from the
 * "ToolWear.Text.Text" resources in this assembly. On iOS and Android it asks the platform
 * ILocalize for the culture once, when the extension is constructed. Any lookup failure falls back
 * to showing the key itself, so a missing translation never leaves a blank label.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ToolWear.Helpers
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        /// <summary>
        /// Stays null on platforms other than iOS and Android; ResourceManager.GetString then uses
        /// the current UI culture.
        /// </summary>
        readonly CultureInfo ci;
        const string ResourceId = "ToolWear.Text.Text";

        public TranslateExtension()
        {
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            }
        }

        public string Text { get; set; }

        public object ProvideValue(System.IServiceProvider serviceProvider)
        {
            // An absent Text property yields an empty string instead of a null value in the UI.
            if (Text == null)
                return "";

            try
            {
                // A new ResourceManager is created on every ProvideValue call.
                ResourceManager resmgr = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);
                var translation = resmgr.GetString(Text, ci);
                // A key missing from the resources returns the key itself; for example, Text
                // "Save" with no entry displays "Save".
                if (translation == null)
                {
                    translation = Text;
                }
                return translation;
            }
            catch(System.Exception)
            {
                return Text;
            }
        }
    }
}
