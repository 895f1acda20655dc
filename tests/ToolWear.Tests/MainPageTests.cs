/*
 * Drives the app's main page end to end through Phone.Run, which gives each test a phone to tap,
 * answer prompts on and read output from, starting from Phone.NewRoot(). Two runs share one root
 * where a test checks what a later start restores. Start gets past the terms and the intro. Pick
 * feeds a plain photo through the picker, and Place sets a point with a press and a drag.
 * Snapshot, ImagePoint and Files read back what the canvas drew or what the app stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MR.Gestures;
using ContentView = MR.Gestures.ContentView;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using ToolWear.Models.Entities;
using ToolWear.ViewModels;
using ToolWear.Views.Pages;
using Xamarin.Forms;
using Xunit;

namespace ToolWear.Tests
{
    /// <summary>
    /// The main page, driven as a user: pick, measure, calibrate, save, mail, clear and the
    /// restore at a later start.
    /// </summary>
    public class MainPageTests
    {
        /// <summary>
        /// The colour Snapshot must show under P1's marker: in Ready, P1 sits at photo (105, 150),
        /// which at scale 2 is canvas pixel (210, 300).
        /// </summary>
        private static readonly SKColor Red = new SKColor(235, 13, 13);

        [Fact]
        public void PickShowsThePhotoFittedAndStoresIt()
        {
            Phone.Run(Phone.NewRoot(), phone =>
            {
                PhotoCanvasViewModel canvas = Start(phone).PhotoCanvasViewModel;
                // With no answer queued, the tap only opens the picker: the output records it, no
                // photo is set and every canvas pixel stays transparent.
                phone.Tap("Pick");
                Assert.Contains("picker: photo", phone.Output);
                Assert.Null(canvas.Photo);
                Assert.True(Snapshot(phone).Pixels.All(p => p.Alpha == 0));
                SKSize size = Pick(phone, 300, 200);
                Assert.Equal((300, 200), (canvas.Photo.Width, canvas.Photo.Height));
                // The scale is the larger of the width and height ratios, so the photo covers the
                // whole canvas and pixel (10, 200) must show the photo's colour.
                Assert.Equal(Math.Max(size.Width / 300, size.Height / 200), canvas.ImageScale, 5);
                Assert.Equal(new SKColor(90, 120, 150), Snapshot(phone).GetPixel(10, 200));
                // The picked photo is also written as photo.png in the app's data folder, at its
                // own 300×200 size rather than the canvas size.
                using var stored = SKBitmap.Decode(Path.Combine(Files(), "files", "data", "photo.png"));
                Assert.Equal((300, 200), (stored.Width, stored.Height));
            });
        }

        [Fact]
        public void TakeNeedsACameraAndItsPermissions()
        {
            Phone.Run(Phone.NewRoot(), phone =>
            {
                Start(phone);
                phone.Tap("Take");
                // With the camera set to none, Take shows an alert instead of a page; the text is
                // matched exactly, including the empty title before the first bar.
                Assert.Contains("alert:  | Camera not available on the device. |", phone.Output);
            }, settings: new Dictionary<string, string> { ["ANDROID_STANDIN_CAMERA"] = "none" });

            // Storage read counts only below Android 13; a refusal ends silently.
            foreach (var (sdk, denied, page) in new[] { ("34", "Camera", typeof(MainPage)), ("28", "StorageRead", typeof(MainPage)), ("34", "StorageRead", typeof(CameraPage)) })
            {
                Phone.Run(Phone.NewRoot(), phone =>
                {
                    Start(phone);
                    phone.Tap("Take");
                    Assert.IsType(page, phone.Page);
                    Assert.DoesNotContain("alert:", phone.Output);
                }, settings: new Dictionary<string, string> { ["ANDROID_STANDIN_SDK"] = sdk, ["ANDROID_STANDIN_DENIED"] = denied });
            }
        }

        [Fact]
        public void MeasurePlacesAndMovesPointsPansAndZooms()
        {
            Phone.Run(Phone.NewRoot(), phone =>
            {
                MainViewModel vm = Ready(phone);
                PhotoCanvasViewModel canvas = vm.PhotoCanvasViewModel;
                // Ready's presses at (60, 100) and (120, 180) units are three pixels per unit at
                // scale 2, so they land at (90, 150) and (180, 270) in the photo; the drag then
                // shifts each X by 15 photo pixels.
                Assert.Equal((new Point(105, 150), new Point(195, 270)), (canvas.Point1, canvas.Point2));
                // Placing points does not pan, so the image stays at the origin, with scale 2 from
                // the half-size photo.
                Assert.Equal((Point.Zero, 2.0), (canvas.ImagePosition, canvas.ImageScale));
                Assert.Equal(Red, Snapshot(phone).GetPixel(210, 300));

                // A pan by (10, 20) units moves the image by (30, 60) pixels, the same three
                // pixels per unit that ImagePoint uses.
                Gesture(phone, g => g.OnPanning(new PanEventArgs(new Point(10, 20), new Point(50, 50), new Point(90, 50))));
                Assert.Equal(new Point(30, 60), canvas.ImagePosition);
                foreach (Action<ContentView> zoom in new Action<ContentView>[]
                {
                    g => g.OnPinching(new PinchEventArgs(1.5, new Point(80, 100), new Point(120, 140))),
                    g => g.OnDoubleTapped(new TapEventArgs(new Point(100, 120)))
                })
                {
                    // Both the pinch, whose fingers centre on (100, 120), and the double tap there
                    // must keep the photo point under that finger fixed while the scale grows.
                    double scale = canvas.ImageScale;
                    Point under = ImagePoint(canvas, 100, 120);
                    Gesture(phone, zoom);
                    Assert.Equal(under.X, ImagePoint(canvas, 100, 120).X, 6);
                    Assert.Equal(under.Y, ImagePoint(canvas, 100, 120).Y, 6);
                    Assert.True(canvas.ImageScale > scale);
                }

                // The scale is 2 from Ready, times 1.5 from the pinch, times 2 from the double
                // tap.
                Assert.Equal(2 * 1.5 * 2, canvas.ImageScale, 6);
            });
        }

        [Fact]
        public void CalibrateGivesTheDistanceInTheUnit()
        {
            Phone.Run(Phone.NewRoot(), phone =>
            {
                MainViewModel vm = Start(phone);
                PhotoCanvasViewModel canvas = vm.PhotoCanvasViewModel;
                Button calibrate = phone.Find<Button>(b => b.Command == vm.CalibrateCommand);
                Pick(phone);
                Place(phone, vm.SetPoint1, new Point(60, 100));
                phone.Tap(calibrate);
                // With only P1 set, the button is disabled and tapping it raises no prompt.
                Assert.False(calibrate.IsEnabled);
                Assert.DoesNotContain("prompt:", phone.Output);
                Place(phone, vm.SetPoint2, new Point(120, 180));
                Assert.True(calibrate.IsEnabled);

                // Each answer feeds the prompt of the next tap. 15 calibrates the points' distance
                // to 15 mm. 0.75 mm shows as 750.00 μm, with two decimals instead of five. Text
                // that is not a number, and a cancel, both leave the last calibration as it was.
                foreach (var (answer, text) in new[] { ("15", "15.00000 mm"), ("0.75", "750.00 μm"), ("abc", "750.00 μm"), ("cancel", "750.00 μm") })
                {
                    phone.Answer(answer);
                    phone.Tap(calibrate);
                    Assert.EndsWith(": " + text, canvas.DistanceText);
                }

                // The prompt names the unit in force when it opens: millimeters here, inches after
                // the switch below.
                Assert.Contains("prompt: Calibration | Enter reference range in {0}  millimeters. |", phone.Output);
                Inches(phone);
                // Switching units keeps the calibration: 0.75 mm / 25.4 = 0.029527… inches, shown
                // to five places.
                Assert.EndsWith(": 0.02953 inches", canvas.DistanceText);
                phone.Answer("2");
                phone.Tap(calibrate);
                Assert.EndsWith(": 2.00000 inches", canvas.DistanceText);
                Assert.Contains("prompt: Calibration | Enter reference range in {0}  inches. |", phone.Output);
            });
        }

        [Fact]
        public void SaveImageStoresTheSnapshotWithPointsAndWatermark()
        {
            // Each case is (SDK, refused permission, expected save). On SDK 34 a refused storage
            // write still saves; on 28 that permission is needed, and refusing it gives the
            // failure toast.
            foreach (var (sdk, denied, saved) in new[] { ("34", "StorageWrite", true), ("28", "", true), ("28", "StorageWrite", false) })
            {
                string root = Phone.NewRoot();
                Phone.Run(root, phone =>
                {
                    MainViewModel vm = Ready(phone);
                    phone.Tap(phone.Find<Button>(b => b.Command == vm.SaveImageCommand));
                    string folder = Path.Combine(root, "sdcard", "Pictures", "Tool Wear");
                    string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
                    Assert.Contains(saved ? "toast: Image saved" : "toast: Failed to save image", phone.Output);
                    Assert.Equal(saved ? 1 : 0, files.Length);
                    if (saved)
                    {
                        // The file is registered under the first media id. Only on SDK 28 is the
                        // next output line the media scanner disconnecting.
                        Assert.Contains($"media: content://media/external/images/media/1 {files[0]}\n", phone.Output);
                        Assert.Equal(sdk == "28", phone.Output.Contains($"media: content://media/external/images/media/1 {files[0]}\nmedia scanner: disconnected\n"));
                        using SKCodec codec = SKCodec.Create(files[0]);
                        Assert.Equal(SKEncodedImageFormat.Jpeg, codec.EncodedFormat);
                        using SKBitmap file = SKBitmap.Decode(codec), screen = Snapshot(phone), jpeg = SKBitmap.Decode(screen.Encode(SKEncodedImageFormat.Jpeg, 100));
                        Assert.Equal(screen.Info.Size, file.Info.Size);
                        Assert.Equal(Red, screen.GetPixel(210, 300));
                        var watermark = Enumerable.Range(0, file.Height).Where(y => Enumerable.Range(0, file.Width).Any(x => file.GetPixel(x, y) != jpeg.GetPixel(x, y))).ToList();
                        Assert.NotEmpty(watermark);
                        // The watermark must lie wholly in the bottom tenth of the image.
                        Assert.True(watermark.Min() > file.Height * 0.9, $"watermark from row {watermark.Min()}");
                    }
                }, settings: new Dictionary<string, string> { ["ANDROID_STANDIN_SDK"] = sdk, ["ANDROID_STANDIN_DENIED"] = denied });
            }
        }

        [Fact]
        public void MailAttachesTheJpegOfThePhoto()
        {
            Phone.Run(Phone.NewRoot(), phone =>
            {
                MainViewModel vm = Start(phone);
                Pick(phone, 300, 200);
                phone.Tap(phone.Find<Button>(b => b.Command == vm.SendEmailCommand));
                // The chooser must wrap a SEND intent of type image/jpg whose stream extra is a
                // file URI ending in .jpg; group 1 captures that URI.
                Match intent = Regex.Match(phone.Output, @"intent: action=android\.intent\.action\.CHOOSER .*extra\.INTENT=\{action=android\.intent\.action\.SEND data= type=image/jpg .*extra\.STREAM=(file://\S+?\.jpg)\}");
                Assert.True(intent.Success, phone.Output);
                string path = new Uri(intent.Groups[1].Value).LocalPath;
                // The attachment is written into the app's cache folder under a toolwear- prefix.
                Assert.StartsWith(Path.Combine(Files(), "cache") + "/toolwear-", path);
                using SKCodec codec = SKCodec.Create(path);
                // It is the photo itself at 300×200, not the canvas snapshot.
                Assert.Equal((SKEncodedImageFormat.Jpeg, 300, 200), (codec.EncodedFormat, codec.Info.Width, codec.Info.Height));
            });
        }

        [Fact]
        public void ClearImageEmptiesTheCanvasAndDropsThePoints()
        {
            string root = Phone.NewRoot();
            Phone.Run(root, phone =>
            {
                MainViewModel vm = Ready(phone);
                phone.Tap(phone.Find<Button>(b => b.Command == vm.ClearImageCommand));
                PhotoCanvasViewModel canvas = vm.PhotoCanvasViewModel;
                Assert.True(canvas.Photo == null && canvas.Point1 == null && canvas.Point2 == null);
                Assert.True(Snapshot(phone).Pixels.All(p => p.Alpha == 0));
            });

            // Measuring still works at the next start (the stored photo comes back).
            Phone.Run(root, phone =>
            {
                // The second run shares the root, and the test expects the app to open straight on
                // the main page, so Start is not called.
                var vm = (MainViewModel)phone.Page.BindingContext;
                Place(phone, vm.SetPoint1, new Point(60, 100));
                Place(phone, vm.SetPoint2, new Point(120, 180));
                phone.Answer("15");
                phone.Tap(phone.Find<Button>(b => b.Command == vm.CalibrateCommand));
                // No Pick was needed in this run: the distance comes from the photo restored at
                // start.
                Assert.EndsWith(": 15.00000 mm", vm.PhotoCanvasViewModel.DistanceText);
            });
        }

        [Fact]
        public void LaterStartRestoresPhotoUnitCalibrationAndZoom()
        {
            string root = Phone.NewRoot();
            Phone.Run(root, phone =>
            {
                MainViewModel vm = Ready(phone);
                // Calibrates Ready's points to 15 mm and then switches to inches; both must
                // survive the restart.
                phone.Answer("15");
                phone.Tap(phone.Find<Button>(b => b.Command == vm.CalibrateCommand));
                Inches(phone);
            });
            Phone.Run(root, phone =>
            {
                var vm = (MainViewModel)phone.Page.BindingContext;
                PhotoCanvasViewModel canvas = vm.PhotoCanvasViewModel;
                Assert.NotNull(canvas.Photo);
                // Scale 2 comes back with the photo, so the same presses below land on the same
                // photo points as before.
                Assert.Equal((UnitsOfMeasurement.INCHES, 2.0), (canvas.UOM, canvas.ImageScale));
                Place(phone, vm.SetPoint1, new Point(60, 100));
                Place(phone, vm.SetPoint2, new Point(120, 180));
                // These are the same two points as the calibrated pair, so the distance is 15 mm /
                // 25.4 = 0.590551… inches.
                Assert.EndsWith(": 0.59055 inches", canvas.DistanceText);
            });
        }

        /// <summary>
        /// Agrees to the terms, leaves the intro and the measurement help; returns the main page's
        /// view model.
        /// </summary>
        private static MainViewModel Start(Phone phone)
        {
            phone.Tap("Agree");
            phone.Tap("Don't show again");
            // Assert.IsType fails the test unless the main page is on top after the two taps.
            return (MainViewModel)Assert.IsType<MainPage>(phone.Page).BindingContext;
        }

        /// <summary>
        /// Started, a photo of half the canvas's size picked (scale 2), P1 at (105, 150) and P2 at
        /// (195, 270) in the photo.
        /// </summary>
        private static MainViewModel Ready(Phone phone)
        {
            MainViewModel vm = Start(phone);
            Pick(phone);
            Place(phone, vm.SetPoint1, new Point(60, 100));
            Place(phone, vm.SetPoint2, new Point(120, 180));
            return vm;
        }

        /// <summary>
        /// Picks a plain photo of this size in pixels (default: half the canvas); returns the
        /// canvas size.
        /// </summary>
        private static SKSize Pick(Phone phone, int width = 0, int height = 0)
        {
            SKSize size = phone.Find<SKCanvasView>().CanvasSize;
            // A zero width or height means half the canvas in that dimension, which is what gives
            // Ready its scale of 2.
            using var photo = new SKBitmap(width > 0 ? width : (int)size.Width / 2, height > 0 ? height : (int)size.Height / 2);
            photo.Erase(new SKColor(90, 120, 150));
            // The photo is saved as a PNG, and its path is queued as the answer the picker gets on
            // the Pick tap.
            string path = Path.Combine(Phone.NewRoot(), "sdcard", "DCIM", "photo.png");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, photo.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            phone.Answer(path);
            phone.Tap("Pick");
            return size;
        }

        /// <summary>
        /// The point's button, a finger down at <paramref name="at"/> (units) and a 30 unit drag
        /// to the right.
        /// </summary>
        private static void Place(Phone phone, Command button, Point at)
        {
            // The button arms that point. The press then sets it and the pan drags it.
            phone.Tap(phone.Find<Button>(b => b.Command == button));
            Gesture(phone, g => g.OnDown(new DownUpEventArgs(at)));
            Gesture(phone, g => g.OnPanning(new PanEventArgs(new Point(30, 0), at.Offset(30, 0))));
        }

        /// <summary>
        /// Settings, the inches item, back.
        /// </summary>
        private static void Inches(Phone phone)
        {
            phone.Tap("Settings");
            var settings = (SettingsViewModel)Assert.IsType<SettingsPage>(phone.Page).BindingContext;
            // The first SettingsItem of the first group is the inches item; its command runs on
            // the main thread, as a tap would run it.
            phone.OnMain(() => settings.SettingsItems[0].OfType<SettingsViewModel.SettingsItem>().First().ItemCommand.Execute(null));
            phone.OnMain(() => phone.Page.Navigation.PopAsync());
        }

        private static void Gesture(Phone phone, Action<ContentView> gesture) => phone.OnMain(() => gesture(phone.Find<ContentView>()));

        /// <summary>
        /// The snapshot is taken on the main thread and turned into a bitmap, so tests can read its
        /// pixels.
        /// </summary>
        private static SKBitmap Snapshot(Phone phone) => SKBitmap.FromImage(phone.OnMain(() => phone.Find<SKCanvasView>().Snapshot()));

        /// <summary>
        /// The photo's point under a finger at (x, y) units.
        /// </summary>
        private static Point ImagePoint(PhotoCanvasViewModel canvas, double x, double y) =>
            new Point((x * 3 - canvas.ImagePosition.X) / canvas.ImageScale, (y * 3 - canvas.ImagePosition.Y) / canvas.ImageScale);

        /// <summary>
        /// The app's private folder under the phone root; the pick test reads files/data/photo.png
        /// from it and the mail test expects the cache folder here.
        /// </summary>
        private static string Files() => Path.Combine(Phone.NewRoot(), "data", "data", "com.toolwear.droid");
    }
}
