/*
 * Choice lists for scheduled states, phone actions, calendar text, contact-list drawing and the
 * busy light, each value carrying its display text in a Description attribute; StateEnd converts
 * the schedule-end choice to and from the server's StateEndStrategy. Members without an explicit
 * number are numbered from 0 in declaration order, so inserting or reordering them changes their
 * int values.
 */
using System.ComponentModel;

namespace Models
{
    /// <summary>What happens when a scheduled state ends (kept on the server as a StateEndStrategy, see StateEnd).</summary>
    public enum EnumOnScheduleEnd
    {
        [Description("Keep until another state")]
        OtherState,
        [Description("Change state at end time")]
        Interval,
        [Description("Notify me")]
        Notify,
        [Description("Ask to set state")]
        SetState
    }

    /// <summary>How long a state is postponed, in minutes.</summary>
    public enum EnumDuration
    {
        /// <summary>
        /// Each member's value is its length in minutes, so (int)EnumDuration.HalfHour is 30 and
        /// (int)EnumDuration.NoExtended is 0.
        /// </summary>
        [Description("Not extended")]
        NoExtended = 0,
        [Description("5 minutes")]
        FiveMinutes = 5,
        [Description("15 minutes")]
        FifteenMinutes = 15,
        [Description("30 minutes")]
        HalfHour = 30,
        [Description("1 hour")]
        OneHour = 60,
        [Description("2 hours")]
        TwoHours = 120
    }

    public enum EndTypeStateEnum
    {
        [Description("End time")]
        EndTime,
        [Description("Duration")]
        Duration,
        [Description("No end")]
        NoEnd
    }

    public enum StatePhoneActionEnum
    {
        [Description("None")]
        None,
        [Description("DND")]
        DND,
        [Description("Pause")]
        Pause,
        [Description("Forward")]
        Forward
    }

    public enum ForwardStateEnum
    {
        [Description("No forward")]
        None,
        [Description("Forward all calls")]
        All,
        [Description("Forward when busy")]
        Busy,
        [Description("Forward on no answer")]
        NoAnswer
    }

    /// <summary>What the phone does on a system event (lock, screen saver, log off, shut down, start-up).</summary>
    public enum EnumPhoneActions
    {
        [Description("Nothing")]
        None,
        [Description("Do not disturb")]
        DND,
        [Description("Pause in queues")]
        Pause
    }

    /// <summary>How the contact lists are drawn.</summary>
    public enum EnumRunOptions
    {
        [Description("Standard")]
        Standard,
        [Description("Virtualizing")]
        Virtualizing
    }

    public enum EnumTextFromCalendarType
    {
        [Description("None")]
        None,
        [Description("Subject")]
        Subject,
        [Description("Location")]
        Location,
        [Description("Subject and location")]
        SubjectAndLocation
    }

    /// <summary>
    /// None comes first, so it is the value 0 that a new field of this type starts with.
    /// </summary>
    public enum EnumBusyLightBlinkingSpeed
    {
        [Description("No blinking")]
        None,
        [Description("Slow")]
        Slow,
        [Description("Medium")]
        Medium,
        [Description("Fast")]
        Fast
    }
}

namespace Models
{
    /// <summary>Maps the end choice of a schedule or template to the strategy the server keeps.</summary>
    internal static class StateEnd
    {
        /// <summary>
        /// hasEnd tells whether the schedule or template has an end time or a duration; it only
        /// matters for strategies other than Notify and SetState.
        /// </summary>
        public static EnumOnScheduleEnd FromDTO(Communicator.Services.DTO.StateEndStrategy strategy, bool hasEnd)
        {
            switch (strategy)
            {
                case Communicator.Services.DTO.StateEndStrategy.Notify: return EnumOnScheduleEnd.Notify;
                case Communicator.Services.DTO.StateEndStrategy.SetState: return EnumOnScheduleEnd.SetState;
                // Interval, and any other strategy, becomes Interval when an end is set and
                // OtherState when not; for example, Interval with no end time and no duration
                // reads back as OtherState.
                default: return hasEnd ? EnumOnScheduleEnd.Interval : EnumOnScheduleEnd.OtherState;
            }
        }

        /// <summary>
        /// OtherState has no server strategy of its own, so it is written as Interval, just like
        /// Interval itself; FromDTO tells the two apart only by whether an end exists.
        /// </summary>
        public static Communicator.Services.DTO.StateEndStrategy ToDTO(EnumOnScheduleEnd end)
        {
            switch (end)
            {
                case EnumOnScheduleEnd.Notify: return Communicator.Services.DTO.StateEndStrategy.Notify;
                case EnumOnScheduleEnd.SetState: return Communicator.Services.DTO.StateEndStrategy.SetState;
                default: return Communicator.Services.DTO.StateEndStrategy.Interval;
            }
        }
    }
}
