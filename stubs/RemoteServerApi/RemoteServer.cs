// Stand-in for the remote server that Ixdalin.Vms.SDK talks to: listens on a loopback address, checks logons
// against the central server's stand-in data (central-server.xml), looks devices up, and every two seconds sends
// each client an event for each device it registered (a motion alarm that goes on and off).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Ixdalin.Vms.SDK
{
    public class RemoteServer : IDisposable
    {
        private readonly XDocument data;
        private readonly TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();

        public RemoteServer(string dataFile, int port)
        {
            data = XDocument.Load(dataFile);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port { get; }

        public static void Main(string[] args)
        {
            var address = args.Length > 0 ? args[0] : "127.0.0.1:5390";
            var dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "central-server.xml");
            using (var server = new RemoteServer(dataFile, int.Parse(address.Substring(address.LastIndexOf(':') + 1))))
            {
                Console.WriteLine("Remote server stand-in on 127.0.0.1:{0}; Enter stops it.", server.Port);
                Console.ReadLine();
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    lock (clients)
                    {
                        clients.Add(client);
                    }

                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            var registered = new HashSet<Guid>();
            var stream = client.GetStream();
            var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            var count = 0;
            var timer = new Timer(_ =>
            {
                count++;
                lock (writer)
                {
                    foreach (var device in registered.ToList())
                    {
                        var values = new[] { new KeyValuePair<string, string>("state", count % 2 == 1 ? "on" : "off"), new KeyValuePair<string, string>("count", count.ToString()) };
                        TryWrite(writer, "EVENT " + new EventData(device, DateTime.UtcNow, "MotionAlarm", values).Format());
                    }
                }
            }, null, 2000, 2000);
            try
            {
                var reader = new StreamReader(stream, Encoding.UTF8);
                var loggedOn = false;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var space = line.IndexOf(' ');
                    var command = space < 0 ? line : line.Substring(0, space);
                    var argument = space < 0 ? string.Empty : line.Substring(space + 1);
                    string reply = null;
                    if (command == "LOGIN")
                    {
                        var parts = argument.Split('\t');
                        loggedOn = data.Root.Elements("user").Any(u => string.Equals((string)u.Attribute("name"), parts[0], StringComparison.OrdinalIgnoreCase)
                                                                       && parts.Length > 1 && (string)u.Attribute("password") == parts[1]);
                        reply = loggedOn ? "OK" : "DENIED";
                    }
                    else if (!loggedOn)
                    {
                        reply = "DENIED";
                    }
                    else if (command == "DEVICE")
                    {
                        var device = data.Root.Elements("device").FirstOrDefault(d => (string)d.Attribute("id") == argument);
                        reply = device == null ? "NODEVICE" : "DEVICE " + argument + "\t" + (string)device.Attribute("name");
                    }
                    else if (command == "REGISTER" || command == "UNREGISTER")
                    {
                        lock (writer)
                        {
                            if (command == "REGISTER")
                            {
                                registered.Add(Guid.Parse(argument));
                            }
                            else
                            {
                                registered.Remove(Guid.Parse(argument));
                            }
                        }
                    }

                    if (reply != null)
                    {
                        lock (writer)
                        {
                            TryWrite(writer, reply);
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                timer.Dispose();
                client.Close();
            }
        }

        private static void TryWrite(StreamWriter writer, string line)
        {
            try
            {
                writer.WriteLine(line);
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>Stops listening and drops every client (they see the connection lost).</summary>
        public void Dispose()
        {
            listener.Stop();
            lock (clients)
            {
                clients.ForEach(c => c.Close());
            }
        }
    }
}
