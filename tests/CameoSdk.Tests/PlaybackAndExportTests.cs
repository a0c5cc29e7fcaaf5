/*
 * Tests playback cameos that follow a player, and the MP4 and MOV exporters. LoggedOn, Camera and
 * WaitFor come from DeviceAndLiveTests. Export subscribes to progress and completion, adds the
 * same two cameras, and starts the asynchronous export. It can then act on the running exporter,
 * and it waits up to 20 seconds for completion. Each export test gets a fresh temporary folder so
 * that file counts are not affected by other runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Ixdalin.Vms.CameoSdk;
using Xunit;
using static CameoSdk.Tests.DeviceAndLiveTests;

namespace CameoSdk.Tests
{
    /// <summary>Playback cameos following the player, and exports of recordings.</summary>
    public class PlaybackAndExportTests
    {
        [Fact]
        public void PlaybackCameoFollowsThePlayer()
        {
            var sdk = LoggedOn();
            var player = sdk.ControlFactory.CreatePlayer();
            var cameo = (IVideoCameoControl2)sdk.ControlFactory.CreatePlaybackCameoControl(player);
            cameo.SetCamera(Camera(sdk, "Lobby fisheye"));
            // The camera loads asynchronously, so the test waits for Paused before seeking.
            WaitFor(() => cameo.ContentState == ContentState.Paused);

            var seekTo = DateTime.UtcNow.AddHours(-1);
            player.Seek(seekTo);
            // A seek sets the snapshot time at once, to exactly the requested time.
            Assert.Equal(seekTo, cameo.GetSnapshot().ImageTime);
            player.Speed = 8;
            player.Play();
            Assert.Equal(ContentState.Playback, cameo.ContentState);
            Thread.Sleep(500);
            player.Pause();
            var paused = cameo.GetSnapshot().ImageTime;

            // At speed 8 for about 500 ms, the image time should move about 4 seconds; 3.5 leaves
            // room for timer slack.
            Assert.True((paused - seekTo).TotalSeconds >= 3.5);
            Assert.Equal(ContentState.Paused, cameo.ContentState);
            // While paused, repeated snapshots keep the same time.
            Assert.Equal(paused, cameo.GetSnapshot().ImageTime);
            Assert.Equal("Lobby fisheye", cameo.GetAdditionalData()["Camera"]);
            Assert.Equal("8", cameo.GetAdditionalData()["Speed"]);
            sdk.Shutdown();
        }

        [Fact]
        public void PlayerNeverRunsPastNow()
        {
            var sdk = LoggedOn();
            var player = sdk.ControlFactory.CreatePlayer();
            // Starting one second before now at speed 100 would pass now after about 10 ms, so the
            // 200 ms run checks that the player stops at now.
            player.Seek(DateTime.UtcNow.AddSeconds(-1));
            player.Speed = 100;
            player.Play();
            Thread.Sleep(200);

            Assert.InRange(player.CurrentTime, DateTime.UtcNow.AddSeconds(-1), DateTime.UtcNow);
            sdk.Shutdown();
        }

        private static (ExportCompleteEventArgs Result, List<int> Progress) Export(IExporter exporter, ICameoSdk sdk, DateTime start, DateTime end, string folder,
            Action<IExporter> whileRunning = null)
        {
            var done = new ManualResetEventSlim();
            var progress = new List<int>();
            ExportCompleteEventArgs result = null;
            // Progress can be reported from another thread, hence the lock.
            exporter.ProgressChanged += (s, e) => { lock (progress) progress.Add(e.ProgressPercentage); };
            // The handler sets result before done.Set, and the caller reads it only after Wait
            // succeeds.
            exporter.ExportComplete += (s, e) => { result = e; done.Set(); };
            exporter.AddCamera(Camera(sdk, "Entrance"));
            exporter.AddCamera(Camera(sdk, "Gate dome"));
            exporter.StartExportAsync(start, end, folder, "Export_1");
            // whileRunning runs on the test thread right after the start, so it can cancel an
            // export that is still running.
            whileRunning?.Invoke(exporter);
            Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
            return (result, progress);
        }

        private static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "cameo-export-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void ExportWritesOneFilePerCameraWithProgressToOneHundred()
        {
            var sdk = LoggedOn();
            var folder = NewFolder();
            var end = DateTime.UtcNow;

            var (result, progress) = Export(sdk.ExporterFactory.CreateMp4Exporter(), sdk, end.AddMinutes(-5), end, folder);

            Assert.Equal("Entrance,Gate dome", string.Join(",", result.Succeeded.Select(c => c.DisplayName)));
            Assert.Empty(result.Failed);
            Assert.Empty(result.Canceled);
            // Progress never goes down: sorting the list leaves it unchanged.
            Assert.Equal(progress.OrderBy(p => p), progress);
            Assert.Equal(100, progress.Last());
            // Each file is named from the base name, an underscore, the camera's display name and
            // the format's extension.
            Assert.Equal(new[] { "Export_1_Entrance.mp4", "Export_1_Gate dome.mp4" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
            sdk.Shutdown();
        }

        [Fact]
        public void CancelledUnwritableAndBackwardExportsEndWithoutTheirFiles()
        {
            var sdk = LoggedOn();
            var folder = NewFolder();
            var end = DateTime.UtcNow;

            // The cancel comes 300 ms into the export, and both cameras must end up in Canceled.
            var cancelled = Export(sdk.ExporterFactory.CreateMovExporter(), sdk, end.AddMinutes(-5), end, folder, e => { Thread.Sleep(300); e.Cancel(); }).Result;
            // The "missing" subfolder is never created, so both cameras fail.
            var unwritable = Export(sdk.ExporterFactory.CreateMovExporter(), sdk, end.AddMinutes(-5), end, Path.Combine(folder, "missing")).Result;
            // Here the start lies after the end, which fails both cameras.
            var backward = Export(sdk.ExporterFactory.CreateMp4Exporter(), sdk, end, end.AddMinutes(-5), folder).Result;

            Assert.Equal(2, cancelled.Canceled.Count);
            Assert.Empty(cancelled.Succeeded);
            Assert.Equal(2, unwritable.Failed.Count);
            Assert.Equal(2, backward.Failed.Count);
            // None of the three exports leaves a file behind in the folder.
            Assert.Empty(Directory.GetFiles(folder));
            sdk.Shutdown();
        }
    }
}
