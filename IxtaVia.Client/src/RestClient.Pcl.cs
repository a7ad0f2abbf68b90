/*
 * Sends JSON requests for the service clients and turns JSON responses into typed results. A
 * service client calls SendRequest from one of its own methods. The calling method's name selects
 * a Route attribute on the client type, and that address is formatted with the arguments and
 * appended to the server URI. SendAsync then sends the request through the wrapped ClientBase's
 * HttpClient, or this instance's when none is wrapped. GetAsync, PostAsync, PutAsync and
 * DeleteAsync with string results use instead the HttpClient that this instance inherits. Only the
 * ClientBase constructor sets the wrapped instance, which SetCredentials and SetToken need.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using System.Reflection;
using IxtaVia.Client.Interfaces;
using System.Text;
using Newtonsoft.Json.Serialization;

namespace IxtaVia.Client
{
    public class RestClient : ClientBase, IRestClient
    {
        const string MediaTypeJson = "application/json";

        public override string ServiceAddress { get; set; }
        /// <summary>
        /// Serializes request bodies in SendAsync; only Initialize sets it, and when it is left
        /// null Json.NET falls back to its default settings.
        /// </summary>
        JsonSerializerSettings jsonSerializerSettings;
        /// <summary>
        /// Holds the server, credentials and HttpClient that SendRequest and SendAsync use; set
        /// only by the ClientBase constructor.
        /// </summary>
        private readonly ClientBase clientBase;

        private bool _disposed = false;

        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="serviceAddressPart">Service address</param>
        public RestClient(string serviceAddressPart)
        {
            ServiceAddress = serviceAddressPart;
            Initialize();
        }

        /// <summary>
        /// .ctor
        /// </summary>
        public RestClient()
        {
            Initialize();
        }

        public RestClient(ClientBase clientBase)
        {
            // This constructor does not call Initialize, so request bodies are serialized with
            // default Json.NET settings.
            this.clientBase = clientBase ?? throw new System.ArgumentNullException(nameof(clientBase));
        }

        void Initialize()
        {
            // Dates in SendAsync bodies are written in the "\/Date(milliseconds)\/" form.
            jsonSerializerSettings = new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
                           ,

            };

        }

        private string ConvertToJsonString(object obj)
        {
            // A null input becomes an empty body rather than the text null.
            if (obj == null)
            {
                return String.Empty;
            }


            // Property names are camel-cased here, unlike in SendAsync and PutAsync, so a property
            // UserId is sent as userId.
            string json = JsonConvert.SerializeObject(obj
                , new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() });

            return json;
        }

        protected async Task<TResult> PostAsync<TValue, TResult>(string url, TValue data)
            where TResult : class, new()
        {
            return await this.SendAsync<TResult>(url, HttpMethod.Post, data);
        }
        protected async Task<TResult> PutAsync<TValue, TResult>(string url, TValue data)
            where TResult : class, new()
        {
            return await this.SendAsync<TResult>(url, HttpMethod.Put, data);
        }
        protected async Task<TResult> DeleteAsync<TResult>(string url)
            where TResult : class, new()
        {
            return await this.SendAsync<TResult>(url, HttpMethod.Delete, null);
        }

        public async Task<T> SendAsync<T>(string url, HttpMethod method, object body)
        {
            using (HttpRequestMessage requestMessage = new HttpRequestMessage(method, url))
            {
                // A null body sends the request with no content, as the Delete wrapper does.
                if (body != null)
                {
                    var json = JsonConvert.SerializeObject(body, jsonSerializerSettings);
                    StringContent requestContent = new StringContent(json,
                                                       Encoding.UTF8,
                                                       MediaTypeJson);
                    requestMessage.Content = requestContent;
                }

                // Uses the wrapped ClientBase's HttpClient when one is set, so that ClientBase's
                // server and authentication apply, otherwise this instance's.
                using (HttpResponseMessage response = await (clientBase ?? this).HttpClient.SendAsync(requestMessage))
                {
                    // Any non-success status throws HttpRequestException before the body is read.
                    response.EnsureSuccessStatusCode();

                    // Null JSON values are skipped, and members missing from the JSON get the
                    // value of their DefaultValue attribute.
                    JsonSerializerSettings settings = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                        DefaultValueHandling = DefaultValueHandling.Populate
                    };

                    var content = await response.Content.ReadAsStringAsync();

                    // An empty response deserializes to null for a reference T.
                    var contentObj = JsonConvert.DeserializeObject(content, typeof(T), settings);

                    return (T)contentObj;
                }
            }
        }




        protected async Task<T> GetAsync<T>(string url)
        {
            // Goes through this instance's own HttpClient, so Timeout, server and credentials must
            // be set on the RestClient itself.
            using (HttpResponseMessage response = await HttpClient.GetAsync(url))
            {
                response.EnsureSuccessStatusCode();

                string responseBody = await response.Content.ReadAsStringAsync();
                // Deserialized with default Json.NET settings.
                object result = JsonConvert.DeserializeObject(responseBody, typeof(T));
                return (T)result;
            }
        }


        protected async Task<string> PostAsync(string url, object input)
        {

            using (StringContent requestContent = new StringContent(
                                            ConvertToJsonString(input),
                                            Encoding.UTF8,
                                            MediaTypeJson))
            {
                using (HttpResponseMessage response = await HttpClient.PostAsync(url, requestContent))
                {
                    response.EnsureSuccessStatusCode();

                    return await response.Content.ReadAsStringAsync();
                }
            }
        }

        protected async Task<string> PutAsync(string url, object input)
        {
            // Default settings keep property names as declared, and a null input becomes the text
            // null.
            var json = JsonConvert.SerializeObject(input);

            HttpContent content = new StringContent(json, Encoding.UTF8, MediaTypeJson);

            return await PutAsync(url, content);
        }

        protected async Task<string> PutAsync(string url, HttpContent content)
        {

            using (HttpResponseMessage response = await HttpClient.PutAsync(url, content))
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }

        protected async Task<string> DeleteAsync(string url)
        {
            using (HttpResponseMessage response = await HttpClient.DeleteAsync(url))
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }

        /// <summary>
        /// Set user and password
        /// </summary>
        /// <param name="user">User name</param>
        /// <param name="password">Password</param>
        public override void SetCredentials(string user, string password)
        {
            clientBase.SetCredentials(user, password);
        }

        /// <summary>
        /// Set token
        /// </summary>
        /// <param name="token">Token</param>
        public override void SetToken(string token)
        {
            clientBase.SetToken(token);
        }

        /// <summary>
        /// Sends a request to the address given by the Route attribute of the calling method on the client type.
        /// </summary>
        /// <typeparam name="T">Command class name type</typeparam>
        /// <typeparam name="V">Client class name type</typeparam>
        /// <param name="methodName">Command function name</param>
        /// <param name="prms">Command parameters not in request body</param>
        /// <param name="requestType">Type of the request that the comand will use</param>
        /// <param name="body">The object that comprises the request body</param>   
        public async Task<T> SendRequest<T, V>(HttpMethod requestType, object body, [CallerMemberName] string methodName = null, params object[] prms)
        {
            // The compiler fills methodName with the caller's name, so SendRequest must be called
            // directly from the method of V that carries the Route.
            string url = EvaluateRequestAddress<V>(methodName, prms);
            return await SendAsync<T>(url, requestType, body);
        }

        /// <summary>
        /// get the Command attribute value. 
        /// <para>Concatenate the attribute and the parameters marked with {0} in the source string</para>
        /// </summary>
        /// <typeparam name="V">Client class name type</typeparam>
        /// <param name="prms">Command parameters</param>
        /// <param name="methodName">Command function name</param>
        /// <returns></returns>
        protected string EvaluateRequestAddress<V>(string methodName, params object[] prms)
        {
            string sourceString;
            // V must have exactly one public method with this name, and it must carry a Route
            // attribute; overloads make GetMethod throw AmbiguousMatchException.
            MethodBase commandMethodInfo = typeof(V).GetMethod(methodName);

            //Gets the address of the server function to be called
            Route commandAttribute = (Route)Attribute.GetCustomAttribute(commandMethodInfo, typeof(Route));
            //Address of the server function
            string functionAddress = commandAttribute.AddressExtension;

            // Placeholders such as {0} are filled from prms in order, each written in the invariant
            // culture and escaped. A params call with no extra
            // arguments passes an empty array, which leaves an address without placeholders
            // unchanged.
            if (prms != null)
                sourceString = string.Format(functionAddress, Array.ConvertAll(prms, p => Uri.EscapeDataString(Convert.ToString(p, CultureInfo.InvariantCulture))));
            else sourceString = functionAddress;

            return (clientBase ?? this).ConnectedServer.URI + sourceString;
        }

        public object CreateBody(Dictionary<string, object> properties)
        {
            // Json.NET writes each ExpandoObject key as a property name, so {"id", 5} becomes
            // {"id":5}; properties must not be null.
            IDictionary<string, object> objBody = new ExpandoObject() as IDictionary<string, object>;
            foreach (KeyValuePair<string, object> key in properties)
            {
                objBody.Add(key.Key, key.Value);
            }
            return objBody;
        }


        protected virtual void Dispose(bool disposing)
        {
            // Only records that the instance is disposed; later calls do nothing.
            if (!_disposed)
            {
                if (disposing)
                {
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~RestClient()
        {
            Dispose(false);
        }
    }
}
