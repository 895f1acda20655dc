/*
 * Presents one WearType with its title, its description sections and an image that toggles between
 * its first and second image. The ShowSketch setter picks both the image and the toggle button's
 * icon, and the toggle command only flips ShowSketch.
 */
using System.Collections.Generic;
using ToolWear.Models.Entities;
using Xamarin.Forms;

namespace ToolWear.ViewModels
{
    public class WearTypeViewModel : ViewModelBase
    {
        public WearType WearType { get; }
        public string Title { get => WearType.Title; }
        public List<Section> Description { get => WearType.Description; }

        private bool showSketch;

        private ImageSource imageToggleSource;
        private ImageSource sketchIcon = ImageSource.FromFile("edit_icon");
        private ImageSource photoIcon = ImageSource.FromFile("image_icon");

        public WearTypeViewModel(WearType wearType)
        {
            WearType = wearType;
            // Images must hold at least one entry, or indexing throws.
            Image = WearType.Images[0];
            // Running the ShowSketch setter also sets ImageToggleSource, which would otherwise
            // stay null.
            ShowSketch = false;
        }

        private ImageSource image;

        public Command ImageToggledCommand
        {
            get => new Command(() => ShowSketch = !ShowSketch);
        }

        public bool ShowSketch
        {
            get => showSketch;
            set
            {
                showSketch = value;
                // With a single image the flag can still become true, but the else branch keeps
                // Images[0] and the sketch icon, so the toggle shows no change.
                if (showSketch && ImageToggleEnabled)
                {
                    Image = WearType.Images[1];
                    ImageToggleSource = photoIcon;
                }
                else
                {
                    Image = WearType.Images[0];
                    ImageToggleSource = sketchIcon;
                }
                OnPropertyChanged();
            }
        }

        public bool ImageToggleEnabled { get => WearType.Images.Count > 1; }

        public ImageSource ImageToggleSource
        {
            get => imageToggleSource;
            set
            {
                imageToggleSource = value;
                OnPropertyChanged();
            }
        }

        public ImageSource Image
        {
            get => image;
            set
            {
                image = value;
                OnPropertyChanged();
            }
        }
    }
}
