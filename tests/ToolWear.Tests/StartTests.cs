/*
 * Starts the app several times on one device root, so flags stored by an earlier Run block shape
 * the next start. The terms-of-use and intro pages must appear until agreed to or dismissed. The
 * main page's measurement help dialog must keep showing until answered with "Don't show again".
 */
using System;
using System.Linq;
using ToolWear.ViewModels;
using ToolWear.Views.Pages;
using Xamarin.Forms;
using Xunit;

namespace ToolWear.Tests
{
    /// <summary>
    /// The app started through MainActivity: terms of use, intro and main page with their stored
    /// flags, and the measurement help dialog of the main page.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// The output line the measurement help confirm dialog writes.
        /// </summary>
        private const string Help = "confirm: First time in the application | How to measure:";

        [Fact]
        public void TermsAndIntroShowUntilTheirFlagsAreStored()
        {
            string root = Phone.NewRoot();
            // On a fresh root, the output so far is only the loading page and then the terms page.
            Phone.Run(root, phone =>
            {
                Assert.Equal(new[] { "page: LoadingPage", "page: TermsOfUsePage" }, phone.Output.Split('\n', StringSplitOptions.RemoveEmptyEntries));
                phone.Tap("Agree");
                var intro = Assert.IsType<InfoPage>(phone.Page);
                Assert.Contains("Wear gauge measures", ((AboutViewModel)intro.BindingContext).HtmlSource.Html);
                Assert.NotNull(phone.Find<Label>(l => l.Text == "Version 1.0 (1)"));
                phone.Tap("Skip");
                Assert.IsType<MainPage>(phone.Page);
            });
            // The second start skips the terms but still shows the intro, because "Skip" stored no
            // intro flag.
            Phone.Run(root, phone =>
            {
                Assert.IsType<InfoPage>(phone.Page);
                phone.Tap("Don't show again");
                Assert.IsType<MainPage>(phone.Page);
            });
            // By the third start both flags are stored, so the app goes from loading straight to
            // the page titled "Wear gauge".
            Phone.Run(root, phone =>
            {
                Assert.Equal(new[] { "page: LoadingPage", "page: Wear gauge" }, phone.Output.Split('\n').Where(l => l.StartsWith("page:")));
            });
        }

        [Fact]
        public void MeasurementHelpShowsUntilDontShowAgain()
        {
            string root = Phone.NewRoot();
            Phone.Run(root, phone =>
            {
                phone.Tap("Agree");
                // "Skip" is queued as the answer read by the help dialog that appears once the
                // main page opens.
                phone.Answer("Skip");
                phone.Tap("Don't show again");
                Assert.Contains(Help, phone.Output);
            });
            // "Skip" did not store the help flag, so the help shows again; this time the answer is
            // queued before launch.
            Phone.Run(root, phone => Assert.Contains(Help, phone.Output), answers: new[] { "Don't show again" });
            Phone.Run(root, phone =>
            {
                Assert.IsType<MainPage>(phone.Page);
                // Once "Don't show again" is given, the third start reaches the main page with no
                // help dialog.
                Assert.DoesNotContain(Help, phone.Output);
            });
        }
    }
}
