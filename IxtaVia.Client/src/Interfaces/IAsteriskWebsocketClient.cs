/*
 * Delegates and contracts shared by the websocket clients: connection notifications, a credential
 * and login surface, and an Asterisk event subscription keyed by company ids and event types.
 */
using System;
using AsteriskService.Services.DTO.Events;

namespace IxtaVia.Client.Interfaces
{
	public delegate void OnConnected();
	public delegate void OnDisonnected();

	public interface IClientBase
    {

        void SetCredentials(string user, string password);
        void SetToken(string token);
        Communicator.Services.DTO.User Login(string user, string password, string authToken, string refreshToken);
    }

    public interface IAsteriskWebsocketClient : IDisposable
	{
		event OnConnected OnConnectedEvent;
		event OnDisonnected OnDisconnectedEvent;

		bool IsConnected { get; }

		void Subscribe(int[] companies, Type[] events, Action<AsteriskEvent> callback);
		void UnSubscribe(int[] companies);
		void Connect();

		void SetToken(string token);
		void SetCredentials(string user, string password);
	}

	/// <summary>
	/// The minimal contract BaseWebsocketClient implements: connection events, state, Connect and
	/// disposal.
	/// </summary>
	public interface ICallback<T> : IDisposable
	{
		event OnConnected OnConnectedEvent;
		event OnDisonnected OnDisconnectedEvent;

		bool IsConnected { get; }
		void Connect();
	}
}
