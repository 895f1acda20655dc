/*
 * Base for HTTP calls. Each helper builds a fresh HttpClient through CreateClient and disposes it
 * when the call ends. CreateClient resolves the base address, either from the TOOLWEAR_API_URL
 * environment variable or from the BASE_URL constant, and adds default headers. Subclasses set
 * _operationUrl in their constructor and pass it as a relative URI. Only the GET helpers check the
 * status code; the POST, PUT and DELETE helpers return the raw response, so callers must check
 * success themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ToolWear.Models.Operations
{
    public abstract class HttpOperation
    {
        protected const string BASE_URL = "";
        protected const string API_KEY = "";

        /// <summary>
        /// Timeout in seconds, applied per client in CreateClient; a request running past 30
        /// seconds is cancelled.
        /// </summary>
        protected const int HTTP_TIMEOUT = 30;

        /// <summary>
        /// Relative path such as "tags" or "prediction", resolved against the client's base
        /// address.
        /// </summary>
        protected string _operationUrl;

        protected async Task<Stream> GetStreamAsync(string uri, Dictionary<string, string> reqHeader = null, CancellationToken ct = default)
        {
            using (var httpClient = CreateClient(reqHeader))
            {
                var response = await httpClient.GetAsync(uri, ct);
                // Non-2xx responses throw HttpRequestException here, which GetAsync and its
                // callers rely on for error mapping.
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStreamAsync();
            }
        }

        protected async Task<T> GetAsync<T>(string uri, Dictionary<string, string> reqHeader = null, CancellationToken ct = default)
        {
            using (var stream = await GetStreamAsync(uri, reqHeader, ct))
            {
                using (var sr = new StreamReader(stream))
                {                   
                    // Reads the whole body into a string before deserializing; an empty body
                    // yields default(T).
                    return JsonConvert.DeserializeObject<T>(sr.ReadToEnd());
                }
            }            
        }

        protected async Task<HttpResponseMessage> PostAsync(string uri, object item, Dictionary<string, string> reqHeader = null, CancellationToken ct = default)
        {
            using (var httpClient = CreateClient(reqHeader))
            {
                // The item is sent as JSON text with an explicit application/json content type.
                var httpContent = new StringContent(JsonConvert.SerializeObject(item));
                httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                return await httpClient.PostAsync(uri, httpContent, ct);
            }
        }

        /// <summary>
        /// Sends raw bytes under the caller's content type, for example "image/jpeg" from
        /// PostPrediction.
        /// </summary>
        protected async Task<HttpResponseMessage> PostBinaryAsync(string uri, byte[] item, string contentType, Dictionary<string, string> reqHeader = null, CancellationToken ct = default)
        {
            using (var httpClient = CreateClient(reqHeader))
            {
                var httpContent = new ByteArrayContent(item);
                httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentType);

                return await httpClient.PostAsync(uri, httpContent, ct);
            }
        }

        protected async Task<HttpResponseMessage> PutAsync(string uri, object item, Dictionary<string, string> reqHeader = null, CancellationToken ct = default)
        {
            using (var httpClient = CreateClient(reqHeader))
            {
                var httpContent = new StringContent(JsonConvert.SerializeObject(item));
                httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                return await httpClient.PutAsync(uri, httpContent, ct);
            }
        }

        protected async Task<HttpResponseMessage> DeleteAsync(string uri, Dictionary<string, string> reqHeader = null, CancellationToken ct = default)
        {
            using (var httpClient = CreateClient(reqHeader))
            {
                return await httpClient.DeleteAsync(uri, ct);
            }
        }

        private HttpClient CreateClient(Dictionary<string, string> reqHeader)
        {
            var httpClient = new HttpClient();
            // The environment variable, when set, takes precedence over the constant.
            var baseUrl = Environment.GetEnvironmentVariable("TOOLWEAR_API_URL") ?? BASE_URL;
            // Trailing slashes are trimmed and exactly one is appended, because Uri resolution
            // replaces the last base segment when the base lacks a slash; a base ending in "/api"
            // plus "tags" would lose "api". With no base set, callers' URIs must be absolute.
            if (baseUrl != "") httpClient.BaseAddress = new Uri(baseUrl.TrimEnd('/') + "/");
            httpClient.DefaultRequestHeaders.Add("ZUMO-API-VERSION", "2.0.0");
            httpClient.DefaultRequestHeaders.Add("Accept", "application/json");
            httpClient.DefaultRequestHeaders.Add("apiKey", API_KEY);
            if (reqHeader != null)
            {
                foreach (var header in reqHeader)
                {
                    // Caller headers are added after the defaults on the same client.
                    httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
                }
            }

            httpClient.Timeout = System.TimeSpan.FromSeconds(HTTP_TIMEOUT);

            return httpClient;
        }
    }
}
