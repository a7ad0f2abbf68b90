using System.Collections.Generic;
using System.Linq;
using AsteriskService.Services.DTO.Events;
using Communicator.Services.DTO;
using Models;
using Models.Tree;
using Xunit;

namespace Communicator.Tests.Models
{
    public class ContactTreeTests
    {
        private static ContactGroupNode Group(DataContext data, int id)
        {
            var group = new ContactGroupNode(new ContactGroup { ID = id, GroupName = "G" + id }, data);
            data.Groups.Add(group);
            return group;
        }

        // Drag to move: the view model drops the contact from the loaded data and raises the old group;
        // the contact then shows only in the group it was added to, and leaves the data when no group holds it.
        [Fact]
        public void AContactMovesBetweenGroupsAndLeavesTheDataWithItsLastGroup()
        {
            var data = new DataContext();
            var from = Group(data, 1);
            var to = Group(data, 2);
            var contact = new ContactElement(new Contact { ID = 7, ContactName = "Ann" }, data);
            from.AddContact(contact);
            Assert.Same(contact, data.ContactElements.Single());

            to.AddContact(contact);
            from.RemoveContact(contact);
            Assert.Empty(from.Members);
            Assert.Same(contact, to.Members.Single());
            Assert.Same(to, contact.Parents.Single());

            data.ContactElements.Remove(contact);
            Assert.Empty(to.Members);
            to.AddContact(contact);
            to.RemoveContact(contact);
            Assert.Empty(data.ContactElements);
        }

        // A call event rings the contact's phone; the end event takes the call out again.
        [Fact]
        public void ACallRingsTheContactUntilItEnds()
        {
            var data = new DataContext();
            var employee = new EmployeeElement(new Employee { ID = 3, Name = "Bo" }, data);
            var phone = new PhoneItem1(new Communicator.Services.DTO.PhoneItem { Extension = "201" }, data);
            employee.AddPhone(phone);

            var talk = new TalkItem(new CallEvent { Extension = "201", Channel = "c1", CallType = SpeakingEnum.Incoming }, phone, data);
            Assert.Equal(EnumCallStatus.Ringing, employee.CallStatus);
            Assert.Same(talk, data.TalkItemDictionary["c1"]);

            phone.OnEndEvent(talk);
            phone.RemoveTalkItem(talk);
            Assert.Equal(EnumCallStatus.Waiting, employee.CallStatus);
            Assert.Empty(data.TalkItemDictionary);
        }

        // The calendar handler starts once the contacts and the exchange's live states are loaded,
        // whichever comes last.
        [Fact]
        public void TheLoadingEventTellsWhenContactsAndHistoryEventsAreLoaded()
        {
            var data = new DataContext();
            var seen = new List<List<LoadableData>>();
            data.LoadingProgressChangedEvent += (oldValue, newValue, loaded) => seen.Add(loaded);

            data.AsteriskStatesCompleted = true;
            data.LoadedData.Add(LoadableData.Employees);
            data.LoadedData.Add(LoadableData.Phones);
            Assert.DoesNotContain(seen, l => l.Contains(LoadableData.ContactElements));

            data.LoadedData.Add(LoadableData.CustomContacts);
            var last = seen.Last();
            Assert.Contains(LoadableData.ContactElements, last);
            Assert.Contains(LoadableData.HistoryEvents, last);
        }
    }
}
