/*
 * Platform contract for photo permission, capture, picking, saving and rotation correction, which
 * PhotoHelper resolves through DependencyService.
 */
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using SkiaSharp;

namespace ToolWear.Helpers
{
    public interface IPhotoHelper
    {
        Task<bool> AuthorizePhotoUsage();

        Task<MediaFile> TakePhotoAsync();

        Task<MediaFile> PickPhotoAsync();

        Task<bool> SavePhotoToLibrary(SKImage image);

        Stream FixImageRotation(Stream stream);
    }
}
