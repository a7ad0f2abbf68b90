/*
 * Holds the live queue state the exchange reports: a QueueAgent for each member interface and a
 * QueueWaitingItem for each waiting caller, each tied to its QueueElement. An agent keeps its
 * interface fixed and takes every later member event through UpdateAgent. That method refreshes
 * the agent's bindings, the queue's agent count and its phone's tooltip. A waiting item is fixed
 * when made, and only its duration moves.
 */
using System;
using AsteriskService.Services.DTO.Events;
using BackendService.Contracts.States;
using GalaSoft.MvvmLight;
using Models.Tree.Interfaces;

namespace Models.Tree
{
    /// <summary>A phone's membership of a queue, as the exchange reports it.</summary>
    public class QueueAgent : ObservableObject, IQueueAgent
    {
        private IPhoneItem _phone;

        public QueueAgent(QueueMemberEvent memberEvent, IDataContext dataContext, QueueElement queue)
        {
            Queue = queue;
            Iface = memberEvent.Iface;
            // Runs before Phone is assigned, so the first update skips the phone tooltip.
            UpdateAgent(memberEvent);
        }

        public string Iface { get; }
        public QueueElement Queue { get; }
        public IPhoneItem Phone { get => _phone; set => Set(ref _phone, value); }
        public string MemberName { get; private set; }
        public bool Paused { get; private set; }
        public int Penalty { get; private set; }
        public int CallsTaken { get; private set; }
        public AgentState Status { get; private set; }

        /// <summary>Takes the member's new state (pause, calls taken, status).</summary>
        public void UpdateAgent(QueueMemberEvent memberEvent)
        {
            MemberName = memberEvent.MemberName;
            Paused = memberEvent.Paused;
            Penalty = memberEvent.Penalty;
            CallsTaken = memberEvent.CallsTaken;
            Status = memberEvent.Status;
            // An empty property name tells listeners that every property may have changed, since
            // all five values were copied at once.
            RaisePropertyChanged(string.Empty);
            Queue?.RaiseAgentCount();
            Phone?.UpdateQueueInfoToolTip();
        }
    }
}

namespace Models
{
    /// <summary>A caller waiting in a queue.</summary>
    public class QueueWaitingItem : ObservableObject, IQueueWaitingItem
    {
        public QueueWaitingItem(QueueJoinEvent joinEvent, QueueElement queue, IDataContext dataContext)
        {
            Queue = queue;
            Channel = joinEvent.Channel;
            CallerNumber = joinEvent.CallerNumber;
            CallerName = joinEvent.CallerName;
            Position = joinEvent.Position;
            // A missing join time counts as now; a UTC time is turned into local time, and any
            // other kind is kept as given.
            Joined = joinEvent.Joined == default ? DateTime.Now
                : joinEvent.Joined.Kind == DateTimeKind.Utc ? joinEvent.Joined.ToLocalTime() : joinEvent.Joined;
        }

        public string Channel { get; }
        public QueueElement Queue { get; }
        public string CallerNumber { get; }
        public string CallerName { get; }
        public int Position { get; }
        public DateTime Joined { get; }
        public TimeSpan Duration => DateTime.Now - Joined;

        public void RaiseDuration() => RaisePropertyChanged(nameof(Duration));
    }
}
