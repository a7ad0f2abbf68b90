/*
 * Attaches to a client method the address format that RestClient.EvaluateRequestAddress fills with
 * string.Format.
 */
using System;

namespace IxtaVia.Client
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class Route : Attribute
    {
        public string AddressExtension
        {
            get;
            set;
        }
        public Route(string route) => AddressExtension = route;
    }
}
