/*
 * Holds a wear type's title, images and described sections for display.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace ToolWear.Models.Entities
{
    public class WearType
    {
        public string Title { get; set; }

        public List<ImageSource> Images { get; set; }

        public List<Section> Description { get; set; }
    }
}
