/*
 * Drives contact features of MainWindowViewModel through the shared ProgramFixture: the tree
 * search, custom groups and contacts, adding callers to My Contacts, and the CSV and Google
 * imports. Private command bodies are invoked by reflection through Run, which answers input boxes
 * and file dialogs from a queue of prepared strings via the MVVM Light messenger. Results are
 * checked both in the view-model tree and in the backend record store. Waits poll because the
 * program updates on other threads. Each test removes what it created, since every test class
 * shares one running program.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Extensions.Configuration;
using Models;
using ViewModels.Messages;
using Xunit;
using Contact = Communicator.Services.DTO.Contact;
using ContactGroup = Communicator.Services.DTO.ContactGroup;

namespace Communicator.Tests.ViewModels
{
    /// <summary>Contacts tree search, custom groups and contacts and the CSV and Google imports against the stand-ins.</summary>
    [Trait("Fixture", "Program")]
    public class ContactJobTests : IClassFixture<ProgramFixture>
    {
        private readonly ProgramFixture program;

        public ContactJobTests(ProgramFixture program)
        {
            this.program = program;
        }

        private IEnumerable<IGroupNode> Groups => program.Global.CurrentContext.DataContext.Groups;

        /// <summary>
        /// Copies every backend record of type T while holding the store's gate, so a concurrent
        /// save cannot change the list during the copy.
        /// </summary>
        private List<T> Stored<T>()
        {
            lock (program.Backend.Store.Gate)
                return program.Backend.Store.Records.OfType<T>().ToList();
        }

        /// <summary>Runs a private command body of MainWindowViewModel, answering its input boxes and file dialog.</summary>
        private void Run(string method, object argument, params string[] answers)
        {
            // Each prompt takes the next answer in order. A prompt beyond the prepared answers
            // makes Dequeue throw on the empty queue.
            var queue = new Queue<string>(answers);
            // A fresh token lets Unregister remove exactly these two handlers and no others on
            // Messenger.Default.
            object token = new object();
            Messenger.Default.Register<ShowInputMessage>(token, m => m.Result = queue.Dequeue());
            Messenger.Default.Register<OpenFileDialogMessage>(token, m => m.Result = queue.Dequeue());
            try
            {
                var body = typeof(global::ViewModels.MainWindowViewModel).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic);
                // A null argument invokes a parameterless body; any other value is passed as its
                // single parameter.
                object run = body.Invoke(program.Main, argument == null ? new object[0] : new[] { argument });
                // A Task result is waited on for up to 5 seconds. Otherwise the test polls until
                // every answer has been used, since the prompts may come from other threads.
                Assert.True(run is Task task ? task.Wait(5000) : ProgramFixture.Wait(() => queue.Count == 0));
                // Leftover answers mean the command asked fewer questions than the test expected.
                Assert.Empty(queue);
            }
            finally
            {
                Messenger.Default.Unregister(token);
            }
        }

        [Fact]
        public void SearchNarrowsTheTreeToTheMatches()
        {
            try
            {
                // The search matches both names and numbers: "ben" leaves one group holding only
                // Ben Cole, and the number string leaves only Erik Lund.
                program.Global.SearchTxt = "ben";
                Assert.Equal(new[] { "Ben Cole" }, Assert.Single(program.Global.Elements).Members.Select(m => m.Name));
                program.Global.SearchTxt = "40000001";
                Assert.Equal(new[] { "Erik Lund" }, Assert.Single(program.Global.Elements).Members.Select(m => m.Name));
            }
            finally
            {
                // Resetting the search in finally restores the full tree for later tests, which
                // the Customers check confirms.
                program.Global.SearchTxt = "";
            }
            Assert.Contains(program.Global.Elements, g => g.Name == "Customers");
        }

        [Fact]
        public void NewGroupAndContactAreSavedAndDeleted()
        {
            program.Global.SelectedGroup = null;
            Run("NewGroupCommandExecute", null, "Suppliers");
            var group = (ContactGroupNode)Assert.Single(Groups, g => g.Name == "Suppliers");
            Assert.Contains(program.Global.Elements, g => g == group);
            Assert.Contains(Stored<ContactGroup>(), g => g.ID == group.ID && g.EmployeeID == 101);
            // The fresh custom group must accept new contacts for the steps below.
            Assert.True(program.Main.NewContactCommand.CanExecute(group));

            // A new contact opens as new: Cancel drops it again.
            var edit = program.Locator.EditContactViewModel;
            Run("NewContactCommandExecute", group, "Dora Eng");
            var draft = (ContactElement)Assert.Single(group.Members);
            // ContactToEdit is set on another thread, hence the poll. The draft stays IsNew until
            // it is saved.
            Assert.True(ProgramFixture.Wait(() => program.Global.ContactToEdit == draft && draft.IsNew));
            edit.Load();
            edit.Cancel();
            Assert.Empty(group.Members);
            Assert.DoesNotContain(Stored<Contact>(), c => c.ID == draft.ID);

            Run("NewContactCommandExecute", group, "Dora Eng");
            var contact = (ContactElement)Assert.Single(group.Members);
            Assert.Equal("Dora Eng", contact.Name);
            // The element wraps the same DTO object that sits in the group's DTO Contacts list.
            Assert.Same(contact.DTO, Assert.Single(group.DTO.Contacts));
            Assert.Contains(Stored<Contact>(), c => c.ID == contact.DTO.ID && c.ContactGroupID == group.ID);

            // The group's record holds its members only: a rename (a save of the group) brings back no deleted contact.
            Run("DeleteContactCommandExecute", contact);
            Assert.Empty(group.Members);
            Run("RenameGroupCommandExecute", group, "Vendors");
            // The rename is saved asynchronously, so the test polls for the new name before
            // checking for leftover contacts.
            Assert.True(ProgramFixture.Wait(() => Stored<ContactGroup>().Any(g => g.ID == group.ID && g.GroupName == "Vendors")));
            Assert.DoesNotContain(Stored<Contact>(), c => c.ContactGroupID == group.ID);

            Run("DeleteGroupCommandExecute", group);
            Assert.DoesNotContain(group, Groups);
            // The deletion also reaches the store off the calling thread.
            Assert.True(ProgramFixture.Wait(() => Stored<ContactGroup>().All(g => g.ID != group.ID)));
        }

        [Fact]
        public void AddToMyContactsKeepsTheGroupOpenToEditsAndStoresEachContactOnce()
        {
            var data = program.Global.CurrentContext.DataContext;
            var edit = program.Locator.EditContactViewModel;
            // A call-history entry built from a CDR supplies the caller's number and name. The My
            // Contacts group is then looked up by name.
            Run("AddToMyContactsCommandExecute", new CallHistoryItem(new Communicator.Services.DTO.CDR { Src = "+4540000901", SrcName = "Finn Hald" }, data, false));
            var group = (ContactGroupNode)Groups.Single(g => g.Name == "My Contacts");
            try
            {
                var finn = (ContactElement)Assert.Single(group.Members);
                Assert.True(ProgramFixture.Wait(() => program.Global.ContactToEdit == finn));
                edit.Load();
                // Saving the opened contact must succeed and must leave the group and contact
                // editable.
                Assert.True(edit.Save());
                Assert.True(program.Main.NewContactCommand.CanExecute(group));
                Assert.True(program.Main.EditContactCommand.CanExecute(finn));

                Run("AddToMyContactsCommandExecute", new CallHistoryItem(new Communicator.Services.DTO.CDR { Src = "+4540000902", SrcName = "Gry Holm" }, data, false));
                Assert.Equal(new[] { "Finn Hald", "Gry Holm" }, Stored<Contact>().Where(c => c.ContactGroupID == group.ID).Select(c => c.ContactName).OrderBy(n => n));
                // Finn has exactly one stored phone after the save and the second add.
                Assert.Single(Stored<Communicator.Services.DTO.ContactPhone>(), p => p.ContactID == finn.ID);
            }
            finally
            {
                // Removing the group in finally keeps My Contacts empty for the next run of this
                // test in the shared program.
                program.Global.CurrentContext.CommunicatorHandler.RemoveCustomContact(group);
            }
        }

        [Fact]
        public void CsvImportSavesAGroupOfTheContactsWithNumbers()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            // Semicolon-separated with a header row. The quoted name keeps its inner semicolon,
            // "+45" and the spaces are stripped to 12345678, and the row without a number is
            // dropped.
            File.WriteAllText(path, "Phone;Name;Company\n+45 12 34 56 78;\"Lund; Erik\";Acme\n;No Number;Acme\n", System.Text.Encoding.UTF8);
            try
            {
                // The path answers the file dialog and "Imported" answers the group-name box, in
                // that order.
                Run("ImportContactsFromCSV", null, path, "Imported");
            }
            finally
            {
                File.Delete(path);
            }
            ContactGroup saved = Assert.Single(Stored<ContactGroup>(), g => g.GroupName == "Imported");
            try
            {
                // A single contact in the group shows that the numberless row was skipped.
                Contact contact = Assert.Single(Stored<Contact>(), c => c.ContactGroupID == saved.ID);
                Assert.Equal("Lund; Erik", contact.ContactName);
                Assert.Equal("Acme", contact.CustomCompanyName);
                Assert.Contains(Stored<Communicator.Services.DTO.ContactPhone>(), p => p.ContactID == contact.ID && p.Extension == "12345678");
                // The tree may show the imported group later than the store, so it is polled.
                Assert.True(ProgramFixture.Wait(() => Groups.Any(g => g.Name == "Imported" && g.Members.Any(m => m.Name == "Lund; Erik"))));
            }
            finally
            {
                program.Global.CurrentContext.CommunicatorHandler.RemoveCustomContact(Groups.First(g => g.ID == saved.ID));
            }
        }

        [Fact]
        public void GoogleImportSavesTheAccountsContacts_ClosingTheWindowEndsTheWait()
        {
            var settings = SimpleIoc.Default.GetInstance<IConfiguration>();
            foreach (var (name, path) in new[] { ("GoogleAuthURL", "/google/auth"), ("GoogleTokenURL", "/google/token"), ("GooglePeopleURL", "/google") })
                settings[name] = program.Http.BaseUrl + path;
            object token = new object();
            Task<string> page = null;
            // The log-in window's browser follows the sign-in to the program's listener and shows its page.
            Messenger.Default.Register<OpenGoogleLoginWindowMessage>(token, m => page = new HttpClient().GetStringAsync(m.Message));
            try
            {
                // The import waits for the sign-in, so it finishes only after the fetched page has
                // reached the program's listener.
                Assert.True(program.Main.ImportGoogleContacts().Wait(10000));
            }
            finally
            {
                Messenger.Default.Unregister(token);
            }
            // page.Result blocks until the page text has arrived.
            Assert.Contains("Success: anna.berg@google.test", page.Result);
            // The Google group is found by its GroupKey, not by its name.
            ContactGroup saved = Assert.Single(Stored<ContactGroup>(), g => g.GroupKey == "google_contacts");
            try
            {
                Assert.True(ProgramFixture.Wait(() => Groups.Any(g => g.ID == saved.ID && g.Members.Any(m => m.Name == "Per Vang"))));
                // The stored names show that a contact's company is appended to the name after a
                // comma.
                Assert.Equal(new[] { "Olga Holm, Holm ApS", "Per Vang" }, Stored<Contact>().Where(c => c.ContactGroupID == saved.ID).Select(c => c.ContactName).OrderBy(n => n));
                // The window closed with no sign-in (MainWindow then sends the response message): the import ends at once.
                Messenger.Default.Register<OpenGoogleLoginWindowMessage>(token, m => Messenger.Default.Send(new GoogleAuthenticationResponseMessage()));
                Assert.True(program.Main.ImportGoogleContacts().Wait(5000));
            }
            finally
            {
                Messenger.Default.Unregister(token);
                // Unregistering before the removal means no late window message reaches the test's
                // handler.
                program.Global.CurrentContext.CommunicatorHandler.RemoveCustomContact(Groups.First(g => g.ID == saved.ID));
            }
        }
    }
}
