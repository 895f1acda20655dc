/*
 * Posts image bytes as JPEG to the relative "prediction" endpoint and parses the JSON reply into a
 * PredictionWrapper. The outcome is reported as an OperationResponse.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ToolWear.Models.Entities;

namespace ToolWear.Models.Operations
{
    public class PostPrediction : HttpOperation
    {
        public PostPrediction()
        {
            _operationUrl = "prediction";
        }

        /// <summary>
        /// Success carries the parsed wrapper. A body that deserializes to null, such as an empty
        /// one, gives DeviceError. HTTP failures give ServerError. Malformed JSON and cancellation
        /// propagate to the caller.
        /// </summary>
        public async Task<OperationResponse<PredictionWrapper>> Predict(byte[] image, CancellationToken ct = default)
        {
            try
            {
                PredictionWrapper result = null;

                // A non-2xx status throws HttpRequestException here, which is reported as
                // ServerError; only a successful body is parsed.
                var response = await PostBinaryAsync(_operationUrl, image, "image/jpeg", null, ct);
                response.EnsureSuccessStatusCode();

                // The whole body is read as text, then deserialized in one step.
                using (var sr = new StreamReader(await response.Content.ReadAsStreamAsync()))
                {
                    result = JsonConvert.DeserializeObject<PredictionWrapper>(sr.ReadToEnd());
                }

                if (result != null)
                {
                    return new OperationResponse<PredictionWrapper>
                    {
                        ResponseObject = result,
                        Status = ResponseStatus.Success
                    };
                }
                else
                {
                    return new OperationResponse<PredictionWrapper>
                    {
                        Status = ResponseStatus.DeviceError
                    };
                }
            }
            catch (JsonException e)
            {
                throw e;
            }
            catch (System.Net.Http.HttpRequestException)
            {
                return new OperationResponse<PredictionWrapper>()
                {
                    Status = ResponseStatus.ServerError
                };
            }
        }
    }
}
