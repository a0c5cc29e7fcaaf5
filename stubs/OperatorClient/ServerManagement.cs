// Stand-in for the operator client's server-management layer (CentralServerManager, the proxies and clients it
// hands out) and for the central server it talks to. The server is the data file central-server.xml beside this
// assembly; an address that does not name this machine is not reachable. Logon checks the user's password and
// group permission/schedule (verified again each minute); a changed data file restarts the client as a new
// configuration would; a successful sync caches the server's elements (without passwords) on disk for
// offline logon.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using Ixdalin.HostApplication.Api;
using Ixdalin.HostApplication.ApiHost;
using Ixdalin.IoCServiceProvider;
using Ixdalin.Vms.Frontend.OpClient.Communication;

namespace Ixdalin.Vms.Frontend.OpClient.Communication
{
    public enum ServerConnectionState
    {
        Disconnected,
        ReadingConfiguration,
        VersionChecking,
        Connected,
        NewConfigurationIsAvailable,
        Reconnecting
    }

    public class ServerConnectionStateChangedEventArgs : EventArgs
    {
        public ServerConnectionStateChangedEventArgs(ICentralServerProxyInfo server)
        {
            Server = server;
        }

        public ICentralServerProxyInfo Server { get; }
    }

    public interface ICentralServerProxyInfo
    {
        string ServerName { get; }
        Guid ServerId { get; }
        ServerConnectionState ServerConnectionState { get; }
    }

    public interface ISingleSiteClient
    {
    }

    public interface ICentralServerProxy : ICentralServerProxyInfo
    {
        T GetClient<T>() where T : class;
    }

    public interface IUserAuthenticationService : ISingleSiteClient
    {
        /// <summary>Null without a session; else "LoginName", "UserGroupId", "PermissionGroupId".</summary>
        IDictionary<string, object> GetSessionContext();
    }

    public interface IConfigChangeRestartHandler
    {
        bool IsRestartAllowed(ICentralServerProxyInfo parent, string message);
        void Restart(ICentralServerProxyInfo parent, bool forceRestart, string configChangedMessage);
    }

    public interface IScheduleVerifierLogOffHandler
    {
        void LogOffRequired(string reason);
    }
}

namespace Ixdalin.Vms.Frontend.OpClient.ServerManagement
{
    public class ConnectResult
    {
        public ConnectResult(AuthenticationResult result)
        {
            AuthenticationResult = result;
        }

        public AuthenticationResult AuthenticationResult { get; }
    }

    /// <summary>A user as the server's elements describe it (no password).</summary>
    public class UserEntry
    {
        public Guid Id;
        public string Name;
        public Guid GroupId;
        public bool IsLdap;
    }

    /// <summary>A device as the server's elements describe it.</summary>
    public class DeviceEntry
    {
        public Guid Id;
        public Guid ServerId;
        public int ServerNumber;
        public string Kind;
        public string Name;
        public string Address;
        public int Number;
        public bool Ptz;
        public bool Fisheye;
        public string PtzLockedBy;
    }

    internal class ServerProxy : ICentralServerProxy, IUserAuthenticationService
    {
        public string ServerName { get; set; }
        public Guid ServerId { get; set; }
        public ServerConnectionState ServerConnectionState { get; set; }
        public IDictionary<string, object> Session { get; set; }

        public T GetClient<T>() where T : class => this as T;

        public IDictionary<string, object> GetSessionContext() => Session;
    }

    public class CentralServerManager
    {
        private XDocument server;
        private readonly string dataFile;
        private Timer scheduleVerifier, configChangePoller;
        private Guid logonGroup;
        private readonly List<ServerProxy> servers = new List<ServerProxy>();
        private ServerProxy mainServer;
        private Func<CancellationToken> cancellationToken;
        private XDocument elements;
        private bool online;

        public event EventHandler<ServerConnectionStateChangedEventArgs> AnyServerConnectionStateChanged;

        public CentralServerManager() : this(Path.Combine(Path.GetDirectoryName(typeof(CentralServerManager).Assembly.Location), "central-server.xml"))
        {
        }

        public CentralServerManager(string dataFile)
        {
            this.dataFile = dataFile;
            server = XDocument.Load(dataFile);
        }

        /// <summary>Where the synced elements of each main server are cached.</summary>
        public static string ElementsFolder => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ixdalin", "VMS", "CameoSdk", "Elements");

        public ICentralServerProxy MainServer => mainServer;

        public IEnumerable<ICentralServerProxyInfo> AllServersInfoWithAvailableConfig
        {
            get
            {
                lock (servers)
                {
                    return servers.ToList();
                }
            }
        }

        private string ElementsFile => Path.Combine(ElementsFolder, Uri.EscapeDataString(mainServer.ServerName.ToLowerInvariant()) + ".xml");

