/*
 * Follows one transferred channel on a background loop, which starts when an instance is built and
 * runs until it is disposed or times out. Every 100 ms the loop looks for an answered talk item
 * whose other channel is the watched one, or else a queue waiting entry on that channel. Each new
 * destination is reported through the update event, followed by the removed event for the previous
 * one. The last reported destination is kept in _lastDest. TryRetransfer and TryDispose act only
 * when given that same object, compared by reference.
 */
using System;
using System.Threading.Tasks;
using System.Linq;

using Models;
using Models.Tree.Interfaces;
using ViewModels.Globals;


namespace ViewModels
{
    public class WatchChannel
    {
        #region privates

        #region Properties
        private IGlobalPhoneControl _globalPhoneControl { get; set; }

        private DateTime _started { get; set; }
        private string _channel { get; set; }
        private IPhoneItem _receiver { get; set; }
        private string _caller { get; set; }
        /// <summary>
        /// In milliseconds; zero or less means the loop never times out.
        /// </summary>
        private int _timeout { get; set; }

        #endregion

        /// <summary>
        /// Cleared by TryDispose and the finalizer to end the loop; it is read from the background
        /// task.
        /// </summary>
        bool _run = true;
        private object _lastDest = null;
        private Task runTask = null;
        #endregion

        /// <summary>
        /// Both constructors use this. The watch task starts last, so every field it reads is
        /// already set.
        /// </summary>
        private void Constructor(DateTime start, string channelToLookFor, IPhoneItem receiver, string caller, IGlobalPhoneControl globalPhoneControl, int timeout)
        {
            _started = start;
            _channel = channelToLookFor;
            _receiver = receiver;
            _caller = caller;
            _globalPhoneControl = globalPhoneControl;
            _timeout = timeout;
            runTask = RunWatch();
        }

        public WatchChannel(DateTime start, string channelToLookFor, IPhoneItem receiver, string caller, IGlobalPhoneControl globalPhoneControl)
        {
            // A timeout of 0 watches with no time limit.
            Constructor(start, channelToLookFor, receiver, caller, globalPhoneControl, 0);
        }

        public WatchChannel(DateTime start, string channelToLookFor, IPhoneItem receiver, string caller, IGlobalPhoneControl globalPhoneControl, int timeout)
        {
            Constructor(start, channelToLookFor, receiver, caller, globalPhoneControl, timeout);
        }


        #region Events
        public delegate void WatchedChannelUpdated(object obj);
        public delegate void WatchChannelRemoved(object obj);


        public event WatchedChannelUpdated WatchChannelUpadetdEvent;
        public event WatchChannelRemoved WatchChannelRemovedEvent;

        #endregion
        #region puplic functions
        /// <summary>
        /// Tries to take the call onto the receiver's extension. If that fails, it tries again by
        /// auto-answer, using the employee's AutoAnswer setting, or false when it is unset.
        /// </summary>
        public void TryRetransfer(object destionation)
        {
            if (_lastDest == destionation)
            {
                bool taked = _globalPhoneControl.TakeCall(_channel, _receiver.Extension);
                if (!taked)
                {
                    taked = _globalPhoneControl.TakeCallByAutoAnswer(_channel, _receiver.Extension, _globalPhoneControl.GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.AutoAnswer ?? false);
                }
            }
        }

        public Task TryDispose(object destination)
        {
            // Runs on the thread pool, so the caller does not block while the loop notices _run is
            // false, which can take up to one 100 ms sleep.
            return Task.Run(() =>
            {
                if (_lastDest == destination)
                {
                    _run = false;
                    runTask.Wait();
                }
            });
        }
        #endregion

        #region Task

        private Task RunWatch()
        {
            return Task.Run(() =>
            {
                // Loops while _run is set and, if a timeout is given, fewer than _timeout ms have
                // passed since _started. Example: with _timeout 5000 and _started 6 s ago, the
                // loop ends.
                while (
                    !((_timeout > 0) && ((DateTime.Now - _started).TotalMilliseconds >= _timeout)) &&
                    _run)
                {
                    //lets find the destination
                    ITalkItem item = _globalPhoneControl.GlobalProperty.CurrentContext.DataContext.TalkItemDictionary.Where(t=>t.Value.OtherChannel==_channel).FirstOrDefault().Value;
                    IQueueWaitingItem waiting = _globalPhoneControl.GlobalProperty.CurrentContext.DataContext.QueueWaitingItems.Where(q => q.Channel == _channel).FirstOrDefault();

                    // An answered talk item takes priority over a queue entry. A matching talk
                    // item that is not yet answered leaves the destination unchanged, even if a
                    // queue entry also matches.
                    if (item != null)
                    {
                        if (item.CallStatus == EnumCallStatus.Answer)
                        {
                            HandleDestination(item.Parent);
                        }
                    }
                    else if (waiting != null)
                    {
                        HandleDestination(waiting);
                    }
                    System.Threading.Thread.Sleep(100);
                }
            });
        }
        #endregion


        /// <summary>
        /// The new destination is announced before the old one is removed. Each event is raised
        /// only when it has handlers; a destination found before that is not announced.
        /// </summary>
        private void HandleDestination(object destionation)
        {
            if (_lastDest != destionation)
            {
                WatchChannelUpadetdEvent?.Invoke(destionation);
                if (_lastDest != null)
                    WatchChannelRemovedEvent?.Invoke(_lastDest);
                _lastDest = destionation;
            }
        }


        /// <summary>
        /// Only clears the flag; the loop ends at its next check.
        /// </summary>
        ~WatchChannel()
        {
            _run = false;
        }
    }
}
