// Stands in for the ToolWear prediction service (a trained image classifier reached over HTTP):
// GET tags lists the eleven wear types, POST prediction classifies an image by its brightness.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;
using SkiaSharp;

namespace PredictionService
{
    /// <summary>
    /// A small HTTP server on 127.0.0.1 that answers the app's tags and prediction requests.
    /// </summary>
    public sealed class PredictionServer : IDisposable
    {
        private static readonly string[] WearTypes =
        {
            "flank wear", "crater wear", "notch wear", "plastic deformation impression",
            "plastic deformation depression", "chipping in cutting zone", "chipping outside cutting zone",
            "breakage", "comb cracks", "flaking", "built up edge"
        };

        private readonly HttpListener listener = new HttpListener();
        private readonly string[] tagIds = WearTypes.Select(_ => Guid.NewGuid().ToString()).ToArray();
        private readonly int[] imageCounts = new int[WearTypes.Length];
        private readonly string project = Guid.NewGuid().ToString();
        private readonly string iteration = Guid.NewGuid().ToString();

        private PredictionServer(int port)
        {
            this.listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            this.listener.Start();
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Starts listening on http://127.0.0.1:port/; dispose to stop.
        /// </summary>
        public static PredictionServer Start(int port) => new PredictionServer(port);

        /// <summary>
        /// Runs the server until the process is stopped; the port is the first argument.
        /// </summary>
        public static void Main(string[] args)
        {
            using (Start(int.Parse(args[0])))
            {
                Console.WriteLine($"Prediction service listening on http://127.0.0.1:{args[0]}/");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Dispose() => this.listener.Close();

        private void Serve()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || !this.listener.IsListening)
                {
                    return;
                }

                using (var response = context.Response)
                {
                    var path = context.Request.Url.AbsolutePath.TrimEnd('/');
                    object body = null;
                    response.StatusCode = 404;
                    if (context.Request.HttpMethod == "GET" && path.EndsWith("/tags"))
                    {
                        body = this.Tags();
                        response.StatusCode = 200;
                    }
                    else if (context.Request.HttpMethod == "POST" && path.EndsWith("/prediction"))
                    {
                        var image = new MemoryStream();
                        context.Request.InputStream.CopyTo(image);
                        body = this.Predict(image.ToArray());
                        response.StatusCode = body == null ? 400 : 200;
                        body ??= new { Code = "BadRequestImageFormat", Message = "The body is no image." };
                    }

                    if (body != null)
                    {
                        response.ContentType = "application/json";
                        var json = JsonSerializer.SerializeToUtf8Bytes(body);
                        response.OutputStream.Write(json, 0, json.Length);
                    }
                }
            }
        }

        private object Tags()
        {
            lock (this.imageCounts)
            {
                return WearTypes.Select((name, i) => new
                {
                    Id = this.tagIds[i],
                    Name = name,
                    Description = $"Cutting tool insert with {name}",
                    ImageCount = this.imageCounts[i]
                }).ToList();
            }
        }

        /// <summary>
        /// Null when the bytes are no image. Otherwise each tag's probability is the share of
        /// pixels whose brightness falls in that tag's eleventh of the range, plus one pixel each.
        /// </summary>
        private object Predict(byte[] bytes)
        {
            using (var codec = SKCodec.Create(new MemoryStream(bytes)))
            using (var bitmap = codec == null ? null : SKBitmap.Decode(codec))
            {
                if (bitmap == null)
                {
                    return null;
                }

                var counts = Enumerable.Repeat(1.0, WearTypes.Length).ToArray();
                foreach (var pixel in bitmap.Pixels)
                {
                    // Unlike the trained classifier, the score comes only from brightness: integer
                    // luma with the 0.299/0.587/0.114 weights, from 0 to 255. The next line splits
                    // it into eleven buckets by brightness*11/256. Black falls in bucket 0 ("flank
                    // wear"), grey 128 in bucket 5 (1408/256 truncates to 5), and white 255 in
                    // bucket 10 ("built up edge", since 2805/256 truncates to 10).
                    var brightness = (pixel.Red * 299 + pixel.Green * 587 + pixel.Blue * 114) / 1000;
                    counts[brightness * WearTypes.Length / 256]++;
                }

                // Because every count starts at one, no tag gets zero. A 2x2 all-black image gives
                // 5 for flank wear and 1 for each other tag, so the total is 15 and flank wear
                // scores 1/3.
                var total = counts.Sum();
                var predictions = counts
                    .Select((count, i) => new { TagId = this.tagIds[i], Tag = WearTypes[i], Probability = count / total, Index = i })
                    .OrderByDescending(p => p.Probability)
                    .ToList();
                lock (this.imageCounts)
                {
                    this.imageCounts[predictions[0].Index]++;
                }

                return new
                {
                    Id = Guid.NewGuid().ToString(),
                    Project = this.project,
                    Iteration = this.iteration,
                    Created = DateTimeOffset.UtcNow,
                    Predictions = predictions.Select(p => new { p.TagId, p.Tag, p.Probability })
                };
            }
        }
    }
}
