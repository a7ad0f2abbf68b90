/*
 * Rules the IxtaVia.Client clients rest on: server address choice, credentials, unknown event types,
 * factory limits. No stand-in needed.
 */
using System;
using AsteriskService.Services.DTO.Events;
using IxtaVia.Client;
using IxtaVia.Client.Base;
using IxtaVia.Client.CommunicatorService;
using IxtaVia.Client.Interfaces;
using Newtonsoft.Json;
using Xunit;

namespace Communicator.Tests.Client
{
    public class ClientRuleTests
    {
        /// <summary>
        /// A base address starting with localhost gets http, any other host gets https; the service
        /// path follows after a slash.
        /// </summary>
        [Theory]
        [InlineData(Servers.Custom, "localhost:5000", "http://localhost:5000/svc/")]
        [InlineData(Servers.Custom, "host.example", "https://host.example/svc/")]
        public void RestServer_SchemeAndHost(Servers server, string baseAddress, string uri)
        {
            Assert.Equal(uri, ServerCreator<ICommunicatorRestClient>.CreateServer(server, "svc/", baseAddress).URI);
        }

        [Fact]
        public void WebsocketServer_UsesWsSchemes_CustomNeedsABaseAddress()
        {
            Assert.Equal("ws://localhost:5000/s/", ServerCreator<IAsteriskWebsocketClient>.CreateServer(Servers.Custom, "s/", "localhost:5000").URI);
            // The Test server needs no base address and uses wss; only its scheme and path suffix
            // are checked.
            string test = ServerCreator<ICommunicatorWebsocketClient>.CreateServer(Servers.Test, "s/").URI;
            Assert.True(test.StartsWith("wss://") && test.EndsWith("/s/"), test);
            // Custom without a base address has to throw ArgumentException.
            Assert.Throws<ArgumentException>(() => ServerCreator<IAsteriskWebsocketClient>.CreateServer(Servers.Custom, "s/"));
        }

        [Fact]
        public void HttpClient_GetsTheServerAsBaseAddress_OnlyForHttp()
        {
            // The HttpClient takes the root of the server URI as its base address only for an http
            // server; a ws server leaves it null.
            var rest = new ClientBase { Timeout = 1000, ConnectedServer = ServerCreator<ICommunicatorRestClient>.CreateServer(Servers.Custom, "svc/", "localhost:5000") };
            Assert.Equal(new Uri("http://localhost:5000/"), rest.HttpClient.BaseAddress);
            var socket = new ClientBase { Timeout = 1000, ConnectedServer = ServerCreator<IAsteriskWebsocketClient>.CreateServer(Servers.Custom, "s/", "localhost:5000") };
            Assert.Null(socket.HttpClient.BaseAddress);
        }

        [Fact]
        public void Credential_ComesFromTheAuthorizationHeader_TokenWins()
        {
            // The password holds a colon and still has to come back whole.
            var basic = new ClientBase { Timeout = 1000, User = "ann", Password = "a:b" }.GetCredential();
            Assert.Equal(("ann", "a:b"), (basic.UserName, basic.Password));
            // A set token wins over user and password: the credential carries it behind a Bearer
            // marker in the user name, with an empty password.
            var bearer = new ClientBase { Timeout = 1000, User = "ann", Password = "pw", Token = "t0k" }.GetCredential();
            Assert.Equal(("<Bearer>|t0k", ""), (bearer.UserName, bearer.Password));
        }

        [Fact]
        public void EventConverter_RefusesAnUnknownType()
        {
            var settings = new JsonSerializerSettings();
            settings.Converters.Add(new AsteriskEventConverter(settings));
            // The converter is added to the same settings it is given; a Type value with no
            // matching event class has to throw.
            Assert.ThrowsAny<Exception>(() => JsonConvert.DeserializeObject<AsteriskEvent>("{\"Type\":\"NoSuchEvent\"}", settings));
        }

        [Fact]
        public void Factories_RejectTypesTheyDoNotMake()
        {
            // Each factory throws NotSupportedException for a concrete class instead of an
            // interface it knows.
            Assert.Throws<NotSupportedException>(() => new LightClient().CreateClient<CommunicatorRestClient>(Servers.Local));
            Assert.Throws<NotSupportedException>(() => IxtaViaClient2.CreateClient<ClientBase>());
        }
    }
}
