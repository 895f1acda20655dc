/*
 * Deserialized body of a prediction response returned by PostPrediction. It carries identifiers, a
 * creation timestamp and the list of Prediction entries. Fields missing from the JSON keep their
 * default values, so Predictions can be null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ToolWear.Models.Entities
{
    public class PredictionWrapper
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("Project")]
        public string Project { get; set; }

        [JsonProperty("Iteration")]
        public string Iteration { get; set; }

        [JsonProperty("Created")]
        public DateTimeOffset Created { get; set; }

        [JsonProperty("Predictions")]
        public List<Prediction> Predictions { get; set; }
    }
}