        public void SetNewMainServer(string address, Func<CancellationToken> token)
        {
            cancellationToken = token;
            server = XDocument.Load(dataFile);
            mainServer = new ServerProxy { ServerName = address, ServerId = Guid.Parse(Server(true).Attribute("id").Value) };
            lock (servers)
            {
                servers.Clear();
                servers.Add(mainServer);
            }
        }

        public ConnectResult ConnectToMainServer(UserCredentials credentials, out Guid firstUserGroupGuid, out string firstUserName,
            out Guid fourEyesPairGroupGuid, out bool isLdapUser, out Guid userProfileGuid)
        {
            firstUserGroupGuid = fourEyesPairGroupGuid = userProfileGuid = Guid.Empty;
            firstUserName = string.Empty;
            isLdapUser = false;
            if (!NamesThisMachine(mainServer.ServerName))
            {
                return new ConnectResult(AuthenticationResult.ServerNotReachable);
            }

            var password = (credentials as PasswordUserCredentials)?.Password;
            var user = server.Root.Elements("user").FirstOrDefault(u =>
                string.Equals((string)u.Attribute("name"), credentials.UserName, StringComparison.OrdinalIgnoreCase));
            if (user == null || (string)user.Attribute("password") != password)
            {
                return new ConnectResult(AuthenticationResult.WrongCredentials);
            }

            var entry = ToUser(user);
            firstUserGroupGuid = entry.GroupId;
            firstUserName = entry.Name;
            isLdapUser = entry.IsLdap;
            userProfileGuid = entry.Id;
            online = true;
            mainServer.Session = new Dictionary<string, object>
            {
                { "LoginName", credentials.UserName },
                { "UserGroupId", new ObjectRepository.Types.ObjectId(entry.GroupId.ToString()) },
                { "PermissionGroupId", new ObjectRepository.Types.ObjectId(entry.GroupId.ToString()) }
            };
            SetState(mainServer, ServerConnectionState.VersionChecking);
            return new ConnectResult(AuthenticationResult.Succeeded);
        }

        public bool ExistsMainServerElements() => File.Exists(ElementsFile);

        /// <summary>Copies the server's elements, passwords left out, to the local cache.</summary>
        public void SyncMainServerElements(UserCredentials credentials)
        {
            cancellationToken().ThrowIfCancellationRequested();
            SetState(mainServer, ServerConnectionState.ReadingConfiguration);
            var copy = new XDocument(server);
            foreach (var user in copy.Root.Elements("user"))
            {
                user.Attribute("password").Remove();
            }

            Directory.CreateDirectory(ElementsFolder);
            copy.Save(ElementsFile);
        }

        /// <summary>Reads the cached elements (the object broker's view of the configuration).</summary>
        public void CreateMainServerObjectBrokerClient()
        {
            elements = XDocument.Load(ElementsFile);
        }

        public UserEntry FindUser(string loginName)
        {
            var user = elements?.Root.Elements("user").FirstOrDefault(u =>
                string.Equals((string)u.Attribute("name"), loginName, StringComparison.OrdinalIgnoreCase));
            return user == null ? null : ToUser(user);
        }

        /// <summary>The devices of the loaded elements.</summary>
        public IEnumerable<DeviceEntry> GetDevices()
        {
            if (elements == null)
            {
                return Enumerable.Empty<DeviceEntry>();
            }

            return elements.Root.Elements("device").Select(d => new DeviceEntry
            {
                Id = Guid.Parse(d.Attribute("id").Value),
                ServerId = Guid.Parse(d.Attribute("server").Value),
                ServerNumber = (int)elements.Root.Elements("server").First(s => s.Attribute("id").Value == d.Attribute("server").Value).Attribute("number"),
                Kind = (string)d.Attribute("kind"),
                Name = (string)d.Attribute("name"),
                Address = (string)d.Attribute("address"),
                Number = (int)d.Attribute("number"),
                Ptz = (bool?)d.Attribute("ptz") ?? false,
                Fisheye = (bool?)d.Attribute("fisheye") ?? false,
                PtzLockedBy = (string)d.Attribute("ptzLockedBy")
            }).ToList();
        }

        /// <summary>The group needs the Logon permission and the current time within its logon schedule.</summary>
        public bool ContinueLogonWithScheduleCheck(UserCredentials credentials, Guid firstUserGroupId, string firstUserName,
            Guid fourEyesPairGroupGuid, bool isLdapUser, Guid userProfileId)
        {
            logonGroup = firstUserGroupId;
            return IsWithinSchedule(firstUserGroupId);
        }

        private bool IsWithinSchedule(Guid groupId)
        {
            var group = elements?.Root.Elements("userGroup").FirstOrDefault(g => Guid.Parse(g.Attribute("id").Value) == groupId);
            if (group == null || !((string)group.Attribute("permissions")).Split(',').Contains("Logon"))
            {
                return false;
            }

            var schedule = ((string)group.Attribute("schedule")).Split('-');
            var now = DateTime.Now.TimeOfDay;
            return now >= ParseTime(schedule[0]) && now < ParseTime(schedule[1]);
        }

