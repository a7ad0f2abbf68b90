/*
 * Declares how a caller gets a client for a service contract TService and its callback TCallback.
 */
using BackendService.WCF.DataService.Contracts;

namespace BackendService.WCF.Client
{
    public interface IWCFServiceFactory
    {
        IWCFClient<TService, TCallback> CreateWCFService<TService, TCallback>(WCFUser user, TCallback callback,
            WCFConfiguration configuration) where TService : class;
    }
}
