/*
 * Enumerates four flash settings: flash, torch, automatic and off.
 */
namespace ToolWear.Models.Entities
{
    public enum FlashMode
    {
        FLASH,
        TORCH,
        AUTO,
        OFF
    }
}
