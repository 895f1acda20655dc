namespace ToolWear.Droid
{
    using Android.App;
    using Android.OS;
    using Plugin.CurrentActivity;
    using ToolWear.Droid.CameraHelper;
    using ToolWear.Helpers;
    using ToolWear.Interfaces;
    using Xamarin.Forms;

    /// <summary>
    /// The launcher activity: starts Essentials, Forms and CrossCurrentActivity, registers the
    /// Android services that the shared code gets through DependencyService, and loads the app.
    /// </summary>
    [Activity(Label = "Tool Wear", Icon = "@drawable/logo", MainLauncher = true)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);

            // Registered before the App exists: its constructor and XAML already ask for ILocalize.
            DependencyService.Register<ILocalize, Localize>();
            DependencyService.Register<IApplicationMetadata, ApplicationMetadata>();
            DependencyService.Register<IPhotoHelper, AndroidPhotoHelper>();
            DependencyService.Register<ISendEmail, SendEmail>();

            this.LoadApplication(new App());
        }
    }
}
