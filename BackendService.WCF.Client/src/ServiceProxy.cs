/*
 * Forwards each call made on a transparent proxy of TService to a delegate. The delegate's result,
 * or its exception, goes back to the caller inside a remoting return message.
 */
using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace BackendService.WCF.Client
{
    /// <summary>
    /// The stable Instance of a client: each call goes to the client's current channel.
    /// </summary>
    internal sealed class ServiceProxy<TService> : RealProxy
    {
        private readonly Func<MethodInfo, object[], object> invoke;

        public ServiceProxy(Func<MethodInfo, object[], object> invoke) : base(typeof(TService))
        {
            this.invoke = invoke;
        }

        public override IMessage Invoke(IMessage message)
        {
            var call = (IMethodCallMessage)message;
            var method = (MethodInfo)call.MethodBase;
            object[] args = call.Args;
            try
            {
                // Methods declared on object, such as ToString or GetHashCode, run on this proxy
                // itself and never reach the delegate.
                object result = method.DeclaringType == typeof(object) ? method.Invoke(this, args) : invoke(method, args);
                // args is handed back as the out-argument array, so values the delegate writes
                // into by-ref parameters reach the caller.
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
            catch (Exception e)
            {
                // The exception travels inside the message, and the remoting layer rethrows it at
                // the caller of the TService method.
                return new ReturnMessage(e, call);
            }
        }
    }
}
