/*
 * Fetches the tag list from the relative "tags" endpoint and wraps it in an OperationResponse. A
 * successful fetch is reported as Success. Any HTTP failure, including a non-success status code,
 * becomes ServerError. JSON errors propagate to the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ToolWear.Models.Entities;

namespace ToolWear.Models.Operations
{
    public class GetTagsOperation : HttpOperation
    {
        public GetTagsOperation()
        {
            _operationUrl = "tags";
        }

        /// <summary>
        /// GetAsync throws HttpRequestException on a non-2xx status, which is caught below as
        /// ServerError. Cancellation or a timeout surfaces as a task cancellation exception, which
        /// neither catch handles, so it propagates.
        /// </summary>
        public async Task<OperationResponse<List<PredictionTag>>> GetTags(CancellationToken ct = default)
        {
            try
            {
                var result = await GetAsync<List<PredictionTag>>(_operationUrl, null, ct);
                // Status is Success even when the body deserializes to null, for example an empty
                // body.
                return new OperationResponse<List<PredictionTag>>
                {
                    ResponseObject = result,
                    Status = ResponseStatus.Success
                };
            }
            catch (JsonException e)
            {
                throw e;
            }
            catch (System.Net.Http.HttpRequestException)
            {
                return new OperationResponse<List<PredictionTag>>()
                {
                    Status = ResponseStatus.ServerError
                };
            }
        }
    }
}
