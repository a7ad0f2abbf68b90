/*
 * Tests the state scheduling jobs: creating, editing, cancelling and deleting a scheduled state,
 * postponing the current state from the popup, saving a state template and applying it, and
 * reading state history. The Schedule helper drives PhoneAndStateScheduleViewModel through the
 * same windows a user would, then waits until the backend's in-memory store holds a record with
 * the given description. Stored finds that record by description. All tests share one
 * ProgramFixture, so each schedule uses its own description to keep its records apart from the
 * others.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dto = global::Communicator.Services.DTO;
using Models;
using ViewModels;
using Xunit;

namespace Communicator.Tests.ViewModels
{
    /// <summary>Scheduled states, the state-ended popup, state templates and state history, against the stand-ins.</summary>
    [Trait("Fixture", "Program")]
    public class StateJobTests : IClassFixture<ProgramFixture>
    {
        private readonly ProgramFixture program;

        public StateJobTests(ProgramFixture program)
        {
            this.program = program;
        }

        private PhoneAndStateScheduleViewModel Schedules => program.Locator.PhoneAndStateScheduleViewModel;

        /// <summary>
        /// Returns the first stored schedule with this description, or null; tests poll it to see
        /// saves and deletions arrive.
        /// </summary>
        private Dto.EmployeeStateSchedule Stored(string description) =>
            program.Backend.Store.Records.OfType<Dto.EmployeeStateSchedule>().FirstOrDefault(s => s.Description == description);

        /// <summary>Fills the schedule window: Meeting tomorrow for an hour, DND on the first phone at the start, weekly on Mondays, and saves.</summary>
        private void Schedule(string description)
        {
            var vm = Schedules;
            // Called first, as on opening the window, before any field is set.
            vm.OnViewLoaded();
            vm.StartTime = DateTime.Now.AddDays(1);
            // The Interval end option makes the schedule end at EndTime, one hour after StartTime.
            vm.SelectedScheduleEndOption = EnumOnScheduleEnd.Interval;
            vm.EndTime = vm.StartTime.AddHours(1);
            // Start state 3 is checked again in the saved record.
            vm.StateSchedule.StartStateID = 3;
            vm.StateSchedule.Description = description;
            vm.OpenPhoneBeginActionEditWindowCommand.Execute(null);
            // Every offered phone action must have a name before one is picked.
            Assert.All(vm.StateEmployeeScheduleActions, a => Assert.NotEmpty(a.Action.PhoneAction.DTO.Name));
            // Ticks extension 201 and phone action 1; the saved schedule must hold this single
            // pairing as a begin action.
            vm.SelectedPhones.First(p => p.Phone.Extension == "201").IsChecked = true;
            vm.StateEmployeeScheduleActions.First(a => a.Action.PhoneAction.DTO.ID == 1).IsChecked = true;
            vm.AcceptActionCommand.Execute(null);
            vm.OpenRepeatWindowCommand.Execute(null);
            vm.StateSchedule.Recurrence.Monday = true;
            // Accepting the repeat window keeps the Monday recurrence on the schedule before the
            // state window itself is accepted.
            vm.AcceptRepeatCommand.Execute(null);
            vm.AcceptStateCommand.Execute(null);
            // The save reaches the server asynchronously, so the helper waits for the record.
            Assert.True(ProgramFixture.Wait(() => Stored(description) != null));
        }

        [Fact]
        public void ScheduleStateWithPhoneActionAndRepeatIsSaved()
        {
            Schedule("Weekly meeting");

            var saved = Stored("Weekly meeting");
            Assert.Equal(101, saved.EmployeeID);
            Assert.Equal(3, saved.StartStateID);
            Assert.True(saved.Recurrence.Monday);
            // A start time was chosen in the window, yet the stored record is expected to have no
            // planned start time.
            Assert.Null(saved.PlannedStartTime);
            var action = Assert.Single(saved.Actions);
            Assert.Equal(1, action.PhoneActionID);
            Assert.Equal("201", action.Extension);
            Assert.True(action.BeginAction);
        }

        [Fact]
        public void EditThenDeleteScheduledState()
        {
            Schedule("Review");
            var vm = Schedules;
            int oldId = Stored("Review").ID;
            // The ?. and == true make a list that is still null count as not yet loaded.
            Assert.True(ProgramFixture.Wait(() => vm.FutureStateSchedules?.Any(f => f.Schedule.DTO.ID == oldId) == true));

            // An edit that is cancelled (closing the window resets it) leaves the listed schedule as it was.
            var listed = vm.FutureStateSchedules.First(f => f.Schedule.DTO.ID == oldId).Schedule;
            vm.OnEditStateScheduleViewLoaded(listed);
            vm.StateSchedule.Description = "Review cancelled";
            vm.StateSchedule.Recurrence.Sunday = true;
            vm.ResetProperties();
            // The listed schedule keeps its description and recurrence, so changes made on
            // StateSchedule either never reached it or were undone by ResetProperties.
            Assert.Equal("Review", listed.Description);
            Assert.False(listed.Recurrence.Sunday);

            // The schedule is looked up again from the list rather than reusing listed.
            vm.OnEditStateScheduleViewLoaded(vm.FutureStateSchedules.First(f => f.Schedule.DTO.ID == oldId).Schedule);
            vm.StateSchedule.Description = "Review moved";
            vm.AcceptEditedStateScheduleCommand.Execute(null);

            Assert.True(ProgramFixture.Wait(() => Stored("Review moved") != null));
            // The old description is gone from the store, so the edit did not leave the first
            // record beside the new one.
            Assert.Null(Stored("Review"));
            // The list is searched by moved.ID below, so the test does not rely on the edit
            // keeping oldId.
            var moved = Stored("Review moved");
            // The phone action and the Monday recurrence set by Schedule carry over to the edited
            // record.
            Assert.Single(moved.Actions);
            Assert.True(moved.Recurrence.Monday);
            Assert.True(ProgramFixture.Wait(() => vm.FutureStateSchedules?.Any(f => f.Schedule.DTO.ID == moved.ID) == true));

            vm.OnEditStateScheduleViewLoaded(vm.FutureStateSchedules.First(f => f.Schedule.DTO.ID == moved.ID).Schedule);
            vm.DeleteEditedStateScheduleCommand.Execute(null);

            // Deleting must remove the record from the store, not only from the list.
            Assert.True(ProgramFixture.Wait(() => Stored("Review moved") == null));
        }

        [Fact]
        public void PopupPostponesTheCurrentState()
        {
            Dto.EmployeeStateEntry entry;
            // The employee's last-added open entry, with no EndTime, is taken as the current
            // state.
            lock (program.Backend.Store.Gate)
                entry = program.Backend.Store.StateEntries.Last(e => e.EmployeeID == 101 && e.EndTime == null);
            var vm = Schedules;
            vm.OnViewLoaded();
            // Ties the popup to that entry.
            vm.SetStateDTOID(entry.ID);
            vm.SelectedPostponeOption = EnumDuration.FifteenMinutes;

            vm.AcceptPopupStateCommand.Execute(null);

            // The expected end is taken after the command and in UTC; the range from two minutes
            // before to one minute after covers the delay. For example, with expected at 10:15 any
            // planned end from 10:13 to 10:16 passes.
            DateTime expected = DateTime.UtcNow.AddMinutes(15);
            // entry is the store's own object, so this Wait relies on the server updating it in
            // place.
            Assert.True(ProgramFixture.Wait(() => entry.PlannedEndTime != null));
            Assert.InRange(entry.PlannedEndTime.Value, expected.AddMinutes(-2), expected.AddMinutes(1));
        }

        [Fact]
        public void NewStateTemplateIsSavedAndAppliesToASchedule()
        {
            var templates = program.Locator.StateTemplatesViewModel;
            // A no-op close action lets the view model finish without a window.
            templates.CloseActionWindowAction = () => { };
            templates.NewStateTemplateCommand.Execute(null);
            templates.EditStateTemplate.DTO.Name = "Focus";
            templates.EditStateTemplate.DTO.StartStateID = 3;
            // The 45 minutes become the template's duration, checked later as EndTime minus
            // StartTime.
            templates.Minutes = 45;
            templates.SelectedBeginPhones.First(p => p.Phone.Extension == "201").IsChecked = true;
            templates.StateEmployeeScheduleBeginActions.First(a => a.Action.PhoneAction.DTO.ID == 1).IsChecked = true;
            templates.OkEditStateTemplate();

            Assert.True(ProgramFixture.Wait(() => program.Backend.Store.Records.OfType<Dto.EmployeeStateScheduleTemplate>().Any(t => t.Name == "Focus")));
            var saved = program.Backend.Store.Records.OfType<Dto.EmployeeStateScheduleTemplate>().First(t => t.Name == "Focus");
            Assert.Equal(101, saved.EmployeeID);
            Assert.Equal("201", Assert.Single(saved.Actions).Extension);
            StateTemplate focus = null;
            // The template reaches the program's data context asynchronously, so the test waits
            // for one with the saved ID.
            Assert.True(ProgramFixture.Wait(() => (focus = program.Global.CurrentContext.DataContext.StateTemplates.FirstOrDefault(t => t.DTO.ID == saved.ID)) != null));

            var vm = Schedules;
            vm.OnViewLoaded();
            // Selecting the template fills the schedule: start state, duration and a begin action
            // text naming extension 201.
            vm.SelectedTemplate = focus;

            Assert.Equal(3, vm.StateSchedule.StartStateID);
            Assert.Equal(TimeSpan.FromMinutes(45), vm.EndTime - vm.StartTime);
            Assert.Contains("201", vm.BeginActionText);
        }

        [Fact]
        public async Task StateHistoryShowsTheNewState()
        {
            var me = program.Global.SelectedContact;
            // A state other than the current one is chosen, so the history gains a new entry.
            EmployeeState next = program.Main.EmployeeStatesCollection.First(s => s.ID != me.StateEntry.DTO.StateID);
            program.Main.ChangeSelectedStateCommand.Execute(next);
            Assert.True(ProgramFixture.Wait(() => me.StateEntry.DTO.StateID == next.ID));

            var history = program.Locator.StateHistoryViewModel;
            // The history view model takes an EmployeeElement, so the selected contact is cast to
            // one.
            history.SelectedContact = (EmployeeElement)me;
            await history.Refresh();

            // Only the selected employee is checked after Refresh.
            var anna = Assert.Single(history.CheckedEmployees);
            Assert.Equal(101, anna.Employee.ID);
            // The first entry holds the new state, so entries are expected newest first, with at
            // least one older entry behind it.
            Assert.Equal(next.ID, anna.Entries.First().DTO.StateID);
            Assert.True(anna.Entries.Count >= 2);
            // Employees that are not checked must have no entries loaded.
            Assert.Empty(history.Employees.Where(e => !e.IsChecked).SelectMany(e => e.Entries));
        }
    }
}
