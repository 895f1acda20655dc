/*
 * Runs the started app through Phone.Run to check the wear comparison pages, the settings list
 * with its stored preferences and documents, and SetupViewModel's start command. ToMainPage gets
 * each test past the terms and the intro. The row helpers read the settings ListView through its
 * templated cells and tap a row through its TapGestureRecognizer. Navigate raises a WebView
 * navigation to see whether the page cancels it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CarouselView.FormsPlugin.Abstractions;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using ToolWear.Models.Entities;
using ToolWear.ViewModels;
using ToolWear.Views.Controls;
using ToolWear.Views.Pages;
using Xamarin.Forms;
using Xunit;

namespace ToolWear.Tests
{
    /// <summary>
    /// Wear comparison, settings and the setup view model, driven through the started app.
    /// </summary>
    public class SettingsAndCompareTests
    {
        [Fact]
        public void CompareShowsThePhotoAndTheWearTypes()
        {
            string root = Phone.NewRoot();
            Phone.Run(root, phone =>
            {
                MainViewModel main = ToMainPage(phone);
                // A blank 40×30 PNG in the root, queued below as the picker's answer.
                string file = Path.Combine(root, "tool.png");
                using (var bitmap = new SKBitmap(40, 30))
                using (FileStream stream = File.Create(file))
                {
                    bitmap.Encode(stream, SKEncodedImageFormat.Png, 100);
                }

                phone.Answer(file);
                phone.Tap("Pick");
                // Each point is set by a press alone, without the drag that MainPageTests adds.
                foreach (var (button, at) in new[] { (main.SetPoint1, new Point(2, 2)), (main.SetPoint2, new Point(20, 10)) })
                {
                    phone.Tap(phone.Find<Button>(b => b.Command == button));
                    phone.OnMain(() => phone.Find<MR.Gestures.ContentView>().OnDown(new MR.Gestures.DownUpEventArgs(at)));
                }

                // The boxes around points near the photo's edge are cut to the photo.
                Assert.Equal(new SKSizeI(40, 30), phone.OnMain(() => main.PhotoCanvasViewModel.CroppedImage?.Info.Size));
                phone.Tap(phone.Find<Button>(b => b.Command == main.CompareCommand));

                Assert.IsType<WearComparisonPage>(phone.Page);
                var canvas = (PhotoCanvasViewModel)phone.Find<PhotoCanvasView>().BindingContext;
                // The comparison page gets its own canvas view model, which shows the same
                // 40-pixel-wide photo.
                Assert.NotSame(main.PhotoCanvasViewModel, canvas);
                Assert.Equal(40, canvas.Photo.Width);
                var items = phone.OnMain(() => phone.Find<CarouselViewControl>().Descendants().OfType<Image>()
                    .Select(i => (Image: i, Item: (WearTypeViewModel)i.BindingContext)).ToList());
                // The carousel shows one item per entry of Constants.WearTypeDescriptions, in that
                // order.
                Assert.Equal(Constants.WearTypeDescriptions.Value.Select(w => w.Title), items.Select(i => i.Item.Title));
                Assert.Equal("Flank wear", phone.Find<Label>(l => l.BindingContext == items[0].Item).Text);

                // The toggle is the visible wear-type button with no command parameter; each info
                // button carries its item as the parameter.
                Button toggle = phone.Find<Button>(b => b.BindingContext is WearTypeViewModel && b.CommandParameter == null && b.IsVisible);
                phone.Tap(toggle);
                // After one tap, items with ImageToggleEnabled set show their second image and the
                // others keep the first; a second tap brings every item back to the first.
                Assert.All(items, i => Assert.Same(i.Item.WearType.Images[i.Item.ImageToggleEnabled ? 1 : 0], i.Image.Source));
                phone.Tap(toggle);
                Assert.All(items, i => Assert.Same(i.Item.WearType.Images[0], i.Image.Source));

                phone.Tap(phone.Find<Button>(b => b.CommandParameter == items[0].Item));
                Assert.Equal("Flank wear", Assert.IsType<WearTypeInfoPage>(phone.Page).Title);
                var texts = phone.OnMain(() => phone.Page.Descendants().OfType<Label>().Select(l => l.Text).ToList());
                // The info page lists each section's header, followed by its items, each prefixed
                // with a bullet.
                Assert.Equal(items[0].Item.Description.SelectMany(s => s.Items.Select(i => "• " + i).Prepend(s.Header)), texts);
                Assert.Equal("Preferred wear type", texts[0]);
            });
        }

        [Fact]
        public void SettingsStoreUnitAndFlashModeAndOpenDocuments()
        {
            string root = Phone.NewRoot();
            Phone.Run(root, phone =>
            {
                PhotoCanvasViewModel canvas = ToMainPage(phone).PhotoCanvasViewModel;
                phone.Tap("Settings");
                TapRow(phone, "Inches");
                TapRow(phone, "Torch");
                // The main canvas takes the new unit at once, while settings is still open.
                Assert.Equal(UnitsOfMeasurement.INCHES, canvas.UOM);
                Back(phone);
                phone.Tap("Settings");
                // On reopening, Inches and Torch show their check images, and their label text
                // also carries the √.
                Assert.Equal("Inches   √ [check], Millimeters, Flash, Torch   √ [check], Help, About, Terms of use", Rows(phone));
                var prefs = JObject.Parse(File.ReadAllText(Path.Combine(root, "data/data/com.toolwear.droid/shared_prefs/com.toolwear.droid.xamarinessentials.json")));
                // Both choices are stored as "1" in the Xamarin.Essentials preferences file, under
                // uom.json and flashmode.json.
                Assert.Equal(("1", "1"), ((string)prefs["uom.json"], (string)prefs["flashmode.json"]));

                TapRow(phone, "Help");
                Assert.Contains("Take a picture of the tool.", Document(phone));
                Back(phone);
                TapRow(phone, "About");
                Assert.Contains("measures the wear", Document(phone));
                Assert.NotNull(phone.Find<Label>(l => l.Text == "Version 1.0 (1)"));
                // The About page reuses a layout with a Skip button, but keeps the button's
                // container hidden.
                Assert.False(phone.Find<Button>(b => b.Text == "Skip").Parent is VisualElement { IsVisible: true });
                // An https link is cancelled in the WebView and opened with a VIEW intent instead,
                // as the output check at the end shows.
                Assert.True(Navigate(phone, "https://example.com/about"));
                Back(phone);
                TapRow(phone, "Terms of use");
                Assert.IsType<TermsOfUsePage>(phone.Page);
                Assert.Contains(Text.Text.InfoSecondLine.Trim(), Document(phone));
                Assert.False(phone.Find<Button>(b => b.Text == "Agree").Parent is VisualElement { IsVisible: true });
                // The bundled asset link stays in the WebView; only the https link is cancelled.
                Assert.False(Navigate(phone, "file:///android_asset/terms.html"));
                Assert.True(Navigate(phone, "https://example.com/terms"));
                // Split(' ')[2] is the data=… token, and [5..] strips "data=", leaving the
                // followed URLs in order.
                Assert.Equal(
                    new[] { "https://example.com/about", "https://example.com/terms" },
                    phone.Output.Split('\n').Where(l => l.StartsWith("intent: action=android.intent.action.VIEW data=")).Select(l => l.Split(' ')[2][5..]));
            });
        }

        [Fact]
        public void SetupStartPushesAMainPage()
        {
            Phone.Run(Phone.NewRoot(), phone =>
            {
                ToMainPage(phone);
                Page first = phone.Page;
                // Run from the main page, the command pushes a second MainPage, so the stack holds
                // two pages.
                phone.OnMain(() => new SetupViewModel().StartCommand.Execute(null));
                Assert.IsType<MainPage>(phone.Page);
                Assert.NotSame(first, phone.Page);
                Assert.Equal(2, phone.OnMain(() => first.Navigation.NavigationStack.Count));
            });
        }

        private static MainViewModel ToMainPage(Phone phone)
        {
            phone.Tap("Agree");
            // Unlike Start in MainPageTests, this leaves the intro by Skip, with "Don't show
            // again" queued as the answer.
            phone.Answer("Don't show again");
            phone.Tap("Skip");
            return (MainViewModel)Assert.IsType<MainPage>(phone.Page).BindingContext;
        }

        /// <summary>
        /// The back arrow of the navigation bar.
        /// </summary>
        private static void Back(Phone phone) => phone.OnMain(() => ((NavigationPage)Application.Current.MainPage).PopAsync());

        /// <summary>
        /// The settings list's rows: text, and "[check]" where the check shows.
        /// </summary>
        private static string Rows(Phone phone) => string.Join(", ", Grids(phone).Select(g =>
            phone.OnMain(() => g.Children.OfType<Label>().Single().Text + (g.Children.OfType<Image>().Single().IsVisible ? " [check]" : ""))));

        /// <summary>
        /// A tap on the settings row whose text starts so, as its TapGestureRecognizer takes it.
        /// </summary>
        private static void TapRow(Phone phone, string text)
        {
            // Single needs exactly one row whose label starts with the text; the row's first
            // gesture recognizer is taken as its tap.
            Grid grid = Grids(phone).Single(g => phone.OnMain(() => g.Children.OfType<Label>().Single().Text.StartsWith(text)));
            phone.OnMain(() => ((TapGestureRecognizer)grid.GestureRecognizers[0]).SendTapped(grid));
        }

        /// <summary>
        /// The rows' views, from the cells the list's renderer realizes.
        /// </summary>
        private static List<Grid> Grids(Phone phone) => phone.OnMain(() =>
        {
            // The list is grouped, and every group's cells are ViewCells whose view is the row's
            // Grid.
            var groups = ((ITemplatedItemsView<Cell>)phone.Find<ListView>()).TemplatedItems;
            return Enumerable.Range(0, groups.Count).SelectMany(g => groups.GetGroup(g)).Select(c => (Grid)((ViewCell)c).View).ToList();
        });

        /// <summary>
        /// Pages show their document as an HtmlWebViewSource, so the HTML string is read straight
        /// from it.
        /// </summary>
        private static string Document(Phone phone) => ((HtmlWebViewSource)phone.Find<WebView>().Source).Html;

        /// <summary>
        /// A link followed in the page's WebView, raised as the platform's WebView raises it; true when cancelled.
        /// </summary>
        private static bool Navigate(Phone phone, string url) => phone.OnMain(() =>
        {
            var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
            ((IWebViewController)phone.Find<WebView>()).SendNavigating(args);
            // Cancel stays false unless the page's Navigating handler sets it.
            return args.Cancel;
        });
    }
}
