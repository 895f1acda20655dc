using System.ComponentModel;
using System;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using SkiaSharp;
using ToolWear.ViewModels;
using Xamarin.Forms.Xaml;
using ToolWear.Models.Theming;
using ToolWear.Helpers;
using Xamarin.Essentials;

namespace ToolWear.Views.Controls
{
    public partial class PhotoCanvasView : ContentView
    {

        //Display Info object for access to screen density
        DisplayInfo Display;

        //Drawing color for drawings within the tool
        SKColor drawingColor = new SKColor(235, 13, 13);

        //set when a fit has to wait for the canvas size, which the next paint brings
        bool fitOnPaint;

        //the viewModel whose property changes this view follows
        PhotoCanvasViewModel followedViewModel;


        /// <summary>
        /// Create a new photo canvas view
        /// </summary>
        public PhotoCanvasView()
        {
            // Density is read once here, so every density-based size below uses the value from
            // construction time.
            InitializeComponent();
            Display = DeviceDisplay.MainDisplayInfo;
        }

        /// <summary>
        /// When the binding context changes, subscribe to the property changed event in the new viewModel
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            // The handler is moved from the earlier view model to the new one, so only the
            // current binding context triggers repaints.
            base.OnBindingContextChanged();

            //stop following the earlier viewModel
            if (followedViewModel != null) followedViewModel.PropertyChanged -= ViewModelPropertyChanged;
            followedViewModel = BindingContext as PhotoCanvasViewModel;

            //ensure we have a photoCanvasViewModel
            if (!(BindingContext is PhotoCanvasViewModel vm)) return;

            //when a property changed, open to the changed property
            vm.PropertyChanged += ViewModelPropertyChanged;

            //a photo set before this view existed, such as the restored one, is fitted at the first paint
            fitOnPaint = vm.MeasureMode && vm.Photo != null;
        }


        /// <summary>
        /// When properties are changed, check if the photo has changed, if so, fit image and invalidate the canvas.
        /// </summary>
        /// <param name="sender">Sent from</param>
        /// <param name="e">Event arguments</param>
        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the current binding context is followed, so this is the view model that sent
            // the event.
            PhotoCanvasViewModel vm = BindingContext as PhotoCanvasViewModel;

            //fit image when the photo is changed, but only in measure mode
            if (e.PropertyName.Equals("Photo") && vm != null && vm.MeasureMode) fitImage();

