/*
 * Keeps a locked list of the subscribing calls still in force and hands out copies of it for
 * replay. Each entry is keyed by the attribute's key and by the value of the parameter whose name
 * matches that key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BackendService.WCF.DataService.Contracts.Callback;

namespace BackendService.WCF.Client
{
    /// <summary>
    /// Remembers the subscribing calls ([Subscription]) that no [Unsubscription] of the same key and
    /// value has ended, so that a reconnected channel gets them again.
    /// </summary>
    internal sealed class SubscriptionTracker
    {
        private readonly List<Subscription> subscriptions = new List<Subscription>();

        public void Track(MethodInfo method, object[] args)
        {
            var subscribe = method.GetCustomAttribute<SubscriptionAttribute>();
            // A method that has neither attribute is not tracked.
            string key = subscribe?.Key ?? method.GetCustomAttribute<UnsubscriptionAttribute>()?.Key;
            if (key == null)
                return;
            // The key is matched to a parameter name without regard to case. For example, key
            // "CompanyID" finds parameter companyID, and value is the argument at that parameter's
            // position.
            ParameterInfo parameter = method.GetParameters().FirstOrDefault(p => string.Equals(p.Name, key, StringComparison.OrdinalIgnoreCase));
            object value = parameter == null ? null : args[parameter.Position];
            lock (subscriptions)
            {
                // Removing first means a repeated subscribe with the same value replaces the
                // earlier entry rather than adding a duplicate, and an unsubscribe drops the
                // entry.
                subscriptions.RemoveAll(s => s.Key == key && Equals(s.Value, value));
                if (subscribe != null)
                    subscriptions.Add(new Subscription { Method = method, Args = (object[])args.Clone(), Key = key, Value = value });
            }
        }

        public List<Subscription> Calls()
        {
            // Returns a copy, so a caller can iterate over it while Track runs on another thread.
            lock (subscriptions)
                return subscriptions.ToList();
        }

        internal sealed class Subscription
        {
            public MethodInfo Method;
            public object[] Args;
            public string Key;
            public object Value;
        }
    }
}
