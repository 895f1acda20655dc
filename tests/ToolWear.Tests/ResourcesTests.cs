/*
 * Checks that the wear-type descriptions and app documents come from embedded resources. Every
 * title, header and item must be non-empty and must not equal a resource key name. Every wear-type
 * image stream must hold data.
 */
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Threading;
using ToolWear.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace ToolWear.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void WearTypesHaveResolvedTextAndImages()
        {
            // This collects the key names of the Descriptions resource set, so a text equal to one
            // of them counts as unresolved.
            var keys = Text.Descriptions.ResourceManager
                .GetResourceSet(CultureInfo.InvariantCulture, true, true)
                .Cast<DictionaryEntry>().Select(e => (string)e.Key).ToList();
            var wearTypes = Constants.WearTypeDescriptions.Value;

            Assert.Equal(11, wearTypes.Count);
            Assert.Equal("Flank wear", wearTypes[0].Title);
            // Each wear type contributes its title, then each section's header followed by its
            // items, flattened into one list.
            var texts = wearTypes.SelectMany(w => new[] { w.Title }
                .Concat(w.Description.SelectMany(s => s.Items.Prepend(s.Header)))).ToList();
            // Passing the text as the message names the failing entry.
            Assert.All(texts, t => Assert.False(string.IsNullOrEmpty(t) || keys.Contains(t), t));

            var images = wearTypes.SelectMany(w => w.Images).ToList();
            Assert.Equal(21, images.Count);
            Assert.All(wearTypes, w => Assert.NotEmpty(w.Images));
            Assert.All(images, i =>
            {
                // The task result blocks until the image stream opens, and its length must be
                // above zero.
                using var stream = ((StreamImageSource)i).Stream(CancellationToken.None).Result;
                Assert.True(stream.Length > 0);
            });
        }

        [Fact]
        public void DocumentsAndTextsAreEmbedded()
        {
            Assert.Equal("Wear gauge", Text.Text.MainPageTitle);
            // The trimmed second info line must appear inside the terms-of-use HTML.
            Assert.Contains(Text.Text.InfoSecondLine.Trim(), new TermsOfUseViewModel().HtmlSource.Html);
            Assert.Contains("Take a picture of the tool.", new InstructionsViewModel().HtmlSource.Html);
            Assert.Contains("measures the wear", new AboutViewModel().HtmlSource.Html);
        }
    }
}