            //invalidate the canvas
            canvas.InvalidateSurface();
        }

        /// <summary>
        /// When a new image is opened either fit the image to the width or height of the photo canvas view.
        /// </summary>
        private void fitImage()
        {
            //ensure we have a viewModel and a photo
            if (!(BindingContext is PhotoCanvasViewModel vm) || vm.Photo == null) return;

            //initialize the required values for scaling calculations
            if (fitOnPaint = canvas.CanvasSize.IsEmpty) return;
            float horScale = canvas.CanvasSize.Width / vm.Photo.Width;
            // CanvasSize is in pixels and is empty before the first paint, so the fit waits for
            // that paint.
            float vertScale = canvas.CanvasSize.Height / vm.Photo.Height;

            //use whichever is greater, horizontal scaling or vertical scaling to calculate the image scale
            vm.ImageScale = Math.Max(horScale, vertScale);

        }


        /// <summary>
        /// Paint the canvas
        /// </summary>
        /// <param name="sender">Sent from</param>
        /// <param name="e">Event arguments</param>
        void OnCanvasPaint(object sender, SKPaintSurfaceEventArgs e)
        {
            //ensure we have a viewModel
            if (!(BindingContext is PhotoCanvasViewModel vm)) return;
            if (fitOnPaint) fitImage();

            //Clear the canvas if there is no photo
            if (vm.Photo == null)
            {
                //Clear the canvas
                e.Surface.Canvas.Clear();
                // Returning here skips the measure overlay and the save check, so a pending save
                // request waits until a photo is set.
                return;
            }

            // The transforms below are applied on top of the canvas matrix without Save and
            // Restore, so they assume a fresh identity matrix on each paint.
            e.Surface.Canvas.Clear();

            //translate and scale the canvas in order to draw the image
            e.Surface.Canvas.Translate(vm.ImagePosition.ToSKPoint());
            // After the translate and scale, every drawing call uses photo pixel coordinates, so
            // points and sizes must stay in image space.
            e.Surface.Canvas.Scale(Convert.ToSingle(vm.ImageScale));

            //draw the image on the canvas
            e.Surface.Canvas.DrawBitmap(vm.Photo, vm.Photo.Info.Rect);

            //draw measurement tools on surface
            if (vm.MeasureMode)
            {
                //ensure measurement point 1 is not out of bounds
                if (vm.Point1 != null)
                {
                    // Points on the edge count as out of bounds. Clearing the point here raises
                    // PropertyChanged, which queues another repaint.
                    if (vm.Point1.Value.X >= vm.Photo.Info.Rect.Right || vm.Point1.Value.X <= vm.Photo.Info.Rect.Left
                        || vm.Point1.Value.Y >= vm.Photo.Info.Rect.Bottom || vm.Point1.Value.Y <= vm.Photo.Info.Rect.Top)
                        vm.Point1 = null;
                    else drawMeasurePointWithText(e.Surface, vm.Point1.Value.ToSKPoint(), "P1");
                }

                //ensure measurement point 2 is not out of bounds
                if (vm.Point2 != null)
                {
                    // Uses the same strict bounds test as P1, so a point exactly on the photo
                    // border is discarded.
                    if (vm.Point2.Value.X >= vm.Photo.Info.Rect.Right || vm.Point2.Value.X <= vm.Photo.Info.Rect.Left
                        || vm.Point2.Value.Y >= vm.Photo.Info.Rect.Bottom || vm.Point2.Value.Y <= vm.Photo.Info.Rect.Top)
                        vm.Point2 = null;
                    else drawMeasurePointWithText(e.Surface, vm.Point2.Value.ToSKPoint(), "P2");
                }


                // The line and guides are drawn only when both points survived the bounds check in
                // this same paint.
                if (vm.Point1 != null && vm.Point2 != null) drawLineBetweenPoints(e.Surface, vm.Point1.Value.ToSKPoint(), vm.Point2.Value.ToSKPoint());

                // Drawn after the points and line so the info box stays on top of them.
                drawInfoText(e.Surface);

            }

            //decide if the image should be saved or not
            TestSaveCanvasSnapshot(e.Surface);


        }


        /// <summary>
        /// Draws a point and a label on the canvas in order to measure the distance along the photo
        /// </summary>
        /// <param name="surface">The surface to draw on</param>
        /// <param name="point">The point to draw at</param>
        /// <param name="text">The text to use for identification on the canvas</param>
        void drawMeasurePointWithText(SKSurface surface, SKPoint point, string text)
        {
            //get the scale as float value
            float scale = Convert.ToSingle((BindingContext as PhotoCanvasViewModel).ImageScale);

            //Initializes resources
            using (SKPaint paint = new SKPaint())
            {
                //set the color
                paint.Color = drawingColor;
                //set the stroke width, both according to display density and the image scaling
                paint.StrokeWidth = 1f * Convert.ToSingle(Display.Density) / scale;
                //set the text size, both according to display density and the image scaling
                paint.TextSize = 10f * Convert.ToSingle(Display.Density) / scale;
                //fill style
                paint.Style = SKPaintStyle.Fill;
                //center text
                paint.TextAlign = SKTextAlign.Center;

                //draw text label
                surface.Canvas.DrawText(text, point.X, point.Y - 15f * Convert.ToSingle(Display.Density) / scale, paint);

                //Stroke style
                paint.Style = SKPaintStyle.Stroke;

                //horizontal cross line
                surface.Canvas.DrawLine(point.X - 12f * Convert.ToSingle(Display.Density) / scale, point.Y,
                    point.X + 12f * Convert.ToSingle(Display.Density) / scale, point.Y, paint);

                //vertical cross line
                surface.Canvas.DrawLine(point.X, point.Y - 12f * Convert.ToSingle(Display.Density) / scale,
                    point.X, point.Y + 12f * Convert.ToSingle(Display.Density) / scale, paint);


                //outer circle
                surface.Canvas.DrawCircle(point.X, point.Y, 10f * Convert.ToSingle(Display.Density) / scale, paint);

            }
        }

        /// <summary>
        /// Draws a line and some helping lines between two points. Also predicts vertical placement of the points according to the line
        /// </summary>
        /// <param name="surface">The surface to draw on</param>
        /// <param name="point1">Point 1 to draw from</param>
        /// <param name="point2">Point 2 to draw to</param>
        void drawLineBetweenPoints(SKSurface surface, SKPoint point1, SKPoint point2)
        {
            // The guide lengths are based on Photo, which OnCanvasPaint has already checked for
            // null before calling this method.
            PhotoCanvasViewModel vm = BindingContext as PhotoCanvasViewModel;
            //get the scale as float value
            float scale = Convert.ToSingle(vm.ImageScale);

            // Sizes are divided by scale so they stay at a constant screen size. For example,
            // density 2 and scale 0.5 give a stroke of 4 image pixels, which is 2 screen pixels.
            using (SKPaint paint = new SKPaint())
            {
                //set the default line width with the current scale and display density in mind
                paint.StrokeWidth = 1 * Convert.ToSingle(Display.Density) / scale;

                //set the line color
                paint.Color = drawingColor;

                //draw the original line
                surface.Canvas.DrawLine(point1.X, point1.Y, point2.X, point2.Y, paint);

                //set a dash effect for the prediction lines
                paint.PathEffect = SKPathEffect.CreateDash(new float[] { 5f * Convert.ToSingle(Display.Density) / scale, 4 * Convert.ToSingle(Display.Density) / scale }, 0);
                //calculate the slope for the vertical prediction line
                float slope = -(point1.X - point2.X) / (point1.Y - point2.Y);
                //points that share a Y have vertical guides, which no slope gives, so they span the photo height instead
                float guideX = float.IsInfinity(slope) ? 0 : vm.Photo.Width;
                float guideY = float.IsInfinity(slope) ? vm.Photo.Height : vm.Photo.Width * slope;

                //draw the prediction lines, extended by the photo width to cover the whole image
                surface.Canvas.DrawLine(point1.X - guideX, point1.Y - guideY, point1.X + guideX, point1.Y + guideY, paint);
                // The guides are perpendicular to the measured line: the slope is -dx/dy, so P1
                // (0,0) and P2 (10,10) give -1.
                surface.Canvas.DrawLine(point2.X - guideX, point2.Y - guideY, point2.X + guideX, point2.Y + guideY, paint);
            }
        }

        /// <summary>
        /// Draw the calculated distance text in the corner of the image
        /// </summary>
        /// <param name="surface"></param>
        private void drawInfoText(SKSurface surface)
        {
            // The text is placed in image space, so the screen offset is undone by dividing
            // ImagePosition by the scale.
            PhotoCanvasViewModel vm = BindingContext as PhotoCanvasViewModel;
            using (SKPaint paint = new SKPaint())
            {
                //set the color
                paint.Color = Color.FromHex("2bfffb").ToSKColor();
                //fill style
                paint.Style = SKPaintStyle.Fill;
                //left align
                paint.TextAlign = SKTextAlign.Left;

                //the vm's scale
                float Scale = Convert.ToSingle(vm.ImageScale);
                //the image position to correct coordinates of canvas
                SKPoint ImagePos = vm.ImagePosition.ToSKPoint();

                //convert 16 dp to current device scale
                // At density 3 and scale 0.5 this gives 96 image pixels, which shows as 48 screen
                // pixels, or 16 dp.
                paint.TextSize = 16f * Convert.ToSingle(Display.Density) / Scale;

                //calculate the position of the text in the top left corner of the visible area
                SKPoint textPosition = new SKPoint(-ImagePos.X / Scale + 15f * Convert.ToSingle(Display.Density) / Scale, -ImagePos.Y / Scale + 15f * Convert.ToSingle(Display.Density) / Scale + paint.TextSize);

                //get the distance text
                string text = vm.DistanceText;

                //get text dimensions
                using SKPath textPath = paint.GetTextPath(text, textPosition.X, textPosition.Y);
                SKRect txtBounds = textPath.Bounds;
                // The path bounds are tight around the glyphs, so the box is grown by 10 dp on
                // each side as padding.
                txtBounds.Inflate(new SKSize(10f * Convert.ToSingle(Display.Density) / Scale, 10f * Convert.ToSingle(Display.Density) / Scale));

                //Draw rectangle around info text
                paint.Color = ThemeManager.Instance().CurrentTheme.LightTintColor().MultiplyAlpha(0.7).ToSKColor();
                // The box is drawn before the text so the text paints over it.
                surface.Canvas.DrawRect(txtBounds, paint);

                //draw the text
                paint.Color = ThemeManager.Instance().CurrentTheme.DarkTintColor().ToSKColor();
                // This reuses the same paint, so the text size and position match the measured
                // bounds.
                surface.Canvas.DrawText(text, textPosition.X, textPosition.Y, paint);

            }
        }

        /// <summary>
        /// Add watermark in the bottom of image
        /// </summary>
        /// <param name="surface"></param>
        private void AddWaterMark(SKSurface surface)
        {
            // Text is placed relative to the clip bounds. Those are already in the translated and
            // scaled space, so dividing ImagePosition by the scale places the text on screen
            // rather than on the photo.
            PhotoCanvasViewModel vm = BindingContext as PhotoCanvasViewModel;
            using (SKPaint paint = new SKPaint())
            {
                //set the color
                paint.Color = Color.FromHex("ffffff").MultiplyAlpha(0.7).ToSKColor();
                //fill style
                paint.Style = SKPaintStyle.Fill;
                //center align
                paint.TextAlign = SKTextAlign.Center;

                //the scale of the image
                float Scale = Convert.ToSingle(vm.ImageScale);
                //the position of the image
                SKPoint ImagePos = vm.ImagePosition.ToSKPoint();

                //convert 12 dp to current device scale
                // The divide by scale keeps the watermark at 12 dp on screen whatever the zoom.
                paint.TextSize = 12f * Convert.ToSingle(Display.Density) / Scale;

                //canvas local clip bounds
                SKRect clipBounds = surface.Canvas.LocalClipBounds;

                //calculate the position of the text, based on both local clip bounds and the image position and scale to get the text position to bottom
                //of the screen, but still aligned with the picture
                SKPoint textPosition = new SKPoint(-ImagePos.X / Scale + clipBounds.Size.Width * 0.5f - paint.TextSize,
                    -ImagePos.Y / Scale + clipBounds.Size.Height - paint.TextSize * 2);

                //text value, easier to remember here than get from text file
                string text = "Contoso Tool Wear Analyzer";
                //draw the text
                surface.Canvas.DrawText(text, textPosition.X, textPosition.Y, paint);

                //add outline by changing color to black
                paint.Color = Color.FromHex("000000").ToSKColor();
                //add an outer blur effect
                paint.MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Outer, 5.25f);
                //draw the text a pixel farther, creating an outline effect
                surface.Canvas.DrawText(text, textPosition.X + 1, textPosition.Y + 1, paint);


            }
        }



        /// <summary>
        /// If user has decided to save the current canvas, store to photo library and show appropriate message. Either success or failure
        /// </summary>
        /// <param name="surface"></param>
        private async void TestSaveCanvasSnapshot(SKSurface surface)
        {
            // This method is async void and started from the paint handler, so any exception here
            // is not observed by the caller, and the rest runs after paint has returned.
            PhotoCanvasViewModel vm = BindingContext as PhotoCanvasViewModel;
            // The watermark is drawn only when a save is requested, so it appears in the snapshot
            // and in that one displayed frame.
            if (vm.SaveImage)
            {

                //Add watermark
                AddWaterMark(surface);

                //reset save image status, before the save is awaited, so a repaint in the meantime saves nothing
                vm.SaveImage = false;
                //save the image to the library
                bool storeSuccess = await PhotoHelper.SavePhotoToLibrary(surface.Snapshot());

                //was the image stored successfully? Show Toast message accordingly
                if (storeSuccess)
                {
                    // SaveImage was reset before the save, so no repaint has saved a second time.
                    Acr.UserDialogs.UserDialogs.Instance.Toast(Text.Text.ImageSaved, TimeSpan.FromSeconds(1));
                }
                else
                {
                    // A failed save is reported but not retried, and the flag stays cleared.
                    Acr.UserDialogs.UserDialogs.Instance.Toast(Text.Text.ImageSaveFailed, TimeSpan.FromSeconds(1));
                }
            }
        }


        

    }
}
