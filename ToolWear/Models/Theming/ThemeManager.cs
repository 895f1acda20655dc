/*
 * Provides a process-wide ThemeManager whose CurrentTheme creates a ToolWearTheme on first access
 * and returns the same instance afterwards. Instance() creates the manager under a lock, so
 * concurrent first calls share one object. The theme getter itself is not locked.
 */
using Xamarin.Forms;

namespace ToolWear.Models.Theming
{
    public sealed class ThemeManager
    {
        private ITheme _currentTheme;

        /// <summary>
        /// Lazily creates the single manager; the private constructor means this is the only way to
        /// obtain one.
        /// </summary>
        public static ThemeManager Instance()
        {
            lock (_lockObj)
            {
                if (_instance == null)
                {
                    _instance = new ThemeManager();
                }

                return _instance;
            }
        }

        private static readonly object _lockObj = new object();
        private static ThemeManager _instance = null;

        private ThemeManager()
        {
        }

        /// <summary>
        /// Always returns a ToolWearTheme, since no other theme is ever assigned to _currentTheme.
        /// </summary>
        public ITheme CurrentTheme
        {
            get
            {
                if (_currentTheme == null)
                {
                    _currentTheme = new ToolWearTheme();
                }

                return _currentTheme;
            }
        }
    }

    /// <summary>
    /// Fixed palette of RGB colours and font names implementing ITheme.
    /// </summary>
    public class ToolWearTheme : ITheme
    {
        public ToolWearTheme()
        {
        }

        public string MainFont()
        {
            return "EldatixSansText-Light";
        }

        public string MainBoldFont()
        {
            return "EldatixSansHeadline-Bold";
        }

        public Color MainTextColor()
        {
            return Color.Black;
        }

        public Color TintColor()
        {
            return Color.FromRgb(235, 230, 220);
        }

        public Color LightTintColor()
        {
            return Color.FromRgb(247, 245, 241);
        }

        public Color LightGreyColor()
        {
            return Color.FromRgb(218, 218, 218);
        }

        public Color MediumGreyColor()
        {
            return Color.FromRgb(84, 84, 84);
        }

        public Color DarkTintColor()
        {
            return Color.FromRgb(160, 140, 100);
        }

        /// <summary>
        /// Not part of ITheme, so it is reachable only through a ToolWearTheme reference, not
        /// through CurrentTheme.
        /// </summary>
        public Color SupplementaryColor()
        {
            return Color.FromRgb(255, 250, 85);
        }

        public Color DefaultBackgroundColor()
        {
            return Color.White;
        }
    }
}
