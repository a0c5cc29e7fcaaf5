/*
 * Records the last raw connection state seen for one server and maps raw states onto the SDK's
 * connection and configuration states. EvaluateState compares both mappings, so two raw states
 * with the same translation raise no event.
 */
using System;
using Ixdalin.Vms.Frontend.OpClient.Communication;

namespace Ixdalin.Vms.CameoSdk.Core
{
    internal class ServerStateInfo
    {
        /// <summary>
        /// Can stay Guid.Empty until EvaluateState fills it in from the manager.
        /// </summary>
        public Guid Id { get; set; }
        public string ServerAddress { get; set; }
        /// <summary>
        /// The raw state from the communication layer, not the SDK's enum of the same name.
        /// </summary>
        public Frontend.OpClient.Communication.ServerConnectionState ConnectionState { get; set; }

        /// <summary>
        /// All states in which the server answers count as Connected. Reconnecting is reported as
        /// Reconnecting, and every other state as NotConnected.
        /// </summary>
        public static ServerConnectionState TranslateConnectionState(Frontend.OpClient.Communication.ServerConnectionState from)
        {
            switch (from)
            {
                case Frontend.OpClient.Communication.ServerConnectionState.ReadingConfiguration:
                case Frontend.OpClient.Communication.ServerConnectionState.Connected:
                case Frontend.OpClient.Communication.ServerConnectionState.VersionChecking:
                case Frontend.OpClient.Communication.ServerConnectionState.NewConfigurationIsAvailable:
                    return ServerConnectionState.Connected;

                case Frontend.OpClient.Communication.ServerConnectionState.Reconnecting:
                    return ServerConnectionState.Reconnecting;

                default:
                    return ServerConnectionState.NotConnected;
            }
        }

        /// <summary>
        /// Connected and NewConfigurationIsAvailable mean a new configuration is available,
        /// ReadingConfiguration and VersionChecking mean an older one is, and every other state
        /// means none; Reconnecting, for example, gives NoConfigAvailable.
        /// </summary>
        public static ConfigurationState TranslateConfigurationState(Frontend.OpClient.Communication.ServerConnectionState from)
        {
            switch (from)
            {
                case Frontend.OpClient.Communication.ServerConnectionState.Connected:
                case Frontend.OpClient.Communication.ServerConnectionState.NewConfigurationIsAvailable:
                    return ConfigurationState.NewConfigAvailable;

                case Frontend.OpClient.Communication.ServerConnectionState.ReadingConfiguration:
                case Frontend.OpClient.Communication.ServerConnectionState.VersionChecking:
                    return ConfigurationState.OldConfigAvailable;

                default:
                    return ConfigurationState.NoConfigAvailable;
            }
        }
    }
}
