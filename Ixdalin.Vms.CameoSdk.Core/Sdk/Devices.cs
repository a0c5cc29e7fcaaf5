/*
 * Declares the public SDK surface: device identification and lookup, cameras and PTZ, live and
 * playback video cameo controls, the player that drives playback, dewarping, and recording export.
 * Only DeviceIdentifier and the event argument classes carry code; the rest are interfaces, some
 * of them implemented by the Core classes Device, Camera and Exporter. The cameo control
 * interfaces form a chain in which each adds members to the one before, so a caller can test an
 * instance against IVideoCameoControl2, 3 or 4 to find the extras it offers. A player from
 * CreatePlayer is passed to CreatePlaybackCameoControl, and that playback cameo then follows it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Ixdalin.Vms.CameoSdk
{
    /// <summary>Identifies a device on its server; equal when both ids are.</summary>
    public sealed class DeviceIdentifier : IEquatable<DeviceIdentifier>
    {
        public DeviceIdentifier(Guid deviceId, Guid serverId)
        {
            DeviceId = deviceId;
            ServerId = serverId;
        }

        public Guid DeviceId { get; }
        public Guid ServerId { get; }

        /// <summary>
        /// A null other is unequal. Both Guids must match, so the same device id on two servers
        /// names two different devices.
        /// </summary>
        public bool Equals(DeviceIdentifier other) => other != null && other.DeviceId == DeviceId && other.ServerId == ServerId;
        public override bool Equals(object obj) => Equals(obj as DeviceIdentifier);
        /// <summary>
        /// XOR of the two hashes: equal identifiers always hash alike. An identifier with its
        /// device and server ids swapped collides, which costs only lookup speed.
        /// </summary>
        public override int GetHashCode() => DeviceId.GetHashCode() ^ ServerId.GetHashCode();
        /// <summary>
        /// The device Guid, "@", then the server Guid, each in the default Guid format.
        /// </summary>
        public override string ToString() => DeviceId + "@" + ServerId;
    }

    public interface IDevice
    {
        DeviceIdentifier Id { get; }
        string DisplayName { get; }
        string NetworkAddress { get; }
    }

    public interface ICamera : IDevice
    {
        int LogicalNumber { get; }
        /// <summary>"server number:logical number".</summary>
        string EnterpriseLogicalNumber { get; }
        /// <summary>Null when the camera has no PTZ.</summary>
        IPtz Ptz { get; }
    }

    public interface IDeviceManager
    {
        /// <summary>
        /// T picks the device kind: ICamera returns only cameras, and IDevice returns every device.
        /// </summary>
        IEnumerable<T> GetDevices<T>() where T : IDevice;
        IDevice GetDevice(DeviceIdentifier id);
    }

    public interface IControlFactory
    {
        /// <summary>A player for playback cameos, at the current time, paused.</summary>
        IPlayer CreatePlayer();
        IVideoCameoControl CreateLiveCameoControl();
        IVideoCameoControl CreatePlaybackCameoControl(IPlayer player);
    }

    /// <summary>
    /// The values that ContentStateChanged reports and ContentState returns on a cameo control.
    /// </summary>
    public enum ContentState
    {
        NoCamera,
        Connecting,
        Live,
        Playback,
        Paused
    }

    public class ContentStateChangedEventArgs : EventArgs
    {
        public ContentStateChangedEventArgs(ContentState contentState)
        {
            ContentState = contentState;
        }

        public ContentState ContentState { get; }
    }

    public interface ISnapshotInfo
    {
        Image Image { get; }
        DateTime ImageTime { get; }
    }

    public interface IVideoCameoControl
    {
        /// <summary>
        /// The event arguments carry the new ContentState value.
        /// </summary>
        event EventHandler<ContentStateChangedEventArgs> ContentStateChanged;
        ContentState ContentState { get; }
        /// <summary>The control showing the video; a new one after the last was disposed.</summary>
        Control UIControl();
        void SetCamera(ICamera camera);
        ISnapshotInfo GetSnapshot();
    }

    /// <summary>The data recorded with the video beside the picture.</summary>
    public interface IVideoCameoControl2 : IVideoCameoControl
    {
        IDictionary<string, string> GetAdditionalData();
    }

    public interface IVideoCameoControl3 : IVideoCameoControl2
    {
        bool VcaOverlaysVisible { get; set; }
    }

    public interface IVideoCameoControl4 : IVideoCameoControl3
    {
        /// <summary>Raised when the camera's picture can be dewarped.</summary>
        event EventHandler DewarpingAvailable;
        IDewarp Dewarp { get; }
    }

    /// <summary>Drives a playback cameo through the recording.</summary>
    public interface IPlayer
    {
        event EventHandler StateChanged;
        DateTime CurrentTime { get; }
        bool IsPlaying { get; }
        double Speed { get; set; }
        void Play();
        void Pause();
        void Seek(DateTime time);
    }

    public interface IPtz
    {
        IPtzSettings PtzSettings { get; }
        IPtzControl PtzControl { get; }
    }

    public interface IPtzSettings
    {
        /// <summary>
        /// Keyed by int numbers of the same kind that MoveToPredefinedPosition and CallCommand
        /// take.
        /// </summary>
        IDictionary<int, string> PredefinedPositions { get; }
        IDictionary<int, string> AuxCommands { get; }
    }

    /// <summary>Speeds run -100..100; a non-zero speed moves until a zero one stops it.</summary>
    public interface IPtzControl
    {
        /// <summary>
        /// Example: Move(50, 0) pans at half the maximum speed without tilting, and keeps moving
        /// until Move(0, 0).
        /// </summary>
        void Move(int panSpeed, int tiltSpeed);
        void Zoom(int speed);
        void Focus(int speed);
        void Iris(int speed);
        /// <summary>
        /// Move and Zoom in a single call; all three speeds use the same -100..100 range.
        /// </summary>
        void PanTiltZoom(int panSpeed, int tiltSpeed, int zoomSpeed);
        void SavePredefinedPosition(int number);
        void MoveToPredefinedPosition(int number);
        void CallCommand(int number);
    }

    public enum DewarpingViewMode
    {
        Original,
        Quad,
        Panorama
    }

    public interface IDewarp
    {
        IDewarpController DewarpController { get; }
        DewarpingViewMode ViewMode { get; set; }
    }

    public interface IDewarpController
    {
        DewarpingViewMode ViewMode { get; set; }
        void PanTiltZoom(double pan, double tilt, double zoom);
        bool MovePanTiltZoom(float panSpeed, float tiltSpeed, float zoomSpeed);
        double Pan { get; }
        double Tilt { get; }
        double Zoom { get; }
    }

    /// <summary>
    /// One method per container format; the exporter writes files of that type.
    /// </summary>
    public interface IExporterFactory
    {
        IExporter CreateMp4Exporter();
        IExporter CreateMovExporter();
    }

    /// <summary>
    /// Add cameras with AddCamera first, then start the export; progress and the final result
    /// arrive through the two events.
    /// </summary>
    public interface IExporter
    {
        event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        event EventHandler<ExportCompleteEventArgs> ExportComplete;
        void AddCamera(ICamera camera);
        /// <summary>Exports the added cameras between the UTC times into files named after name in folder.</summary>
        void StartExportAsync(DateTime startUtc, DateTime endUtc, string folder, string name);
        void Cancel();
    }

    /// <summary>
    /// Sorts the exported cameras into three lists by outcome.
    /// </summary>
    public class ExportCompleteEventArgs : EventArgs
    {
        public ExportCompleteEventArgs(IList<ICamera> failed, IList<ICamera> canceled, IList<ICamera> succeeded)
        {
            Failed = failed;
            Canceled = canceled;
            Succeeded = succeeded;
        }

        public IList<ICamera> Failed { get; }
        public IList<ICamera> Canceled { get; }
        public IList<ICamera> Succeeded { get; }
    }
}
