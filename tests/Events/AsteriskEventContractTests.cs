/*
 * Round-trips a list of three events of different derived classes, one from the conference
 * namespace, through a DataContractSerializer typed only for the base list. DataContractSerializer
 * can read a derived class only when it is a known type, which is why the test covers classes from
 * more than one namespace. After reading back, each element has to keep its class and its data,
 * including a dictionary entry and an enum value, and Type has to name the class.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using AsteriskService.Services.DTO.Events;
using AsteriskService.Services.DTO.Events.Conference;
using BackendService.Contracts.States;
using Xunit;

namespace Communicator.Tests.Events
{
    public class AsteriskEventContractTests
    {
        // IAsteriskCallback.PublishEvents carries List<AsteriskEvent>: every derived event, in any
        // namespace of the DTO assembly, must come out as its own class with its data.
        [Fact]
        public void EventListKeepsEachDerivedClassAndItsData()
        {
            var sent = new List<AsteriskEvent>
            {
                new CallEvent { Extension = "201", Direction = CallDirection.Inbound, CallType = SpeakingEnum.Incoming,
                    OtherVariables = new Dictionary<string, string> { { "CPR", "0101" } } },
                new QueueMemberAddedEvent { Queue = "support", Iface = "SIP/201", Status = AgentState.Ringing },
                new ConferenceJoinEvent { Conference = "900", Channel = "SIP/202-1", CompanyID = 5 },
            };
            var serializer = new DataContractSerializer(typeof(List<AsteriskEvent>));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, sent);
            // The stream is rewound, or ReadObject would start at its end.
            stream.Position = 0;

            var received = (List<AsteriskEvent>)serializer.ReadObject(stream);

            var call = Assert.IsType<CallEvent>(received[0]);
            Assert.Equal("CallEvent", call.Type);
            Assert.Equal("0101", call.OtherVariables["CPR"]);
            Assert.Equal(AgentState.Ringing, Assert.IsType<QueueMemberAddedEvent>(received[1]).Status);
            var join = Assert.IsType<ConferenceJoinEvent>(received[2]);
            Assert.Equal(("900", 5), (join.Conference, join.CompanyID));
        }
    }
}
