/*
 * Receives telephony events from a callback object and applies each one to the shared data
 * context: active talks, hold flags, per-phone features such as do-not-disturb and forwarding,
 * peer state, conferences, queues and queue agents. The constructor first prepares an optional
 * daily log file and then registers one handler per event type, and Dispose removes the same
 * handlers. Each handler logs its event, looks up the phone, talk, queue or conference the event
 * names, and silently ignores events whose target is not found. A clear-state event wipes talk,
 * queue and phone state, and a complete-state-end event marks the initial state load as finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AsteriskService.Services.Contracts.Callback;
using AsteriskService.Services.DTO.Events;
using AsteriskService.Services.DTO.Events.Conference;
using Helpers;
using Models;
using Models.Tree;
using Models.Tree.Interfaces;
using System.IO;
using ViewModels.Globals;
using Environment = System.Environment;

namespace ViewModels.Handlers {
    /// <summary>
    /// Bridges the callback's events to the models held by the data context. It must be disposed so
    /// the callback stops invoking its handlers.
    /// </summary>
    public class AsteriskEventHandler : IDisposable {
        private IDataContext DataContext;
        private BaseAsteriskCallback _asteriskPhoneCallback;
        private IGlobalProperty GlobalProperty;
        private IStatusConnectionHandler _statusConnectionHandler;
        /// <summary>
        /// Holds the log folder while OpenLogStream runs, then the full log file path that
        /// WriteToLogFile appends to.
        /// </summary>
        private string path;
        /// <summary>
        /// Set only by OpenLogStream, and only when the user has the phone-state recording
        /// function; while false, WriteToLogFile does nothing.
        /// </summary>
        private bool isLogging = false;
        /// <summary>
        /// Serializes appends to the log file, since events can be handled on more than one thread.
        /// </summary>
        private object padLock = new object();


        /// <summary>
        /// GlobalProperty is assigned before OpenLogStream because the access check reads it.
        /// Subscribing comes last, so no handler can run before every field it uses is set.
        /// </summary>
        public AsteriskEventHandler(IDataContext dataContext, BaseAsteriskCallback asteriskPhoneCallback, IGlobalProperty globalProperty, IStatusConnectionHandler statusConnectionHandler) {
            GlobalProperty = globalProperty;
            OpenLogStream();
            DataContext = dataContext;
            _asteriskPhoneCallback = asteriskPhoneCallback;
            _statusConnectionHandler = statusConnectionHandler;
            SubscribeToEvents();
        }

        /// <summary>
        /// A null event is dropped before logging. An event for an extension with no matching local
        /// phone is logged but otherwise ignored.
        /// </summary>
        public void CallEvent(CallEvent obj) {
            if (obj == null) return;
            WriteToLogFile(obj);
            // The event's own extension is resolved through GetPhoneItem, which skips DDI, custom
            // and speed-dial entries. The other party is resolved through the full phone
            // dictionary.
            var tempFromItem = GetPhoneItem(obj.Extension); 

            if (tempFromItem != null) {
                var tempToItem = GetOtherPhoneItem(obj.OtherNumber);
                // Taken together, both branches make OtherName equal the known contact's name
                // whenever the other number is in the dictionary. A blank or differing caller name
                // is replaced, and an equal one is left as it is.
                if (tempToItem != null && string.IsNullOrWhiteSpace(obj.OtherName)) {
                    obj.OtherName = tempToItem.Name;
                }
                else if (tempToItem != null && !string.IsNullOrWhiteSpace(obj.OtherName) && obj.OtherName != tempToItem.Name) {
                    obj.OtherName = tempToItem.Name;
                }
                // The talk item is built from the event, the local phone and the context. Here it
                // is passed on only when the caller-history conditions below hold.
                var call = new TalkItem(obj, tempFromItem, DataContext);
                // An unset ShowCallerHistory setting counts as false, so history is fetched only
                // for inbound calls when the setting is explicitly on.
                if (obj.Direction == CallDirection.Inbound && GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.ShowCallerHistory.GetValueOrDefault()) {
                    SetDataOnSelectedContact(tempFromItem, call, obj.CallType);
                }
            }
        }

        /// <summary>
        /// The == test on interface types compares references. History is therefore fetched only
        /// when the ringing phone is the very same object as the selected contact's default
        /// extension.
        /// </summary>
        private void SetDataOnSelectedContact(IPhoneItem phoneItem, ITalkItem talkItem, SpeakingEnum callType) {
            if (GlobalProperty.SelectedContact != null && phoneItem == GlobalProperty.SelectedContact.DefaultExtension) {
                GetCallerHistory(phoneItem, talkItem, callType);
            }
        }

        /// <summary>
        /// History is loaded into the talk item first and then handed to the communicator handler
        /// with the other number and call type. Any exception is logged and swallowed, so a failed
        /// history lookup does not stop event processing.
        /// </summary>
        private void GetCallerHistory(IPhoneItem phoneItem, ITalkItem talkItem, SpeakingEnum callType) {
            try {
                phoneItem.TryGetCallHistory(talkItem);
                GlobalProperty.CurrentContext.CommunicatorHandler.SetCallerHistory(talkItem.OtherNumber, talkItem, callType);
            }
            catch (Exception ex) {
                Logger.LogError(ex, "GetCallerHistory(IPhoneItem phoneItem, ITalkItem talkItem)");
            }
        }

        /// <summary>
        /// Talks are keyed by channel. OnEndEvent runs while the talk is still attached to its
        /// parent, and only then is it removed. Unknown channels are ignored.
        /// </summary>
        public void EndEvent(EndEvent obj) {
            WriteToLogFile(obj);
            ITalkItem talk;
            if (DataContext.TalkItemDictionary.TryGetValue(obj.Channel, out talk)) {
                talk.Parent.OnEndEvent(talk);
                talk.Parent.RemoveTalkItem(talk);
            }
        }

        /// <summary>
        /// Hold state is set on the talk found by channel; events for channels with no talk item
        /// change nothing.
        /// </summary>
        public void HoldOnEvent(HoldOnEvent obj) {
            WriteToLogFile(obj);
            ITalkItem talk;
            if (DataContext.TalkItemDictionary.TryGetValue(obj.Channel, out talk)) {
                talk.OnHold = true;
            }
        }

        /// <summary>
        /// Mirror of HoldOnEvent that clears the hold flag.
        /// </summary>
        private void HoldOffEvent(HoldOffEvent obj) {
            WriteToLogFile(obj);
            ITalkItem talk;
            if (DataContext.TalkItemDictionary.TryGetValue(obj.Channel, out talk)) {
                talk.OnHold = false;
            }
        }

        /// <summary>
        /// Music-on-hold is tracked apart from plain hold, so the two flags can differ on the same
        /// talk.
        /// </summary>
        private void MusicOnHoldOnEvent(MusicOnHoldOnEvent obj) {
            WriteToLogFile(obj);
            ITalkItem talk;
            if (DataContext.TalkItemDictionary.TryGetValue(obj.Channel, out talk)) {
                talk.OnMusicHold = true;
            }
        }

        private void MusicOnHoldOffEvent(MusicOnHoldOffEvent obj) {
            WriteToLogFile(obj);
            ITalkItem talk;
            if (DataContext.TalkItemDictionary.TryGetValue(obj.Channel, out talk)) {
                talk.OnMusicHold = false;
            }
        }
        /// <summary>
        /// Returns the first phone that is not a DDI number, custom phone or speed dial and whose
        /// Extension matches. A mobile entry whose Mobile matches also qualifies. Because
        /// &amp;&amp; binds tighter than ||, the mobile test applies only to phones flagged
        /// IsMobile. For example, "201" matches an internal phone whose Extension is "201". When
        /// several entries match, the order of PhoneItems decides the winner.
        /// </summary>
        public IPhoneItem GetPhoneItem(string extension) {
            var item = DataContext.PhoneItems
                .FirstOrDefault(p => !p.IsDDINumber
                                && !p.IsCustomPhone
                                && !p.IsSpeedDial
                                && (p.Extension.Equals(extension)
                                || p.IsMobile && p.Mobile.Equals(extension)));
            if (item != null) return item;
            return null;
        }
        /// <summary>
        /// A null number skips the dictionary lookup and yields null. An unknown number also yields
        /// null, because TryGetValue leaves item at its default.
        /// </summary>
        public IPhoneItem GetOtherPhoneItem(string number) {
            IPhoneItem item = null;
            if (number != null) {
                DataContext.AllPhonesDictionary.TryGetValue(number, out item);
            }
            return item;
        }

        /// <summary>
        /// The feature handlers from here to PauseOn share one pattern: log the event, resolve the
        /// extension with GetPhoneItem, and update the flag only if a phone was found.
        /// </summary>
        private void DNDOn(DNDOnEvent obj) {
            WriteToLogFile(obj);
            var item = GetPhoneItem(obj.Extension);
            if (item != null) {
                item.Dnd = true;
            }
        }

        private void DNDOff(DNDOffEvent obj) {
            WriteToLogFile(obj);
            var item = GetPhoneItem(obj.Extension);
            if (item != null) {
                item.Dnd = false;
            }
        }

        /// <summary>
        /// Forwarding stores the event's value, while CfwdOff resets it to null, so null means
        /// forwarding is off.
        /// </summary>
        private void CfwdOn(CfwdOnEvent obj) {
            WriteToLogFile(obj);
            var item = GetPhoneItem(obj.Extension);
            if (item != null) {
                item.Cfw = obj.Value;
            }
        }

        private void CfwdOff(CfwdOffEvent obj) {
            WriteToLogFile(obj);
            var item = GetPhoneItem(obj.Extension);
            if (item != null) {
                item.Cfw = null;
            }
        }

        /// <summary>
        /// Same convention as forwarding: a value while on, null while off.
        /// </summary>
        private void DualOn(DualOnEvent obj) {
            WriteToLogFile(obj);
            var item = GetPhoneItem(obj.Extension);
            if (item != null) {
                item.Duo = obj.Value;
            }
        }

        private void DualOff(DualOffEvent obj) {
            WriteToLogFile(obj);
            var item = GetPhoneItem(obj.Extension);
            if (item != null) {
                item.Duo = null;
            }
        }

        private void NOCOn(NOCOnEvent obj) {
            WriteToLogFile(obj);
            var item = GetPhoneItem(obj.Extension);
            if (item != null) {
                item.NOC = true;
            }
        }

        private void NOCOff(NOCOffEvent obj) {
            WriteToLogFile(obj);
            var item = GetPhoneItem(obj.Extension);
            if (item != null) {
                item.NOC = false;
            }
        }

        /// <summary>
        /// Unlike PauseOn, this handler does not refresh the queue tooltip.
        /// </summary>
        private void PauseOff(PauseOffEvent obj) {
            WriteToLogFile(obj);
            var item = GetPhoneItem(obj.Extension);
            if (item != null) {
                item.SetPause(false);
            }
        }

        private void PauseOn(PauseOnEvent obj) {
            WriteToLogFile(obj);
            var item = GetPhoneItem(obj.Extension);
            if (item != null) {
                // The pause flag is set before the tooltip refresh, so the tooltip reflects the
                // new state.
                item.SetPause(true);
                item.UpdateQueueInfoToolTip();
            }
        }

        /// <summary>
        /// Copies the phone's network address, port, registration state and firmware from the event
        /// onto the matching phone.
        /// </summary>
        private void PeerState(PeerStateEvent obj) {
            WriteToLogFile(obj);
            var item = GetPhoneItem(obj.Extension);
            if (item != null) {
                item.PhoneIp = obj.IpAddress;
                item.PhonePort = obj.IpPort;
                item.PhoneState = obj.State;
                item.PhoneFirmware = obj.Firmware;
            }
        }

        /// <summary>
        /// Resets all live state before the server resends it. Talks, waiting callers and agents
        /// are emptied first, and then each phone clears its own state.
        /// </summary>
        private void ClearEvent(ClearStateEvent e) {
            WriteToLogFile(e);
            DataContext.TalkItemDictionary.Clear();
            DataContext.QueueWaitingItems.Clear();
            DataContext.QueueAgents.Clear();

            // The phone list is copied before the parallel loop, so Clear runs over a fixed
            // snapshot. The calls can run on several threads at once.
            DataContext.PhoneItems.ToList()
                .AsParallel()
                .ForAll(phoneItem => {
                    phoneItem.Clear();
                });

            // Queues are notified after everything is cleared, so their call, member and agent
            // counts reflect the emptied collections.
            foreach (var item in DataContext.QueueElements.ToList()) {
                item.RaiseCallStatusAndMembers();
                item.RaiseAgentCount();
            }
        }

        /// <summary>
        /// Marks the end of the initial state load: startup mode is turned off, property
        /// notifications are enabled, progress is set to 100 and the main elements are refreshed.
        /// </summary>
        private void CompleteStateEndEvent(CompleteStateEndEvent e) {
            WriteToLogFile(e);
            DataContext.IsStartupEvent = false;
            DataContext.RaiseProperties = true;
            DataContext.AsteriskStatesCompleted = true;
            DataContext.LoadingProgress = 100;
            MessageHandler.UpdateMainElements();
        }

        /// <summary>
        /// A conference group is created only when none with that name exists, and the new group
        /// registers itself through AddGroup. The conference list is refreshed either way.
        /// </summary>
        private void ConfrenceStart(ConferenceStartEvent obj) {
            WriteToLogFile(obj);
            var confGroup = GetConfrenceGroup(obj.Conference);
            if (confGroup == null) {
                confGroup = new ConfrenceGroup(DataContext, new Communicator.Services.DTO.ConfrenceGroup { CompanyID = obj.CompanyID, Extension = obj.Conference });
                confGroup.AddGroup(confGroup);
            }
            GlobalProperty.UpdateConfrences();
        }

        /// <summary>
        /// Removes the named group if present; the conference list is refreshed even when no group
        /// matched.
        /// </summary>
        private void ConfrenceEnd(ConferenceEndEvent obj) {
            WriteToLogFile(obj);
            var confGroup = GetConfrenceGroup(obj.Conference);
            if (confGroup != null) {
                confGroup.RemoveGroup(confGroup);
            }
            GlobalProperty.UpdateConfrences();
        }

        /// <summary>
        /// A participant whose number matches no local phone gets a temporary PhoneItem1 built from
        /// the event's number and name, with an empty phone number list.
        /// </summary>
        private void ConfrenceJoin(ConferenceJoinEvent obj) {
            WriteToLogFile(obj);
            var phoneItem = GetPhoneItem(obj.Number);
            if (phoneItem == null) {
                phoneItem = new PhoneItem1(new Communicator.Services.DTO.PhoneItem { Number = obj.Number, Name = obj.Name, Extension = obj.Number, PhoneNumbers = new System.Collections.Generic.List<Communicator.Services.DTO.PhoneNumber>() }, DataContext);
            }

            var confrence = GetConfrence(obj.Channel);
            // Conference members are keyed by channel. A repeated join for a channel that already
            // has an element does nothing, not even a refresh.
            if (confrence == null) {
                confrence = new ConfrenceElement(
                    new Communicator.Services.DTO.Confrence {
                        CompanyID = DataContext.CurrentSettings.CurrentCompany.CompanyID.GetValueOrDefault(-1),
                        ConfrenceID = obj.Conference,
                        WLOperatorID = obj.WLOperatorID,
                        Number = obj.Number,
                        Name = obj.Name,
                        Channel = obj.Channel
                    }, 
                    DataContext, 
                    phoneItem,
                    GetConfrenceGroup(obj.Conference));
                // The group passed in may be null when no group with that name exists yet. Parent
                // is therefore checked before the group's phones are told to re-raise their
                // conference state.
                confrence.AddConfrence(confrence);
                GlobalProperty.UpdateConfrences();
                if (confrence.Parent != null) 
                    confrence.Parent.Phones.ForEach(p => p.RaiseTalkItemConfrence());
            }
        }

        /// <summary>
        /// The group's phones are notified before the element is removed. The conference list is
        /// refreshed even when the channel was unknown.
        /// </summary>
        private void ConfrenceLeave(ConferenceLeaveEvent obj) {
            WriteToLogFile(obj);
            var confrence = GetConfrence(obj.Channel);
            if (confrence != null) {
                if (confrence.Parent != null && confrence.Parent.Phones != null) confrence.Parent.Phones.ForEach(p => p.RaiseTalkItemConfrence());
                confrence.RemoveConfrence(confrence);
            }
            GlobalProperty.UpdateConfrences();
        }

        /// <summary>
        /// First conference element on the given channel, or null.
        /// </summary>
        private ConfrenceElement GetConfrence(string channel) {
            return DataContext.ConferenceElements.FirstOrDefault(x => x.Channel == channel);
        }

        /// <summary>
        /// Groups hold several kinds, so the lookup keeps only ConfrenceGroup instances whose Name
        /// matches, and returns null otherwise.
        /// </summary>
        private ConfrenceGroup GetConfrenceGroup(string name) {
            return DataContext.Groups.FirstOrDefault(x => x is ConfrenceGroup && (x as ConfrenceGroup).Name == name) as ConfrenceGroup;
        }

        /// <summary>
        /// The queue keeps the latest status event as a whole; unknown queue names are ignored.
        /// </summary>
        private void QueueStatus(QueueStatusEvent obj) {
            WriteToLogFile(obj);
            var queue = GetQueue(obj.Queue);
            if (queue != null) {
                queue.StatusEvent = obj;
            }
        }

        /// <summary>
        /// Each joining caller becomes a waiting item on the named queue.
        /// </summary>
        private void QueueJoin(QueueJoinEvent obj) {
            WriteToLogFile(obj);
            var queue = GetQueue(obj.Queue);
            if (queue != null) {
                var waitingCall = new QueueWaitingItem(obj, queue, DataContext);
                queue.AddWaitingItem(waitingCall);
            }
        }

        private void QueueLeave(QueueLeaveEvent obj) {
            WriteToLogFile(obj);
            var queue = GetQueue(obj.Queue);
            // Waiting items are expected to have unique channels, because SingleOrDefault throws
            // if two match. Removal needs both the queue and the item to be found.
            var waitingCall = DataContext.QueueWaitingItems.SingleOrDefault(x => x.Channel == obj.Channel);
            if (queue != null && waitingCall != null) {
                queue.RemoveWaitingItem(waitingCall);
            }
        }

        /// <summary>
        /// The member is resolved to a local phone by its member string, and the result may be
        /// null.
        /// </summary>
        private void QueueMemberAdded(QueueMemberAddedEvent obj) {
            WriteToLogFile(obj);
            var queue = GetQueue(obj.Queue);
            var phone = GetPhoneItem(obj.Member);

            if (queue != null) {
                // Agents of ordinary queues join the queue and are linked to the phone. Agents of
                // no-show queues go to a separate list, and this handler does not link them to a
                // phone.
                if (queue.IsNoShow == false) {
                    var agent = new QueueAgent(obj, DataContext, queue);
                    queue.AddQueueAgent(agent);
                    agent.Phone = phone;
                }
                else {
                    var agent = new QueueAgent(obj, DataContext, queue);
                    DataContext.NoShowQueueAgents.Add(agent);
                }



                // When the queue is known, the member's phone tooltip is refreshed if a phone was
                // found. When the queue is unknown, nothing happens at all.
                if (phone == null)
                    return;

                phone.UpdateQueueInfoToolTip();
            }
        }

        private void QueueMemberRemoved(QueueMemberRemovedEvent obj) {
            WriteToLogFile(obj);
            var queue = GetQueue(obj.Queue);
            // Agents are matched by interface and by the queue object itself. The query is copied
            // to a list, so removing agents inside the loop cannot disturb it.
            var queueAgents = DataContext.QueueAgents.Where(x => x.Iface == obj.Iface && x.Queue == queue).ToList();

            if (queue != null) {
                foreach (var queueAgent in queueAgents) {
                    queue.RemoveQueueAgent(queueAgent);
                    queueAgent.Phone?.UpdateQueueInfoToolTip();
                }
            }

            // No-show agents are searched with the same interface-and-queue match, and this runs
            // whether or not the queue was found.
            var noShowQueueAgents = DataContext.NoShowQueueAgents.Where(x => x.Iface == obj.Iface && x.Queue == queue).ToList();

            if (noShowQueueAgents.Any()) {
                foreach (var queueAgent in noShowQueueAgents) {
                    DataContext.NoShowQueueAgents.Remove(queueAgent);
                    queueAgent.Phone?.UpdateQueueInfoToolTip();
                }
            }
        }

        private void QueueMemberUpdated(QueueMemberUpdatedEvent obj) {
            WriteToLogFile(obj);
            var queue = GetQueue(obj.Queue);

            // Only the first agent with a matching interface and queue is updated, and only if it
            // is a concrete QueueAgent, since UpdateAgent lives on that type.
            var queueAgent = DataContext.QueueAgents.Where(q => q.Iface == obj.Iface && q.Queue == queue).FirstOrDefault();
            if (queueAgent != null && queueAgent is QueueAgent) {
                var qa = queueAgent as QueueAgent;
                qa.UpdateAgent(obj);
            }
        }

        /// <summary>
        /// Queues are looked up by Name; the first match wins, and null is returned if none
        /// matches.
        /// </summary>
        private QueueElement GetQueue(string queue) {
            return DataContext.QueueElements.FirstOrDefault(x => x.Name == queue);
        }

        /// <summary>
        /// Get-or-create: an extension missing from Switches gets a new item in the unknown state,
        /// named and numbered after the extension.
        /// </summary>
        private SwitchItem GetSwicthItem(string extension) {
            SwitchItem item;
            DataContext.Switches.TryGetValue(extension, out item);
            if (item == null) {
                item = new SwitchItem { EndTime = null, Name = extension, Number = extension, State = SwitchStates.SwitchUnknown };
                DataContext.Switches.TryAdd(extension, item);
            }
            return item;
        }


        /// <summary>
        /// Registers one handler per event type plus an exception handler. Every entry here must
        /// have a matching removal in UnsubscribeToEvents, or Dispose will leave a handler
        /// attached.
        /// </summary>
        private void SubscribeToEvents() {
            _asteriskPhoneCallback.AddHandler<CallEvent>(CallEvent);
            _asteriskPhoneCallback.AddHandler<EndEvent>(EndEvent);
            _asteriskPhoneCallback.AddHandler<HoldOnEvent>(HoldOnEvent);
            _asteriskPhoneCallback.AddHandler<HoldOffEvent>(HoldOffEvent);
            _asteriskPhoneCallback.AddHandler<MusicOnHoldOnEvent>(MusicOnHoldOnEvent);
            _asteriskPhoneCallback.AddHandler<MusicOnHoldOffEvent>(MusicOnHoldOffEvent);
            _asteriskPhoneCallback.AddHandler<AsteriskConnectionEvent>(ConnectionEvent);
            _asteriskPhoneCallback.AddHandler<DNDOnEvent>(DNDOn);
            _asteriskPhoneCallback.AddHandler<DNDOffEvent>(DNDOff);
            _asteriskPhoneCallback.AddHandler<CfwdOnEvent>(CfwdOn);
            _asteriskPhoneCallback.AddHandler<CfwdOffEvent>(CfwdOff);
            _asteriskPhoneCallback.AddHandler<DualOnEvent>(DualOn);
            _asteriskPhoneCallback.AddHandler<DualOffEvent>(DualOff);
            _asteriskPhoneCallback.AddHandler<NOCOnEvent>(NOCOn);
            _asteriskPhoneCallback.AddHandler<NOCOffEvent>(NOCOff);
            _asteriskPhoneCallback.AddHandler<PeerStateEvent>(PeerState);
            _asteriskPhoneCallback.AddHandler<PauseOnEvent>(PauseOn);
            _asteriskPhoneCallback.AddHandler<PauseOffEvent>(PauseOff);
            _asteriskPhoneCallback.AddHandler<ConferenceStartEvent>(ConfrenceStart);
            _asteriskPhoneCallback.AddHandler<ConferenceEndEvent>(ConfrenceEnd);
            _asteriskPhoneCallback.AddHandler<ConferenceJoinEvent>(ConfrenceJoin);
            _asteriskPhoneCallback.AddHandler<ConferenceLeaveEvent>(ConfrenceLeave);
            _asteriskPhoneCallback.AddHandler<QueueStatusEvent>(QueueStatus);
            _asteriskPhoneCallback.AddHandler<QueueJoinEvent>(QueueJoin);
            _asteriskPhoneCallback.AddHandler<QueueLeaveEvent>(QueueLeave);
            _asteriskPhoneCallback.AddHandler<QueueMemberAddedEvent>(QueueMemberAdded);
            _asteriskPhoneCallback.AddHandler<QueueMemberRemovedEvent>(QueueMemberRemoved);
            _asteriskPhoneCallback.AddHandler<QueueMemberUpdatedEvent>(QueueMemberUpdated);
            _asteriskPhoneCallback.AddHandler<ClearStateEvent>(ClearEvent);
            _asteriskPhoneCallback.AddHandler<CompleteStateEndEvent>(CompleteStateEndEvent);

            _asteriskPhoneCallback.ExceptionHandler += AsteriskPhoneCallback_ExceptionHandler;
        }

        /// <summary>
        /// Mirrors SubscribeToEvents entry for entry, so after Dispose the callback no longer
        /// reaches this instance.
        /// </summary>
        private void UnsubscribeToEvents() {
            _asteriskPhoneCallback.RemoveHandler<CallEvent>(CallEvent);
            _asteriskPhoneCallback.RemoveHandler<EndEvent>(EndEvent);
            _asteriskPhoneCallback.RemoveHandler<HoldOnEvent>(HoldOnEvent);
            _asteriskPhoneCallback.RemoveHandler<HoldOffEvent>(HoldOffEvent);
            _asteriskPhoneCallback.RemoveHandler<MusicOnHoldOnEvent>(MusicOnHoldOnEvent);
            _asteriskPhoneCallback.RemoveHandler<MusicOnHoldOffEvent>(MusicOnHoldOffEvent);
            _asteriskPhoneCallback.RemoveHandler<AsteriskConnectionEvent>(ConnectionEvent);
            _asteriskPhoneCallback.RemoveHandler<DNDOnEvent>(DNDOn);
            _asteriskPhoneCallback.RemoveHandler<DNDOffEvent>(DNDOff);
            _asteriskPhoneCallback.RemoveHandler<CfwdOnEvent>(CfwdOn);
            _asteriskPhoneCallback.RemoveHandler<CfwdOffEvent>(CfwdOff);
            _asteriskPhoneCallback.RemoveHandler<DualOnEvent>(DualOn);
            _asteriskPhoneCallback.RemoveHandler<DualOffEvent>(DualOff);
            _asteriskPhoneCallback.RemoveHandler<NOCOnEvent>(NOCOn);
            _asteriskPhoneCallback.RemoveHandler<NOCOffEvent>(NOCOff);
            _asteriskPhoneCallback.RemoveHandler<PeerStateEvent>(PeerState);
            _asteriskPhoneCallback.RemoveHandler<PauseOnEvent>(PauseOn);
            _asteriskPhoneCallback.RemoveHandler<PauseOffEvent>(PauseOff);
            _asteriskPhoneCallback.RemoveHandler<ConferenceStartEvent>(ConfrenceStart);
            _asteriskPhoneCallback.RemoveHandler<ConferenceEndEvent>(ConfrenceEnd);
            _asteriskPhoneCallback.RemoveHandler<ConferenceJoinEvent>(ConfrenceJoin);
            _asteriskPhoneCallback.RemoveHandler<ConferenceLeaveEvent>(ConfrenceLeave);
            _asteriskPhoneCallback.RemoveHandler<QueueStatusEvent>(QueueStatus);
            _asteriskPhoneCallback.RemoveHandler<QueueJoinEvent>(QueueJoin);
            _asteriskPhoneCallback.RemoveHandler<QueueLeaveEvent>(QueueLeave);
            _asteriskPhoneCallback.RemoveHandler<QueueMemberAddedEvent>(QueueMemberAdded);
            _asteriskPhoneCallback.RemoveHandler<QueueMemberRemovedEvent>(QueueMemberRemoved);
            _asteriskPhoneCallback.RemoveHandler<QueueMemberUpdatedEvent>(QueueMemberUpdated);
            _asteriskPhoneCallback.RemoveHandler<ClearStateEvent>(ClearEvent);
            _asteriskPhoneCallback.RemoveHandler<CompleteStateEndEvent>(CompleteStateEndEvent);

            _asteriskPhoneCallback.ExceptionHandler -= AsteriskPhoneCallback_ExceptionHandler;
        }

        /// <summary>
        /// Forwards the connection change to the status handler, together with the address the
        /// communicator reports as connected.
        /// </summary>
        private void ConnectionEvent(AsteriskConnectionEvent e) {
            WriteToLogFile(e);

            if (e.IsConnected) {
                _statusConnectionHandler.OnAsteriskPhoneCallBackConnected(GlobalProperty.CurrentContext.CommunicatorHandler.AsteriskConnectedAddress);
            }
            else {
                _statusConnectionHandler.OnAsteriskPhoneCallBackDisconnected(GlobalProperty.CurrentContext.CommunicatorHandler.AsteriskConnectedAddress);
            }

        }

        /// <summary>
        /// Errors raised inside the callback are logged here instead of propagating.
        /// </summary>
        private void AsteriskPhoneCallback_ExceptionHandler(Exception ex) {
            Logger.LogError(ex, nameof(AsteriskPhoneCallback_ExceptionHandler) + "(Exception ex)");
        }


        /// <summary>
        /// Runs only with the phone-state recording right. The log goes to a CommunicatorLogs
        /// folder under the user's application data, one file per local calendar day, named
        /// Eventslog plus the date in yyyy-MM-dd form.
        /// </summary>
        public void OpenLogStream() {
            if (GlobalProperty.HaveAccess(Functions.RecordPhoneState)) {
                path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\CommunicatorLogs";

                if (!Directory.Exists(path)) {
                    Directory.CreateDirectory(path);
                }

                // The date is fixed when the stream is opened, so a session that spans midnight
                // keeps writing to the file of the day it started.
                var fileName = path + @"\Eventslog" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt";
                if (!File.Exists(fileName)) {
                    // The empty file is created and its handle released at once, because every
                    // later append opens and closes the file itself.
                    File.Create(fileName).Dispose();
                }
                path = fileName;

                // Logging is switched on only after path holds the file name, so WriteToLogFile
                // never appends to the folder path.
                isLogging = true;
            }
        }

        /// <summary>
        /// Each line holds the connected server name, the event's text and a UTC timestamp. Note
        /// that the file name uses the local date.
        /// </summary>
        void WriteToLogFile(AsteriskEvent obj) {
            if (isLogging) {
                lock (padLock) {
                    if (path != null) {
                        try {
                            var server = GlobalProperty.CurrentContext.CommunicatorHandler.AsteriskConnectedMachineName;
                            var line = $"server: {server}: " + obj.ToString() + " --- " +
                                $"Date: {DateTime.UtcNow.ToString()} --- " + Environment.NewLine;
                            // Any failure while writing is swallowed, so a locked or missing log
                            // file never interrupts event handling.
                            File.AppendAllText(path, line);
                        }
                        catch {

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only detaches the handlers. There is no open log stream to close, because each write
        /// opens and closes the file.
        /// </summary>
        public void Dispose() {
            UnsubscribeToEvents();
        }
    }
}
