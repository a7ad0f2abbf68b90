using BackendService.WCF.DataService.Contracts;

namespace BackendService.WCF.Client
{
    public class WCFServiceFactory : IWCFServiceFactory
    {
        /// <summary>
        /// Connects at once to the first server that answers; when none does, the client is returned
        /// Disconnected and keeps trying in the background.
        /// </summary>
        public IWCFClient<TService, TCallback> CreateWCFService<TService, TCallback>(WCFUser user, TCallback callback,
            WCFConfiguration configuration) where TService : class
        {
            return new WCFClient<TService, TCallback>(user, callback, configuration);
        }
    }
}
