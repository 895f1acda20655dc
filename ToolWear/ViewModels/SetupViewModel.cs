/*
 * Offers a start command that resolves INavigation from Ioc.Default when run and pushes a new
 * MainPage without awaiting it.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using ToolWear.Views.Pages;
using Xamarin.Forms;

namespace ToolWear.ViewModels
{
    public class SetupViewModel : ViewModelBase
    {
        public Command StartCommand { get; } = new Command(() => Ioc.Default.GetService<INavigation>().PushAsync(new MainPage()));
        public SetupViewModel()
        {
        }
    }
}
