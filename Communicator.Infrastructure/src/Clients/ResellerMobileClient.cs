/*
 * Fetches reseller mobiles from the gateway's Resellers service for one operator and company. Any
 * exception is turned into a ResponseDTO carrying an ErrorDTO with code -1, so failures come back
 * as data rather than being thrown.
 */
using CommonDTO;
using Communicator.Infrastructure.Interfaces.Clients;
using Microsoft.Extensions.Configuration;
using ResellerSystem.Contracts.DTOs;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Communicator.Infrastructure.Clients
{
    public class ResellerMobileClient : IResellerMobileClient
    {
        private readonly HttpClient client;
        private readonly string apiUrl;

        public ResellerMobileClient(HttpClient client, IConfiguration configuration)
        {
            this.client = client;
            this.apiUrl = configuration["GatewayURL"] + "/Resellers";
        }

        public async Task<ResponseDTO<List<ResellerMobileDTO>>> GetResellerMobiles(int wlOperatorId, int companyId)
        {
            try
            {
                string endPoint = $"{apiUrl}/v1/mobiles/{wlOperatorId}/{companyId}";
                var response = await client.GetAsync(endPoint);
                // The status code is not checked, so the body is deserialized for any status.
                // Content that isn't valid JSON for this type throws and is handled below.
                return await response.Content.ReadFromJsonAsync<ResponseDTO<List<ResellerMobileDTO>>>();
            }

            catch (Exception ex)
            {
                // Network, deserialization and other exceptions become an error result holding
                // code -1 and the exception message.
                return new ResponseDTO<List<ResellerMobileDTO>>(new ErrorDTO(-1, ex.Message));
            }
        }
    }

}
