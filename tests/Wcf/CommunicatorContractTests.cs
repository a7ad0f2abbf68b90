/*
 * Checks two client contract pieces without a server: that a list of mixed save records survives a
 * DataContractSerializer round trip with each derived type and its nested lists intact, and that
 * CommunicatorCallback raises an event for each callback call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using Communicator.Services.Contracts.CallBack;
using Communicator.Services.DTO;
using Communicator.Services.DTO.RunProgramDTOs;
using Xunit;

namespace Communicator.Tests.Wcf
{
    public class CommunicatorContractTests
    {
        [Fact]
        public void MixedSaveListKeepsEachRecordsType()
        {
            var list = new List<BaseSaveDTO>
            {
                new ContactGroup { GroupName = "G", Contacts = new List<Contact> { new Contact { ContactName = "C" } } },
                new RunProgramDTO { Name = "R", Locations = new List<RunProgramLocationDTO> { new RunProgramLocationDTO { LocationID = 4 } } },
                new EmployeeStateSchedule { Tombstone = DateTime.UtcNow }
            };
            // The serializer is built for the base list type, so reading each derived type back
            // depends on the known types the contracts declare.
            var serializer = new DataContractSerializer(typeof(List<BaseSaveDTO>));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, list);
            // Rewinds the stream so ReadObject starts at the written data.
            stream.Position = 0;

            var read = (List<BaseSaveDTO>)serializer.ReadObject(stream);

            Assert.Equal("C", Assert.IsType<ContactGroup>(read[0]).Contacts[0].ContactName);
            Assert.Equal(4, Assert.IsType<RunProgramDTO>(read[1]).Locations[0].LocationID);
            Assert.NotNull(Assert.IsType<EmployeeStateSchedule>(read[2]).Tombstone);
        }

        [Fact]
        public void CallbackRaisesTheServicesEvents()
        {
            var callback = new CommunicatorCallback();
            // The count starts at three, one per event; each handler signals only for the value
            // sent below, and Wait returns false unless all three arrive within five seconds.
            var raised = new CountdownEvent(3);
            callback.EmployeeStateChangeEvent += e => { if (e.EmployeeID == 3) raised.Signal(); };
            callback.ContactDeletedEvent += id => { if (id == 5) raised.Signal(); };
            callback.UpdateEvent += force => { if (force) raised.Signal(); };

            callback.EmployeeStateChange(new EmployeeStateEntry { EmployeeID = 3 });
            callback.ContactDeleted(5);
            callback.Update(true);

            Assert.True(raised.Wait(5000));
        }
    }
}
