/*
 * Maps between the SDK's DewarpingViewMode and the panoramic camera view modes in both directions,
 * throwing ArgumentOutOfRangeException for any value without a mapping.
 */
using System;
using Ixdalin.Cctv.DeviceApi;

namespace Ixdalin.Vms.CameoSdk.Core
{
    /// <summary>
    /// Converts between different view modes. <see cref="DewarpingViewMode" /> and
    /// <see cref="PanoramicCameraViewMode" />
    /// </summary>
    internal static class ViewModeConverter
    {
        /// <summary>
        /// Converts <paramref name="mode" /> to <see cref="PanoramicCameraViewMode" />.
        /// </summary>
        /// <param name="mode">Mode to convert.</param>
        internal static PanoramicCameraViewMode ToPanoramicViewMode(this DewarpingViewMode mode)
        {
            switch (mode)
            {
                // Three SDK modes are supported; every other value, including undefined enum
                // numbers, falls to the default and throws.
                case DewarpingViewMode.Quad:
                    return PanoramicCameraViewMode.IntelligentQuad;
                case DewarpingViewMode.Original:
                    return PanoramicCameraViewMode.FullImage;
                case DewarpingViewMode.Panorama:
                    return PanoramicCameraViewMode.Panorama360;
                default:
                    throw new ArgumentOutOfRangeException("mode", string.Format("View mode not supported: {0}.", mode));
            }
        }

        /// <summary>
        /// Converts <paramref name="mode" /> to <see cref="DewarpingViewMode" />.
        /// </summary>
        /// <param name="mode">Mode to convert.</param>
        internal static DewarpingViewMode ToDewarpingViewMode(this PanoramicCameraViewMode mode)
        {
            switch (mode)
            {
                // PointOfInterest and IntelligentQuad both map to Quad, so the round trip loses
                // information: PointOfInterest becomes Quad, which converts back to
                // IntelligentQuad.
                case PanoramicCameraViewMode.PointOfInterest:
                case PanoramicCameraViewMode.IntelligentQuad:
                    return DewarpingViewMode.Quad;
            
                case PanoramicCameraViewMode.FullImage:
                    return DewarpingViewMode.Original;
             
                case PanoramicCameraViewMode.Panorama360:
                    return DewarpingViewMode.Panorama;
                default:
                    // The ViewMode getter in Dewarp reaches this throw whenever the camera is in
                    // any mode not listed above.
                    throw new ArgumentOutOfRangeException("mode", string.Format("Panoramic camera view mode not supported: {0}.", mode));
            }
        }
    }
}
