using System;
using System.Linq;
using System.Threading;
using Ixdalin.Cctv.DeviceApi;
using Ixdalin.Vms.CameoSdk;
using Ixdalin.Vms.CameoSdk.Core;
using Ixdalin.Vms.Client.OpClient.Ptz.PtzController.Controller;
using Ixdalin.Vms.Client.OpClient.VideoComp;
using Ixdalin.Vms.Client.Shared.StreamVisualization.Panoramic;
using Xunit;
using static CameoSdk.Tests.DeviceAndLiveTests;

namespace CameoSdk.Tests
{
    /// <summary>PTZ domes and the dewarping of fisheye cameras, through the SDK; then the rules of Dewarp.</summary>
    public class PtzAndDewarpTests
    {
        [Fact]
        public void PtzMovesWhileHeldStopsAtZeroAndRecallsPresetsAndCommands()
        {
            var sdk = LoggedOn();
            var camera = Camera(sdk, "Parking dome");
            var ptz = camera.Ptz;
            var dome = PtzDome.Of(camera.Id.DeviceId, null);

            // The current position is saved as preset 2 before moving, so recalling it later must
            // bring the pan back to start.
            ptz.PtzControl.SavePredefinedPosition(2);
            var start = dome.Pan;
            ptz.PtzControl.Move(100, 0);
            ptz.PtzControl.Zoom(50);
            Thread.Sleep(350);
            // All-zero speeds stop the dome. The pan read 250 ms later must still equal the value
            // taken right after the stop.
            ptz.PtzControl.PanTiltZoom(0, 0, 0);
            var stopped = dome.Pan;
            Thread.Sleep(250);

            Assert.True(stopped > start);
            Assert.Equal(stopped, dome.Pan);
            Assert.True(dome.Zoom > 1);
            Assert.Equal("Preset 2", ptz.PtzSettings.PredefinedPositions[2]);
            ptz.PtzControl.MoveToPredefinedPosition(2);
            Assert.Equal(start, dome.Pan);
            ptz.PtzControl.CallCommand(1);
            Assert.Equal("Wiper", dome.LastCommand);
            Assert.Equal(new[] { 1, 2, 3, 4 }, ptz.PtzSettings.AuxCommands.Keys.OrderBy(k => k));
            sdk.Shutdown();
        }

        [Fact]
        public void PtzRefusesLockedDomesUnsavedPresetsAndUnknownCommands()
        {
            var sdk = LoggedOn();
            var ptz = Camera(sdk, "Parking dome").Ptz.PtzControl;

            // This dome is locked by another user, and the exception carries that owner's name.
            var locked = Assert.Throws<PtzLockedCameoSdkException>(() => Camera(sdk, "Gate dome").Ptz.PtzControl.Move(10, 0));
            Assert.Equal("Night shift (operator2)", locked.NameOfOwner);
            // Preset 4 was never saved, and command 9 is outside the auxiliary commands 1 to 4.
            Assert.Throws<CameoSdkException>(() => ptz.MoveToPredefinedPosition(4));
            Assert.Throws<CameoSdkException>(() => ptz.CallCommand(9));
            sdk.Shutdown();
        }

        [Fact]
        public void FisheyeCameoOffersDewarpingWhoseViewAndAnglesRoundTrip()
        {
            var sdk = LoggedOn();
            var cameo = (IVideoCameoControl4)sdk.ControlFactory.CreateLiveCameoControl();
            var available = new ManualResetEventSlim();
            cameo.DewarpingAvailable += (s, e) => available.Set();

            cameo.SetCamera(Camera(sdk, "Lobby fisheye"));
            // DewarpingAvailable is raised asynchronously after SetCamera, so the controller is
            // read only after it fires.
            Assert.True(available.Wait(TimeSpan.FromSeconds(5)));
            var controller = cameo.Dewarp.DewarpController;

            Assert.Equal(DewarpingViewMode.Original, cameo.Dewarp.ViewMode);
            cameo.Dewarp.ViewMode = DewarpingViewMode.Panorama;
            controller.PanTiltZoom(1.25, -0.5, 2);
            Assert.Equal(DewarpingViewMode.Panorama, controller.ViewMode);
            // Angles set through the controller read back exactly.
            Assert.Equal(new[] { 1.25, -0.5, 2 }, new[] { controller.Pan, controller.Tilt, controller.Zoom });
            // MovePanTiltZoom starts a continuous movement that runs until a call with all-zero
            // speeds.
            Assert.True(controller.MovePanTiltZoom(40f, 0f, 0f));
            Thread.Sleep(350);
            controller.MovePanTiltZoom(0f, 0f, 0f);
            Assert.True(controller.Pan > 1.25);

            cameo.SetCamera(Camera(sdk, "Entrance"));
            // For a camera that is not a fisheye, Dewarp becomes null.
            Assert.Null(cameo.Dewarp);
            sdk.Shutdown();
        }

        [Fact]
        public void DewarpKeepsTheModeAcrossAnglesAndRefusesUnmappedModes()
        {
            var engine = new FisheyeDewarper();
            // The same engine serves as both constructor arguments.
            var dewarp = new Dewarp(engine, engine);

            engine.PanoramicCameraViewState = new PanoramicCameraViewState(PanoramicCameraViewMode.PointOfInterest, 0, 0, 1);
            // The engine's PointOfInterest mode reads back as Quad.
            Assert.Equal(DewarpingViewMode.Quad, dewarp.ViewMode);
            dewarp.PanTiltZoom(0.5, 0.25, 1);
            // Setting angles keeps the mode, which is written to the engine as IntelligentQuad.
            Assert.Equal(PanoramicCameraViewMode.IntelligentQuad, engine.PanoramicCameraViewState.ViewMode);
            // A value with no mapping throws and leaves the previous mode in place.
            Assert.Throws<ArgumentOutOfRangeException>(() => dewarp.ViewMode = (DewarpingViewMode)7);
            Assert.Equal(DewarpingViewMode.Quad, dewarp.ViewMode);
            Assert.Equal(PanoramicCameraViewMode.FullImage, DewarpingViewMode.Original.ToPanoramicViewMode());
            Assert.Equal(PanoramicCameraViewMode.Panorama360, DewarpingViewMode.Panorama.ToPanoramicViewMode());
        }
    }
}
