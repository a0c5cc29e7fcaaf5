/*
 * Tests RemoteServerApiControl against RemoteServer instances built from central-server.xml, and
 * the open-source licences dialog and LicenseLoader. The control sits in a bare Form and is driven
 * through its named controls with PerformClick. Asynchronous updates are awaited by pumping
 * Application.DoEvents inside WaitFor or a fixed loop. The last test builds its own temporary
 * folder tree to check how LicenseLoader searches upward for licences.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ixdalin.Vms.CameoSdk.TestApplication;
using Ixdalin.Vms.SDK;
using Xunit;
using static CameoSdk.Tests.DeviceAndLiveTests;
using static CameoSdk.Tests.MainWindowTests;

namespace CameoSdk.Tests
{
    /// <summary>The RemoteServerApi tab against the remote server's stand-in, and the open-source licences dialog.</summary>
    public class RemoteServerAndLicenceTests
    {
        [Fact]
        public void RemoteServerApiTabLogsOnListsTheDevicesEventsAndSeesTheServerGo()
        {
            TestEnvironment.EnsureDisplay();
            var sdk = LoggedOn();
            // The server is given port 0, and the address typed below uses the Port it reports.
            var server = new RemoteServer(Path.Combine(TestEnvironment.BinPath, "central-server.xml"), 0);
            using (var form = new Form())
            {
                var control = new RemoteServerApiControl();
                form.Controls.Add(control);
                form.Show();
                Find<TextBox>(control, "textBoxServer").Text = "127.0.0.1:" + server.Port;
                var state = Find<TextBox>(control, "textBoxState");
                var events = Find<ListBox>(control, "listBoxEvents");

                Find<TextBox>(control, "textBoxPassword").Text = "wrong";
                Find<Button>(control, "buttonConnect").PerformClick();
                // A wrong password shows "Connection Failed" in the state box as soon as the click
                // returns.
                Assert.Equal("Connection Failed", state.Text);

                Find<TextBox>(control, "textBoxPassword").Text = "Admin#1";
                Find<Button>(control, "buttonConnect").PerformClick();
                Assert.Equal("Connected", state.Text);
                control.SetDevice(Camera(sdk, "Entrance"));
                Assert.Equal("Events for 'Entrance':", Find<Label>(control, "labelEvents").Text);
                // Events arrive asynchronously, and DoEvents lets the control add them to the
                // list.
                WaitFor(() => { Application.DoEvents(); return events.Items.Count >= 2; });
                Assert.Matches("MotionAlarm; state=(on|off); count=[0-9]+$", events.Items[0].ToString());

                Find<Button>(control, "buttonClearEventsList").PerformClick();
                Assert.Empty(events.Items);
                // Connecting again closes the first connection, so the first server going is not reported.
                var second = new RemoteServer(Path.Combine(TestEnvironment.BinPath, "central-server.xml"), 0);
                Find<TextBox>(control, "textBoxServer").Text = "127.0.0.1:" + second.Port;
                Find<Button>(control, "buttonConnect").PerformClick();
                // The first server is closed after the switch. For about two seconds of pumping,
                // the state must stay "Connected".
                server.Dispose();
                for (var i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(100); }
                Assert.Equal("Connected", state.Text);
                second.Dispose();
                // Closing the server now in use must change the state to "Connection Lost".
                WaitFor(() => { Application.DoEvents(); return state.Text == "Connection Lost"; });
            }

            sdk.Shutdown();
        }

        [Fact]
        public void LicencesDialogShowsTheTextsBesideTheBinFolder()
        {
            var root = Path.GetDirectoryName(TestEnvironment.BinPath.TrimEnd(Path.DirectorySeparatorChar));
            // Starting from the bin folder, the search climbs until it reaches the folder that
            // holds the solution file.
            while (!File.Exists(Path.Combine(root, "Ixdalin.Vms.slnx")))
            {
                root = Path.GetDirectoryName(root);
            }

            var folder = Path.Combine(root, "Ixdalin.Vms.CameoSdk.TestApplication");
            TestEnvironment.EnsureDisplay();
            // The dialog is given the application's build output folder, ending with a separator.
            using (var dialog = new OpenSourceLicenses(Path.Combine(folder, "bin", "Debug", "net48") + Path.DirectorySeparatorChar))
            {
                Assert.Contains("log4net - Apache License 2.0", dialog.Controls.OfType<TextBox>().Single().Text);
                Assert.Contains(Path.Combine(folder, "licenses", "opensource"), dialog.Controls.OfType<Label>().Single().Text);
            }
        }

        [Fact]
        public void LicenceSearchClimbsToTheNearestLicencesFolderAndStopsThere()
        {
            var top = Path.Combine(Path.GetTempPath(), "cameo-licences-" + Guid.NewGuid().ToString("N"));
            // The tree has a licences folder with one file at its top and one in a subfolder. A
            // sibling "other" tree has a licences folder without opensource.
            Directory.CreateDirectory(Path.Combine(top, "licenses", "opensource", "more"));
            File.WriteAllText(Path.Combine(top, "licenses", "opensource", "a.txt"), "Licence A");
            File.WriteAllText(Path.Combine(top, "licenses", "opensource", "more", "b.txt"), "Licence B");
            Directory.CreateDirectory(Path.Combine(top, "app", "bin"));
            Directory.CreateDirectory(Path.Combine(top, "other", "licenses", "closed"));
            Directory.CreateDirectory(Path.Combine(top, "other", "bin"));

            // From app/bin the search climbs to the top folder and reads both files, with A before
            // the one in the subfolder.
            Assert.True(LicenseLoader.LoadLicenses(Path.Combine(top, "app", "bin") + "/", out var text, out var info));
            Assert.True(text.IndexOf("Licence A") < text.IndexOf("Licence B"));
            // From other/bin the nearest licences folder lacks opensource, and the search stops
            // there instead of climbing on to the top folder's texts.
            Assert.False(LicenseLoader.LoadLicenses(Path.Combine(top, "other", "bin") + "/", out text, out info));
            Assert.Equal("The licence files were not found.", text);
            // A bin folder that does not exist also returns false.
            Assert.False(LicenseLoader.LoadLicenses(Path.Combine(top, "missing", "bin") + "/", out text, out info));
        }
    }
}
