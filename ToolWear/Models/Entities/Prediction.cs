/*
 * One classification result as JSON: tag id, tag name and probability, mapped by explicit property
 * names.
 */
using Newtonsoft.Json;

namespace ToolWear.Models.Entities
{
    public class Prediction
    {
        [JsonProperty("TagId")]
        public string TagId { get; set; }

        [JsonProperty("Tag")]
        public string Tag { get; set; }

        [JsonProperty("Probability")]
        public double Probability { get; set; }
    }
}
