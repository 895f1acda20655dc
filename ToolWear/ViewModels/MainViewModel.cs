/*
 * Runs the main screen by passing most work to one PhotoCanvasViewModel resolved from the Ioc
 * container. Commands get a photo from the camera or the picker, or on iOS push a camera page.
 * Other commands put the canvas into point-placing states, ask for a calibration distance, open
 * the settings and comparison pages, flag a save, or email the photo. Every PropertyChanged from
 * the canvas leads back here, where the title is recomputed, derived flags such as ShowLogo are
 * re-raised and each command's CanExecute is refreshed. Navigation resolves an INavigation from
 * the container at each call.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CommunityToolkit.Mvvm.DependencyInjection;
using Plugin.Media;
using SkiaSharp;
using ToolWear.Helpers;
using ToolWear.Models.Entities;
using ToolWear.Models.Operations;
using ToolWear.Views.Pages;
using Xamarin.Forms;

namespace ToolWear.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Resolved once when this object is built; every command and derived property below reads
        /// this one instance.
        /// </summary>
        public PhotoCanvasViewModel PhotoCanvasViewModel { get; } = Ioc.Default.GetService<PhotoCanvasViewModel>();

        public MainViewModel() : base()
        {
            // The capture path depends on the platform. iOS pushes CameraPage after authorization
            // and alerts when refused. Android takes a photo only when authorized and shows no
            // alert on refusal. Other platforms take a photo without asking. The title refresh at
            // the end is skipped only by the early returns.
            this.CapturePhotoCommand = new Command(async () =>
            {
                if (!CrossMedia.Current.IsCameraAvailable)
                {
                    _ = UserDialogs.Instance.Alert(Text.Text.CameraNotAvailable);
                    return;
                }

                if (Device.RuntimePlatform == Device.iOS)
                {
                    if (await Helpers.PhotoHelper.AutorizePhotoUsage())
                    {
                        // On iOS no photo is set here, and the title update below runs once the
                        // page has been pushed.
                        await Ioc.Default.GetService<INavigation>().PushAsync(new CameraPage());
                    }
                    else
                    {
                        _ = UserDialogs.Instance.Alert(Text.Text.CameraDenied);
                        return;
                    }
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    if (await Helpers.PhotoHelper.AutorizePhotoUsage())
                    {
                        var photo = await Helpers.PhotoHelper.TakePhotoAsync();
                        // A null result leaves the canvas's current photo in place.
                        if (photo != null)
                        {
                            this.PhotoCanvasViewModel.SetPhoto(photo);
                        }
                    }
                }
                else
                {
                    var photo = await Helpers.PhotoHelper.TakePhotoAsync();
                    if (photo != null)
                    {
                        this.PhotoCanvasViewModel.SetPhoto(photo);
                    }
                }

                this._setTitle();
            });
            this.PickPhotoCommand = new Command(async () =>
            {
                var photo = await Helpers.PhotoHelper.PickPhotoAsync();

                // _setTitle runs before SetPhoto, so it sees the photo held before this pick; the
                // Photo change then re-raises ShowLogo and ShowCalibrationInstructions through the
                // handler below.
                this._setTitle();

                if (photo != null)
                {
                    this.PhotoCanvasViewModel.SetPhoto(photo);
                }
            });
            this.CompareCommand = new Command((obj) =>
            {
                var image = this.PhotoCanvasViewModel.CroppedImage;

                if (image != null)
                {
                    // FromStream takes a factory, so Encode runs only when something opens the
                    // stream.
                    var bufferedImage = ImageSource.FromStream(() =>
                    {
                        var stream = image.Encode();
                        return stream.AsStream();
                    });
                }

                // PushAsync is not awaited, so the command returns before navigation finishes.
                Ioc.Default.GetService<INavigation>().PushAsync(new WearComparisonPage(new WearTypesViewModel()));
            });

            // The predicate disables this command while the canvas is already in PlacePoint1, and
            // the EvaluateCanExecute call refreshes it and its siblings after the state change.
            this.SetPoint1 = new Command((obj) =>
            {
                this.PhotoCanvasViewModel.State = CanvasState.PlacePoint1;
                this.EvaluateCanExecute();
            }, (arg) => !(this.PhotoCanvasViewModel.State == CanvasState.PlacePoint1));

            this.SetPoint2 = new Command((obj) =>
            {
                this.PhotoCanvasViewModel.State = CanvasState.PlacePoint2;
                this.EvaluateCanExecute();
            }, (arg) => !(this.PhotoCanvasViewModel.State == CanvasState.PlacePoint2));

            // The property names are compared as strings and must match the canvas's property
            // names. Whatever property changed, the handler ends with a CanExecute refresh.
            this.PhotoCanvasViewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName.Equals("State"))
                {
                    this._setTitle();
                }
                else if (e.PropertyName.Equals("Photo"))
                {
                    // force refresh
                    this.RaisePropertyChanged(nameof(this.ShowCalibrationInstructions));
                    this.RaisePropertyChanged(nameof(this.ShowLogo));
                }
                else if (e.PropertyName.Equals("CalibrationDone"))
                {
                    this.RaisePropertyChanged(nameof(this.ShowCalibrationInstructions));
                }

                this.EvaluateCanExecute();
            };

            // The unit label from UOM is appended to the prompt text. Parsing uses the current
            // culture with NumberStyles.Any, so in a comma-decimal culture "2,5" gives 2.5. A
            // cancelled prompt or unparsable text leaves calibration unchanged.
            this.CalibrateCommand = new Command(async (obj) =>
            {
                var result = await UserDialogs.Instance.PromptAsync(Text.Text.EnterDistance + $" {this.UOM}.", Text.Text.CalibrationDialogTitle, Text.Text.DialogConfirmation, inputType: InputType.DecimalNumber);
                if (result.Ok)
                {
                    if (double.TryParse(result.Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out var number))
                    {
                        this.PhotoCanvasViewModel.Calibrate(number);
                    }
                }

                this.EvaluateCanExecute();
            }, (arg) =>
            {
                // Enabled only once both points exist; the canvas handler above re-queries this
                // after each canvas property change.
                return this.PhotoCanvasViewModel.Point1.HasValue && this.PhotoCanvasViewModel.Point2.HasValue;
            });

            // With no photo loaded yet this sets TakePhotoTitle.
            this._setTitle();

            this.SettingsCommand = new Command(() =>
            {
                _ = Ioc.Default.GetService<INavigation>().PushAsync(new SettingsPage());
            });

            this.SaveImageCommand = new Command(() =>
            {
                // Only sets the canvas's SaveImage flag; the saving itself is left to whatever
                // observes that property.
                this.PhotoCanvasViewModel.SaveImage = true;
            });

            this.SendEmailCommand = new Command(() =>
            {
                // Sends the full uncropped photo, JPEG-encoded at quality 100. ToArray copies the
                // bytes before the using declarations dispose the image and data. The file name is
                // built from the local time in yyyyMMdd_HHmmss form.
                if (this.PhotoCanvasViewModel.Photo != null)
                {
                    using var image = SKImage.FromBitmap(this.PhotoCanvasViewModel.Photo);
                    using var photo = image.Encode(SKEncodedImageFormat.Jpeg, 100);

                    if (photo != null)
                    {
                        var attachement = photo.ToArray();

                        DependencyService.Get<ISendEmail>().ShowEmailComposer(null, null, null, new MailAttachment()
                        {
                            data = attachement,
                            fileName = $"toolwear-{DateTime.Now.ToString("yyyyMMdd_HHmmss")}.jpg",
                            mimeType = "image/jpg"
                        });
                    }
                }
            });
            this.ClearImageCommand = new Command(() =>
            {
                this.PhotoCanvasViewModel.ClearImage();
            });

            this.PhotoCanvasViewModel.PropertyChanged += this.PhotoCanvasViewModelChanged;
        }

        /// <summary>
        /// Asks for consent first and returns null when it is declined or the photo is null.
        /// Otherwise SetPhoto resets the points and position, the loading state is shown, and a
        /// quality-75 JPEG is posted to PostPrediction. The first prediction in the response is
        /// returned.
        /// </summary>
        private async Task<Prediction> CheckAndSendPrediction(SKBitmap photo)
        {
            var shouldDoIt = await UserDialogs.Instance.ConfirmAsync("Do you want us to try to predict the wear type?", "Automatic wear type detection", "Yes, please!");

            if (shouldDoIt && photo != null)
            {
                PhotoCanvasViewModel.SetPhoto(photo);

                this.LoadingMessage = "Sending image for analysis...";
                this.IsLoading = true;

                var op = new PostPrediction();
                OperationResponse<PredictionWrapper> result = await op.Predict(SKImage.FromBitmap(photo).Encode(SKEncodedImageFormat.Jpeg, 75).ToArray());
                this.IsLoading = false;
                return result.ResponseObject.Predictions[0];
            }

            return null;
        }

        /// <summary>
        /// Command does not observe canvas state, so its predicates must be re-queried by hand
        /// whenever State or the points change.
        /// </summary>
        private void EvaluateCanExecute()
        {
            this.SetPoint1.ChangeCanExecute();
            this.SetPoint2.ChangeCanExecute();
            this.CalibrateCommand.ChangeCanExecute();
            this.CompareCommand.ChangeCanExecute();
        }

        public Command CalibrateCommand { get; private set; }
        public Command SetPoint1 { get; private set; }
        public Command SetPoint2 { get; private set; }
        public Command SettingsCommand { get; private set; }
        public Command SaveImageCommand { get; private set; }
        public Command ClearImageCommand { get; private set; }
        public Command SendEmailCommand { get; private set; }

        /// <summary>
        /// A second subscriber to the same event, added last in the constructor; on a State change
        /// it repeats the title and CanExecute refresh.
        /// </summary>
        private void PhotoCanvasViewModelChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(this.PhotoCanvasViewModel.State))
            {
                this.EvaluateCanExecute();
                this._setTitle();
            }
        }

        private string _title = "";
        /// <summary>
        /// With no photo the title is always TakePhotoTitle; with a photo, State None leaves the
        /// previous title in place.
        /// </summary>
        private void _setTitle()
        {
            if (this.PhotoCanvasViewModel.Photo == null)
            {
                this.Title = Text.Text.TakePhotoTitle;
                return;
            }

            switch (this.PhotoCanvasViewModel.State)
            {
                case CanvasState.None:
                    break;
                case CanvasState.PlacePoint1:
                    this.Title = Text.Text.PlacePoint1;
                    break;
                case CanvasState.PlacePoint2:
                    this.Title = Text.Text.PlacePoint2;
                    break;
                case CanvasState.MovePoint1:
                    this.Title = Text.Text.MovePoint1;
                    break;
                case CanvasState.MovePoint2:
                    this.Title = Text.Text.MovePoint2;
                    break;
                default:
                    break;
            }
        }

        public string Title
        {
            get => this._title;
            // The setter is private, so the title changes only through _setTitle.
            private set => this.SetProperty(ref _title, value);
        }

        bool _isLoading;
        public bool IsLoading
        {
            get => this._isLoading;
            set => this.SetProperty(ref _isLoading, value);
        }

        string _loadingMessage = "";
        public string LoadingMessage
        {
            get => this._loadingMessage;
            set => this.SetProperty(ref _loadingMessage, value);
        }

        /// <summary>
        /// True only while there is neither a photo nor a calibration; loading a photo hides it
        /// even when uncalibrated.
        /// </summary>
        public bool ShowCalibrationInstructions => !this.PhotoCanvasViewModel.CalibrationDone && this.PhotoCanvasViewModel.Photo == null;
        public string CalibrationInstruction => Text.Text.CalibrationHelp;

        public bool ShowLogo => this.PhotoCanvasViewModel.Photo == null;


        /// <summary>
        /// Any unit other than INCHES gets the millimetre label.
        /// </summary>
        public string UOM
        {
            get
            {
                if (this.PhotoCanvasViewModel.UOM == Models.Entities.UnitsOfMeasurement.INCHES)
                {
                    return Text.Text.Inches;
                }
                else
                {
                    return Text.Text.MilliMeters;
                }
            }
        }
        /// <summary>
        /// A pass-through to the canvas; this class raises no change notification under this name.
        /// </summary>
        public bool CalibrationDone => this.PhotoCanvasViewModel.CalibrationDone;

        public Command CompareCommand { get; private set; }
        public Command CapturePhotoCommand { get; private set; }
        public Command PickPhotoCommand { get; private set; }
        public Command NextCommand { get; private set; }

        private async Task Validate()
        {
            Prediction m = await this.CheckAndSendPrediction(this.PhotoCanvasViewModel.Photo);

            if (m != null)
            {
                // The probability is shown as a whole percentage: 0.874 becomes 87.4, which the
                // "0" format rounds to "87".
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync($"We think (with {(m.Probability * 100).ToString("0")}% probability) that the insert has suffered {m.Tag} wear.");
            }
        }
    }
}
