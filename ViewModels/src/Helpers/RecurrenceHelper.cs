/*
 * Builds a readable, translated summary of a recurrence, such as "08:00 : 16:00 every Monday,
 * Friday - from 01/02-2024 to …". Times, selected weekdays, start date and the optional end date
 * are joined in that order. A missing schedule or recurrence yields the translated word "Repeat".
 */
using Models;
using System;
using System.Text;
using ViewModels.Handlers;


namespace Helpers
{
    public class RecurrenceHelper
    {
        public static string GetRecurrenceText(EmployeeStateSchedule stateSchedule)
        {
            if (stateSchedule != null)
            {
                return GetRecurrenceText(stateSchedule.Recurrence);
            }
            else
                return StaticTranslations.Instance.Translate("Repeat");
        }

        public static string GetRecurrenceText(Recurrence recurrence)
        {
            // A null recurrence gets the same fallback text as a null schedule.
            if (recurrence == null) return StaticTranslations.Instance.Translate("Repeat");

            StaticTranslations tran = StaticTranslations.Instance;
            StringBuilder sb = new StringBuilder();
            sb.Append(recurrence.LocalStartTime.ToString(@"hh\:mm")).Append(" : ");
            sb.Append(recurrence.LocalEndTime.ToString(@"hh\:mm"));
            sb.Append(" ").Append(tran.Translate("every").ToLower()).Append(" ");

            if (recurrence.Monday) sb.Append(tran.Translate("Monday")).Append(", ");
            if (recurrence.Tuesday) sb.Append(tran.Translate("Tuesday")).Append(", ");
            if (recurrence.Wednesday) sb.Append(tran.Translate("Wednesday")).Append(", ");
            if (recurrence.Thursday) sb.Append(tran.Translate("Thursday")).Append(", ");
            if (recurrence.Friday) sb.Append(tran.Translate("Friday")).Append(", ");
            if (recurrence.Saturday) sb.Append(tran.Translate("Saturday")).Append(", ");
            if (recurrence.Sunday) sb.Append(tran.Translate("Sunday")).Append(", ");
            // Each day is followed by ", ", so the final separator is cut off: "Monday, Friday, "
            // becomes "Monday, Friday". If no day is set, the character checked belongs to the
            // translated "every", so nothing is cut.
            if (sb[sb.Length - 2] == ',') sb.Remove(sb.Length - 2, 2);
            sb.Append(" - ").Append(tran.Translate("from").ToLower()).Append(" ").Append(recurrence.LocalActiveFromDate.ToString(@"dd\/MM-yyyy"));
            // The "to" part is added only when an end date exists.
            if (recurrence.LocalActiveToDate != null)
            {
                sb.Append(" ").Append(tran.Translate("to").ToLower()).Append(" ").Append(recurrence.LocalActiveToDate?.ToString(@"dd\/MM-yyyy"));
            }
            return sb.ToString();
        }
    }
}
