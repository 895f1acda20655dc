/*
 * Checks the tags and prediction clients against a PredictionServer started in process on a free
 * local port. The clients reach it through the TOOLWEAR_API_URL variable that
 * PointClientAtFreePort sets. The second test sets the variable but starts no server, so both
 * calls must fail.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using PredictionService;
using SkiaSharp;
using ToolWear.Models.Entities;
using ToolWear.Models.Operations;
using Xunit;

namespace ToolWear.Tests
{
    /// <summary>
    /// The prediction service client against the stand-in service. TOOLWEAR_API_URL is set only
    /// by this class, whose tests run one after another, and is cleared after each test.
    /// </summary>
    public sealed class PredictionServiceTests : IDisposable
    {
        /// <summary>
        /// Clearing the variable after each test keeps a later test from reaching a port it did not
        /// open.
        /// </summary>
        public void Dispose() => Environment.SetEnvironmentVariable("TOOLWEAR_API_URL", null);

        private static int PointClientAtFreePort()
        {
            // Port 0 lets the system pick a free port; the probe is stopped at once so the server
            // can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Environment.SetEnvironmentVariable("TOOLWEAR_API_URL", $"http://127.0.0.1:{port}");
            return port;
        }

        [Fact]
        public async Task TagsAndPredictionsComeFromTheService()
        {
            using (PredictionServer.Start(PointClientAtFreePort()))
            {
                var tags = await new GetTagsOperation().GetTags();
                Assert.Equal(ResponseStatus.Success, tags.Status);
                Assert.Equal(11, tags.ResponseObject.Count);

                var photo = new SKBitmap(40, 30);
                photo.Erase(SKColors.SaddleBrown);
                var jpeg = SKImage.FromBitmap(photo).Encode(SKEncodedImageFormat.Jpeg, 75).ToArray();
                var result = await new PostPrediction().Predict(jpeg);
                Assert.Equal(ResponseStatus.Success, result.Status);
                var predictions = result.ResponseObject.Predictions;
                // Each tag appears exactly once among the predictions, compared as sorted id
                // lists.
                Assert.Equal(tags.ResponseObject.Select(t => t.Id).OrderBy(id => id), predictions.Select(p => p.TagId).OrderBy(id => id));
                Assert.Equal(1.0, predictions.Sum(p => p.Probability), 6);
                Assert.Equal(predictions.OrderByDescending(p => p.Probability), predictions);

                var notImage = await new PostPrediction().Predict(new byte[] { 1, 2, 3 });
                // The server answers 400 for bytes that are not an image, which the client reports
                // as ServerError.
                Assert.Equal(ResponseStatus.ServerError, notImage.Status);
            }
        }

        [Fact]
        public async Task NoServiceListeningGivesServerError()
        {
            PointClientAtFreePort();
            Assert.Equal(ResponseStatus.ServerError, (await new GetTagsOperation().GetTags()).Status);
            Assert.Equal(ResponseStatus.ServerError, (await new PostPrediction().Predict(new byte[] { 1 })).Status);
        }
    }
}
