/*
 * Asks the gateway's HubSpot service for a contact URL by company and phone number. It returns the
 * response body as text, or null when the status is not a success.
 */
using Communicator.Infrastructure.Interfaces.Clients;
using Microsoft.Extensions.Configuration;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;


namespace Communicator.Infrastructure.Clients
{
    public class HubSpotClient : IHubSpotClient
    {
        private readonly HttpClient client;
        private readonly string apiUrl;

        public HubSpotClient(HttpClient client, IConfiguration configuration)
        {
            this.client = client;
            // Base for every request. If the GatewayURL key is missing, the null concatenates as
            // empty, leaving only "/HubSpot".
            this.apiUrl = configuration["GatewayURL"] + "/HubSpot";
        }

        public async Task<string> GetContactURL(int companyId, string phoneNumber)
        {
            string endPoint = $"{apiUrl}/v1/Contacts/{companyId}/{phoneNumber}";
            var response = await client.GetAsync(endPoint);

            if (response.IsSuccessStatusCode == false)
            {
                // Null stands for any non-success status code. Exceptions thrown by GetAsync
                // itself are not caught here.
                return null;
            }

            // The body is returned as raw text, not parsed as JSON.
            return await response.Content.ReadAsStringAsync();
        }
    }
}
