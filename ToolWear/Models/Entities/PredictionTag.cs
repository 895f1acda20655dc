/*
 * Describes one tag returned by GetTagsOperation: id, name, description and image count.
 */
namespace ToolWear.Models.Entities
{
    public class PredictionTag
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int ImageCount { get; set; }
    }
}
