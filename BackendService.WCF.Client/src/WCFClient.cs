/*
 * Puts a stable proxy, Instance, in front of a duplex WCF channel. Every call goes through Invoke
 * and Send, which attach the user's token header and map WCF exceptions to the client's own.
 * Connect tries the configured addresses in priority order, pings, starts the heartbeat and
 * replays tracked subscriptions before it publishes the new channel. Any loss of that channel goes
 * through OnChannelLost, which tears the channel down and has ScheduleReconnect start a one-shot
 * timer that calls Reconnect. The sync lock guards the channel, the factory, the timers and
 * disposed, and events are raised outside that lock.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using BackendService.WCF.Client.Exceptions;
using BackendService.WCF.DataService.Contracts;
using BackendService.WCF.DataService.Contracts.Callback;

namespace BackendService.WCF.Client
{
    /// <summary>
    /// Keeps one duplex net.tcp channel to the first server of the configuration that answers, and
    /// reconnects in the same order when the channel faults, closes or stops hearing heartbeats.
    /// </summary>
    internal sealed class WCFClient<TService, TCallback> : IWCFClient<TService, TCallback> where TService : class
    {
        /// <summary>
        /// Shared between callers, timer callbacks and channel events; it guards factory, channel,
        /// both timers and disposed.
        /// </summary>
        private readonly object sync = new object();
        // Mono's duplex channel can hand a reply to another call waiting at the same time: there, one call at a time.
        private static readonly bool oneCallAtATime = Type.GetType("Mono.Runtime") != null;
        /// <summary>
        /// Send holds this around each call, but only when oneCallAtATime is set.
        /// </summary>
        private readonly object calls = new object();
        private readonly WCFUser user;
        private readonly WCFConfiguration configuration;
        /// <summary>
        /// Records the subscribe calls made through Instance, so that Connect can repeat them on
        /// every new channel.
        /// </summary>
        private readonly SubscriptionTracker subscriptions = new SubscriptionTracker();
        private DuplexChannelFactory<TService> factory;
        private TService channel;
        private Timer reconnectTimer;
        private Timer heartbeatTimer;
        /// <summary>
        /// Counts the retries scheduled since the last success.
        /// </summary>
        private int reconnectAttempts;
        private bool disposed;

        public WCFClient(WCFUser user, TCallback callback, WCFConfiguration configuration)
        {
            this.user = user;
            this.configuration = configuration;
            CallbackInstance = callback;
            // Instance never changes, so callers can keep it across reconnects; each of its calls
            // is routed to Invoke.
            Instance = (TService)new ServiceProxy<TService>(Invoke).GetTransparentProxy();
            // If the first attempt fails, the client stays Disconnected and retries in the
            // background. A refused token, which Connect throws, propagates out of the
            // constructor.
            if (!Connect())
                ScheduleReconnect();
        }

        public TService Instance { get; }
        public TCallback CallbackInstance { get; }
        public string ConnectedAddress { get; private set; }
        public WCFState State { get; private set; } = WCFState.Disconnected;
        public event Action ConnectedEventHandler;
        public event Action DisconnectedEventHandler;
        public event Action<Exception> FaultedEventHandler;

        /// <summary>
        /// Tries the servers in order; a server refusing the user's token ends the attempt with
        /// WCFAuthenticationException, since no other server or later try would accept it.
        /// </summary>
        private bool Connect()
        {
            lock (sync)
            {
                // Once Dispose has run, no new channel is opened.
                if (disposed)
                    return false;
                State = WCFState.Connecting;
                foreach (string address in configuration.OrderedAddresses())
                {
                    DuplexChannelFactory<TService> newFactory = null;
                    try
                    {
                        newFactory = CreateFactory(address);
                        TService newChannel = newFactory.CreateChannel();
                        var communicationObject = (ICommunicationObject)newChannel;
                        // Mono's net.tcp Open can wait for the server's preamble answer past the binding's
                        // OpenTimeout: the open is bounded here, and the factory aborted below ends the wait.
                        if (!Task.Run(() => communicationObject.Open()).Wait(configuration.OpenTimeout))
                            throw new TimeoutException($"Opening the channel to {address} took longer than {configuration.OpenTimeout}.");
                        // The first call carries the token header, so a refused token surfaces
                        // here as WCFAuthenticationException, before the channel is published.
                        if (newChannel is IWCFService)
                            Send(newChannel, c => ((IWCFService)c).Ping());
                        // The heartbeat and the subscription replay both happen before the channel
                        // is published, so Invoke cannot reach a half-ready channel. A failure in
                        // either one abandons this address and moves on to the next.
                        StartHeartbeat(newChannel);
                        foreach (var call in subscriptions.Calls())
                            Send(newChannel, c => call.Method.Invoke(c, call.Args));
                        // OnChannelLost compares newChannel with the current channel, so events
                        // from a channel that was replaced or already lost are ignored.
                        communicationObject.Faulted += (s, e) => OnChannelLost(newChannel, new WCFConnectionException($"The channel to {address} faulted."));
                        communicationObject.Closed += (s, e) => OnChannelLost(newChannel, new WCFConnectionException($"The channel to {address} was closed."));
                        factory = newFactory;
                        channel = newChannel;
                        ConnectedAddress = address;
                        State = WCFState.Connected;
                        // The loop stops at the first address that succeeds.
                        break;
                    }
                    catch (WCFAuthenticationException)
                    {
                        newFactory?.Abort();
                        // Because of the throw, the Disconnected reset below is skipped and State
                        // stays Faulted.
                        State = WCFState.Faulted;
                        throw;
                    }
                    catch (Exception)
                    {
                        // Drops any heartbeat timer that StartHeartbeat created for this failed
                        // channel, so the timer does not keep running.
                        heartbeatTimer?.Dispose();
                        heartbeatTimer = null;
                        newFactory?.Abort();
                    }
                }
                // Reached without a break when every address failed or the list was empty.
                if (State != WCFState.Connected)
                {
                    State = WCFState.Disconnected;
                    return false;
                }
            }
            // Raised after the lock is released, so handlers do not hold up threads waiting on
            // sync.
            ConnectedEventHandler?.Invoke();
            return true;
        }

        private DuplexChannelFactory<TService> CreateFactory(string address)
        {
            // No transport or message security is used, and the message size, buffer size and
            // reader quotas are raised to their maximums.
            var binding = new NetTcpBinding(SecurityMode.None)
            {
                OpenTimeout = configuration.OpenTimeout,
                CloseTimeout = configuration.CloseTimeout,
                SendTimeout = configuration.SendTimeout,
                ReceiveTimeout = configuration.ReceiveTimeout,
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                ReaderQuotas = XmlDictionaryReaderQuotas.Max
            };
            // Through this InstanceContext, the callback object receives the server's callbacks on
            // every channel the factory creates.
            return new DuplexChannelFactory<TService>(new InstanceContext(CallbackInstance), binding, new EndpointAddress(address));
        }

        private void StartHeartbeat(TService newChannel)
        {
            // A heartbeat needs the service to implement ICallBackService and the callback to
            // derive from BaseCallback, whose clock IsAlive reads. Without both, no heartbeat
            // timer runs.
            if (!configuration.UseHeartbeat || !(newChannel is ICallBackService) || !(CallbackInstance is BaseCallback callback))
                return;
            // The callback's clock is reset first, so silence on an earlier channel is not counted
            // against this one.
            callback.ResetHeartbeat();
            Send(newChannel, c => { ((ICallBackService)c).SubscribeHeartbeat((int)configuration.Interval.TotalSeconds); return null; });
            heartbeatTimer?.Dispose();
            heartbeatTimer = new Timer(_ =>
            {
                // The channel counts as lost after three intervals without a heartbeat. For
                // example, with Interval at 10 s, up to 30 s of silence is allowed, checked every
                // 10 s.
                if (!callback.IsAlive(TimeSpan.FromTicks(configuration.Interval.Ticks * 3)))
                    OnChannelLost(newChannel, new WCFConnectionException("The service sent no heartbeat."));
            }, null, configuration.Interval, configuration.Interval);
        }

        private void OnChannelLost(TService lostChannel, Exception reason)
        {
            lock (sync)
            {
                // Only the current channel counts, so a second report for the same channel, or a
                // report for a replaced one, does nothing.
                if (disposed || !ReferenceEquals(lostChannel, channel))
                    return;
                channel = null;
                heartbeatTimer?.Dispose();
                heartbeatTimer = null;
                // Abort is used rather than Close, so tearing down a broken channel does not wait
                // on the server.
                factory?.Abort();
                factory = null;
                State = WCFState.Faulted;
            }
            FaultedEventHandler?.Invoke(reason);
            DisconnectedEventHandler?.Invoke();
            ScheduleReconnect();
        }

        private void ScheduleReconnect()
        {
            lock (sync)
            {
                // A pending timer means a retry is already queued, and with no addresses there is
                // nothing to try.
                if (disposed || reconnectTimer != null || configuration.OrderedAddresses().Count == 0)
                    return;
                // A negative limit means no limit. For example, with a limit of 3, the fourth call
                // finds reconnectAttempts at 3 and schedules nothing, so the client stays Faulted
                // or Disconnected.
                if (configuration.MaxReconnectAttempts >= 0 && reconnectAttempts >= configuration.MaxReconnectAttempts)
                    return;
                reconnectAttempts++;
                // The timer fires once, and each failed attempt schedules the next, so retries
                // never overlap.
                reconnectTimer = new Timer(_ => Reconnect(), null, configuration.Interval, Timeout.InfiniteTimeSpan);
            }
        }

        private void Reconnect()
        {
            lock (sync)
            {
                // Cleared before Connect runs, so that a later loss can schedule a fresh retry.
                reconnectTimer?.Dispose();
                reconnectTimer = null;
            }
            try
            {
                if (Connect())
                {
                    // A success restores the full allowance of attempts for the next outage.
                    reconnectAttempts = 0;
                    return;
                }
            }
            catch (WCFAuthenticationException e)
            {
                // A refused token ends the retries: nothing further is scheduled.
                FaultedEventHandler?.Invoke(e);
                return;
            }
            ScheduleReconnect();
        }

        private object Invoke(MethodInfo method, object[] args)
        {
            // The channel is read once, without the lock, so a concurrent loss cannot null it
            // between the check and the call.
            TService current = channel;
            if (State != WCFState.Connected || current == null)
                throw new WCFConnectionException($"{typeof(TService).Name} is not connected.");
            object result;
            try
            {
                result = Send(current, c => method.Invoke(c, args));
            }
            catch (WCFConnectionException e)
            {
                // A connection error tears down this channel and starts reconnecting, and the
                // error still reaches the caller. Other errors leave the channel in place.
                OnChannelLost(current, e);
                throw;
            }
            // Only a call that succeeded is tracked, so a failed subscribe is never replayed.
            subscriptions.Track(method, args);
            return result;
        }

        /// <summary>
        /// Makes one call with the user's token as a message header, and turns what WCF throws
        /// into the client's exceptions.
        /// </summary>
        private object Send(TService target, Func<TService, object> call)
        {
            bool locked = false;
            try
            {
                if (oneCallAtATime)
                    Monitor.Enter(calls, ref locked);
                using (new OperationContextScope((IContextChannel)target))
                {
                    // The OperationContextScope makes this header part of the outgoing messages
                    // sent within the scope.
                    OperationContext.Current.OutgoingMessageHeaders.Add(
                        MessageHeader.CreateHeader(WCFUser.TokenHeaderName, WCFUser.TokenHeaderNamespace, user?.AccessToken));
                    return call(target);
                }
            }
            catch (Exception e)
            {
                // method.Invoke wraps a thrown exception in TargetInvocationException, and
                // unwrapping it lets Translate see the WCF exception.
                throw Translate(e is TargetInvocationException ? e.InnerException : e);
            }
            finally
            {
                if (locked)
                    Monitor.Exit(calls);
            }
        }

        private static Exception Translate(Exception e)
        {
            switch (e)
            {
                // Unauthorized in the fault code or in its subcode marks a refused token, which
                // stops Connect and Reconnect. This case is checked before the plain
                // FaultException case below.
                case FaultException f when f.Code?.Name == "Unauthorized" || f.Code?.SubCode?.Name == "Unauthorized":
                case System.ServiceModel.Security.SecurityAccessDeniedException _:
                    return new WCFAuthenticationException(e.Message, e);
                case FaultException _:
                    return new WCFExecutionException(e.Message, e);
                // Transport failures, timeouts and use of a disposed channel count as connection
                // loss, and Invoke answers them by reconnecting.
                case CommunicationException _:
                case TimeoutException _:
                case ObjectDisposedException _:
                    return new WCFConnectionException(e.Message, e);
                default:
                    // Anything else is an execution error and does not trigger a reconnect.
                    return new WCFExecutionException(e.Message, e);
            }
        }

        /// <summary>
        /// Closes the channel in the background: a duplex session's close waits for the server's answer.
        /// </summary>
        public void Dispose()
        {
            DuplexChannelFactory<TService> oldFactory;
            TService oldChannel;
            lock (sync)
            {
                if (disposed)
                    return;
                // Set first, so that timer callbacks and channel events already running see
                // disposed and stop.
                disposed = true;
                reconnectTimer?.Dispose();
                heartbeatTimer?.Dispose();
                oldFactory = factory;
                // The channel and factory are captured under the lock, so the background close
                // works on them after the fields are cleared.
                oldChannel = channel;
                factory = null;
                channel = null;
                State = WCFState.Disconnected;
            }
            Task.Run(() =>
            {
                try
                {
                    ((ICommunicationObject)oldChannel)?.Close(configuration.CloseTimeout);
                    oldFactory?.Close(configuration.CloseTimeout);
                }
                catch (Exception)
                {
                    ((ICommunicationObject)oldChannel)?.Abort();
                    // If closing fails or times out, both the channel and the factory are aborted
                    // instead.
                    oldFactory?.Abort();
                }
            });
        }
    }
}
