/*
 * Exercises call control in the one program run that ProgramFixture shares. Actions go either
 * straight to the backend's services or through GlobalPhoneControl. Each test then polls with
 * ProgramFixture.Wait until the resulting events have updated the phone items, queue elements and
 * agents in the data context. Extension 201 is the logged-in user's default phone and 202 belongs
 * to another employee. Tests that change employee settings or the command center restore them in
 * finally and hang up any calls left over, so the next test starts with idle phones.
 */
using System;
using System.Linq;
using Communicator.Services.DTO.RunProgramDTOs;
using Models;
using ViewModels.Globals;
using Xunit;

namespace Communicator.Tests.ViewModels
{
    /// <summary>Live events, transfer, pause, call forward and queue membership through GlobalPhoneControl and the event handler, against the stand-ins.</summary>
    [Trait("Fixture", "Program")]
    public class PhoneJobTests : IClassFixture<ProgramFixture>
    {
        private readonly ProgramFixture program;

        public PhoneJobTests(ProgramFixture program)
        {
            this.program = program;
        }

        private const string Customer = "+4540000001";
        private IGlobalPhoneControl Phones => program.Locator.GlobalPhoneControl;
        /// <summary>
        /// The logged-in contact's default extension, which is 201, as the call forward test shows.
        /// </summary>
        private IPhoneItem MyPhone => program.Global.SelectedContact.DefaultExtension;
        /// <summary>
        /// First throws if no loaded phone has this extension.
        /// </summary>
        private IPhoneItem Phone(string extension) => program.Global.CurrentContext.DataContext.PhoneItems.First(p => p.Extension == extension);
        /// <summary>
        /// Queues are looked up by Name, which holds the queue number such as 500.
        /// </summary>
        private QueueElement Queue(string number) => program.Global.CurrentContext.DataContext.QueueElements.First(q => q.Name == number);

        [Fact]
        public void OtherExtensionsDndAndCallsReachTheTree()
        {
            IPhoneItem ben = Phone("202");
            Assert.True(program.Backend.Services.SetDND(1, "202"));
            // The backend accepts the change at once, but the DND flag reaches the phone item
            // later through events, hence the wait.
            Assert.True(ProgramFixture.Wait(() => ben.Dnd));
            Assert.True(program.Backend.Services.RemoveDND(1, "202"));
            Assert.True(ProgramFixture.Wait(() => !ben.Dnd));

            Assert.True(program.Backend.Services.MakeCall(1, "202", Customer, "Ben", "Erik"));
            Assert.True(ProgramFixture.Wait(() => ben.TalkItems.Any(t => t.OtherNumber == Customer)));
            // Hanging up by the talk's channel ends the call, and the wait below sees the phone's
            // talk list empty.
            Assert.True(program.Backend.Services.HangupCall(1, ben.TalkItems.First().Channel));
            Assert.True(ProgramFixture.Wait(() => ben.TalkItems.Count == 0));
        }

        [Fact]
        public void TransferMovesTheCallerToTheNumberAndHangUpEndsIt()
        {
            Assert.True(program.Main.MakeCall(Customer));
            // Waiting for OtherChannel means the far end of the call exists before the transfer is
            // tried.
            Assert.True(ProgramFixture.Wait(() => MyPhone.TalkItems.Any(t => t.OtherChannel != null)));

            // TransferCall acts on the user's current call and is given only the target extension.
            Assert.True(Phones.TransferCall("202"));

            IPhoneItem ben = Phone("202");
            // Both conditions go in one wait: the user's phone is free and 202 now talks to the
            // customer.
            Assert.True(ProgramFixture.Wait(() => MyPhone.TalkItems.Count == 0 && ben.TalkItems.Any(t => t.OtherNumber == Customer)));
            Assert.True(Phones.HangUpCall(ben.TalkItems.First().Channel));
            Assert.True(ProgramFixture.Wait(() => ben.TalkItems.Count == 0));
        }

        [Fact]
        public void CallByNumberKeepsTheSearchWhenTheUserKeepsIt()
        {
            var settings = program.Global.CurrentContext.CurrentSettings.EmployeeSetting;
            // With KeepSearchOnCall true, MakeCallAndClearSearch leaves the search text as it was;
            // finally sets the setting back to null.
            settings.KeepSearchOnCall = true;
            try
            {
                program.Global.SearchTxt = "ben";
                program.Main.MakeCallAndClearSearch(Customer);
                Assert.Equal("ben", program.Global.SearchTxt);
                Assert.True(ProgramFixture.Wait(() => MyPhone.TalkItems.Any(t => t.OtherNumber == Customer)));
            }
            finally
            {
                settings.KeepSearchOnCall = null;
                program.Global.SearchTxt = "";
                // ToList copies the talks first, because hanging up can change the collection
                // being looped over.
                foreach (var talk in MyPhone.TalkItems.ToList())
                    Phones.HangUpCall(talk.Channel);
            }
            Assert.True(ProgramFixture.Wait(() => MyPhone.TalkItems.Count == 0));
        }

