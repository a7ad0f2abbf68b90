/*
 * Checks the settings, language, calendar, run-program and call-log jobs against the backend's
 * in-memory store held by the shared ProgramFixture. Tests act through view models or handlers,
 * then read the store under its Gate lock to see what reached the server, or poll with
 * ProgramFixture.Wait for results that arrive later. Private members such as GetCalendars,
 * ReadPage and the Extension setter are reached through reflection. Calendar events and call
 * records a test adds are removed again in finally blocks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BackendService.Contracts.Enums.RunProgramSettings;
using Communicator.Services.DTO;
using Communicator.Services.DTO.RunProgramDTOs;
using GalaSoft.MvvmLight.Messaging;
using Models;
using ViewModels;
using ViewModels.Messages;
using ViewModels.Messages.Calendar;
using Xunit;

namespace Communicator.Tests.ViewModels
{
    /// <summary>Settings save and cancel, language, calendars, run programs and the call log, against the stand-ins.</summary>
    [Trait("Fixture", "Program")]
    public class SettingsJobTests : IClassFixture<ProgramFixture>
    {
        private readonly ProgramFixture program;

        public SettingsJobTests(ProgramFixture program)
        {
            this.program = program;
        }

        /// <summary>
        /// Depth-first search of a settings tree: a setting directly in the group wins; otherwise
        /// each subgroup is searched in order and the first hit is returned, or null when no group
        /// holds the name.
        /// </summary>
        private static Setting Find(SettingGroup group, string name) =>
            group.Settings.FirstOrDefault(s => s.Name == name) ?? group.Groups.Select(g => Find(g, name)).FirstOrDefault(s => s != null);

        private string StoredSetting(string name)
        {
            // Reads the settings tree stored under key 101, the employee id the other tests use,
            // while holding the store's lock; returns null if that tree or the setting is missing.
            lock (program.Backend.Store.Gate)
                return program.Backend.Store.Settings.TryGetValue(101, out var root) ? Find(root, name)?.Value : null;
        }

        [Fact]
        public void SaveStoresTheSettingsOnTheServerAndCancelRestoresThem()
        {
            var settings = program.Locator.SettingsViewModel;
            settings.LoadData();
            // If the property is nullable, comparing with true counts null as false.
            bool shown = settings.Settings.EmployeeSetting.ShowExternalNumbers == true;
            settings.Settings.EmployeeSetting.ShowExternalNumbers = !shown;
            settings.SaveAndCloseCommand.Execute(null);
            // The store keeps the value as text, so it is compared with bool.ToString(), which
            // gives True or False.
            Assert.True(ProgramFixture.Wait(() => StoredSetting("ShowExternalNumbers") == (!shown).ToString()));

            // Second round: both values are changed and then cancelled, so the view model must
            // return to !shown, saved above, and to the holiday flag it had before.
            settings.LoadData();
            settings.Settings.EmployeeSetting.ShowExternalNumbers = shown;
            bool holidays = settings.ShowHolidays;
            settings.ShowHolidays = !holidays;
            settings.CancelCommand.Execute(null);
            Assert.True(ProgramFixture.Wait(() => settings.Settings.EmployeeSetting.ShowExternalNumbers == !shown && settings.ShowHolidays == holidays));
        }

        [Fact]
        public void ChosenLanguageIsReadFromTheServerAndTranslates()
        {
            // Exactly one entry of LanguageInfo.mylanguages may start with da; otherwise Single
            // throws.
            var danish = LanguageInfo.mylanguages.Single(l => l.StartsWith("da"));
            var translations = program.Global.CurrentContext.CommunicatorHandler.GetTranslations(danish);
            try
            {
                // The same message the main window receives makes the translations active; a key
                // with no translation is expected back unchanged.
                Messenger.Default.Send(new MainSetActiveDictionaryMessage(danish, translations));
                Assert.Equal("Advarsel", StaticTranslations.Instance.Translate("Warning"));
                Assert.Equal("Lunch break", StaticTranslations.Instance.Translate("Lunch break"));
            }
            finally
            {
                // Clearing the dictionary in finally keeps the language from carrying into other
                // tests.
                StaticTranslations.Instance.SetDictionary(null, null);
            }
        }

        [Fact]
        public void CalendarEventsOfTheWeekReachTheEmployeesPhone()
        {
            // The event starts an hour from now for employee 101, so the handler's read is
            // expected to include it.
            var ev = new CalendarEvent { ID = "soon", EmployeeID = 101, Title = "Customer visit", StartTime = DateTime.Now.AddHours(1), EndTime = DateTime.Now.AddHours(2) };
            lock (program.Backend.Store.Gate)
                program.Backend.Store.CalendarEvents.Add(ev);
            // A concurrent bag is used because the message handler may run on a thread other than
            // the test's.
            var updated = new ConcurrentBag<IContactNode>();
            Messenger.Default.Register<CalendarUpdateMessage>(this, m => updated.Add(m.ContactElement));
            try
            {
                var handler = program.Global.CurrentContext.CalendarHandler;
                // GetCalendars is private and is invoked directly instead of waiting for the
                // handler to run it on its own.
                handler.GetType().GetMethod("GetCalendars", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(handler, null);

                var anna = program.Global.SelectedContact;
                Assert.True(ProgramFixture.Wait(() => updated.Contains(anna) && anna.DefaultExtension.Calendars.Any(c => c.Title == "Customer visit")));
                // An event titled Team meeting must not be attached to the employee's phone.
                Assert.DoesNotContain(anna.DefaultExtension.Calendars, c => c.Title == "Team meeting");
            }
            finally
            {
                // Unregistering and removing the event keep this test's handler and record out of
                // later tests.
                Messenger.Default.Unregister<CalendarUpdateMessage>(this);
                lock (program.Backend.Store.Gate)
                    program.Backend.Store.CalendarEvents.Remove(ev);
            }
        }

        [Fact]
        public async Task NewRunProgramRuleIsSavedAndListed()
        {
            var runPrograms = program.Locator.RunProgramsViewModel;
            // With no rule selected, SaveEdit is expected to create a new rule, which the
            // assertions below check.
            runPrograms.SelectedRunProgram = null;
            runPrograms.Name = "Open ticket";
            runPrograms.Choice = ProgramType.Url;
            runPrograms.Uri = "http://127.0.0.1/ticket?n=<%CallerNumber%>";
            runPrograms.ScopeType = ScopeType.Personal;

            await runPrograms.SaveEdit();

            global::Models.RunProgram saved = runPrograms.RunPrograms.Single(r => r.Name == "Open ticket");
            lock (program.Backend.Store.Gate)
                Assert.Contains(program.Backend.Store.Records.OfType<RunProgramDTO>(), r => r.Name == "Open ticket" && r.EmployeeID == 101 && r.CompanyID == 1);
            // Setting a tombstone and saving again marks the rule deleted on the server; the run
            // programs are then read again from it.
            saved.DTO.Tombstone = DateTime.Now;
            program.Global.CurrentContext.CommunicatorHandler.SaveDTO(saved.DTO);
            await program.Global.CurrentContext.CommunicatorHandler.GetRunPrograms();
        }

        [Fact]
        public void CallLogReadsTwentyFivePerPage()
        {
            // Adds 30 answered calls to extension 201 for company 1: for i = 1 the record has ID
            // 1001, caller +4540000101 and a start one minute ago, and so on back to ID 1030
            // thirty minutes ago.
            lock (program.Backend.Store.Gate)
                for (int i = 1; i <= 30; i++)
                    program.Backend.Store.CDRs.Add(new CDR { ID = 1000 + i, CompanyID = 1, Src = "+4540000" + (100 + i), Dst = "201", Starttime = DateTime.Now.AddMinutes(-i), Status = "ANSWERED" });
            try
            {
                // The lists are filled through the WPF dispatcher, which Mono lacks: the pages are read as the view model reads them.
                var log = new CallHistoryViewModel(program.Global);
                // Extension has no public setter, so it is written through reflection before any
                // page is read.
                typeof(CallHistoryViewModel).GetProperty("Extension").SetValue(log, "201");
                MethodInfo readPage = typeof(CallHistoryViewModel).GetMethod("ReadPage", BindingFlags.Instance | BindingFlags.NonPublic);
                // ReadPage is called twice with the same argument; the assertions need the two
                // reads together to give 32 different records, so the second read must return
                // records the first did not.
                var first = (List<CallHistoryItem>)readPage.Invoke(log, new object[] { 0 });
                var second = (List<CallHistoryItem>)readPage.Invoke(log, new object[] { 0 });
                // Dropping the view model's Messenger registrations stops it reacting to messages
                // sent by later tests.
                Messenger.Default.Unregister(log);

                // The first read returns a full page of PageSize records.
                Assert.Equal(CallHistoryViewModel.PageSize, first.Count);
                Assert.Equal(32, first.Concat(second).Select(c => c.DTO.ID).Distinct().Count());
            }
            finally
            {
                // Every added record has an ID above 1000, so this removes all of them.
                lock (program.Backend.Store.Gate)
                    program.Backend.Store.CDRs.RemoveAll(c => c.ID > 1000);
            }
        }
    }
}
