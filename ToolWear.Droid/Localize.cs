namespace ToolWear.Droid
{
    using System.Globalization;
    using System.Threading;
    using ToolWear.Helpers;

    /// <summary>
    /// The device's language setting as the app's culture.
    /// </summary>
    public class Localize : ILocalize
    {
        /// <summary>
        /// The culture of the device locale (e.g. de_CH becomes de-CH); its language alone when
        /// .NET lacks that culture, else the invariant culture.
        /// </summary>
        public CultureInfo GetCurrentCultureInfo()
        {
            Java.Util.Locale locale = Java.Util.Locale.Default;
            foreach (string name in new[] { locale.ToString().Replace('_', '-'), locale.Language })
            {
                try
                {
                    return new CultureInfo(name);
                }
                catch (CultureNotFoundException)
                {
                }
            }

            return CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Makes the culture the calling thread's (the main thread's) culture and UI culture.
        /// </summary>
        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }
}
