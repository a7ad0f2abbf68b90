/*
 * Declares a serializable exception type for authentication failures, so callers can catch it
 * apart from the connection and execution exceptions.
 */
using System;
using System.Runtime.Serialization;

namespace BackendService.WCF.Client.Exceptions
{
    [Serializable]
    public class WCFAuthenticationException : Exception
    {
        public WCFAuthenticationException() { }
        public WCFAuthenticationException(string message) : base(message) { }
        public WCFAuthenticationException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Restores the message and inner exception when deserialized.
        /// </summary>
        protected WCFAuthenticationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
