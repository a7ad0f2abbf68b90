/*
 * Runs the program's main jobs end to end through the shared ProgramFixture: login and company
 * loading, placing and hanging up a call, do-not-disturb from the phone control and from a program
 * argument, changing the user's state, sending an SMS and opening the queue script editor. Most
 * tests drive a view model or handler and then poll with ProgramFixture.Wait, because the effect
 * arrives asynchronously. Tests that change the company list, DND or the argument table put them
 * back afterwards, since later tests reuse the same program.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using Models;
using ViewModels;
using Xunit;

namespace Communicator.Tests.ViewModels
{
    /// <summary>The program's work through the view models and handlers, as the program joins them, against both stand-ins.</summary>
    [Trait("Fixture", "Program")]
    public class ProgramJobTests : IClassFixture<ProgramFixture>
    {
        /// <summary>
        /// xUnit creates one fixture for the whole class and passes it to every test, so state left
        /// by one test is seen by the next.
        /// </summary>
        private readonly ProgramFixture program;

        public ProgramJobTests(ProgramFixture program)
        {
            this.program = program;
        }

        /// <summary>
        /// The selected contact's default extension; the call and DND tests read its talk items and
        /// Dnd flag.
        /// </summary>
        private IPhoneItem MyPhone => program.Global.SelectedContact.DefaultExtension;

        [Fact]
        public void StartLogsInAndLoadsTheCompany()
        {
            // Only checks what the fixture's start-up already did: the login window opened and
            // reported success, and the company, contacts, phones and queues were loaded into the
            // data context.
            IDataContext data = program.Global.CurrentContext.DataContext;
            Assert.True(program.LoginWindowOpened);
            Assert.Equal(LoginResult.Success, program.LoginResult);
            Assert.Equal("Demo Company A", program.Global.CurrentCompany.Name);
            Assert.Equal("Anna Berg", program.Global.SelectedContact.Name);
            Assert.Contains(data.ContactElements, c => c.Name == "Ben Cole");
            Assert.Equal("201", MyPhone.Extension);
            Assert.Contains(data.PhoneItems, p => p.Extension == "202");
            Assert.Contains(data.QueueElements, q => q.Name == "500");
        }

        [Fact]
        public void WithNoSavedCompanyTheEmployeesOwnIsShown()
        {
            IDataContext data = program.Global.CurrentContext.DataContext;
            var companies = data.Companies;
            // SetCurrentCompany is private, so it is reached through reflection; given null it
            // must fall back to the employee's own company.
            MethodInfo setCurrent = typeof(MainWindowViewModel).GetMethod("SetCurrentCompany", BindingFlags.Instance | BindingFlags.NonPublic);
            // Reversing the list keeps the check from passing merely because the employee's
            // company happens to be listed first.
            data.Companies = new ThreadSafeList<Company>(companies.Reverse());
            try
            {
                Assert.True((bool)setCurrent.Invoke(program.Main, new object[] { null }));
                Assert.Equal(program.Global.Employee.CompanyID, program.Global.CurrentCompany.Id);
            }
            finally
            {
                // Restores the original list and reapplies the saved settings so later tests see
                // the company they started with.
                data.Companies = companies;
                setCurrent.Invoke(program.Main, new object[] { program.Main.Settings });
            }
        }

        [Fact]
        public void MakeCallRingsTheOtherExtension()
        {
            Assert.True(program.Main.MakeCall("202"));

            global::Models.Tree.Interfaces.ITalkItem call = null;
            // The lambda assigns the found talk item to call, so once Wait succeeds call holds the
            // item whose other party is 202.
            Assert.True(ProgramFixture.Wait(() => (call = MyPhone.TalkItems.FirstOrDefault(t => t.OtherNumber == "202")) != null));
            // Hanging up by the call's channel also leaves no call behind for other tests; the
            // second Wait checks that the item leaves the list.
            Assert.True(program.Locator.GlobalPhoneControl.HangUpCall(call.Channel));
            Assert.True(ProgramFixture.Wait(() => !MyPhone.TalkItems.Contains(call)));
        }

        [Fact]
        public void DndOnTheDefaultExtensionReachesThePhone()
        {
            Assert.True(program.Locator.GlobalPhoneControl.SetDndOnDefaultExtension(true));
            Assert.True(ProgramFixture.Wait(() => MyPhone.Dnd));
            // Turning DND off again leaves the phone as the other tests expect it.
            Assert.True(program.Locator.GlobalPhoneControl.SetDndOnDefaultExtension(false));
            Assert.True(ProgramFixture.Wait(() => !MyPhone.Dnd));
        }

        [Fact]
        public void SetDndArgumentTurnsDndOn()
        {
            var handler = program.Global.CurrentContext.ProgramArgumentsHandler;
            // The handler's argument table is a private field; putting -setdnd with value on into
            // it makes RunArguments act as if the program had been started with that argument.
            var arguments = (ConcurrentDictionary<string, string>)handler.GetType().GetField("_argumentsDic", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(handler);
            arguments["-setdnd"] = "on";
            try
            {
                handler.RunArguments();
                Assert.True(ProgramFixture.Wait(() => MyPhone.Dnd));
            }
            finally
            {
                // Removes the argument and switches DND off, so a later RunArguments call or DND
                // test does not start with it on.
                arguments.TryRemove("-setdnd", out _);
                program.Locator.GlobalPhoneControl.SetDndOnDefaultExtension(false);
                ProgramFixture.Wait(() => !MyPhone.Dnd);
            }
        }

        [Fact]
        public void ChangeMyStateShowsInTheTree()
        {
            var me = program.Global.SelectedContact;
            // Any state other than the current one is picked, so the change can be observed.
            EmployeeState lunch = program.Main.EmployeeStatesCollection.First(s => s.ID != me.StateEntry.DTO.StateID);

            program.Main.ChangeSelectedStateCommand.Execute(lunch);

            Assert.True(ProgramFixture.Wait(() => me.StateEntry.DTO.StateID == lunch.ID));
        }

        [Fact]
        public async Task SendSmsReachesTheGateway()
        {
            var sms = program.Locator.SMSViewModel;
            var sent = new TaskCompletionSource<bool>();
            // NotifySMS is pointed at the completion source, so awaiting sent.Task waits for the
            // view model's own result.
            sms.NotifySMS = sent.SetResult;
            sms.SmsFrom = "+4520000101";
            sms.SmsTo = "+4540000001";
            sms.SmsText = "Call me back";

            sms.SendSmsCommand.Execute(null);

            Assert.True(await sent.Task);
            using (var http = new HttpClient())
            {
                // The gateway's sent log is read over HTTP with a bearer token; the recipient is
                // matched without its plus sign, so the check passes whether or not the sign was
                // kept.
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", "anna-token");
                string log = await http.GetStringAsync(program.Http.BaseUrl + "/gateway/SMS/v1/Sent");
                Assert.Contains("Call me back", log);
                Assert.Contains("4540000001", log);
            }
        }

        [Fact]
        public void EditLayoutOfAQueueWithNoScriptOpensTheEditor()
        {
            var overview = program.Locator.OverviewViewModel;
            bool opened = false;
            // Replacing the window action records the call instead of opening a window.
            overview.OpenScriptWindowAction = () => opened = true;

            // Wraps the first loaded queue; the test expects it to have no script, so the editor
            // opens with Script still null.
            overview.EditScript(new OverviewQueue(program.Global.CurrentContext.DataContext.QueueElements.First()));

            Assert.True(opened);
            Assert.Null(overview.Script);
        }
    }
}
