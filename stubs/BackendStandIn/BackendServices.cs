// Stand-in for the back end's WCF services (which command a phone exchange). Mono listens on a
// port with one ServiceHost only, so one service object, BackendServices, serves the three
// contracts (one partial file each); this part is what they share: Ping, heartbeats, the caller's
// token, and callbacks subscribed by key (a key is a company or, for chat, a user).
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using BackendService.WCF.DataService.Contracts.Callback;
using AsteriskService.Services.Contracts;
using AsteriskService.Services.Contracts.Callback;
using AsteriskService.Services.DTO.Events;
using Chat.Services.Contracts;
using Chat.Services.Contracts.Callback;
using Communicator.Services.Contracts.CallBack;
using Communicator.Services.DTO;

namespace BackendStandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public partial class BackendServices
    {
        private const string TokenHeader = "AccessToken", TokenNamespace = "urn:BackendService.WCF.Client";
        public readonly Store Store;
        private readonly List<KeyValuePair<int, ICallback>> subscribers = new List<KeyValuePair<int, ICallback>>();
        private readonly Dictionary<ICallback, Timer> heartbeats = new Dictionary<ICallback, Timer>();
        private readonly HashSet<ICallback> watched = new HashSet<ICallback>();

        public BackendServices(Store store, Host host)
        {
            Store = store;
            this.host = host;
            timer = new Timer(_ => Tick(), null, 1000, 1000);
        }

        public bool Ping()
        {
            return Me != null;
        }

        public void SubscribeHeartbeat(int interval)
        {
            ICallback callback = CallerCallback();
            TimeSpan period = TimeSpan.FromSeconds(Math.Max(1, interval));
            lock (subscribers)
            {
                if (heartbeats.TryGetValue(callback, out Timer old))
                    old.Dispose();
                heartbeats[callback] = new Timer(_ => Beat(callback), null, period, period);
            }
            Watch(callback);
        }

        /// <summary>
        /// Mono leaves inherited operations out of a callback contract, so ICallback.Heartbeat cannot be
        /// sent there; an Asterisk client then gets an empty event list and a Communicator client the deletion of no contact (ID 0),
        /// which their callbacks count as a beat (without beats the client drops its channel after three intervals and misses events).
        /// </summary>
        private void Beat(ICallback callback)
        {
            try
            {
                lock (callback)
                    callback.Heartbeat();
            }
            catch (System.Reflection.TargetException)
            {
                if (callback is IAsteriskCallback asterisk)
                    Send(asterisk, c => c.PublishEvents(new List<AsteriskEvent>()));
                else if (callback is ICommunicatorCallback communicator)
                    Send(communicator, c => c.ContactDeleted(0));
            }
            catch (Exception)
            {
                Drop(callback);
            }
        }

        public void UnsubscribeHeartbeat()
        {
            ICallback callback = CallerCallback();
            lock (subscribers)
                if (heartbeats.TryGetValue(callback, out Timer timer))
                {
                    timer.Dispose();
                    heartbeats.Remove(callback);
                }
        }

        private static T Caller<T>() => OperationContext.Current.GetCallbackChannel<T>();

        /// <summary>The caller's callback as the proxy of its endpoint's own callback contract (Mono can call ICallback's members only so).</summary>
        private static ICallback CallerCallback()
        {
            switch (OperationContext.Current.EndpointDispatcher.ContractName)
            {
                case nameof(IAsteriskService): return Caller<IAsteriskCallback>();
                case nameof(IDuplexChatService): return Caller<IChatCallback>();
                default: return Caller<ICommunicatorCallback>();
            }
        }

        /// <summary>The employee whose token came with the call; an unknown token is refused as Unauthorized.</summary>
        private Employee Me
        {
            get
            {
                var headers = OperationContext.Current.IncomingMessageHeaders;
                int index = headers.FindHeader(TokenHeader, TokenNamespace);
                Employee me = Store.EmployeeOfToken(index < 0 ? null : headers.GetHeader<string>(index));
                if (me == null)
                    throw new FaultException("The access token is missing or not valid.", new FaultCode("Unauthorized", TokenNamespace));
                return me;
            }
        }

        private void AddSubscriber(int key)
        {
            ICallback callback = CallerCallback();
            lock (subscribers)
                if (!subscribers.Any(s => s.Key == key && s.Value == callback))
                    subscribers.Add(new KeyValuePair<int, ICallback>(key, callback));
            Watch(callback);
        }

        private void RemoveSubscriber(int key)
        {
            ICallback callback = CallerCallback();
            lock (subscribers)
                subscribers.RemoveAll(s => s.Key == key && s.Value == callback);
        }

        /// <summary>Calls every callback of type T subscribed to key, in the order of the calls.</summary>
        private void Publish<T>(int key, Action<T> call) where T : ICallback
        {
            List<T> targets;
            lock (subscribers)
                targets = subscribers.Where(s => s.Key == key).Select(s => s.Value).OfType<T>().Distinct().ToList();
            foreach (T callback in targets)
                Send(callback, call);
        }

        private void Send<T>(T callback, Action<T> call) where T : ICallback
        {
            try
            {
                lock (callback)
                    call(callback);
            }
            catch (Exception)
            {
                Drop(callback);
            }
        }

        private void Watch(ICallback callback)
        {
            lock (subscribers)
                if (!watched.Add(callback))
                    return;
            var channel = (ICommunicationObject)callback;
            channel.Closed += (s, e) => Drop(callback);
            channel.Faulted += (s, e) => Drop(callback);
        }

        private void Drop(ICallback callback)
        {
            lock (subscribers)
            {
                subscribers.RemoveAll(s => s.Value == callback);
                watched.Remove(callback);
                if (heartbeats.TryGetValue(callback, out Timer timer))
                    timer.Dispose();
                heartbeats.Remove(callback);
            }
        }
    }
}
