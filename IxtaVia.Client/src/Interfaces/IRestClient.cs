/*
 * Generic HTTP sender extending IClientBase: SendAsync takes a URL, an HttpMethod and a body
 * object, and returns a T.
 */
using Authentication;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Threading.Tasks;

namespace IxtaVia.Client.Interfaces
{
    public interface IRestClient : IClientBase
    {
        Task<T> SendAsync<T>(string url, HttpMethod method, object body);
    }
}
