/*
 * Builds a new canvas with measure mode off from the shared canvas's scale, position and photo,
 * wraps each cached wear-type description in a WearTypeViewModel, and exposes a command that
 * switches every item's sketch display together.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.DependencyInjection;
using ToolWear.ViewModels;
using Xamarin.Forms;

namespace ToolWear
{
    public class WearTypesViewModel : ViewModelBase
    {
        public WearTypesViewModel()
        {
            // Values are read once here, so later reassignments on the shared canvas do not reach
            // this copy.
            var photoCanvasViewModel = Ioc.Default.GetService<PhotoCanvasViewModel>();
            PhotoCanvasViewModel = new PhotoCanvasViewModel(false)
            {
                ImageScale = photoCanvasViewModel.ImageScale,
                MeasureMode = false,
                ImagePosition = photoCanvasViewModel.ImagePosition,
                Photo = photoCanvasViewModel.Photo
            };
            var wearTypes = new List<WearTypeViewModel>();
            foreach (var wearType in Constants.WearTypeDescriptions.Value)
            {
                wearTypes.Add(new WearTypeViewModel(wearType));
            }

            WearTypes = wearTypes;

        }

        public Command ImageToggledCommand
        {
            get
            {
                // A new Command is made on each get, but all of them toggle the one showSketch
                // field.
                return new Command(() =>
                {
                    // The flipped field value is written to every item, overriding any item's own
                    // setting.
                    showSketch = !showSketch;
                    foreach (var wearType in WearTypes)
                    {
                        wearType.ShowSketch = showSketch;
                    }
                });
            }
        }

        public PhotoCanvasViewModel PhotoCanvasViewModel { get; }
        public List<WearTypeViewModel> WearTypes { get;  }
        private bool showSketch = false;
    }
}
