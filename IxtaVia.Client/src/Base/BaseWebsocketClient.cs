/*
 * Maintains one websocket connection that receives JSON messages and sends queued text requests.
 * Connect opens the socket on a background task, raises OnConnectedEvent and runs the receive
 * loop, which joins fragmented frames and passes each message to OnSocketMessage. PublishEvents
 * messages become T and go to callbacks added by SubscribeToService, while other function names
 * raise events bound with BindNotifyEvent. Outgoing requests pass through a locked queue drained
 * by one SendTask at a time, and failures while connecting or sending call Connect again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AsteriskService.Services.DTO.Events;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace IxtaVia.Client.Base
{
	public class BaseWebsocketClient<T> : Interfaces.ICallback<T>
		where T : class
	{

		/// <summary>
		/// Socket function name to the owner event it raises; a later bind for the same name
		/// replaces the earlier one.
		/// </summary>
		private readonly Dictionary<string, EventInfo> _notifyHandlers;
		/// <summary>
		/// Callbacks keyed by delegate, so one callback is held once; guarded by locking the
		/// dictionary itself.
		/// </summary>
		private readonly Dictionary<Delegate, Type> _subscriptions;
		private readonly JsonSerializerSettings _serializerSettings;
		private ClientWebSocket _socket;
		private CancellationTokenSource _cancellationTokenSource;
		private readonly RetryTimer _timer;
		protected const int _timeout = 15 * 1000;
		private bool isSending;
		private readonly ClientBase clientBase;

		public event Interfaces.OnConnected OnConnectedEvent;
		public event Interfaces.OnDisonnected OnDisconnectedEvent;

		public bool IsConnected => _socket?.State == WebSocketState.Open;
		private bool IsCanceled => _cancellationTokenSource == null || _cancellationTokenSource.IsCancellationRequested;

		private readonly object sendQueueLock = new object();
		private readonly Queue<byte[]> sendQueue = new Queue<byte[]>();

		public BaseWebsocketClient(ClientBase clientBase)
		{
			this.clientBase = clientBase ?? throw new ArgumentNullException(nameof(clientBase));
			_notifyHandlers = new Dictionary<string, EventInfo>();
			_subscriptions = new Dictionary<Delegate, Type>();
			// Used for incoming messages only; SendRequest serializes with Json.NET defaults.
			_serializerSettings = new JsonSerializerSettings
			{
				ContractResolver = new CamelCasePropertyNamesContractResolver(),
				DateTimeZoneHandling = Newtonsoft.Json.DateTimeZoneHandling.RoundtripKind,
				NullValueHandling = NullValueHandling.Ignore,
				DateParseHandling = DateParseHandling.DateTimeOffset,
				TypeNameHandling = TypeNameHandling.None,
			};

			_serializerSettings.Converters.Add(new TimeSpanConverter());
			_serializerSettings.Converters.Add(new AsteriskEventConverter(_serializerSettings));
			_serializerSettings.Converters.Add(new CommunicatorEventConverter(_serializerSettings));

			_timer = new RetryTimer();
		}

		public void Disconnect()
		{
			_socket?.Dispose();
			_socket = null;
		}

		/// <summary>
		/// Returns if already open; otherwise replaces the socket and token source and connects on
		/// the thread pool, so the caller does not wait for the handshake.
		/// </summary>
		public void Connect()
		{
			if (_socket?.State == WebSocketState.Open)
				return;

			Disconnect();
			_socket = new ClientWebSocket();
			_cancellationTokenSource = new CancellationTokenSource();

			_socket.Options.Credentials = clientBase.GetCredential();
			var uri = new Uri(clientBase.ConnectedServer.URI);
			
			Task.Run(async() =>
			{
				await Connect(uri);
			});
		}


		/// <summary>
		/// Stays in the receive loop while the socket is Open; any failure waits 10 seconds, then
		/// calls Connect again.
		/// </summary>
		private async Task Connect(Uri uri)
		{
			try
			{
				await _socket.ConnectAsync(uri, _cancellationTokenSource.Token);
				OnConnectedEvent?.Invoke();
				await Task.Run(Receive);
			}
			catch (Exception)
			{
				await Task.Delay(10 * 1000);
                Connect();
				throw;
			}
		}
		private async Task Receive()
		{
			while (_socket.State == WebSocketState.Open)
			{
				// Fragments are appended until EndOfMessage: a 2500-byte message arrives as 1024,
				// 1024 and 452 bytes, then decodes as one UTF-8 string.
				var incoming = new ArraySegment<byte>(new byte[1024]);
				var allBytes = new List<byte>();

				WebSocketReceiveResult incomingMessage;
				do
				{
					incomingMessage = await _socket.ReceiveAsync(incoming, CancellationToken.None);
					for (int i = 0; i < incomingMessage.Count; i++)
						allBytes.Add(incoming.Array[i]);
				} while (!incomingMessage.EndOfMessage);

				var message = Encoding.UTF8.GetString(allBytes.ToArray(), 0, allBytes.Count);
				OnSocketMessage(message);
			}
		}

		/// <summary>
		/// Only the first child of Parameters is used as the argument; Authenticated raises
		/// OnConnectedEvent, which Connect already raised after the handshake.
		/// </summary>
		private void OnSocketMessage(string message)
		{
			var json = JObject.Parse(message);
			string function = json["Function"].ToString();
			var parameter = json["Parameters"].Children().FirstOrDefault();
			string args = parameter?.ToString();

            if (function == "Authenticated")
			{
				OnConnectedEvent?.Invoke();
			}
			else if (function == "PublishEvents") // Brodcast Lister
			{
				if (parameter.Type == JTokenType.Array)
				{
					var store = JsonConvert.DeserializeObject<List<T>>(args, _serializerSettings);
					store.ForEach(ev => HandleEvent(ev));
				}
				else
				{
					var store = JsonConvert.DeserializeObject<T>(args, _serializerSettings);
					HandleEvent(store);
				}
			}
			else
				if (_notifyHandlers.TryGetValue(function, out EventInfo info))
			{
				
				// Reads the owner's event field by reflection; with no handlers attached it is
				// null and nothing runs.
				if (info.EventField.GetValue(info.Owner) is MulticastDelegate eventDelegate)
				{
					var deserializedArgument = JsonConvert.DeserializeObject(args, info.ArgumentType, _serializerSettings);

					foreach (Delegate handler in eventDelegate.GetInvocationList())
					{
						handler.Method.Invoke(handler.Target, new[] { deserializedArgument });
					}
				}

			}
		}

		private void HandleEvent(T e)
		{
			List<KeyValuePair<Delegate, Type>> subs;
			// Copies under the lock so callbacks run without holding it; entries are all stored
			// with typeof(T), so every callback gets each event.
			lock (_subscriptions)
				subs = _subscriptions.Where(x => x.Value == typeof(T)).ToList();
			if (subs.Any())
			{
				foreach (var s in subs)
					s.Key.DynamicInvoke(e);
			}

		}

		public void SubscribeToService(SocketMessage request, Action<T> callback)
		{
			// Registers before sending so early events are delivered; the send runs on a
			// background task, so only serialization or queueing errors undo the registration.
			try
			{
				SubscribeCallback(callback);
				SendRequest(request);
			}
			catch (Exception) 
			{
				UnsubscribeCallback(callback);
				throw;	
			}
		}

		public void UnsubscribeToService(SocketMessage request)
		{
			SendRequest(request);
		}

		private void SendRequest(SocketMessage request)
		{
            var json = JsonConvert.SerializeObject(request);

            SendAsync(json);
		}

		public void SendAsync(string text)
		{
			if (_cancellationTokenSource?.IsCancellationRequested == true)
				return;

			byte[] data = Encoding.UTF8.GetBytes(text);
			SendAsyncBuffer(data);
		}

		private void SendAsyncBuffer(byte[] data)
		{
			lock (sendQueueLock)
			{
				// isSending keeps one SendTask draining the queue, so messages leave in order.
				if (isSending)
				{
					sendQueue.Enqueue(data);
				}
				else
				{
					isSending = true;
					sendQueue.Enqueue(data);
					Task.Run(SendTask);
				}
			}
		}

		private async Task SendTask()
		{
			try
			{
				byte[] buffer = null;
				// Before Connect creates the token source IsCanceled is true, so the loop is
				// skipped and the queue cleared.
				while (!IsCanceled)
				{
					lock (sendQueueLock)
					{
						if (sendQueue.Count <= 0)
						{
							isSending = false;
							return;
						}
						// Peek, not dequeue: a message whose send throws stays at the head for the
						// next sender.
						buffer = sendQueue.Peek();
					}

					while (_socket?.State == WebSocketState.None || _socket?.State == WebSocketState.Connecting)
						await Task.Delay(100);
					await _socket.SendAsync(new ArraySegment<byte>(buffer), WebSocketMessageType.Text, true, _cancellationTokenSource.Token);
					lock (sendQueueLock)
						sendQueue.Dequeue();
				}
			}
			catch (Exception)
			{
				lock (sendQueueLock)
					isSending = false;
				Connect();
				throw;
			}

			isSending = false;
			if (IsCanceled)
				sendQueue.Clear();
		}

		/// <summary>
		/// Removing first lets a re-subscribe replace the callback rather than throw on a duplicate
		/// key.
		/// </summary>
		private void SubscribeCallback(Action<T> function)
		{
			lock (_subscriptions)
			{
				UnsubscribeCallback(function);
				_subscriptions.Add(function, typeof(T));
			}
		}

		private void UnsubscribeCallback(Action<T> function)
		{
			lock (_subscriptions)
				if (_subscriptions.ContainsKey(function))
					_subscriptions.Remove(function);
		}

		/// <summary>
		/// eventName names a non-public instance field on owner whose delegate type is generic; its
		/// first type argument, e.g. Foo in Action&lt;Foo&gt;, is the type incoming arguments
		/// become.
		/// </summary>
		public void BindNotifyEvent(string eventName, string socketFunction, object owner)
		{
			var field = owner.GetType().GetField(eventName, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			_notifyHandlers[socketFunction] = new EventInfo
			{
				SocketFunction = socketFunction,
				EventName = eventName,
				Owner = owner,
				EventField = field,
				ArgumentType = field.FieldType.GenericTypeArguments[0]
			};
		}

		public void SetCredentials(string user, string password)
		{
			clientBase.SetCredentials(user, password);
		}

		public void SetToken(string token)
		{
			clientBase.SetToken(token);
		}

		public void Dispose()
		{
			_timer?.Dispose();
		}

		private class EventInfo
		{
			public string SocketFunction { get; set; }

			public string EventName { get; set; }

			public object Owner { get; set; }

			public System.Reflection.FieldInfo EventField { get; set; }

			public Type ArgumentType { get; set; }
		}
	}
}
