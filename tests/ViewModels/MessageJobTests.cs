/*
 * Drives the messaging view models of the single program run that ProgramFixture shares. Each test
 * acts on a view model taken from the fixture's locator. It then checks the view model's own
 * collections and the backend store, which it reads under the store's Gate lock. SMS sends are
 * confirmed by fetching the gateway's sent log over HTTP through SentSms. Data a test adds stays
 * for the rest of the run, so lookups rely on fresh GUIDs, distinct texts or Any/Contains rather
 * than exact totals.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using BackendService.WCF.DataService.Contracts;
using Chat.Services.DTO.Messages;
using Communicator.Services.DTO;
using ContactPhone = Communicator.Services.DTO.ContactPhone;
using MessageTemplate = Communicator.Services.DTO.MessageTemplate;
using Message = Chat.Services.DTO.Message;
using MessageType = Chat.Services.DTO.MessageType;
using Models;
using ViewModels;
using Xunit;

namespace Communicator.Tests.ViewModels
{
    /// <summary>SMS log and resend, templates, phone book with group SMS and chat, through the view models against both stand-ins.</summary>
    [Trait("Fixture", "Program")]
    public class MessageJobTests : IClassFixture<ProgramFixture>
    {
        /// <summary>
        /// xUnit hands the same fixture to every test in the class, and the fixture starts the
        /// program only once per process.
        /// </summary>
        private readonly ProgramFixture program;

        public MessageJobTests(ProgramFixture program)
        {
            this.program = program;
        }

        /// <summary>
        /// Read again on each access, so it always follows the data context the program currently
        /// holds for the logged-in session.
        /// </summary>
        private IDataContext Data => program.Global.CurrentContext.DataContext;

        /// <summary>
        /// Employee 102 among the loaded contact elements; First throws if the company data has no
        /// such employee.
        /// </summary>
        private EmployeeElement Ben => Data.ContactElements.OfType<EmployeeElement>().First(e => e.ID == 102);

        /// <summary>
        /// Returns the gateway's sent-SMS record as raw text; the tests only search it for
        /// substrings, so its layout is never relied on.
        /// </summary>
        private async Task<string> SentSms()
        {
            using (var http = new HttpClient())
            {
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", "anna-token");
                return await http.GetStringAsync(program.Http.BaseUrl + "/gateway/SMS/v1/Sent");
            }
        }

        [Fact]
        public async Task ResendSendsTheBatchAgain()
        {
            // A fresh batch id keeps these rows apart from any batch already in the shared store.
            var batch = Guid.NewGuid();
            // Writes to the shared store go under its Gate lock. The loop adds two rows with the
            // same BatchID, which form one batch: IDs 901 and 902, sent to numbers ending 11 and
            // 12.
            lock (program.Backend.Store.Gate)
                for (int i = 1; i <= 2; i++)
                    program.Backend.Store.SMSBatches.Add(new SMSBatch { ID = 900 + i, BatchID = batch, CompanyID = 1, From = "Demo A", To = "+454000001" + i, Message = "Office closed Friday", SentTime = DateTime.UtcNow });
            // Gives the selected contact a mobile number to send SMS from before the log is
            // loaded.
            program.Global.SelectedContact.MobileForSMS = Data.PhoneItems.First(p => p.IsMobile && p.Mobile != null);
            var sms = program.Locator.SMSViewModel;
            // The log loads asynchronously, so the next line polls until the batch entry appears.
            sms.LoadSmsLog();
            Assert.True(ProgramFixture.Wait(() => sms.SmsLog.Any(l => l.IsBatchSMS && l.DTO.Message == "Office closed Friday")));
            sms.SelectedSmsLog = sms.SmsLog.First(l => l.IsBatchSMS && l.DTO.Message == "Office closed Friday");
            // Selecting the batch entry gives one detail per stored row, so two here.
            Assert.Equal(2, sms.SelectedSmsLog.SMSDetails.Count);
            // Single messages that are not part of a batch appear in the same log with IsBatchSMS
            // false.
            Assert.Contains(sms.SmsLog, l => !l.IsBatchSMS && l.DTO.To == "+4520000102");

            // The NotifySMS callback is attached before the send command runs, so a reply that
            // comes back quickly is not missed.
            sms.ReSendSMS();
            var sent = new TaskCompletionSource<bool>();
            // NotifySMS receives the send outcome; SetResult completes the task with it and would
            // throw if it were called a second time.
            sms.NotifySMS = sent.SetResult;
            sms.SendSmsCommand.Execute(null);

            // If no result arrives within five seconds, Wait returns false and && skips reading
            // Result, which would otherwise block.
            Assert.True(sent.Task.Wait(5000) && sent.Task.Result);
            string log = await SentSms();
            // Numbers are matched without the leading plus, so the check holds whether or not the
            // log keeps it.
            Assert.Contains("4540000011", log);
            Assert.Contains("4540000012", log);
            Assert.Contains("Office closed Friday", log);
        }

        [Fact]
        public async Task NewTemplateIsSavedAndListed()
        {
            // The view model comes from the shared locator, so templates saved earlier in the run
            // stay in its list.
            var templates = program.Locator.MessageTemplatesViewModel;
            // Opening the editor with null sets it up for a new template, which the save below
            // creates with a fresh ID.
            templates.OpenEditor(null);
            templates.Name = "Back at nine";
            templates.Text = "I am back at 9.";

            Assert.True(await templates.Save());

            // A positive ID shows the backend assigned one; 101 is the employee who sends the chat
            // replies in this run.
            Assert.Contains(templates.Templates, t => t.DTO.Name == "Back at nine" && t.DTO.EmployeeID == 101 && t.DTO.ID > 0);
            lock (program.Backend.Store.Gate)
                Assert.Contains(program.Backend.Store.Records.OfType<MessageTemplate>(), t => t.Name == "Back at nine");

            // This name differs from the saved one only by surrounding spaces and letter case, so
            // the refusal shows names are compared trimmed and case-insensitively.
            templates.OpenEditor(null);
            templates.Name = " back at NINE ";
            templates.Text = "Another text";
            Assert.False(await templates.Save());
            // A refused save returns false and fills Errors rather than throwing.
            Assert.NotEmpty(templates.Errors);
        }

        [Fact]
        public async Task PhonebookContactGetsTheGroupSms()
        {
            var book = program.Locator.PhonebookViewModel;
            book.OpenEditor(null);
            book.EditContact.ContactName = "Zoe Lake";
            // The mobile number is stored in Extension with IsMobile set, and that is what
            // SMSNumbers lists further down.
            book.EditPhones.Add(new ContactPhone { Name = "Mobile", Extension = "+4540000077", IsMobile = true });

            Assert.True(book.SaveContact());

            Assert.Contains(book.Contacts, c => c.Name == "Zoe Lake");
            lock (program.Backend.Store.Gate)
                Assert.Contains(program.Backend.Store.Records.OfType<Contact>(), c => c.ContactName == "Zoe Lake");
            // The lower-case search against the capitalised name must narrow SMSNumbers to exactly
            // this contact's one mobile number.
            book.SearchText = "zoe";
            Assert.Equal(new[] { "+4540000077" }, book.SMSNumbers);
            book.SMSFrom = "Demo A";
            book.SMSText = "Your order is ready";
            // The group send carries SMSText from SMSFrom to each number in SMSNumbers.
            Assert.True(await book.SendGroupSMS());
            string log = await SentSms();
            Assert.Contains("4540000077", log);
            Assert.Contains("Your order is ready", log);
        }

        [Fact]
        public void ChatWithBenShowsUnreadAndSendsText()
        {
            var chats = program.Locator.ChatViewModel;
            // The chat client connects on other threads after log-in, so the test waits for
            // Connected before using it.
            Assert.True(ProgramFixture.Wait(() => chats.ChatService?.ChatServiceClient?.State == WCFState.Connected));
            // Every stored chat gets the current time as LastActivity before Start reads the chat
            // list again.
            lock (program.Backend.Store.Gate)
                program.Backend.Store.Chats.ForEach(c => c.LastActivity = DateTime.UtcNow);
            ((global::ViewModels.Handlers.ChatServiceHandler)chats.ChatService).Start(); // reads the chats as at log-in
            Assert.Contains(chats.Chats, c => c.ID == 1 && c.Name == "Anna and Ben");
            lock (program.Backend.Store.Gate)
                program.Backend.Store.ChatMessages.Add(new Message { MessageID = Guid.NewGuid(), ChatID = 1, SenderID = 102, Sent = DateTime.UtcNow, Text = MessageCoder.EncodeText("Are you in?") });

            // Opening a chat with employee 102 brings up the window for chat 1, the chat the two
            // employees share.
            chats.OpenChat(Ben);

            var window = chats.OpenWindows.Single(w => w.Chat.ID == 1);
            Assert.True(ProgramFixture.Wait(() => window.Chat.Messages.Any(m => m.Text == "Are you in?")));
            // At least one, since the message from employee 102 arrived before the reply; earlier
            // tests may have left more.
            Assert.True(chats.UnreadMessegesCount >= 1);
            window.MessageText = "Hi Ben";
            window.SendMessage();
            Assert.True(ProgramFixture.Wait(() => window.Chat.Messages.Any(m => m.Text == "Hi Ben" && m.SenderID == 101)));
            // A successful send clears the input box.
            Assert.Equal(string.Empty, window.MessageText);
            lock (program.Backend.Store.Gate)
                Assert.Contains(program.Backend.Store.ChatMessages, m => m.ChatID == 1 && m.SenderID == 101);
        }

        [Fact]
        public async Task ChatAttachmentSentIsDownloaded()
        {
            var chats = program.Locator.ChatViewModel;
            Assert.True(ProgramFixture.Wait(() => chats.ChatService?.ChatServiceClient?.State == WCFState.Connected));
            chats.OpenChat(Ben);
            var window = chats.OpenWindows.Single(w => w.Chat.ID == 1);
            // A random file name keeps the downloaded file from clashing with any file left from
            // an earlier run.
            string name = Guid.NewGuid().ToString("N") + ".txt";
            // Streams and paths pair up by index; the download keeps only the file name, without
            // the folder part.
            window.SendFiles(new Stream[] { new MemoryStream(new byte[] { 1, 2, 3 }) }, new[] { Path.Combine("folder", name) });
            Assert.True(ProgramFixture.Wait(() => window.Chat.Messages.Any(m => m.Type == MessageType.Attachment && m.SenderID == 101)));

            // Last picks the newest attachment, the one just sent, even if chat 1 already holds
            // others.
            string path = await window.DownloadAttachment(window.Chat.Messages.Last(m => m.Type == MessageType.Attachment));
            try
            {
                Assert.Equal(name, Path.GetFileName(path));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(path));
            }
            finally
            {
                // Deleting in finally removes the downloaded copy even when an assertion fails.
                if (path != null) File.Delete(path);
            }
        }
    }
}
