/*
 * Enumerates canvas interaction states: none, placing or moving either of two points.
 */
namespace ToolWear.ViewModels
{
    public enum CanvasState
    {
        None,
        PlacePoint1,
        PlacePoint2,
        MovePoint1,
        MovePoint2
    }
}
