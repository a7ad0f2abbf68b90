/*
 * Declares a serializable exception for failed execution, mirroring the other two so each failure
 * kind can be caught by type.
 */
using System;
using System.Runtime.Serialization;

namespace BackendService.WCF.Client.Exceptions
{
    [Serializable]
    public class WCFExecutionException : Exception
    {
        public WCFExecutionException() { }
        public WCFExecutionException(string message) : base(message) { }
        public WCFExecutionException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Called by the runtime when deserializing.
        /// </summary>
        protected WCFExecutionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
