/*
 * Holds the photo being measured, the pan and zoom transform, and two points the user places, and
 * turns the pixel distance between the points into a length. Touch positions are first scaled by
 * display density, then mapped through ImagePosition and ImageScale into image coordinates.
 * Calibration derives a mm-per-pixel factor from a known distance the user enters. Any change to a
 * point or to that factor recomputes the distance, which Distance and DistanceText report in the
 * selected unit. The photo, unit, factor and OriginalImageScale are written to local storage, and
 * they can be reloaded when the object is built.
 */
using MR.Gestures;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Linq;
using System.Threading.Tasks;
using ToolWear.Helpers;
using ToolWear.Models.Entities;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;


namespace ToolWear.ViewModels
{
    public class PhotoCanvasViewModel : ViewModelBase
    {
        bool _saveImage = false;
        public PhotoCanvasViewModel(bool loadPreviousSettings = false) : base()
        {
            PinchCommand = new Command((e) =>
            {
                var arg = e as PinchEventArgs;
                // DeltaScale multiplies the current scale about the pinch centre, so 1.1 enlarges
                // by 10%.
                this.ZoomAtPoint(this.ScaledToRealCoordinates(arg.Center), arg.DeltaScale);
            });

            PanCommand = new Command((e) =>
            {
                var arg = e as PanEventArgs;

                // no mueve si hay más de dos dedos
                if (arg.NumberOfTouches > 2)
                {
                    return;
                }

                // Converted to physical pixels like every touch input, so the delta shares units
                // with ImagePosition.
                var delta = this.ScaledToRealCoordinates(arg.DeltaDistance);

                if (arg.NumberOfTouches == 2) // hay mover si hay exactamente dos
                {
                    this.ImagePosition = ImagePosition.Offset(delta.X, delta.Y);
                    return;
                }

                if (arg.NumberOfTouches == 1 && !this.MeasureMode) // si estamos en modo medición, mover con un solo dedo no tiene efecto
                {
                    this.ImagePosition = ImagePosition.Offset(delta.X, delta.Y);
                    return;
                }

                // Only one-finger moves in measure mode get here. They nudge the active point at a
                // third of the finger's speed, divided by ImageScale to give image pixels: at
                // scale 2, a 30 px drag moves the point 5 image px. In any other state nothing
                // moves.
                delta = new Point(delta.X / 3, delta.Y / 3); // slowdown

                if (this.State == CanvasState.MovePoint1 && this.Point1.HasValue)
                {
                    this.Point1 = this.Point1.Value.Offset(delta.X / this.ImageScale, delta.Y / this.ImageScale);
                }
                else if (this.State == CanvasState.MovePoint2 && this.Point2.HasValue)
                {
                    this.Point2 = this.Point2.Value.Offset(delta.X / this.ImageScale, delta.Y / this.ImageScale);
                }

            });

            FingerDownCommand = new Command((e) =>
            {
                var arg = e as DownUpEventArgs;

                // In these states the touch is marked unhandled and passed on.
                if (this.State == CanvasState.None || this.State == CanvasState.MovePoint1 || this.State == CanvasState.MovePoint2)
                {
                    arg.Handled = false;
                    return;
                }

                if (this.State == CanvasState.PlacePoint1)
                {
                    this.Point1 = this.ViewToCanvasCoordinates(this.ScaledToRealCoordinates(arg.Touches[0]), this.ImageScale);
                    // Switching to the matching move state means one tap places a point, and later
                    // one-finger pans fine-tune it.
                    this.State = CanvasState.MovePoint1;
                } else if (this.State == CanvasState.PlacePoint2)
                {
                    this.Point2 = this.ViewToCanvasCoordinates(this.ScaledToRealCoordinates(arg.Touches[0]), this.ImageScale);

                    this.State = CanvasState.MovePoint2;
                }
            });

            CalibrationCommand = new Command((mm) =>
            {
                // The argument must be a boxed double; any other type makes the unboxing cast
                // throw.
                this.Calibrate((double)mm);
            });

            if (loadPreviousSettings)
            {
                // Loading runs off the UI thread, and the results are applied on the main thread
                // only if no photo was set meanwhile. MmPerPixel is multiplied by
                // OriginalImageScale, which is still 1 at this point. SetPhoto with its default
                // zoom factor writes 1 again, and the stored scale is restored last. Each of these
                // setters also writes its value back to storage.
                Task.Run(async () =>
                {

                    var photo = await LocalStorage.LoadImageFromLocalStorage(LocalStorage.PhotoFile);
                    var uom = await LocalStorage.LoadObjectFromLocalStorage<UnitsOfMeasurement>(LocalStorage.UOMFile);
                    var mmPerPixel = await LocalStorage.LoadObjectFromLocalStorage<double?>(LocalStorage.CalibrationFile);
                    var originalScale = await LocalStorage.LoadObjectFromLocalStorage<double>(LocalStorage.PhotoZoomFile);

                    Device.BeginInvokeOnMainThread(() =>
                   {
                       if (this._photo == null)
                       {
                           this.MmPerPixel = mmPerPixel;
                           this.UOM = uom;

                           this.SetPhoto(photo);

                           this.OriginalImageScale = originalScale;
                       }
                   });
                });
            }

            SaveImageCommand = new Command(() =>
            {
                this.SaveImage = true;
            });

            DoubleTappedCommand = new Command((e) =>
            {
                var arg = e as TapEventArgs;
                this.ZoomAtPoint(this.ScaledToRealCoordinates(arg.Touches[0]), 2);
            });
        }

