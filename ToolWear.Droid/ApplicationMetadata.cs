namespace ToolWear.Droid
{
    using Android.Content.PM;
    using ToolWear.Interfaces;

    /// <summary>
    /// The app's version from its package info (versionName and versionCode of the manifest).
    /// </summary>
    public class ApplicationMetadata : IApplicationMetadata
    {
        /// <summary>
        /// The versionName, e.g. "1.0".
        /// </summary>
        public string VersionNumber => Info.VersionName;

        /// <summary>
        /// The versionCode, e.g. "1".
        /// </summary>
        public string BuildNumber => Info.LongVersionCode.ToString();

        /// <summary>
        /// For example "1.0 (1)".
        /// </summary>
        public string VersionDisplayName => $"{this.VersionNumber} ({this.BuildNumber})";

        private static PackageInfo Info
        {
            get
            {
                var context = Android.App.Application.Context;
                return context.PackageManager.GetPackageInfo(context.PackageName, 0);
            }
        }
    }
}
