// Stand-in for the remote server API library (namespace Ixdalin.Vms.SDK): logs on to the remote server over a
// line protocol on TCP, looks devices up, receives the events of registered devices and reports a lost connection.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Ixdalin.Vms.SDK
{
    public class RemoteServerApi : IDisposable
    {
        private readonly TcpClient client;
        private readonly StreamWriter writer;
        private readonly BlockingCollection<string> replies = new BlockingCollection<string>();
        private readonly Dictionary<Guid, List<EventReceiver>> receivers = new Dictionary<Guid, List<EventReceiver>>();
        private bool disposed;

        /// <summary>Connects to "host:port" and logs on; throws when the server cannot be reached or refuses.</summary>
        public RemoteServerApi(string address, string user, string password)
        {
            var colon = address.LastIndexOf(':');
            client = new TcpClient();
            client.Connect(address.Substring(0, colon), int.Parse(address.Substring(colon + 1)));
            var stream = client.GetStream();
            writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            var reader = new StreamReader(stream, Encoding.UTF8);
            new Thread(() => Read(reader)) { IsBackground = true, Name = "RemoteServerApi" }.Start();
            if (Request("LOGIN " + user + "\t" + password) != "OK")
            {
                Dispose();
                throw new UnauthorizedAccessException("The remote server refused the logon of '" + user + "'.");
            }

            DeviceManager = new DeviceManager(this);
            EventManager = new EventManager(this);
        }

        public event EventHandler ConnectionLostEvent;

        public DeviceManager DeviceManager { get; }

        public EventManager EventManager { get; }

        internal string Request(string line)
        {
            writer.WriteLine(line);
            if (!replies.TryTake(out var reply, TimeSpan.FromSeconds(10)) || reply == null)
            {
                throw new IOException("The remote server did not answer.");
            }

            return reply;
        }

        internal void Send(string line) => writer.WriteLine(line);

        internal void SetReceiver(Guid device, EventReceiver receiver, bool add)
        {
            lock (receivers)
            {
                if (!receivers.TryGetValue(device, out var list))
                {
                    receivers[device] = list = new List<EventReceiver>();
                }

                if (add)
                {
                    list.Add(receiver);
                }
                else
                {
                    list.Remove(receiver);
                }
            }
        }

        internal IEnumerable<Guid> DevicesOf(EventReceiver receiver)
        {
            lock (receivers)
            {
                return receivers.Where(r => r.Value.Contains(receiver)).Select(r => r.Key).ToList();
            }
        }

        private void Read(StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("EVENT ", StringComparison.Ordinal))
                    {
                        Dispatch(EventData.Parse(line.Substring(6)));
                    }
                    else
                    {
                        replies.Add(line);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }

            replies.Add(null);
            if (!disposed)
            {
                ConnectionLostEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        private void Dispatch(EventData eventData)
        {
            List<EventReceiver> targets;
            lock (receivers)
            {
                targets = receivers.TryGetValue(eventData.DeviceId, out var list) ? list.ToList() : new List<EventReceiver>();
            }

            foreach (var receiver in targets)
            {
                receiver.OnEvent(eventData);
            }
        }

        public void Dispose()
        {
            disposed = true;
            client.Close();
        }
    }

    public class Device
    {
        internal Device(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; }
        public string Name { get; }
    }

    public class DeviceManager
    {
        private readonly RemoteServerApi api;

        internal DeviceManager(RemoteServerApi api)
        {
            this.api = api;
        }

        /// <summary>Null when the server has no such device.</summary>
        public Device GetDeviceById(Guid id)
        {
            var reply = api.Request("DEVICE " + id);
            return reply.StartsWith("DEVICE ", StringComparison.Ordinal) ? new Device(id, reply.Split('\t')[1]) : null;
        }
    }

    public class EventManager
    {
        private readonly RemoteServerApi api;

        internal EventManager(RemoteServerApi api)
        {
            this.api = api;
        }

        /// <summary>The receiver gets the device's events (on the API's reading thread) until unregistered.</summary>
        public void Register(EventReceiver receiver, Device device)
        {
            api.SetReceiver(device.Id, receiver, true);
            api.Send("REGISTER " + device.Id);
        }

        public void Unregister(EventReceiver receiver)
        {
            foreach (var device in api.DevicesOf(receiver))
            {
                api.SetReceiver(device, receiver, false);
                api.Send("UNREGISTER " + device);
            }
        }
    }

    public abstract class EventReceiver
    {
        public abstract void OnEvent(EventData eventData);
    }

    /// <summary>One event of a device: its time (UTC), type and values.</summary>
    public class EventData : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly List<KeyValuePair<string, string>> values;

        public EventData(Guid deviceId, DateTime time, string type, IEnumerable<KeyValuePair<string, string>> values)
        {
            DeviceId = deviceId;
            Time = time;
            Type = type;
            this.values = values.ToList();
        }

        public Guid DeviceId { get; }
        public DateTime Time { get; }
        public string Type { get; }

        /// <summary>"device\ttime (round-trip)\ttype\tkey=value;key=value".</summary>
        public string Format() => string.Join("\t", DeviceId, Time.ToString("o"), Type, string.Join(";", values.Select(v => v.Key + "=" + v.Value)));

        public static EventData Parse(string text)
        {
            var parts = text.Split('\t');
            var values = parts[3].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Split(new[] { '=' }, 2))
                .Select(v => new KeyValuePair<string, string>(v[0], v[1]));
            return new EventData(Guid.Parse(parts[0]), DateTime.Parse(parts[1], null, System.Globalization.DateTimeStyles.RoundtripKind), parts[2], values);
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