        /// <summary>
        /// Resetting OriginalImageScale to 1 also persists it, so distances computed afterwards,
        /// also after the next start, divide by 1.
        /// </summary>
        public void ClearImage()
        {
            this.Photo = null;
            this.OriginalImageScale = 1;
            // ResetView clears both points, which sets DistanceMm to null; MmPerPixel is kept.
            this.ResetView();
        }

        /// <summary>
        /// Keeps the image point under point fixed on screen, where screen = image × scale +
        /// position. center is that point under the old scale, and shifting by −center × scaleDelta
        /// keeps the sum constant. Example: scale 1→2 at position (0,0) with point (100,50) moves
        /// the position to (−100,−50), and (100,50)×2 + (−100,−50) is still (100,50).
        /// </summary>
        public void ZoomAtPoint(Point point, double deltaScale)
        {
            var currentScale = this.ImageScale;

            this.ImageScale = this.ImageScale * deltaScale;

            var scaleDelta = this.ImageScale - currentScale;
            var center = this.ViewToCanvasCoordinates(point, currentScale);

            var xDelta = -(center.X * scaleDelta);
            var yDelta = -(center.Y * scaleDelta);

            this.ImagePosition = new Point(this.ImagePosition.X + xDelta, this.ImagePosition.Y + yDelta);
        }

        /// <summary>
        /// This class only ever sets the flag to true.
        /// </summary>
        public bool SaveImage
        {
            get => this._saveImage;
            set => this.SetProperty(ref _saveImage, value);
        }

        public Command CalibrationCommand { get; private set; }
        Command _pinchCommand;
        public Command PinchCommand { get => this._pinchCommand; private set => this.SetProperty(ref _pinchCommand, value); }

        Command _panCommand;
        public Command PanCommand { get => this._panCommand; private set => this.SetProperty(ref _panCommand, value); }

        Command _fingerDownCommand;
        public Command FingerDownCommand { get => this._fingerDownCommand; private set => this.SetProperty(ref _fingerDownCommand, value); }

        public Command DoubleTappedCommand { get; private set; }

        CanvasState _state;
        public CanvasState State { get => this._state; set => this.SetProperty(ref _state, value); }

        /// <summary>
        /// MmPerPixel is stored multiplied by this value, and DistanceMm is divided by it. For a
        /// distance measured at the same value as the calibration, the two cancel.
        /// </summary>
        double _originalImageScale = 1;
        /// <summary>
        /// Every assignment is also written to storage, unawaited, in the order of the assignments.
        /// </summary>
        private double OriginalImageScale { get => _originalImageScale; set { this.SetProperty(ref _originalImageScale, value); _ = LocalStorage.SaveObjectToLocalStorage(value, LocalStorage.PhotoZoomFile); } }

