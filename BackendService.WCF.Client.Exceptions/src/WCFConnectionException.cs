/*
 * Declares a serializable exception type with the standard four constructors, letting handlers
 * single out connectivity failures from authentication and execution ones.
 */
using System;
using System.Runtime.Serialization;

namespace BackendService.WCF.Client.Exceptions
{
    /// <summary>
    /// Custom exception for a general network connectivity error.
    /// </summary>
    [Serializable]
    public class WCFConnectionException : Exception
    {
        public WCFConnectionException() { }
        public WCFConnectionException(string message) : base(message) { }
        /// <summary>
        /// Keeps the underlying failure as InnerException.
        /// </summary>
        public WCFConnectionException(string message, Exception inner) : base(message, inner) { }
        protected WCFConnectionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
