/*
 * Talks to the SCADA runtime over one TCP connection, with one JSON object per line in each
 * direction. Open connects and starts two background threads. Read sorts incoming lines into an
 * answer queue, or into a push queue when they carry "event"; RaiseEvents turns the pushes into
 * the ValueChanged, EventMessageReceived and Closed events. Request sends one line and takes the
 * next answer, so requests run one at a time and answers are paired with them by order. Open must
 * succeed before any request, since the writer is created there.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using Scada.WebEngine.Localization;

namespace Scada.WebEngine.Data.ScadaAPI
{
    /// <summary>One TCP connection to the SCADA runtime: one JSON object per line each way; lines with "event" are pushes.</summary>
    public class ScadaSession : ISession, IDisposable
    {
        /// <summary>
        /// Milliseconds that Request waits for an answer before treating the connection as lost.
        /// </summary>
        private const int AnswerTimeout = 10000;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly string _connectorServer;
        private readonly BlockingCollection<JObject> _answers = new BlockingCollection<JObject>();
        private readonly BlockingCollection<JObject> _pushes = new BlockingCollection<JObject>();
        private TcpClient _client;
        private StreamWriter _writer;
        private volatile bool _disposed;

        public ScadaSession(string sessionId, string connectorServer)
        {
            SessionId = sessionId;
            _connectorServer = connectorServer;
        }

        public string SessionId { get; private set; }

        /// <summary>A subscribed variable changed; raised on the session's event thread.</summary>
        public event Action<string, double> ValueChanged;

        /// <summary>A new or updated message; raised on the session's event thread.</summary>
        public event Action<IEventMessage> EventMessageReceived;

        /// <summary>The runtime dropped the connection (not raised by Dispose); raised on the event thread after the last push.</summary>
        public event EventHandler Closed;

        public void Open()
        {
            Logger.Debug("Open('{0}')::Start", _connectorServer);
            try
            {
                // The connector address is "host:port", for example "localhost:5000"; a missing
                // port, a bad number or a refused connection all become a UserException wrapping
                // the cause.
                var parts = _connectorServer.Split(':');
                _client = new TcpClient(parts[0], int.Parse(parts[1]));
            }
            catch (Exception ex)
            {
                throw new UserException(string.Format(Resources.ScadaAPI_ConnectorUnreachable, _connectorServer), ex);
            }
            var stream = _client.GetStream();
            // No byte-order mark and a bare line feed keep each request on one clean line;
            // AutoFlush sends it at once.
            _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            var reader = new StreamReader(stream, Encoding.UTF8);
            // Both threads are background threads, so they do not keep the process alive.
            new Thread(() => Read(reader)) { IsBackground = true }.Start();
            new Thread(RaiseEvents) { IsBackground = true }.Start();
        }

        /// <summary>Checks the proof against the user's password hash; returns the user's level.</summary>
        public int LogIn(string user, string proof, string clientSalt, string serverSalt)
        {
            // Errors are not checked here, so an unknown user ends as a ScadaLogInException rather
            // than a generic request failure.
            var answer = Request(new { op = "user", name = user }, false);
            // The proof must equal Hash(passwordHash + serverSalt + clientSalt) in exactly that
            // order; any other order gives a different hash.
            if (answer["error"] != null || CryptShared.Hash((string)answer["passwordHash"] + serverSalt + clientSalt) != proof)
                throw new ScadaLogInException(Resources.ScadaAPI_LogInFailed);
            return (int)answer["level"];
        }

        /// <summary>Subscribes to the variables; returns their current values.</summary>
        public IDictionary<string, double> Subscribe(IEnumerable<string> variableNames)
        {
            return Request(new { op = "subscribe", variables = variableNames })["values"].ToObject<Dictionary<string, double>>();
        }

        public void Write(string variableName, double value, string userName)
        {
            Request(new { op = "write", variable = variableName, value, user = userName });
        }

        public IList<IEventMessage> GetEventMessages()
        {
            return new List<IEventMessage>(Request(new { op = "messages" })["messages"].ToObject<List<EventMessage>>());
        }

        private JObject Request(object request, bool checkError = true)
        {
            JObject answer = null;
            // The lock keeps one request in flight at a time, so the next non-push line is this
            // request's answer.
            lock (_answers)
            {
                try
                {
                    _writer.WriteLine(JsonConvert.SerializeObject(request));
                    // TryTake returns false and leaves answer null on timeout, or once Read has
                    // completed the queue; a write error is logged and ends the same way.
                    _answers.TryTake(out answer, AnswerTimeout);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, ex.Message);
                }
                if (answer == null)
                {
                    // Shutting the socket down makes the reader thread end, which leads to Closed
                    // unless the session is disposed.
                    Close();
                    throw new UserException(Resources.WebLogic_ConnectionLost);
                }
            }
            // With checkError on, any answer that carries "error" becomes a UserException
            // containing that text.
            if (checkError && answer["error"] != null)
                throw new UserException(string.Format(Resources.ScadaAPI_RequestFailed, answer["error"]));
            return answer;
        }

        private void Read(StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // A line that is not valid JSON throws, which ends the loop just as a dropped
                    // connection would.
                    var message = JObject.Parse(line);
                    (message["event"] != null ? _pushes : _answers).Add(message);
                }
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "Read: {0}", ex.Message);
            }
            // Completing both queues wakes a waiting Request with no answer and lets RaiseEvents
            // finish.
            _answers.CompleteAdding();
            _pushes.CompleteAdding();
        }

        private void RaiseEvents()
        {
            foreach (var push in _pushes.GetConsumingEnumerable())
                Raise(push);
            // Null marks the end after the last push has been raised.
            Raise(null);
        }

        private void Raise(JObject push)
        {
            // After Dispose no events are raised, including Closed.
            if (_disposed)
                return;
            try
            {
                // Null means the reader has ended; pushes other than "value" are read as messages
                // from their "message" field.
                if (push == null)
                    Closed?.Invoke(this, EventArgs.Empty);
                else if ((string)push["event"] == "value")
                    ValueChanged?.Invoke((string)push["variable"], (double)push["value"]);
                else
                    EventMessageReceived?.Invoke(push["message"].ToObject<EventMessage>());
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
            }
        }

        private void Close()
        {
            // Null when Open never connected.
            if (_client == null)
                return;
            try
            {
                // Shutdown comes first so that a ReadLine blocked on the reader thread returns; it
                // can throw if the socket is already closed, and that is ignored.
                _client.Client.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            _client.Close();
        }

        /// <summary>Closes the connection without waiting for the event thread.</summary>
        public void Dispose()
        {
            _disposed = true;
            Close();
        }
    }
}
