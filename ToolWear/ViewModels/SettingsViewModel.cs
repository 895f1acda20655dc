/*
 * Builds the grouped rows a settings list binds to and keeps a checkmark on the chosen unit of
 * measurement and the chosen flash mode. The unit lives on the PhotoCanvasViewModel resolved from
 * Ioc.Default, so a unit tap writes its UOM there and then re-reads it to place the marks. A
 * flash-mode tap marks its row and starts a save to local storage, and at construction the saved
 * mode is loaded in the background and applied on the main thread. The other rows push information
 * pages.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.DependencyInjection;
using ToolWear.Helpers;
using ToolWear.Models.Entities;
using ToolWear.Text;
using ToolWear.Views.Extensions;
using Xamarin.Forms;

namespace ToolWear.ViewModels
{
    public class SettingsViewModel : ViewModelBase
    {
        public Command HelpCommand { get; private set; }
        public Command AboutCommand { get; private set; }
        public Command TermsCommand { get; private set; }
        public Command InchesCommand { get; private set; }
        public Command MillimetersCommand { get; private set; }
        public Command FlashCommand { get; private set; }
        public Command TorchCommand { get; private set; }
        public List<ItemGroup> SettingsItems { get; }
        /// <summary>
        /// Field initializers run before the constructor body, so this instance is already set when
        /// the constructor calls SetUnitsAccessories.
        /// </summary>
        PhotoCanvasViewModel _photoCanvasViewModel = Ioc.Default.GetService<PhotoCanvasViewModel>();

        /// <summary>
        /// These rows are kept as fields so the accessory methods can move the mark between them;
        /// the constructor assigns them before either method first runs.
        /// </summary>
        SettingsItem inchesItem;
        SettingsItem millimetersItem;
        SettingsItem flashItem;
        SettingsItem torchItem;

        public SettingsViewModel()
        {
            // The mark is placed from the UOM value read back from the shared view model, not from
            // the tapped row.
            InchesCommand = new Command(() =>
            {
                _photoCanvasViewModel.UOM = UnitsOfMeasurement.INCHES;
                SetUnitsAccessories();
            });
            MillimetersCommand = new Command(() =>
            {
                _photoCanvasViewModel.UOM = UnitsOfMeasurement.MM;
                SetUnitsAccessories();
            });
            FlashCommand = new Command(() =>
            {
                SetFlashModeAccessories(FlashMode.FLASH);
                // The save starts here, so saves follow the order of the taps; it is not awaited,
                // so a failed save is not reported.
                _ = LocalStorage.SaveObjectToLocalStorage(FlashMode.FLASH, LocalStorage.FlashModeFile);
            });
            TorchCommand = new Command(() => 
            {
                SetFlashModeAccessories(FlashMode.TORCH);
                _ = LocalStorage.SaveObjectToLocalStorage(FlashMode.TORCH, LocalStorage.FlashModeFile);
            });

            // INavigation is resolved on each tap, and the Task from PushAsync is not awaited.
            HelpCommand = new Command(() => Ioc.Default.GetService<INavigation>().PushAsync(new InfoPage(false, new InstructionsViewModel())));
            AboutCommand = new Command(() => Ioc.Default.GetService<INavigation>().PushAsync(new InfoPage(false, new AboutViewModel())));
            TermsCommand = new Command(() => Ioc.Default.GetService<INavigation>().PushAsync(new Views.Pages.TermsOfUsePage(false, new TermsOfUseViewModel())));

            // Groups are added in the order units, flash mode, other, and SettingsItems keeps that
            // order.
            var settings = new List<ItemGroup>();
            inchesItem = new SettingsItem(Text.Text.InchesSetting, InchesCommand);
            millimetersItem = new SettingsItem(Text.Text.MillimetersSettings, MillimetersCommand);

            // Initialize the settings item lists
            var unitsItemGroup = new ItemGroup(Text.Text.UnitsOfMeasurement)
            {
                inchesItem,
                millimetersItem
            };
            settings.Add(unitsItemGroup);

            flashItem = new SettingsItem(Text.Text.FlashSetting, FlashCommand);
            torchItem = new SettingsItem(Text.Text.TorchSetting, TorchCommand);

            var flashModeItemGroup = new ItemGroup(Text.Text.FlashMode)
            {
                flashItem,
                torchItem
            };
            settings.Add(flashModeItemGroup);

            var otherItemGroup = new ItemGroup(Text.Text.OtherSettings)
            {
                new SettingsItem(Text.Text.HelpSettings, HelpCommand),
                new SettingsItem(Text.Text.AboutSettings, AboutCommand),
                new SettingsItem(Text.Text.TermsSettings, TermsCommand)
            };
            settings.Add(otherItemGroup);

            SettingsItems = settings;

            // Unit marks can be set at once because UOM is already in memory; the flash mode has
            // to come from storage, so it is applied later.
            SetUnitsAccessories();
            Task.Run(async () =>
            {
                // read from local storage and then on UI thread, set the accessors
                var mode = FlashMode.FLASH;
                mode = await LocalStorage.LoadObjectFromLocalStorage<FlashMode>(LocalStorage.FlashModeFile);
                // Accessories are bound to the UI, so they are set back on the main thread after
                // the background load, unless a tap has marked a mode in the meantime.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // SetFlashModeAccessories always leaves one of the two rows with a Checkmark,
                    // so both being None means no flash or torch tap has happened yet; if the user
                    // tapped Torch before the load finished, the loaded mode is dropped and Torch
                    // stays marked.
                    if (flashItem.ItemAccessory == AccessoryType.None && torchItem.ItemAccessory == AccessoryType.None)
                    {
                        SetFlashModeAccessories(mode);
                    }
                });
            });
        }

        /// <summary>
        /// One of the two rows gets the Checkmark and the other is cleared; a mode other than FLASH
        /// or TORCH leaves both rows as they are.
        /// </summary>
        private void SetFlashModeAccessories(FlashMode mode)
        {
            switch (mode)
            {
                case FlashMode.FLASH:
                    flashItem.ItemAccessory = AccessoryType.Checkmark;
                    torchItem.ItemAccessory = AccessoryType.None;
                    // On Android the mark is also written into the row text as a √ after three
                    // spaces, and the other row's text is reset to its plain label, so at most one
                    // row carries it.
                    if (Device.RuntimePlatform == "Android")
                    {
                        flashItem.ItemText = Text.Text.FlashSetting + "   √";
                        torchItem.ItemText = Text.Text.TorchSetting;
                    }
                    break;

                case FlashMode.TORCH:
                    torchItem.ItemAccessory = AccessoryType.Checkmark;
                    flashItem.ItemAccessory = AccessoryType.None;
                    if (Device.RuntimePlatform == "Android")
                    {
                        torchItem.ItemText = Text.Text.TorchSetting + "   √";
                        flashItem.ItemText = Text.Text.FlashSetting;
                    }
                    break;
            }
        }

        /// <summary>
        /// Same pattern as the flash rows, driven by the shared UOM; a unit other than MM or INCHES
        /// leaves both rows unchanged.
        /// </summary>
        private void SetUnitsAccessories()
        {
            switch (_photoCanvasViewModel.UOM)
            {
                case UnitsOfMeasurement.MM:
                    millimetersItem.ItemAccessory = AccessoryType.Checkmark;
                    inchesItem.ItemAccessory = AccessoryType.None;
                    if (Device.RuntimePlatform == "Android")
                    {
                        millimetersItem.ItemText = Text.Text.MillimetersSettings + "   √";
                        inchesItem.ItemText = Text.Text.InchesSetting;
                    }
                    break;

                case UnitsOfMeasurement.INCHES:
                    millimetersItem.ItemAccessory = AccessoryType.None;
                    inchesItem.ItemAccessory = AccessoryType.Checkmark;
                    if (Device.RuntimePlatform == "Android")
                    {
                        inchesItem.ItemText = Text.Text.InchesSetting + "   √";
                        millimetersItem.ItemText = Text.Text.MillimetersSettings;
                    }
                    break;
            }
        }

        /// <summary>
        /// A titled list of rows; the object element type lets any row type be added, and
        /// GroupTitle can serve as the group header when a list binds to List&lt;ItemGroup&gt;.
        /// </summary>
        public class ItemGroup : List<object>
        {
            public ItemGroup(string title)
            {
                GroupTitle = title;
            }

            public string GroupTitle { get; }
        }

        /// <summary>
        /// Text and accessory go through SetProperty, which raises PropertyChanged only when the
        /// value differs, so a bound row updates when a mark or the Android text moves.
        /// </summary>
        public class SettingsItem : ViewModelBase
        {
            string _itemText;
            AccessoryType _itemAccessory;

            public SettingsItem(string text, Command command)
            {
                ItemText = text;
                ItemCommand = command;
            }

            public string ItemText
            {
                get => _itemText;
                set { SetProperty(ref _itemText, value); }
            }

            public Command ItemCommand { get; }

            public AccessoryType ItemAccessory 
            { 
                get => _itemAccessory; 
                set { SetProperty(ref _itemAccessory, value); }
            }
        }
    }
}
