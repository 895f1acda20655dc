/*
 * Builds the root navigation stack around a loading page and registers the stack's navigation and
 * a shared photo canvas view model in the toolkit's default container. It then reads two stored
 * flags off the UI thread to pick the first screen: terms of use, then the info page, then the
 * main page. Each modal page reports completion through MessagingCenter. Its handler closes the
 * modal, saves its flag and moves on to the next step.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using System.Threading.Tasks;
using ToolWear.Models.Theming;
using ToolWear.Text;
using ToolWear.Helpers;
using ToolWear.Views.Pages;
using ToolWear.ViewModels;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;


namespace ToolWear
{
    public partial class App : Xamarin.Forms.Application
    {
        /// <summary>
        /// Resolved from Ioc.Default on every access, so it depends on RegisterServices having
        /// configured the container during construction.
        /// </summary>
        public INavigation Navigation => Ioc.Default.GetService<INavigation>();

        private IServiceProvider Services { get; set; }

        private INavigation _navigationInstance;

        public App()
        {
            InitializeComponent();
            SetLocale();
            LoadingPage loadingPage = new LoadingPage();
            NavigationPage.SetHasBackButton(loadingPage, false);
            var navPage = new NavigationPage(loadingPage);
            // Captured before RegisterServices is called, because registration stores this exact
            // instance as the INavigation singleton; reversing the order would leave nothing to
            // register.
            _navigationInstance = navPage.Navigation;
            RegisterServices();
            NavigationPage.SetBackButtonTitle(navPage, "");
            navPage.BarBackgroundColor = ThemeManager.Instance().CurrentTheme.LightTintColor();
            navPage.BarTextColor = ThemeManager.Instance().CurrentTheme.MainTextColor();
            MainPage = navPage;


            // Storage reads run on a thread-pool thread, and the navigation calls are marshalled
            // back with BeginInvokeOnMainThread because pages must change on the UI thread.
            Task.Run(async () =>
            {
                bool skipTerms = await LocalStorage.LoadObjectFromLocalStorage<bool>(LocalStorage.SkipTermsOfUse);
                bool skipInfo = await LocalStorage.LoadObjectFromLocalStorage<bool>(LocalStorage.SkipStartInfo);

                Device.BeginInvokeOnMainThread(async () =>
                {
                    // When terms are not yet accepted, agreeing leads straight to the info page
                    // without checking SkipStartInfo again.
                    if (!skipTerms)
                    {
                        await ShowTermsOfUse(loadingPage, navPage);
                    }
                    else if (!skipInfo)
                    {
                        await ShowInfoPage(loadingPage, navPage);
                    }
                    else
                    {
                        await ShowMainPage(loadingPage, navPage);
                    }
                });
            });
        }

        private static async Task ShowMainPage(LoadingPage loadingPage, NavigationPage navPage)
        {
            // Inserting MainPage below the loading page and then removing the loading page leaves
            // MainPage at the bottom of the stack, with no way back to the loading screen.
            navPage.Navigation.InsertPageBefore(new MainPage(), loadingPage);
            navPage.Navigation.RemovePage(loadingPage);
            await navPage.Navigation.PopAsync(false);
        }

        private static async Task ShowInfoPage(LoadingPage loadingPage, NavigationPage navPage)
        {
            var infoPage = new InfoPage(true, new AboutViewModel());
            NavigationPage.SetHasNavigationBar(infoPage, false);
            NavigationPage.SetHasBackButton(infoPage, false);
            // The bool sent with "Done" is the user's don't-show-again choice; if it is false, the
            // info page appears again on the next launch.
            MessagingCenter.Subscribe(infoPage, "Done", async (InfoPage page, bool dontShowAgain) =>
            {
                await navPage.Navigation.PopModalAsync();
                await LocalStorage.SaveObjectToLocalStorage(dontShowAgain, LocalStorage.SkipStartInfo);
                await ShowMainPage(loadingPage, navPage);
            });
            await navPage.Navigation.PushModalAsync(infoPage);
        }

        private static async Task ShowTermsOfUse(LoadingPage loadingPage, NavigationPage navPage)
        {
            var termsPage = new TermsOfUsePage(true, new TermsOfUseViewModel());
            NavigationPage.SetHasNavigationBar(termsPage, false);
            NavigationPage.SetHasBackButton(termsPage, false);
            MessagingCenter.Subscribe(termsPage, "Agree", async (TermsOfUsePage page) =>
            {
                await navPage.Navigation.PopModalAsync();
                // The flag is always saved as true, so the terms page is shown only until the user
                // agrees once.
                await LocalStorage.SaveObjectToLocalStorage(true, LocalStorage.SkipTermsOfUse);
                await ShowInfoPage(loadingPage, navPage);
            });
            await navPage.Navigation.PushModalAsync(termsPage);
        }

        private void SetLocale()
        {
            // Only iOS and Android query the platform ILocalize service; on other platforms the
            // resource culture keeps its default.
            if (Device.RuntimePlatform == "iOS" || Device.RuntimePlatform == "Android")
            {
                var ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                Text.Text.Culture = ci;
                DependencyService.Get<ILocalize>().SetLocale(ci);
            }
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }

        public void CleanContainers()
        {

        }

        public void RegisterServices()
        {
            
            // The null check means later calls keep the first container, along with the navigation
            // instance registered at that time.
            if (Services == null)
            {
                // Creates the service container
                var services = new ServiceCollection();

                // Services
                services.TryAddSingleton(_navigationInstance);

                // VMs
                services.TryAddSingleton(new PhotoCanvasViewModel(true));

                // Build the ServiceProvider
                Services = services.BuildServiceProvider();
                Ioc.Default.ConfigureServices(Services);
            }
        }
    }
}
