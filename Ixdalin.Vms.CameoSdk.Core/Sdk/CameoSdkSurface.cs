using System;
using System.Net;
using System.Windows.Forms;
using Ixdalin.HostApplication.Api;

namespace Ixdalin.Vms.CameoSdk
{
    /// <summary>The Cameo SDK: log on to a central server, then its devices, cameos, exporters.</summary>
    public interface ICameoSdk
    {
        event EventHandler<ConnectionStateEventArgs> ConnectionStateChanged;
        event EventHandler<ConfigurationStateChangedEventArgs> ConfigurationStateChanged;
        event EventHandler<EventArgs> ScheduleLogoffRequired;

        IDeviceManager DeviceManager { get; }
        IControlFactory ControlFactory { get; }
        IExporterFactory ExporterFactory { get; }

        AuthenticationResult Startup(string serverAddress, NetworkCredential credential, StartupMode startupMode);
        void Shutdown();
        ServerConnectionState GetServerConnectionState(string serverAddress);
        ConfigurationState GetConfigurationState(string serverAddress);
    }

    /// <summary>Creates the SDK; one SDK per host id in a process.</summary>
    public static class CameoSdkFactory
    {
        /// <exception cref="DuplicateInstanceCameoSdkException">An SDK with this host id exists.</exception>
        public static ICameoSdk CreateSdk(CameoSdkParameters parameters)
        {
            return Core.CameoSdkLoader.CreateSdk(parameters);
        }
    }

    public class CameoSdkParameters
    {
        /// <summary>The folder of the SDK's files.</summary>
        public string BinPath { get; set; }
        public string HostId { get; set; }
        public Form MainForm { get; set; }
    }

    public enum StartupMode
    {
        /// <summary>Log on at the server (the cached configuration when it cannot be reached).</summary>
        Authenticate,
        /// <summary>Log on against the cached configuration without connecting.</summary>
        LocalConfiguration
    }

    public enum ServerConnectionState
    {
        NotConnected,
        Reconnecting,
        Connected
    }

    public enum ConfigurationState
    {
        NoConfigAvailable,
        OldConfigAvailable,
        NewConfigAvailable,
        ConfigChanged
    }

    public class ConnectionStateEventArgs : EventArgs
    {
        public ConnectionStateEventArgs(ServerConnectionState connectionState, string serverAddress)
        {
            ConnectionState = connectionState;
            ServerAddress = serverAddress;
        }

        public ServerConnectionState ConnectionState { get; }
        public string ServerAddress { get; }
    }

    public class ConfigurationStateChangedEventArgs : EventArgs
    {
        public ConfigurationStateChangedEventArgs(ConfigurationState configurationState, string serverAddress)
        {
            ConfigurationState = configurationState;
            ServerAddress = serverAddress;
        }

        public ConfigurationState ConfigurationState { get; }
        public string ServerAddress { get; }
    }

    /// <summary>Tells whether the SDK has been shut down.</summary>
    public interface ISdkStateProvider
    {
        bool IsStopped { get; }
    }

    public class CameoSdkException : Exception
    {
        public CameoSdkException()
        {
        }

        public CameoSdkException(string message) : base(message)
        {
        }

        public CameoSdkException(Exception innerException) : base(innerException.Message, innerException)
        {
        }
    }

    /// <summary>The SDK has been shut down.</summary>
    public class CameoSdkShutdownException : CameoSdkException
    {
        public CameoSdkShutdownException() : base("The Cameo SDK has been shut down.")
        {
        }
    }

    public class DuplicateInstanceCameoSdkException : CameoSdkException
    {
        public DuplicateInstanceCameoSdkException(string hostId) : base("A Cameo SDK with host id '" + hostId + "' exists already.")
        {
            HostId = hostId;
        }

        public string HostId { get; }
    }

    /// <summary>The camera's PTZ is locked by another operator.</summary>
    public class PtzLockedCameoSdkException : CameoSdkException
    {
        public PtzLockedCameoSdkException(string nameOfOwner) : base("PTZ is locked by " + nameOfOwner + ".")
        {
            NameOfOwner = nameOfOwner;
        }

        public string NameOfOwner { get; }
    }
}
