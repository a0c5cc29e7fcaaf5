/*
 * Exercises logging on to and off the SDK through TestEnvironment.CreateSdk and
 * TestEnvironment.Logon, which hands a user, password, startup mode and server address to Startup.
 * Each test checks the returned AuthenticationResult, then the per-server connection and
 * configuration states and the device list. Most tests end with Shutdown, which leaves the SDK
 * stopped but able to log on again. An online logon stores a cached configuration, and later
 * LocalConfiguration logons to the same address read it without a server. The last theory calls
 * the static state translations directly, with no SDK at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.HostApplication.Api;
using Ixdalin.Vms.CameoSdk;
using Ixdalin.Vms.CameoSdk.Core;
using Xunit;
using Raw = Ixdalin.Vms.Frontend.OpClient.Communication.ServerConnectionState;

namespace CameoSdk.Tests
{
    /// <summary>Log on and off through the SDK as the test application creates it, with the stand-in server's data.</summary>
    public class LogonTests
    {
        [Fact]
        public void LogonSucceedsAndTheMainServerReportsConnected()
        {
            // Every test makes its own SDK, and CreateSdk gives each one a new host id, because a
            // repeated host id is refused (see the duplicate test below).
            var sdk = TestEnvironment.CreateSdk();
            var events = new List<ConnectionStateEventArgs>();
            // The handler can run on a thread other than the test's, so the list is locked both
            // here when adding and below when reading.
            sdk.ConnectionStateChanged += (s, e) => { lock (events) events.Add(e); };

            Assert.Equal(AuthenticationResult.Succeeded, TestEnvironment.Logon(sdk, "admin", "Admin#1"));

            Assert.Equal(ServerConnectionState.Connected, sdk.GetServerConnectionState("localhost"));
            Assert.Equal(ConfigurationState.NewConfigAvailable, sdk.GetConfigurationState("localhost"));
            lock (events)
            {
                // Only the main server's events are joined by their enum names, so the state must
                // pass through Reconnecting before it reaches Connected, in exactly that order.
                Assert.Equal("Reconnecting,Connected", string.Join(",", events.Where(e => e.ServerAddress == "localhost").Select(e => e.ConnectionState)));
            }

            // A server address other than the main one is still Reconnecting after the logon has
            // succeeded.
            Assert.Equal(ServerConnectionState.Reconnecting, sdk.GetServerConnectionState("site-c.invalid"));
            sdk.Shutdown();
        }

        /// <summary>
        /// Both refusals, a wrong password and a user without permission, must leave the main
        /// server unconnected and the device list empty.
        /// </summary>
        [Theory]
        [InlineData("admin", "wrong", AuthenticationResult.WrongCredentials)]
        [InlineData("visitor", "Visitor#1", AuthenticationResult.NoPermission)]
        public void RefusedLogonLeavesNothingConnected(string user, string password, AuthenticationResult expected)
        {
            var sdk = TestEnvironment.CreateSdk();

            Assert.Equal(expected, TestEnvironment.Logon(sdk, user, password));

            Assert.NotEqual(ServerConnectionState.Connected, sdk.GetServerConnectionState("localhost"));
            Assert.Empty(sdk.DeviceManager.GetDevices<IDevice>());
        }

        [Fact]
        public void AServerThatIsNotThisMachineIsNotReachedAndWithoutCacheThereIsNoMainServer()
        {
            var sdk = TestEnvironment.CreateSdk();

            // The default Authenticate mode cannot reach the address. LocalConfiguration then
            // fails the same way because no earlier logon cached a configuration for it.
            Assert.Equal(AuthenticationResult.NonexistingMainServer, TestEnvironment.Logon(sdk, "admin", "Admin#1", server: "vms.invalid"));
            Assert.Equal(AuthenticationResult.NonexistingMainServer,
                TestEnvironment.Logon(sdk, "admin", "Admin#1", StartupMode.LocalConfiguration, "vms.invalid"));
        }

        [Fact]
        public void AfterOneLogonTheCachedConfigurationLogsOnOffline()
        {
            var sdk = TestEnvironment.CreateSdk();
            // This online logon stores the cached configuration that the offline logons to the
            // same address read below.
            Assert.Equal(AuthenticationResult.Succeeded, TestEnvironment.Logon(sdk, "operator", "Operator#1", server: "127.0.0.1"));
            sdk.Shutdown();

            // Offline, the password is checked against the cached one, so a wrong password gives
            // WrongCredentials and not NonexistingMainServer.
            Assert.Equal(AuthenticationResult.WrongCredentials, TestEnvironment.Logon(sdk, "operator", "wrong", StartupMode.LocalConfiguration, "127.0.0.1"));
            Assert.Equal(AuthenticationResult.Succeeded, TestEnvironment.Logon(sdk, "operator", "Operator#1", StartupMode.LocalConfiguration, "127.0.0.1"));

            // The five devices come from the cached elements, while the server itself stays
            // NotConnected.
            Assert.Equal(5, sdk.DeviceManager.GetDevices<IDevice>().Count());
            Assert.Equal(ServerConnectionState.NotConnected, sdk.GetServerConnectionState("127.0.0.1"));
            sdk.Shutdown();
        }

        [Fact]
        public void OfflineLogonRefusesLdapAndUnknownUsers()
        {
            var sdk = TestEnvironment.CreateSdk();
            // The LDAP user first logs on online so that a cached configuration for this address
            // exists.
            Assert.Equal(AuthenticationResult.Succeeded, TestEnvironment.Logon(sdk, "ldapuser", "Ldap#1", server: "::1"));
            sdk.Shutdown();

            // An LDAP user's password is not cached; an unknown user is not in the cached elements.
            Assert.Equal(AuthenticationResult.WrongCredentials, TestEnvironment.Logon(sdk, "ldapuser", "Ldap#1", StartupMode.LocalConfiguration, "::1"));
            Assert.Equal(AuthenticationResult.WrongCredentials, TestEnvironment.Logon(sdk, "nobody", "Ldap#1", StartupMode.LocalConfiguration, "::1"));
        }

        [Fact]
        public void ShutdownReportsTheStatesStopsTheSdkAndAllowsANewLogon()
        {
            var sdk = TestEnvironment.CreateSdk();
            Assert.Equal(AuthenticationResult.Succeeded, TestEnvironment.Logon(sdk, "admin", "Admin#1"));
            // The handlers are added after the logon, so they record only the states that Shutdown
            // raises.
            var connection = new List<ServerConnectionState>();
            var configuration = new List<ConfigurationState>();
            sdk.ConnectionStateChanged += (s, e) => { if (e.ServerAddress == "localhost") connection.Add(e.ConnectionState); };
            sdk.ConfigurationStateChanged += (s, e) => { if (e.ServerAddress == "localhost") configuration.Add(e.ConfigurationState); };

            sdk.Shutdown();

            // Shutdown raises exactly one connection event and one configuration event for the
            // main server.
            Assert.Equal("NotConnected", string.Join(",", connection));
            Assert.Equal("NoConfigAvailable", string.Join(",", configuration));
            // Once shut down, both device access and a second Shutdown throw
            // CameoSdkShutdownException.
            Assert.Throws<CameoSdkShutdownException>(() => sdk.DeviceManager.GetDevices<IDevice>());
            Assert.Throws<CameoSdkShutdownException>(() => sdk.Shutdown());
            // As the application's device list does, a state handler calls the SDK while it starts again.
            sdk.ConnectionStateChanged += (s, e) => { if (e.ConnectionState == ServerConnectionState.Connected) sdk.DeviceManager.GetDevices<IDevice>(); };
            // The handler added above calls back into the SDK from inside the Connected event, and
            // the logon must still return Succeeded.
            Assert.Equal(AuthenticationResult.Succeeded, TestEnvironment.Logon(sdk, "admin", "Admin#1"));
            Assert.Equal(5, sdk.DeviceManager.GetDevices<IDevice>().Count());
            sdk.Shutdown();
        }

        [Fact]
        public void AChangedServerConfigurationShutsTheSdkDown()
        {
            var sdk = TestEnvironment.CreateSdk();
            var changed = new System.Threading.ManualResetEventSlim();
            sdk.ConfigurationStateChanged += (s, e) => { if (e.ConfigurationState == ConfigurationState.ConfigChanged) changed.Set(); };
            Assert.Equal(AuthenticationResult.Succeeded, TestEnvironment.Logon(sdk, "admin", "Admin#1"));

            // Touching the central server file's write time is how the test makes the
            // configuration change.
            System.IO.File.SetLastWriteTimeUtc(System.IO.Path.Combine(TestEnvironment.BinPath, "central-server.xml"), DateTime.UtcNow);

            Assert.True(changed.Wait(TimeSpan.FromSeconds(10)));
            // The shutdown that follows ConfigChanged is asynchronous, so WaitFor polls until
            // device access throws the shutdown exception.
            DeviceAndLiveTests.WaitFor(() => Record.Exception(() => sdk.DeviceManager.GetDevices<IDevice>()) is CameoSdkShutdownException);
        }

        [Fact]
        public void ASecondSdkWithTheSameHostIdIsRefused()
        {
            var parameters = new CameoSdkParameters { BinPath = TestEnvironment.BinPath, HostId = "Duplicate" };
            // This first SDK is never shut down, so its host id stays taken for the second call.
            CameoSdkFactory.CreateSdk(parameters);

            var error = Assert.Throws<DuplicateInstanceCameoSdkException>(() => CameoSdkFactory.CreateSdk(parameters));
            Assert.Equal("Duplicate", error.HostId);
            // A different host id is still accepted after the refusal.
            CameoSdkFactory.CreateSdk(new CameoSdkParameters { BinPath = TestEnvironment.BinPath, HostId = "Duplicate2" });
        }

        [Theory]
        [InlineData("bad host!", StartupMode.Authenticate, typeof(ArgumentException))]
        [InlineData("ssh://localhost", StartupMode.LocalConfiguration, typeof(System.ComponentModel.InvalidEnumArgumentException))]
        public void AddressesThatAreNoHostOrNeedATunnelOfflineAreRefusedBeforeConnecting(string address, StartupMode mode, Type inner)
        {
            var sdk = TestEnvironment.CreateSdk();

            // The refusal comes as a CameoSdkException, and the inner type tells which check
            // failed: a name that is no host, or an ssh address in offline mode.
            var error = Assert.Throws<CameoSdkException>(() => TestEnvironment.Logon(sdk, "admin", "Admin#1", mode, address));

            Assert.IsType(inner, error.InnerException);
            // After a refused address the same SDK still logs on, here to the main server given in
            // http URL form.
            Assert.Equal(AuthenticationResult.Succeeded, TestEnvironment.Logon(sdk, "admin", "Admin#1", server: "http://localhost"));
            sdk.Shutdown();
        }

        /// <summary>
        /// ReadingConfiguration counts as connected with only the old configuration, while
        /// Reconnecting and Disconnected both have no configuration.
        /// </summary>
        [Theory]
        [InlineData(Raw.Connected, ServerConnectionState.Connected, ConfigurationState.NewConfigAvailable)]
        [InlineData(Raw.ReadingConfiguration, ServerConnectionState.Connected, ConfigurationState.OldConfigAvailable)]
        [InlineData(Raw.Reconnecting, ServerConnectionState.Reconnecting, ConfigurationState.NoConfigAvailable)]
        [InlineData(Raw.Disconnected, ServerConnectionState.NotConnected, ConfigurationState.NoConfigAvailable)]
        public void ServerStatesTranslateToTheSdksStates(Raw raw, ServerConnectionState connection, ConfigurationState configuration)
        {
            Assert.Equal(connection, ServerStateInfo.TranslateConnectionState(raw));
            Assert.Equal(configuration, ServerStateInfo.TranslateConfigurationState(raw));
        }
    }
}
