/*
 * Enumerates list-cell accessory styles, from none to various disclosure, checkmark and button
 * forms.
 */
namespace ToolWear.Views.Extensions
{
    public enum AccessoryType
    {
        None,
        DisclosureIndicator,
        DetailDisclosureButton,
        Checkmark,
        DetailButton
    }
}
