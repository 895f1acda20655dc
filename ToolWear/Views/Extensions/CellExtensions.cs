/*
 * Registers an attached Accessory property for Cells, holding an AccessoryType that defaults to
 * None.
 */
using Xamarin.Forms;

namespace ToolWear.Views.Extensions
{
    public static class CellExtensions
    {
        public static BindableProperty AccessoryProperty = BindableProperty.CreateAttached("Accessory", typeof(AccessoryType), typeof(Cell), AccessoryType.None);
    }
}
