/*
 * Posts an SMS request as JSON with the injected HttpClient and reports failures as ResponseDTO
 * errors instead of exceptions. An empty reply carries the HTTP status and reason, and any thrown
 * exception becomes code -1 with its message.
 */
using CommonDTO;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using ViewModels.Globals;

namespace ViewModels.Handlers
{
    /// <summary>Sends SMS through the gateway: POST {GatewayURL}/SMS/v1/Send with {From, To, Message}.</summary>
    public class SmsClient : ISmsClient
    {
        private readonly HttpClient client;
        private readonly string apiUrl;

        public SmsClient(HttpClient client, IConfiguration configuration)
        {
            this.client = client;
            // The URL is built once; if the GatewayURL setting is missing, only /SMS is left,
            // because concatenating null yields the other string.
            this.apiUrl = configuration["GatewayURL"] + "/SMS";
        }

        public async Task<ResponseDTO> SendSms(string from, List<string> to, string message)
        {
            try
            {
                var response = await client.PostAsJsonAsync($"{apiUrl}/v1/Send", new { From = from, To = to, Message = message });
                // This is checked before reading because deserializing an empty body throws, which
                // would replace the HTTP status with code -1; an unknown (null) length skips this
                // branch.
                if (response.Content.Headers.ContentLength == 0)
                    return new ResponseDTO(new ErrorDTO((int)response.StatusCode, response.ReasonPhrase));
                return await response.Content.ReadFromJsonAsync<ResponseDTO>();
            }
            catch (Exception ex)
            {
                return new ResponseDTO(new ErrorDTO(-1, ex.Message));
            }
        }
    }
}
