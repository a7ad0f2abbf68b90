/*
 * Covers the scheduling helpers of the employee-state model. Recurrence.NextStart is tested for
 * weekly occurrences on chosen days, including ones that run past midnight and ones cut off by an
 * active-to date. EmployeeStateSchedule is checked for de-duplicating actions, and StateTemplate
 * for renumbering its order. Model objects wrap fresh DTOs and get null as their second argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Models;
using Xunit;
using DTO = Communicator.Services.DTO;

namespace Communicator.Tests.Models
{
    public class StateScheduleTests
    {
        /// <summary>
        /// Builds a Monday/Wednesday recurrence whose active-from date lies before every tested
        /// day. activeTo, when given, limits the days an occurrence may fall on.
        /// </summary>
        private static Recurrence MondayAndWednesday(TimeSpan start, TimeSpan end, DateTime? activeTo = null)
        {
            return new Recurrence(new DTO.Recurrence(), null)
            {
                Monday = true, Wednesday = true, LocalStartTime = start, LocalEndTime = end,
                LocalActiveFromDate = new DateTime(2026, 1, 1), LocalActiveToDate = activeTo
            };
        }

        [Fact]
        public void NextStartIsTheFirstCheckedDayWhoseOccurrenceHasNotEnded()
        {
            var recurrence = MondayAndWednesday(new TimeSpan(8, 0, 0), new TimeSpan(10, 0, 0));
            var monday = new DateTime(2026, 3, 2);

            // At 09:00 the Monday 08:00–10:00 occurrence is still running, so its own start is
            // returned. At exactly 10:00 it counts as ended, and Wednesday 08:00 comes next.
            Assert.Equal(monday.AddHours(8), recurrence.NextStart(monday.AddHours(9)));
            Assert.Equal(monday.AddDays(2).AddHours(8), recurrence.NextStart(monday.AddHours(10)));
            // With the active-to date on that Monday, Wednesday is out of range. The Monday
            // occurrence ended at 10:00, so no start remains and the result is null.
            Assert.Null(MondayAndWednesday(new TimeSpan(8, 0, 0), new TimeSpan(10, 0, 0), monday).NextStart(monday.AddHours(11)));
        }

        [Fact]
        public void AnEndTimeBeforeTheStartEndsTheNextDay()
        {
            var recurrence = MondayAndWednesday(new TimeSpan(22, 0, 0), new TimeSpan(2, 0, 0));
            var monday = new DateTime(2026, 3, 2);
            // At 01:00 on Tuesday, the Monday 22:00 occurrence still runs until 02:00. NextStart
            // therefore returns Monday 22:00 rather than Wednesday.
            Assert.Equal(monday.AddHours(22), recurrence.NextStart(monday.AddDays(1).AddHours(1)));
        }

        [Fact]
        public void ScheduleActionsAreKeptOncePerEndAndCleared()
        {
            var schedule = new EmployeeStateSchedule(new DTO.EmployeeStateSchedule(), null);
            EmployeeStateScheduleAction Action(bool begin, int id) =>
                new EmployeeStateScheduleAction(new DTO.EmployeeStateScheduleAction { BeginAction = begin, PhoneActionID = id, Extension = "201" }, null);

            // The two identical begin actions for PhoneActionID 1 collapse into one, which leaves
            // 2 entries. ID 1 is found among the begin actions only.
            schedule.AddActionRange(new List<EmployeeStateScheduleAction> { Action(true, 1), Action(true, 1), Action(false, 2) });
            Assert.Equal(2, schedule.ActionsToList().Count);
            Assert.True(schedule.BeginActionsContains(1));
            Assert.False(schedule.EndActionsContains(1));

            // Clearing begin actions leaves just the end action, ID 2.
            schedule.ClearBeginActions();
            Assert.Equal(2, schedule.ActionsToList().Single().DTO.PhoneActionID);
        }

        [Fact]
        public void TemplateOrderIsRenumberedFromOne()
        {
            var templates = new[] { 7, 3, 3 }.Select(o => new StateTemplate(new DTO.EmployeeStateScheduleTemplate { Order = o }, null)).ToList();

            // Orders 7, 3, 3 become 3, 1, 2: the two 3s take 1 and 2 in list order and 7 comes
            // last. True reports a change; a second pass has nothing to renumber and returns
            // false.
            Assert.True(StateTemplate.UpdateCollectionOrder(templates));
            Assert.Equal(new[] { 3, 1, 2 }, templates.Select(t => t.Order));
            Assert.False(StateTemplate.UpdateCollectionOrder(templates));
        }
    }
}
