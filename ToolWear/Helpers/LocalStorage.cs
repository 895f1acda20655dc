/*
 * Persists app state in two ways. Plain objects are JSON-serialized with Newtonsoft and stored
 * through Xamarin.Essentials SecureStorage, with the given name used as the key. Images are
 * written as files under a "data" folder inside the local application data directory. Each load
 * returns null or default when nothing was saved, so callers must treat a missing value as first
 * use.
 */
using System;
using System.IO;
using Xamarin.Essentials;
using Newtonsoft.Json;
using System.Threading.Tasks;
using SkiaSharp;
using System.Linq;

namespace ToolWear.Helpers
{
    class LocalStorage
    {
        /// <summary>
        /// Subfolder under LocalApplicationData that both image methods use, so a file saved by
        /// name is found again by the same name.
        /// </summary>
        static readonly string DataFolder = "data";

        /// <summary>
        /// Shared names passed as the filename argument; for the object methods they are
        /// SecureStorage keys rather than paths.
        /// </summary>
        public static readonly string UOMFile = "uom.json";
        public static readonly string CalibrationFile = "calibration.json";
        public static readonly string PhotoFile = "photo.png";
        public static readonly string PhotoZoomFile = "photozoom.json";
        public static readonly string SkipTermsOfUse = "termsofuse.json";
        public static readonly string SkipStartInfo = "startinfo.json";
        public static readonly string SkipMeasurementHelp = "skiphelppopup.json";
        public static readonly string FlashModeFile = "flashmode.json";

        /// <summary>
        /// Stores the JSON text, so anything Newtonsoft can serialize round-trips through
        /// LoadObjectFromLocalStorage with the same key and type.
        /// </summary>
        public static async Task SaveObjectToLocalStorage(object obj, string filename)
        {
            string jsonObj = JsonConvert.SerializeObject(obj);
            await SecureStorage.SetAsync(filename, jsonObj);
        }

        public static async Task<T> LoadObjectFromLocalStorage<T>(string filename)
        {
            string jsonObj = await SecureStorage.GetAsync(filename);
            // An absent key yields null from SecureStorage, so callers get default(T), for example
            // false for bool or null for a class.
            if (jsonObj == null)
                return default(T);

            return JsonConvert.DeserializeObject<T>(jsonObj);
        }

        /// <summary>
        /// Encode() with no arguments writes PNG. File.Create overwrites any existing file, and the
        /// data folder is created when missing.
        /// </summary>
        public static async Task SaveImageToLocalStorage(SKImage image, string filename)
        {
            // Builds LocalApplicationData/data/filename; LoadImageFromLocalStorage must build the
            // identical path to read the file back.
            string localPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DataFolder), filename);
            Directory.CreateDirectory(Path.GetDirectoryName(localPath));

            using (FileStream fileStream = File.Create(localPath))
            {
                using SKData data = image.Encode();
                // The whole encoded image is buffered in memory before the write.
                byte[] imageData = data.ToArray();
                await fileStream.WriteAsync(imageData, 0, imageData.Count());
            }
        }

        /// <summary>
        /// Returns null when no file exists at the path; otherwise the PNG written by
        /// SaveImageToLocalStorage is decoded into a new bitmap.
        /// </summary>
        public static async Task<SKBitmap> LoadImageFromLocalStorage(string filename)
        {
            string localPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DataFolder), filename);

            if (File.Exists(localPath))
            {
                using (FileStream fileStream = File.Open(localPath, FileMode.Open))
                {
                    using (SKManagedStream skManagedStream = new SKManagedStream(fileStream))
                    {
                        return SKBitmap.Decode(skManagedStream);
                    }
                }
            }

            return null;
        }
    }
}
