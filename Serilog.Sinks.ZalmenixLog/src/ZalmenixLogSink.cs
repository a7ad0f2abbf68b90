/*
 * Sends Serilog events to an HTTP log service. Emit only enqueues, a long-running worker started
 * by the constructor drains the queue and posts batches, and Dispose closes the queue and waits
 * for the worker. The blocking queue is the only state that the logging threads and the worker
 * share.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Serilog.Core;
using Serilog.Debugging;
using Serilog.Events;
using Serilog.Formatting.Json;

namespace Serilog.Sinks.ZalmenixLog
{
    /// <summary>
    /// Queues the events and posts them from a background task, in batches of up to BatchSize, as a
    /// JSON array (Serilog's JSON event form with the rendered message) to LogServiceUrl. Logging
    /// never waits for the service; a failed post is written to Serilog's SelfLog and dropped.
    /// Disposing (the logger's Dispose) posts what is still queued.
    /// </summary>
    internal sealed class ZalmenixLogSink : ILogEventSink, IDisposable
    {
        /// <summary>
        /// A batch holds the event that woke the worker plus whatever else is already queued, up to
        /// 100. The worker never waits for a batch to fill.
        /// </summary>
        private const int BatchSize = 100;
        /// <summary>
        /// Dispose waits at most this long for the rest of the queue to be posted.
        /// </summary>
        private static readonly TimeSpan FlushTimeout = TimeSpan.FromSeconds(10);

        private readonly HttpClient _client;
        private readonly string _url;
        /// <summary>
        /// The empty closing delimiter leaves each event's JSON without a trailing newline, so Post
        /// can join the events with commas into one array.
        /// </summary>
        private readonly JsonFormatter _formatter = new JsonFormatter(closingDelimiter: "", renderMessage: true);
        private readonly BlockingCollection<LogEvent> _queue = new BlockingCollection<LogEvent>();
        private readonly Task _worker;

        public ZalmenixLogSink(ZalmenixLogSinkOptions options)
        {
            // A null options object and a missing client both raise the same ArgumentException.
            _client = options?.HttpClient ?? throw new ArgumentException("The log sink needs an HttpClient.", nameof(options));
            if (string.IsNullOrWhiteSpace(options.LogServiceUrl))
                throw new ArgumentException("The log sink needs the log service's URL.", nameof(options));
            _url = options.LogServiceUrl;
            // LongRunning gives the blocking loop its own thread instead of holding a pool thread.
            _worker = Task.Factory.StartNew(PostQueued, TaskCreationOptions.LongRunning);
        }

        public void Emit(LogEvent logEvent)
        {
            // Once Dispose has started, new events are dropped instead of queued.
            if (!_queue.IsAddingCompleted)
                _queue.TryAdd(logEvent);
        }

        private void PostQueued()
        {
            // Blocks until an event arrives. The loop ends, and the worker with it, once adding is
            // completed and the queue is empty.
            foreach (var first in _queue.GetConsumingEnumerable())
            {
                var batch = new List<LogEvent> { first };
                // TryTake without a timeout takes only events already queued. With 250 queued, for
                // example, the worker posts 100, then 100, then 50.
                while (batch.Count < BatchSize && _queue.TryTake(out var next))
                    batch.Add(next);
                Post(batch);
            }
        }

        private void Post(List<LogEvent> batch)
        {
            try
            {
                var json = new StringWriter();
                json.Write('[');
                for (int i = 0; i < batch.Count; i++)
                {
                    // Commas go only between events, so a batch of one posts as [event].
                    if (i > 0)
                        json.Write(',');
                    _formatter.Format(batch[i], json);
                }
                json.Write(']');
                using (var content = new StringContent(json.ToString(), Encoding.UTF8, "application/json"))
                using (var response = _client.PostAsync(_url, content).GetAwaiter().GetResult())
                {
                    // A refused batch is reported with its status code and is not retried.
                    if (!response.IsSuccessStatusCode)
                        SelfLog.WriteLine("Log service {0} refused {1} events: {2}", _url, batch.Count, (int)response.StatusCode);
                }
            }
            catch (Exception e)
            {
                // Any failure, in formatting or in the request, is reported to SelfLog and the
                // batch is lost. The worker goes on with the next batch.
                SelfLog.WriteLine("Posting {0} events to {1} failed: {2}", batch.Count, _url, e);
            }
        }

        public void Dispose()
        {
            _queue.CompleteAdding();
            // Wait returns after the timeout even if a post is still running. The client is not
            // disposed here.
            _worker.Wait(FlushTimeout);
        }
    }
}
