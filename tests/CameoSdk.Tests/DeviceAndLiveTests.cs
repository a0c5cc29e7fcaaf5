/*
 * Logs on as admin through TestEnvironment and checks what the logged-on SDK shows: the server's
 * devices with their details and lookups by identifier, and a live cameo's state changes,
 * snapshots and behaviour after Shutdown. LoggedOn, Camera and WaitFor are the shared steps, and
 * each test ends by calling Shutdown on the SDK it created.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using Ixdalin.HostApplication.Api;
using Ixdalin.Vms.CameoSdk;
using Xunit;

namespace CameoSdk.Tests
{
    /// <summary>Devices, device info and live cameos of a logged-on SDK.</summary>
    public class DeviceAndLiveTests
    {
        internal static ICameoSdk LoggedOn()
        {
            var sdk = TestEnvironment.CreateSdk();
            Assert.Equal(AuthenticationResult.Succeeded, TestEnvironment.Logon(sdk, "admin", "Admin#1"));
            return sdk;
        }

        /// <summary>
        /// Single throws when no camera or more than one camera has that display name, so a name
        /// clash in the server data fails the test here.
        /// </summary>
        internal static ICamera Camera(ICameoSdk sdk, string name) => sdk.DeviceManager.GetDevices<ICamera>().Single(c => c.DisplayName == name);

        /// <summary>
        /// Polls up to 50 times, 100 ms apart (about five seconds), then asserts once more, so a
        /// condition that never holds fails the test instead of returning quietly.
        /// </summary>
        internal static void WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 50 && !condition(); i++)
            {
                Thread.Sleep(100);
            }

            Assert.True(condition());
        }

        [Fact]
        public void DevicesOfTheServerAreListedWithTheirInfoAndFoundAgainById()
        {
            var sdk = LoggedOn();
            var devices = sdk.DeviceManager.GetDevices<IDevice>().ToList();

            Assert.Equal(new[] { "Entrance", "Parking dome", "Lobby fisheye", "Gate dome", "Door contacts" }, devices.Select(d => d.ToString()));
            // Five devices are listed but only four are cameras, so one of them is some other kind
            // of device.
            Assert.Equal(4, sdk.DeviceManager.GetDevices<ICamera>().Count());
            Assert.All(devices, d => Assert.Equal(d, sdk.DeviceManager.GetDevice(d.Id)));
            var gate = Camera(sdk, "Gate dome");
            // A DeviceIdentifier built from the same device and server IDs equals the camera's Id,
            // so identifiers compare by value.
            Assert.Equal(new DeviceIdentifier(gate.Id.DeviceId, gate.Id.ServerId), gate.Id);
            Assert.Equal("cam-gate.invalid", gate.NetworkAddress);
            Assert.Equal(Guid.Parse("9a4e3f10-0c1d-4b6e-8f2a-3c5d7e9f1a02"), gate.Id.ServerId);
            Assert.Equal(1, gate.LogicalNumber);
            Assert.Equal("2:1", gate.EnterpriseLogicalNumber);
            Assert.NotNull(gate.Ptz);
            Assert.Null(Camera(sdk, "Entrance").Ptz);
            // A device ID that does not exist, paired with the real server ID, gives null rather
            // than an exception.
            Assert.Null(sdk.DeviceManager.GetDevice(new DeviceIdentifier(Guid.NewGuid(), gate.Id.ServerId)));
            sdk.Shutdown();
        }

        [Fact]
        public void LiveCameoGoesLiveAndItsSnapshotIsTheCurrentPicture()
        {
            var sdk = LoggedOn();
            var cameo = sdk.ControlFactory.CreateLiveCameoControl();
            var states = new List<ContentState>();
            // The lock guards the list, because state changes may be raised on a thread other than
            // the test's.
            cameo.ContentStateChanged += (s, e) => { lock (states) states.Add(e.ContentState); };
            // With no camera set, there is no picture and so no snapshot.
            Assert.Null(cameo.GetSnapshot());

            cameo.SetCamera(Camera(sdk, "Entrance"));
            WaitFor(() => cameo.ContentState == ContentState.Live);
            // The one-second allowance keeps the later InRange check from failing when the image
            // time and the test clock differ slightly.
            var before = DateTime.UtcNow.AddSeconds(-1);
            // This snapshot is taken before overlays are switched on, so the pixel comparison
            // below can show the overlay's effect.
            var plain = (Bitmap)cameo.GetSnapshot().Image;
            ((IVideoCameoControl3)cameo).VcaOverlaysVisible = true;
            var snapshot = cameo.GetSnapshot();

            // Setting the camera raises exactly two changes, Connecting then Live.
            Assert.Equal("Connecting,Live", string.Join(",", states));
            Assert.Equal(new Size(640, 480), snapshot.Image.Size);
            Assert.InRange(snapshot.ImageTime, before, DateTime.UtcNow);
            // The VCA overlay box is drawn around the middle third.
            Assert.NotEqual(plain.GetPixel(213, 240), ((Bitmap)snapshot.Image).GetPixel(213, 240));
            cameo.SetCamera(null);
            Assert.Equal(ContentState.NoCamera, cameo.ContentState);
            var entrance = Camera(sdk, "Entrance");
            sdk.Shutdown();
            // Entrance is looked up before Shutdown, so only SetCamera is being tested against the
            // shut-down SDK.
            Assert.Throws<CameoSdkShutdownException>(() => cameo.SetCamera(entrance));
        }
    }
}