        double _imageScale = 1;
        public double ImageScale { get => _imageScale; set => SetProperty(ref _imageScale, value); }

        /// <summary>
        /// Both points are required. The factor is the entered distance over the pixel distance, so
        /// points 200 px apart calibrated as 10 mm give 0.05. Coincident points make the divisor 0,
        /// giving an infinite or NaN factor. A UOM other than MM or INCHES sets nothing.
        /// </summary>
        public void Calibrate(double distance)
        {
            if (!this.Point1.HasValue || !this.Point2.HasValue)
            {
                return;
            }

            var distanceInPixels = this.Point1.Value.Distance(this.Point2.Value);

            if (this.UOM == Models.Entities.UnitsOfMeasurement.INCHES)
            {
                // Converting inches-per-pixel with InchesToMm yields mm-per-pixel.
                this.MmPerPixel = UnitsHelper.InchesToMm(distance / distanceInPixels);
            }
            else if (this.UOM == Models.Entities.UnitsOfMeasurement.MM)
            {
                this.MmPerPixel = distance / distanceInPixels;
            }
        }

        public bool CalibrationDone => this.MmPerPixel.HasValue;

        double? _mmPerPixel;
        public double? MmPerPixel
        {
            get => _mmPerPixel;
            private set
            {
                // The value is stored scaled by OriginalImageScale and persisted in the
                // background, then the distance is recomputed; null clears the calibration.
                double? convertedValue = null;
                if (value.HasValue)
                {
                    convertedValue = value * this.OriginalImageScale;
                }

                this.SetProperty(ref _mmPerPixel, convertedValue);
                Task.Run(() => { return LocalStorage.SaveObjectToLocalStorage(convertedValue, LocalStorage.CalibrationFile); });

                this.CalcDistance();
            }
        }

        private double? _distanceMm;

        /// <summary>
        /// A missing point or factor gives a null distance.
        /// </summary>
        void CalcDistance()
        {
            if (!this.Point1.HasValue || !this.Point2.HasValue || !this.MmPerPixel.HasValue)
            {
                this.DistanceMm = null;
                return;
            }

            var distanceInPixels = this.Point1.Value.Distance(this.Point2.Value);
            this.DistanceMm = distanceInPixels * this.MmPerPixel.Value;
        }

        double? DistanceMm
        {
            get => _distanceMm;
            set
            {
                double? convertedValue = null;
                if (value.HasValue)
                {
                    // Dividing by OriginalImageScale undoes the factor applied in MmPerPixel;
                    // Distance is re-raised because it reads this value.
                    convertedValue = value / this.OriginalImageScale;
                }

                this.SetProperty(ref _distanceMm, convertedValue);
                this.RaisePropertyChanged(nameof(this.Distance));
            }
        }

        double? DistanceInches
        {
            get
            {
                if (this.DistanceMm.HasValue)
                {
                    return UnitsHelper.MmToInches(this.DistanceMm.Value);
                }

                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    // The inches setter stores through DistanceMm, so the scale division applies
                    // to it as well.
                    this.DistanceMm = UnitsHelper.InchesToMm(value.Value);
                }
                else
                {
                    this.DistanceMm = null;
                }
            }
        }

        UnitsOfMeasurement _uOM;
        /// <summary>
        /// Persisted without awaiting; the stored value is reloaded at construction when
        /// loadPreviousSettings is true.
        /// </summary>
        public UnitsOfMeasurement UOM { get => this._uOM; set { this.SetProperty(ref _uOM, value); _ = LocalStorage.SaveObjectToLocalStorage(value, LocalStorage.UOMFile); } }

        public Measure Distance
        {
            get
            {
                double? distance = 0;
                // A UOM other than MM or INCHES reports a distance of 0.
                switch (this.UOM)
                {
                    case Models.Entities.UnitsOfMeasurement.MM:
                        distance = this.DistanceMm;
                        break;
                    case Models.Entities.UnitsOfMeasurement.INCHES:
                        distance = this.DistanceInches;
                        break;
                    default:
                        break;
                }

                return new Measure() { Distance = distance, UOM = this.UOM };
            }
        }

