using System;
using System.Globalization;
using Ixdalin.Cctv.DeviceApi;
using Ixdalin.Vms.Client.OpClient.VideoComp;
using Ixdalin.Vms.Client.Shared.StreamVisualization.Panoramic;

namespace Ixdalin.Vms.CameoSdk.Core
{
    /// <summary>
    /// Acts as its own controller. All reads cast the provider's view state to DewarperState, so
    /// the provider must hold that type.
    /// </summary>
    internal class Dewarp : IDewarp, IDewarpController
    {
        private readonly IPanoramicCameraViewStateProvider viewStateProvider;
        private readonly IDewarper dewarper;

        public Dewarp(IPanoramicCameraViewStateProvider viewStateProvider, IDewarper dewarper)
        {
            this.viewStateProvider = viewStateProvider;
            this.dewarper = dewarper;
        }

        public IDewarpController DewarpController
        {
            get
            {
                return this;
            }
        }

        #region Implementation of IDewarpController

        /// <summary>
        /// Gets or sets the dewarp mode. <see cref="DewarpingViewMode" /> describes possible view modes.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">If <paramref name="value" /> is not valid.</exception>
        public DewarpingViewMode ViewMode
        {
            get
            {
                // A view state of another type throws InvalidCastException. A null state throws
                // NullReferenceException on the next line.
                var viewState = ((DewarperState)this.viewStateProvider.PanoramicCameraViewState);
                return viewState.ViewMode.ToDewarpingViewMode();
            }

            set
            {
                // An unmapped mode throws in the converter before the provider is called, so the
                // display mode stays unchanged.
                this.viewStateProvider.SetDisplayMode(value.ToPanoramicViewMode());
            }
        }

        /// <summary>
        /// Immediately sets pan, tilt and zoom in the current view mode.
        /// </summary>
        /// <param name="pan">Absolute pan angle value.</param>
        /// <param name="tilt">Absolute tilt angle value.</param>
        /// <param name="zoom">Absolute zoom value.</param>
        public void PanTiltZoom(double pan, double tilt, double zoom)
        {
            // The current mode is round-tripped through DewarpingViewMode, so a PointOfInterest
            // view becomes IntelligentQuad here. The doubles are narrowed to float, and precision
            // beyond float is lost.
            viewStateProvider.PanoramicCameraViewState =
                    new PanoramicCameraViewState(
                        this.ViewMode.ToPanoramicViewMode(),
                        Convert.ToSingle(pan),
                        Convert.ToSingle(tilt),
                        Convert.ToSingle(zoom));
        }

        /// <summary>
        /// Moves pan tilt zoom at specified speed.
        /// </summary>
        /// <param name="panSpeed">Pan speed.</param>
        /// <param name="tiltSpeed">Tilt speed.</param>
        /// <param name="zoomSpeed">Zoom speed.</param>
        /// <returns><c>true</c> if pan/tilt/zoom values has been updated.</returns>
        public bool MovePanTiltZoom(float panSpeed, float tiltSpeed, float zoomSpeed)
        {
            // This goes to the dewarper directly, not through the view state provider.
            return this.dewarper.UpdatePanTiltZoomBy(panSpeed, tiltSpeed, zoomSpeed);
        }

        /// <summary>
        /// Gets the current pan value.
        /// </summary>
        public double Pan
        {
            get
            {
                var viewState = ((DewarperState)this.viewStateProvider.PanoramicCameraViewState);
            
                return Convert.ToDouble(viewState.PanAngle, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Gets the current tilt value.
        /// </summary>
        public double Tilt
        {
            get
            {
                var viewState = ((DewarperState)this.viewStateProvider.PanoramicCameraViewState);
            
                return Convert.ToDouble(viewState.TiltAngle, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Gets the current zoom value, taken from the angle of view.
        /// </summary>
        public double Zoom
        {
            get
            {
                var viewState = ((DewarperState)this.viewStateProvider.PanoramicCameraViewState);
            
                // The value is the angle of view, so it grows as the view widens.
                return Convert.ToDouble(viewState.AngleOfView, CultureInfo.InvariantCulture);
            }
        }

        #endregion
    }
}