        [Fact]
        public void AttendedTransferCancelsBackAndCompletesToTheConsultedPhone()
        {
            var settings = program.Global.CurrentContext.CurrentSettings.EmployeeSetting;
            settings.HandleAllTransfersOnBackend = true;
            IPhoneItem ben = Phone("202");
            try
            {
                Assert.True(program.Main.MakeCall(Customer));
                Assert.True(ProgramFixture.Wait(() => MyPhone.TalkItems.Count == 1));
                Assert.True(Phones.StartAttendedTransferCall("202", MyPhone));
                // While the transfer is being set up, the user's phone holds two talks, the
                // customer and the consultation with 202, and 202 holds one.
                Assert.True(ProgramFixture.Wait(() => MyPhone.TalkItems.Count == 2 && ben.TalkItems.Count == 1));
                Assert.True(Phones.CancelAttendedTransfer(MyPhone.Extension));
                // Cancelling ends the consultation and leaves the user with only the customer
                // call.
                Assert.True(ProgramFixture.Wait(() => MyPhone.TalkItems.Count == 1 && ben.TalkItems.Count == 0));

                Assert.True(Phones.StartAttendedTransferCall("202", MyPhone));
                Assert.True(ProgramFixture.Wait(() => MyPhone.TalkItems.Count == 2 && ben.TalkItems.Count == 1));
                // Completing joins the customer to 202 and frees both of the user's talks.
                Assert.True(Phones.CompleteTransfer(MyPhone.Extension));
                Assert.True(ProgramFixture.Wait(() => MyPhone.TalkItems.Count == 0 && ben.TalkItems.Any(t => t.OtherNumber == Customer)));
            }
            finally
            {
                settings.HandleAllTransfersOnBackend = null;
                foreach (var talk in MyPhone.TalkItems.Concat(ben.TalkItems).ToList())
                    Phones.HangUpCall(talk.Channel);
            }
            Assert.True(ProgramFixture.Wait(() => MyPhone.TalkItems.Count == 0 && ben.TalkItems.Count == 0));
        }

        [Fact]
        public void BridgeWithNoPhoneUnderAlternativeControlIsRefused()
        {
            var settings = program.Global.CurrentContext.CurrentSettings.EmployeeSetting;
            var before = program.Global.CommandCenter;
            // A desk phone that refuses every command except answering, together with
            // AlternativePhoneControl, is the setup in which BridgeChannels(null) must return
            // false rather than throw.
            program.Global.CommandCenter = new DeskPhone();
            settings.AlternativePhoneControl = true;
            try
            {
                Assert.False(Phones.BridgeChannels(null));
            }
            finally
            {
                settings.AlternativePhoneControl = null;
                program.Global.CommandCenter = before;
            }
        }

        [Fact]
        public void RunProgramWithOnlyAHeldCallAsksForACall()
        {
            Assert.True(program.Main.MakeCall(Customer));
            Assert.True(ProgramFixture.Wait(() => MyPhone.TalkItems.Count == 1));
            try
            {
                // Putting the only call on hold leaves the user with no active call when the
                // program is run by hand.
                MyPhone.TalkItems.First().OnHold = true;
                var ticket = new RunProgram(new RunProgramDTO { Name = "Open ticket" }, program.Global.CurrentContext.DataContext);
                // Record.Exception returns null when nothing is thrown; the test requires only
                // that the call does not throw synchronously in this case.
                Assert.Null(Record.Exception(() => program.Main.RunProgramManuelAsync(ticket)));
            }
            finally
            {
                foreach (var talk in MyPhone.TalkItems.ToList())
                    Phones.HangUpCall(talk.Channel);
            }
            Assert.True(ProgramFixture.Wait(() => MyPhone.TalkItems.Count == 0));
        }

        [Fact]
        public void TakeFromQueueMovesTheWaitingCallerToMyPhone()
        {
            var waiting = program.Global.CurrentContext.DataContext.QueueWaitingItems;
            // The backend puts a waiting caller in queue 500; the program sees it only after the
            // queue event arrives.
            Assert.True(program.Backend.Services.QueueOutgoingCall(1, "500", Customer));
            Assert.True(ProgramFixture.Wait(() => waiting.Any(w => w.Queue == Queue("500"))));

            // The first waiting item is taken by extension 201, after which the waiting list must
            // be empty.
            Assert.True(Phones.TakeCall(waiting.First().Channel, "201"));

            Assert.True(ProgramFixture.Wait(() => !waiting.Any() && MyPhone.TalkItems.Any(t => t.OtherNumber == Customer)));
            Assert.True(Phones.HangUpCall(MyPhone.TalkItems.First().Channel));
            Assert.True(ProgramFixture.Wait(() => MyPhone.TalkItems.Count == 0));
        }