        public string DistanceText
        {
            get
            {
                // Only CalibrationDone chooses the text; the points are not checked.
                if (this.CalibrationDone)
                {
                    return Text.Text.DistanceLabel + ": " + this.Distance?.ToString();
                }

                return Text.Text.CalibrationNeeded;
            }
        }

        SKBitmap _photo;

        /// <summary>
        /// True by default, so one-finger pans move the active point rather than the image.
        /// </summary>
        bool _measureMode = true;
        public bool MeasureMode { get => _measureMode; set => this.SetProperty(ref _measureMode, value); }

        Point _imagePosition = new Point(0, 0);
        public Point ImagePosition { get => this._imagePosition; set => this.SetProperty(ref _imagePosition, value); }

        public void SetPhoto(SKBitmap photo, float zoomFactor = 1)
        {
            if (photo != null)
            {
                // A null photo is ignored. ResetView clears the position and points but leaves
                // ImageScale, so the zoom level carries over to the new photo.
                this.OriginalImageScale = zoomFactor;
                this.Photo = photo;
                this.ResetView();

                Task.Run(async () =>
                {
                    // Reads the field when the task runs, so if the photo is replaced in between,
                    // the newer one is saved.
                    using var image = SKImage.FromBitmap(_photo);
                    await LocalStorage.SaveImageToLocalStorage(image, LocalStorage.PhotoFile);
                });
            }
        }

        public SKBitmap Photo
        {
            get => _photo;
            set => SetProperty(ref _photo, value);
        }

        Point? _point1;
        public Point? Point1
        {
            get => this._point1;

            set
            {
                // Each set recomputes the distance, so DistanceMm follows every point move.
                this.SetProperty(ref _point1, value);
                this.CalcDistance();
            }
        }

        Point? _point2;
        public Point? Point2
        {
            get => this._point2;
            set
            {
                SetProperty(ref _point2, value);
                this.CalcDistance();
            }
        }

        public SKImage CroppedImage
        {
            get
            {
                if (this.Photo == null)
                {
                    return null;
                }

                // With no points, the whole photo is returned uncropped.
                var image = SKImage.FromBitmap(this.Photo);

                if (!this.Point1.HasValue || !this.Point2.HasValue)
                {
                    return image;
                }

                var c0 = this.Point1.Value.ToSKPoint();
                var c1 = this.Point2.Value.ToSKPoint();

                // Each point gets a 100×100 px box. The union of the two boxes covers both points,
                // cut to the image, as Subset takes no box that runs outside it.
                var crop0 = SKRectI.Create((int)c0.X - 50, (int)c0.Y - 50, 100, 100);
                var crop1 = SKRectI.Create((int)c1.X - 50, (int)c1.Y - 50, 100, 100);

                // Points (100,100) and (300,120) give boxes (50,50)-(150,150) and
                // (250,70)-(350,170), whose union is (50,50)-(350,170).
                return image.Subset(SKRectI.Intersect(SKRectI.Union(crop0, crop1), image.Info.Rect));
            }
        }

        private void ResetView()
        {
            this.ImagePosition = new Point(0, 0);
            this.Point1 = null;
            this.Point2 = null;
        }

        private Point ViewToCanvasCoordinates(Point touchPoint, double scale)
        {
            // The inverse of screen = image × scale + position, with scale passed in so
            // ZoomAtPoint can use the scale from before the zoom.
            return new Point((touchPoint.X - this.ImagePosition.X) / scale, (touchPoint.Y - this.ImagePosition.Y) / scale);
        }

        private Point ScaledToRealCoordinates(Point p)
        {
            var di = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
            // Scales device-independent units by the display density: at density 3, (10,20)
            // becomes (30,60).
            return new Point(p.X * di.Density, p.Y * di.Density);
        }

        public Command SaveImageCommand { get; private set; }
    }
}
