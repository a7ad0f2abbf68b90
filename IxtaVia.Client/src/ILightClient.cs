/*
 * Factories that build typed clients for a chosen Servers target; the light variant can also take
 * user credentials, tokens and an operator id, and the other a caller-supplied HttpClient.
 */
using System.Net.Http;
using Communicator.Services.DTO;
using IxtaVia.Client.Interfaces;

namespace IxtaVia.Client
{
	public interface ILightClient
	{		
		T CreateClient<T>(Servers connectedServer, int wlOperatorID = 1, string baseAddress = null, int timeoutMilliseconds = 5000) where T : class;

		T CreateClient<T>(Servers connectedServer, string userName, string password, string token = null, string refreshToken = null, int wlOperatorID = 1, string baseAddress = null, int timeoutMilliseconds = 5000) where T : class;
	}

	public interface IIxtaViaClient
	{
		T CreateClient<T>(Servers connectedServer, string baseAddress = null, int timeoutMilliseconds = 5000, HttpClient httpClient = null) where T : class;
	}
}
