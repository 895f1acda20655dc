/*
 * Builds a page for a WearType in code. Each section of its Description becomes a header label
 * followed by one bullet label per item. All labels are stacked in one padded StackLayout inside a
 * ScrollView.
 */
using ToolWear.Models.Entities;
using Xamarin.Forms;

namespace ToolWear
{
    public partial class WearTypeInfoPage : ContentPage
    {
        public WearTypeInfoPage(WearType wearType)
        {
            InitializeComponent();
            BindingContext = wearType;
            // The layout is built once here from the wear type passed in, so later changes to its
            // sections are not shown.
            createUI(wearType);
        }

        private void createUI(WearType wearType)
        {
            StackLayout content = new StackLayout
            {
                Padding = new Thickness(16, 0, 16, 8)
            };
            foreach (Section section in wearType.Description)
            {
                content.Children.Add(new Label
                {
                    Text = section.Header,
                    FontSize = 22,
                    Margin = new Thickness(0, 8, 0, 0)
                });
                foreach (string item in section.Items)
                {
                    content.Children.Add(new Label
                    {
                        Text = "• " + item,
                        FontSize = 16
                    });
                }
            }

            // Assigning Content replaces whatever content InitializeComponent set up.
            Content = new Xamarin.Forms.ScrollView { Content = content };
        }
    }
}
