// Stand-in for the dewarper engine of a fisheye camera: it keeps the view state (view mode, pan, tilt, angle of
// view) that a renderer would apply, clamps it to the engine's ranges and moves it by speeds while a move is held.
using System;
using System.Threading;
using Ixdalin.Cctv.DeviceApi;

namespace Ixdalin.Cctv.DeviceApi
{
    public enum PanoramicCameraViewMode
    {
        FullImage,
        Panorama360,
        IntelligentQuad,
        PointOfInterest
    }
}

namespace Ixdalin.Vms.Client.Shared.StreamVisualization.Panoramic
{
    public class PanoramicCameraViewState
    {
        public PanoramicCameraViewState(PanoramicCameraViewMode viewMode, float panAngle, float tiltAngle, float angleOfView)
        {
            ViewMode = viewMode;
            PanAngle = panAngle;
            TiltAngle = tiltAngle;
            AngleOfView = angleOfView;
        }

        public PanoramicCameraViewMode ViewMode { get; }
        public float PanAngle { get; }
        public float TiltAngle { get; }
        public float AngleOfView { get; }
    }

    /// <summary>The state as the dewarper engine holds it.</summary>
    public class DewarperState : PanoramicCameraViewState
    {
        public DewarperState(PanoramicCameraViewMode viewMode, float panAngle, float tiltAngle, float angleOfView)
            : base(viewMode, panAngle, tiltAngle, angleOfView)
        {
        }
    }

    public interface IPanoramicCameraViewStateProvider
    {
        PanoramicCameraViewState PanoramicCameraViewState { get; set; }
        void SetDisplayMode(PanoramicCameraViewMode mode);
    }
}

namespace Ixdalin.Vms.Client.OpClient.VideoComp
{
    using Ixdalin.Vms.Client.Shared.StreamVisualization.Panoramic;

    public interface IDewarper
    {
        bool UpdatePanTiltZoomBy(float panSpeed, float tiltSpeed, float zoomSpeed);
    }

    /// <summary>
    /// Keeps a DewarperState: pan and tilt within +-pi, angle of view within 0..pi. A non-zero speed moves the
    /// view every 100 ms (speed 40 = 0.04 rad per step) until a zero speed stops it.
    /// </summary>
    public class FisheyeDewarper : IDewarper, IPanoramicCameraViewStateProvider
    {
        public const float Limit = (float)Math.PI;
        private DewarperState state = new DewarperState(PanoramicCameraViewMode.FullImage, 0f, 0f, 1.5f);
        private readonly Timer timer;
        private float pan, tilt, zoom;

        public FisheyeDewarper()
        {
            timer = new Timer(_ => Step());
        }

        public event EventHandler StateChanged;

        public PanoramicCameraViewState PanoramicCameraViewState
        {
            get => state;
            set
            {
                state = new DewarperState(value.ViewMode, Clamp(value.PanAngle, -Limit, Limit), Clamp(value.TiltAngle, -Limit, Limit), Clamp(value.AngleOfView, 0f, Limit));
                StateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void SetDisplayMode(PanoramicCameraViewMode mode)
        {
            PanoramicCameraViewState = new PanoramicCameraViewState(mode, state.PanAngle, state.TiltAngle, state.AngleOfView);
        }

        public bool UpdatePanTiltZoomBy(float panSpeed, float tiltSpeed, float zoomSpeed)
        {
            pan = panSpeed;
            tilt = tiltSpeed;
            zoom = zoomSpeed;
            var moving = pan != 0 || tilt != 0 || zoom != 0;
            timer.Change(moving ? 0 : Timeout.Infinite, 100);
            return true;
        }

        private void Step()
        {
            // Zooming in narrows the angle of view.
            PanoramicCameraViewState = new PanoramicCameraViewState(state.ViewMode, state.PanAngle + pan / 1000f, state.TiltAngle + tilt / 1000f, state.AngleOfView - zoom / 1000f);
        }

        private static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
    }
}
