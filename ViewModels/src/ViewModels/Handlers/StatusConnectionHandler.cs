/*
 * Keeps a map of the connections that are down (communicator service, Asterisk service, Asterisk
 * phone callback), each with the server it was lost from; a connected event removes the entry.
 * Each change, and DataHasBeenLoaded, reports through MessageHandler.ConnectionStatusChange, but
 * only once the data has been loaded. Dispose stops the reporting and clears the map.
 */
using System.Collections.Generic;
using System.Linq;
using Helpers;
using ViewModels.Messages;

namespace ViewModels.Handlers
{
    /// <summary>
    /// Keeps whether the communicator service, the Asterisk service and the Asterisk phone callback
    /// are connected, and shows it in the main window once the data has been loaded: connected when
    /// all are, else disconnected with the connections that are down.
    /// </summary>
    public class StatusConnectionHandler : IStatusConnectionHandler
    {
        /// <summary>
        /// Every access to the map locks on the map itself.
        /// </summary>
        private readonly Dictionary<ConnectionStates, string> _down = new Dictionary<ConnectionStates, string>();
        private bool _dataLoaded;

        public void Start()
        {
            // Start forgets every down connection but leaves the loaded flag as it is.
            lock (_down) _down.Clear();
        }

        public void OnCommunicatorServiceConnected(string server) => Set(ConnectionStates.CommunicatorServiceConnection, server, true);
        public void OnCommunicatorServiceDisconnected(string server) => Set(ConnectionStates.CommunicatorServiceConnection, server, false);
        public void OnAsteriskServiceConnected(string server) => Set(ConnectionStates.AsteriskServiceConnection, server, true);
        public void OnAsteriskServiceDisconnected(string server) => Set(ConnectionStates.AsteriskServiceConnection, server, false);
        public void OnAsteriskPhoneCallBackConnected(string server) => Set(ConnectionStates.AsteriskCallBackConnection, server, true);
        public void OnAsteriskPhoneCallBackDisconnected(string server) => Set(ConnectionStates.AsteriskCallBackConnection, server, false);

        public void DataHasBeenLoaded()
        {
            _dataLoaded = true;
            Report();
        }

        private void Set(ConnectionStates connection, string server, bool connected)
        {
            lock (_down)
            {
                // Removing a connection that is not down does nothing. A second disconnect
                // replaces the stored server.
                if (connected) _down.Remove(connection);
                else _down[connection] = server;
            }
            Logger.LogInfo($"{connection} {(connected ? "connected to" : "disconnected from")} {server}");
            Report();
        }

        private void Report()
        {
            // Before DataHasBeenLoaded, changes are recorded but not shown; that call then reports
            // the state built up so far.
            if (!_dataLoaded) return;
            string text;
            // With only the Asterisk service down at server A, the text is
            // "AsteriskServiceConnection: A" and the status is Disconnected. An empty text means
            // every connection is up, which reports Connected.
            lock (_down) text = string.Join(", ", _down.Select(d => $"{d.Key}: {d.Value}"));
            MessageHandler.ConnectionStatusChange(text.Length == 0 ? ConnectionStatus.Connected : ConnectionStatus.Disconnected, text);
        }

        public void Dispose()
        {
            _dataLoaded = false;
            lock (_down) _down.Clear();
        }
    }
}