        [Fact]
        public void PauseOnTheDefaultExtensionPausesItsQueueAgents()
        {
            try
            {
                // Pausing the default extension also pauses its agent entry in queue 500.
                Assert.True(Phones.SetPauseOnDefaultExtension(true));
                Assert.True(ProgramFixture.Wait(() => MyPhone.Pause && Queue("500").QueueAgents.Single(a => a.Phone == MyPhone).Paused));
                // Pausing a phone that is already paused returns false.
                Assert.False(Phones.SetPauseOnDefaultExtension(true));
            }
            finally
            {
                // Unpausing in finally leaves the phone active for later tests; the wait after it
                // checks that both flags are clear.
                Phones.SetPauseOnDefaultExtension(false);
            }
            Assert.True(ProgramFixture.Wait(() => !MyPhone.Pause && !Queue("500").QueueAgents.Single(a => a.Phone == MyPhone).Paused));
        }

        [Fact]
        public void CallForwardShowsOnThePhone()
        {
            // Forwards 201 to 202; the Cfw value on the phone item follows later through events.
            Assert.True(Phones.SetCallForward("201", "202"));
            Assert.True(ProgramFixture.Wait(() => MyPhone.Cfw == "202"));
            Assert.True(Phones.RemoveCallForward("201"));
            Assert.True(ProgramFixture.Wait(() => MyPhone.Cfw == null));
        }

        [Fact]
        public void AddToQueueAndRemoveFromQueueChangeItsAgents()
        {
            QueueElement sales = Queue("501");
            // Priority 0 is accepted, while the range test at the end shows that 100 and -1 are
            // refused.
            Assert.True(Phones.AddMemberToQueue("501", "201", 0));
            Assert.True(ProgramFixture.Wait(() => sales.QueueAgents.Any(a => a.Phone == MyPhone)));

            // Removal takes the agent object itself rather than a queue and an extension.
            Assert.True(Phones.RemoveMemberFromQueue(sales.QueueAgents.First(a => a.Phone == MyPhone)));

            // The agent must leave both the queue's own list and the context-wide QueueAgents, so
            // queue 501 ends with no agents at all.
            Assert.True(ProgramFixture.Wait(() => !sales.QueueAgents.Any() && !program.Global.CurrentContext.DataContext.QueueAgents.Any(a => a.Queue == sales)));
        }

        [Fact]
        public void AnswerPicksUpTheRingingPhoneThroughItsCommandCenter()
        {
            var desk = new DeskPhone();
            var before = program.Global.CommandCenter;
            program.Global.CommandCenter = desk;
            try
            {
                // A call from 202 to 201 makes the user's phone ring, so AnswerCall has an
                // alerting call to pick up.
                Assert.True(program.Backend.Services.MakeCall(1, "202", "201", "Ben", "Anna"));
                Assert.True(ProgramFixture.Wait(() => MyPhone.CallStatus == EnumCallStatus.Alerting));
                Assert.True(Phones.AnswerCall());
                Assert.Equal("127.0.0.1", desk.Answered);
            }
            finally
            {
                program.Global.CommandCenter = before;
                foreach (var talk in MyPhone.TalkItems.ToList())
                    Phones.HangUpCall(talk.Channel);
            }
            Assert.True(ProgramFixture.Wait(() => MyPhone.TalkItems.Count == 0 && Phone("202").TalkItems.Count == 0));
        }

        /// <summary>A desk phone's HTTP control as the program commands it: only answering is taken.</summary>
        private sealed class DeskPhone : global::Communicator.Commands.IPhoneCommandCenter
        {
            /// <summary>
            /// Holds the IP address from the last answer, which the answer test reads back.
            /// </summary>
            public string Answered;
            public bool AnswerCall(string ipAddress, bool headset) { Answered = ipAddress; return true; }
            /// <summary>
            /// All the other commands report failure, and CheckConnection reports the phone as
            /// reachable.
            /// </summary>
            public bool MakeCall(string ipAddress, string number) => false;
            public bool HangUpCall(string ipAddress) => false;
            public bool HoldCall(string ipAddress) => false;
            public bool RejectCall(string ipAdress) => false;
            public bool CheckConnection(string ipAdress) => true;
            public bool StartAttendedTransfer(string ipAddress, string number) => false;
            public bool CompleteAttendedTransfer(string ipAddress) => false;
            public bool CancelAttendedTransfer(string ipAddress) => false;
            public bool TransferCall(string ipAddress, string number) => false;
        }

        [Fact]
        public void AddToQueueRefusesAPriorityOutOfRange()
        {
            // Priority 100 throws for AddMemberToQueue, and -1 throws for AddMemberToLinearQueue.
            Assert.Throws<ArgumentOutOfRangeException>(() => Phones.AddMemberToQueue("501", "201", 100));
            Assert.Throws<ArgumentOutOfRangeException>(() => Phones.AddMemberToLinearQueue("501", "201", -1));
        }
    }
}
