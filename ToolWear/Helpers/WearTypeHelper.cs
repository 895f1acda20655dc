/*
 * Builds WearType objects from JSON descriptions and images embedded as manifest resources. It
 * then translates every title, header and item through the Text.Descriptions resource manager.
 * ReadWearTypeFromJson reads and deserializes the JSON, attaches the listed images, and returns
 * the Localize copy.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using Newtonsoft.Json;
using ToolWear.Models.Entities;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ToolWear.Helpers
{
    public static class WearTypeHelper
    {
        /// <summary>
        /// Resource names are built by joining the Constants namespace prefix, a dot, and the asset
        /// name; a name that matches no resource gives a null stream, and the StreamReader
        /// constructor then throws.
        /// </summary>
        public static WearType ReadWearTypeFromJson(string descriptionAsset, string[] imageAssets)
        {
            // Resources are resolved from the assembly containing WearTypesViewModel.
            var assembly = typeof(WearTypesViewModel).GetTypeInfo().Assembly;
            Stream stream = assembly.GetManifestResourceStream(Constants.WearTypeDescriptionNS + "." + descriptionAsset);
            string jsonDescription = "";
            
            using (var reader = new StreamReader(stream))
            {
                jsonDescription = reader.ReadToEnd();
            }

            WearType wearType = JsonConvert.DeserializeObject<WearType>(jsonDescription);
            // Any Images value from the JSON is replaced by the listed resource images, kept in
            // the order given in imageAssets.
            wearType.Images = new List<ImageSource>();

            foreach (var img in imageAssets)
            {
                wearType.Images.Add(ImageSource.FromResource(Constants.WearTypeImageNS + "." + img));
            }

            return wearType.Localize();
        }

        /// <summary>
        /// Returns a new WearType rather than changing the input. Title, headers and items are
        /// treated as resource keys. GetString returns null for keys it cannot find, and there is
        /// no fallback to the key. Images are shared with the input, not copied. A null Description
        /// or Items list makes Select throw.
        /// </summary>
        public static WearType Localize(this WearType wearType)
        {
            return new WearType
            {
                Images = wearType.Images,
                Title = Text.Descriptions.ResourceManager.GetString(wearType.Title),
                Description = wearType.Description
                    .Select(description => new Section
                    {
                        Header = Text.Descriptions.ResourceManager.GetString(description.Header),
                        Items = description
                            .Items
                            .Select(item => Text.Descriptions.ResourceManager.GetString(item))
                            .ToList(),
                    })
                    .ToList(),
            };
        }
    }
}
