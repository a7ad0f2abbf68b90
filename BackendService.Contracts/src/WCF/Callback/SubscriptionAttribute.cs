using System;

namespace BackendService.WCF.DataService.Contracts.Callback
{
    /// <summary>
    /// Marks an operation that subscribes the caller's callback to the value of its parameter
    /// named Key; a client replays such calls when it reconnects.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class SubscriptionAttribute : Attribute
    {
        public SubscriptionAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }

    /// <summary>Marks the operation that ends a subscription made with the same Key.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class UnsubscriptionAttribute : Attribute
    {
        public UnsubscriptionAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }
}
