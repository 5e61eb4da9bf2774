// Stand-in for the SCADA runtime's connector server: keeps runtime.json's values in memory, commands nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ScadaRuntime
{
    public class RuntimeServer
    {
        private readonly TcpListener _listener;
        private readonly JObject _variables;
        private readonly JArray _users;
        private readonly List<JObject> _messages = new List<JObject>();
        private readonly Dictionary<string, JObject> _alarms = new Dictionary<string, JObject>();
        private readonly List<Client> _clients = new List<Client>();

        public RuntimeServer(string address, string configPath)
        {
            var parts = address.Split(':');
            _listener = new TcpListener(IPAddress.Parse(parts[0]), int.Parse(parts[1]));
            var config = JObject.Parse(File.ReadAllText(configPath));
            _variables = (JObject)config["variables"];
            _users = (JArray)config["users"];
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public void Start()
        {
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
            lock (this)
                foreach (var client in _clients)
                    try { client.Tcp.Client.Shutdown(SocketShutdown.Both); } catch (Exception) { }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var tcp = _listener.AcceptTcpClient();
                    new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { } // stopped
        }

        private void Serve(TcpClient tcp)
        {
            var client = new Client { Tcp = tcp, Writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true, NewLine = "\n" } };
            lock (this)
                _clients.Add(client);
            try
            {
                var reader = new StreamReader(tcp.GetStream());
                string line;
                while ((line = reader.ReadLine()) != null)
                    lock (this)
                        Send(client, Answer(client, JObject.Parse(line)));
            }
            catch (Exception) { } // connection lost
            lock (this)
                _clients.Remove(client);
            tcp.Close();
        }

        private JObject Answer(Client client, JObject request)
        {
            switch ((string)request["op"])
            {
                case "user":
                    var user = _users.FirstOrDefault(u => (string)u["name"] == (string)request["name"]);
                    return user == null ? Error("unknown user") : new JObject { ["passwordHash"] = Hash((string)user["password"]), ["level"] = user["level"] };
                case "subscribe":
                    var values = new JObject();
                    foreach (string name in request["variables"])
                    {
                        if (_variables[name] == null)
                            return Error("unknown variable " + name);
                        client.Variables.Add(name);
                        values[name] = _variables[name]["value"];
                    }
                    return new JObject { ["values"] = values };
                case "write":
                    return Write((string)request["variable"], (double)request["value"], (string)request["user"]);
                case "messages":
                    return new JObject { ["messages"] = new JArray(_messages.Select(m => m.DeepClone())) };
                default:
                    return Error("unknown op");
            }
        }

        private JObject Write(string name, double value, string user)
        {
            var variable = _variables[name];
            if (variable == null)
                return Error("unknown variable " + name);
            variable["value"] = value;
            foreach (var client in _clients.Where(c => c.Variables.Contains(name)))
                Send(client, new JObject { ["event"] = "value", ["variable"] = name, ["value"] = value });
            AddMessage(string.Format(CultureInfo.InvariantCulture, "{0} = {1} ({2})", name, value, user), false);
            var limit = (double?)variable["limit"];
            JObject alarm;
            _alarms.TryGetValue(name, out alarm);
            if (value > limit && alarm == null)
                _alarms[name] = AddMessage(name + " above limit", true);
            else if (value <= limit && alarm != null)
            {
                _alarms.Remove(name);
                alarm["text"] = name + " above limit (cleared)";
                PushMessage(alarm);
            }
            return new JObject();
        }

        private JObject AddMessage(string text, bool isAlarm)
        {
            var message = new JObject { ["id"] = _messages.Count + 1, ["time"] = DateTime.UtcNow, ["text"] = text, ["isAlarm"] = isAlarm };
            _messages.Add(message);
            PushMessage(message);
            return message;
        }

        private void PushMessage(JObject message)
        {
            foreach (var client in _clients)
                Send(client, new JObject { ["event"] = "message", ["message"] = message.DeepClone() });
        }

        private static void Send(Client client, JObject message)
        {
            try { client.Writer.WriteLine(message.ToString(Formatting.None)); }
            catch (Exception) { } // the client is gone; its own thread removes it
        }

        private static JObject Error(string text) => new JObject { ["error"] = text };

        private static string Hash(string text)
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        private class Client
        {
            public TcpClient Tcp;
            public StreamWriter Writer;
            public readonly HashSet<string> Variables = new HashSet<string>();
        }
    }
}
