/*
 * Checks the gateway clients against the HTTP fixture process: each client gets an HttpClient with
 * or without a Bearer token and a configuration whose GatewayURL points at the fixture's gateway
 * path. Calls are made synchronously through Result. One test reads seeded data, one checks that
 * error answers reach the caller as the gateway wrote them, and one checks that a refusal without
 * a readable body becomes the client's own error code -1.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Communicator.Infrastructure.Clients;
using Communicator.Tests.StandIns;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace Communicator.Tests.Gateway
{
    // The gateway clients (Communicator.Infrastructure) against the HTTP stand-in (seed: standin-data.json).
    public class GatewayClientsTests : IClassFixture<HttpStandInProcess>
    {
        private readonly IConfiguration configuration;

        public GatewayClientsTests(HttpStandInProcess standIn)
        {
            configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                { "GatewayURL", standIn.BaseUrl + "/gateway" },
            }).Build();
        }

        /// <summary>
        /// A null token leaves the Authorization header off, which the last test uses to get a 401.
        /// </summary>
        private static HttpClient SignedIn(string token = "anna-token")
        {
            var client = new HttpClient();
            if (token != null)
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return client;
        }

        [Fact]
        public void ResellerMobilesAndHubSpotContactUrlComeFromTheGateway()
        {
            var mobiles = new ResellerMobileClient(SignedIn(), configuration).GetResellerMobiles(1, 1).Result;
            string url = new HubSpotClient(SignedIn(), configuration).GetContactURL(1, "+4520000101").Result;

            Assert.True(mobiles.Success);
            // Employee ids are nullable, and only the second mobile has a Closed value, so both
            // states of Closed are checked.
            Assert.Equal(new int?[] { 101, 102 }, mobiles.Data.Select(m => m.EmployeeId));
            Assert.Equal("+4520000101", mobiles.Data[0].Number);
            Assert.Null(mobiles.Data[0].Closed);
            Assert.NotNull(mobiles.Data[1].Closed);
            Assert.Equal("https://crm.example/contacts/5001", url);
        }

        // An error answer reaches the caller as the gateway wrote it; HubSpot's is a null URL.
        [Fact]
        public void ErrorAnswersReachTheCaller()
        {
            // The error for company 99 is expected with code 404 and a message naming that
            // company.
            var mobiles = new ResellerMobileClient(SignedIn(), configuration).GetResellerMobiles(1, 99).Result;
            string url = new HubSpotClient(SignedIn(), configuration).GetContactURL(1, "+4599999999").Result;

            Assert.False(mobiles.Success);
            Assert.Equal(404, mobiles.Errors.Single().Code);
            Assert.Contains("Company 99", mobiles.Errors.Single().Message);
            Assert.Null(url);
        }

        // A refusal without a JSON body (no token: 401) becomes the client's own error -1.
        [Fact]
        public void UnreadableAnswerBecomesErrorMinusOne()
        {
            var mobiles = new ResellerMobileClient(SignedIn(null), configuration).GetResellerMobiles(1, 1).Result;

            Assert.False(mobiles.Success);
            Assert.Equal(-1, mobiles.Errors.Single().Code);
        }
    }
}