        public void ContinueLogonAfterSuccessfulMainServerAuthentication()
        {
            if (online)
            {
                var factory = ServiceProvider.GetObject<ICentralServerProxyFactory>("CentralServerProxyFactory");
                factory?.UpgradeMainServerToSingleSiteServer(mainServer);
                SetState(mainServer, ServerConnectionState.Connected);
            }

            lock (servers)
            {
                foreach (var other in elements.Root.Elements("server").Where(s => (string)s.Attribute("main") != "true"))
                {
                    // Online, each network server starts reconnecting until it is reached.
                    servers.Add(new ServerProxy { ServerName = (string)other.Attribute("address"), ServerId = Guid.Parse(other.Attribute("id").Value),
                        ServerConnectionState = online ? ServerConnectionState.Reconnecting : ServerConnectionState.Disconnected });
                }
            }
        }

        public IEnumerable<ICentralServerProxyInfo> GetConfiguredServers() => AllServersInfoWithAvailableConfig;

        /// <summary>Network servers whose address names this machine connect; the others stay unreachable.</summary>
        public void BeginInitializeNetworkServers()
        {
            foreach (var proxy in AllServersInfoWithAvailableConfig.Cast<ServerProxy>().Where(s => s != mainServer))
            {
                if (online && NamesThisMachine(proxy.ServerName))
                {
                    SetState(proxy, ServerConnectionState.Connected);
                }
            }
        }

        /// <summary>Once a minute: outside the logged-on group's schedule the handler is told to log off.</summary>
        public void StartScheduleVerifier(IScheduleVerifierLogOffHandler handler)
        {
            scheduleVerifier = new Timer(_ =>
            {
                if (elements != null && !IsWithinSchedule(logonGroup))
                {
                    scheduleVerifier?.Dispose();
                    handler.LogOffRequired("The logon schedule has ended.");
                }
            }, null, 60000, 60000);
        }

        /// <summary>Every two seconds while online: a changed data file is a new configuration, which restarts.</summary>
        public void StartConfigChangePoller(IConfigChangeRestartHandler handler)
        {
            if (!online)
            {
                return;
            }

            var version = File.GetLastWriteTimeUtc(dataFile);
            configChangePoller = new Timer(_ =>
            {
                if (File.GetLastWriteTimeUtc(dataFile) != version)
                {
                    configChangePoller?.Dispose();
                    const string message = "The configuration of the server has changed.";
                    handler.Restart(mainServer, !handler.IsRestartAllowed(mainServer, message), message);
                }
            }, null, 2000, 2000);
        }

        public ICentralServerProxyInfo TryGetServer(string address)
        {
            return AllServersInfoWithAvailableConfig.FirstOrDefault(s => s.ServerName == address);
        }

        /// <summary>Ends the session and disconnects every server; they stay listed until the next main server is set.</summary>
        public void Cleanup()
        {
            scheduleVerifier?.Dispose();
            configChangePoller?.Dispose();
            online = false;
            elements = null;
            if (mainServer != null)
            {
                mainServer.Session = null;
            }

            foreach (ServerProxy proxy in AllServersInfoWithAvailableConfig)
            {
                proxy.ServerConnectionState = ServerConnectionState.Disconnected;
            }
        }

        /// <summary>localhost, a loopback address, or this machine's own name or addresses.</summary>
        public static bool NamesThisMachine(string address)
        {
            var host = address;
            if (Uri.TryCreate(address, UriKind.Absolute, out var uri) && uri.Host.Length > 0)
            {
                host = uri.Host;
            }

            if (host.Equals("localhost", StringComparison.OrdinalIgnoreCase) ||
                host.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase) ||
                host.Equals(Dns.GetHostName(), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return IPAddress.TryParse(host.Trim('[', ']'), out var ip) && (IPAddress.IsLoopback(ip) ||
                   Dns.GetHostAddresses(Dns.GetHostName()).Contains(ip));
        }

        private XElement Server(bool main) => server.Root.Elements("server").First(s => ((string)s.Attribute("main") == "true") == main);

        private static UserEntry ToUser(XElement user) => new UserEntry
        {
            Id = Guid.Parse(user.Attribute("id").Value),
            Name = (string)user.Attribute("name"),
            GroupId = Guid.Parse(user.Attribute("group").Value),
            IsLdap = (bool?)user.Attribute("ldap") ?? false
        };

        private static TimeSpan ParseTime(string text) => text == "24:00" ? TimeSpan.FromDays(1) : TimeSpan.ParseExact(text, @"hh\:mm", CultureInfo.InvariantCulture);

        private void SetState(ServerProxy proxy, ServerConnectionState state)
        {
            proxy.ServerConnectionState = state;
            AnyServerConnectionStateChanged?.Invoke(this, new ServerConnectionStateChangedEventArgs(proxy));
        }
    }
}
