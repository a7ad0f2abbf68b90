/*
 * Sends the web requests that run programs configure and wraps the outcome with its status code.
 * Both SendAsync overloads build the request through CreateRequest, which uppercases the method
 * name, attaches a body to non-GET requests and routes each header line to the request or its
 * content. The generic overload then reads the body as JSON through Read, falling back to the raw
 * text. The response is disposed before either result is returned, so only the status code and the
 * parsed value are kept.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using BackendService.Contracts.Enums.RunProgramSettings;
using Newtonsoft.Json;

namespace Models
{
    /// <summary>The outcome of an HTTP request: its status code.</summary>
    public interface IHttpRequestResult
    {
        HttpStatusCode StatusCode { get; }
    }

    /// <summary>The outcome of an HTTP request with its body read as <typeparamref name="TResult"/>.</summary>
    public interface IHttpRequestResult<TResult> : IHttpRequestResult
    {
        TResult Result { get; }
    }

    public class HttpRequestResult<TResult> : IHttpRequestResult<TResult>
    {
        public HttpRequestResult(HttpStatusCode statusCode, TResult result)
        {
            StatusCode = statusCode;
            Result = result;
        }

        public HttpStatusCode StatusCode { get; }

        public TResult Result { get; }
    }
}

namespace Models.Interfaces
{
    /// <summary>Sends the web requests that run programs configure (method, url, header lines, body).</summary>
    public class HttpCommunicator
    {
        private readonly HttpClient _client;

        /// <summary>
        /// Marks the parameterless constructor as the one MvvmLight's container calls; it creates
        /// its own HttpClient.
        /// </summary>
        [GalaSoft.MvvmLight.Ioc.PreferredConstructor]
        public HttpCommunicator() : this(new HttpClient())
        {
        }

        public HttpCommunicator(HttpClient client)
        {
            _client = client;
        }

        public async Task<IHttpRequestResult> SendAsync(WebRequestMethodType method, string url, IDictionary<string, string> header, string body)
        {
            using (var response = await _client.SendAsync(CreateRequest(method, url, header, body)).ConfigureAwait(false))
            {
                // The body is never read; only the status code is kept.
                return new HttpRequestResult<string>(response.StatusCode, null);
            }
        }

        /// <summary>Sends the request and reads a JSON body as <typeparamref name="TResult"/>; a body that is not JSON is returned as text when TResult allows it.</summary>
        public async Task<IHttpRequestResult<TResult>> SendAsync<TResult>(WebRequestMethodType method, string url, IDictionary<string, string> header, string body)
        {
            using (var response = await _client.SendAsync(CreateRequest(method, url, header, body)).ConfigureAwait(false))
            {
                var text = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return new HttpRequestResult<TResult>(response.StatusCode, Read<TResult>(text));
            }
        }

        private static TResult Read<TResult>(string text)
        {
            // An empty or whitespace body gives default(TResult): null for reference types, 0 for
            // int.
            if (string.IsNullOrWhiteSpace(text)) return default;
            try
            {
                return JsonConvert.DeserializeObject<TResult>(text);
            }
            catch (JsonException)
            {
                // IsAssignableFrom(typeof(string)) holds for string and object: a plain body of OK
                // read as string comes back as the text OK, while the same body read as int
                // rethrows the JsonException.
                if (typeof(TResult).IsAssignableFrom(typeof(string))) return (TResult)(object)text;
                throw;
            }
        }

        private static HttpRequestMessage CreateRequest(WebRequestMethodType method, string url, IDictionary<string, string> header, string body)
        {
            // The enum name is uppercased, so Post becomes POST.
            var request = new HttpRequestMessage(new HttpMethod(method.ToString().ToUpperInvariant()), url);
            if (method != WebRequestMethodType.Get && body != null)
                request.Content = new StringContent(body, Encoding.UTF8, LooksLikeJson(body) ? "application/json" : "text/plain");
            if (header != null)
            {
                foreach (var line in header)
                {
                    if (string.IsNullOrWhiteSpace(line.Key)) continue;
                    var name = line.Key.Trim();
                    var value = line.Value?.Trim() ?? string.Empty;
                    // The request header collection refuses content headers such as Content-Type.
                    // Those replace any value already set on the content instead, and are dropped
                    // when there is no body.
                    if (!request.Headers.TryAddWithoutValidation(name, value) && request.Content != null)
                    {
                        request.Content.Headers.Remove(name);
                        request.Content.Headers.TryAddWithoutValidation(name, value);
                    }
                }
            }
            return request;
        }

        private static bool LooksLikeJson(string body)
        {
            var text = body.TrimStart();
            return text.StartsWith("{", StringComparison.Ordinal) || text.StartsWith("[", StringComparison.Ordinal);
        }
    }
}
