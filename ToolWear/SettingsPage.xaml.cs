/*
 * Code-behind that binds a settings view model, themes the list, and routes the inches tap to its
 * command.
 */
using System;
using ToolWear.ViewModels;
using Xamarin.Forms;
using ToolWear.Models.Theming;
using ToolWear.Models;
using Xamarin.Forms.Xaml;

namespace ToolWear
{
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();

            BindingContext = new SettingsViewModel();
            // Clearing the selection on every tap leaves no row highlighted.
            listView.ItemTapped += (sender, e) => ((ListView)sender).SelectedItem = null;
            listView.BackgroundColor = ThemeManager.Instance().CurrentTheme.DefaultBackgroundColor();
            // Title must already be set by InitializeComponent, since ToUpper on a null title
            // throws.
            Title = Title.ToUpper();
        }

        /// <summary>
        /// Needs BindingContext to still be a SettingsViewModel, or the as-cast yields null and
        /// this throws.
        /// </summary>
        void InchesTapped(object sender, EventArgs e)
        {
            (BindingContext as SettingsViewModel).InchesCommand.Execute(null);
        }
    }
}
