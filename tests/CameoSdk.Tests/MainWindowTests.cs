/*
 * Drives the test application's MainForm on the display that EnsureDisplay provides, pumping the
 * message loop with Application.DoEvents after each action. It checks the tabs, then the licences
 * button and device list across connect, shutdown and closing the form. Other test classes import
 * Find with a static using.
 */
using System.Linq;
using System.Windows.Forms;
using Ixdalin.Vms.CameoSdk.TestApplication;
using Xunit;

namespace CameoSdk.Tests
{
    /// <summary>The test application's main window, on an X display.</summary>
    public class MainWindowTests
    {
        /// <summary>
        /// Controls.Find searches all descendants. Single throws unless exactly one control has the
        /// name, and the cast throws if it has the wrong type.
        /// </summary>
        internal static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

        [Fact]
        public void MainWindowOpensWithItsTabsLogsOnAndOffAndClosingLogsOff()
        {
            TestEnvironment.EnsureDisplay();
            using (var form = new MainForm())
            {
                form.Show();
                Application.DoEvents();

                Assert.Contains("(CameoSdk version: 1.0.0.0)", form.Text);
                Assert.Equal(new[] { "Live", "Playback", "PTZ", "RemoteServerApi", "Device Info", "Export", "Dewarp" },
                    Find<TabControl>(form, "tabControl").TabPages.Cast<TabPage>().Select(p => p.Text));
                var licences = Find<Button>(form, "btnLicences");
                Assert.False(licences.Enabled);

                var connection = Find<ConnectionUserControl>(form, "connectionUserControl");
                // The window's SDK gets a host id of its own so it does not clash with SDKs made
                // elsewhere in the same process.
                Find<TextBox>(connection, "textBoxHostId").Text = "MainWindowTest";
                Find<TextBox>(connection, "textBoxPassword").Text = "Admin#1";
                Assert.Equal(Ixdalin.HostApplication.Api.AuthenticationResult.Succeeded, connection.Connect());
                Application.DoEvents();

                // The licences button, the multi-view button and the device list follow the logon
                // state.
                Assert.True(licences.Enabled);
                Assert.True(Find<Button>(form, "buttonMultiCameoView").Enabled);
                Assert.Equal(5, Find<ListBox>(form, "listBoxDevices").Items.Count);

                connection.Shutdown();
                Assert.False(licences.Enabled);
                Assert.Empty(Find<ListBox>(form, "listBoxDevices").Items);

                // Logged on again, closing the window logs off.
                Assert.Equal(Ixdalin.HostApplication.Api.AuthenticationResult.Succeeded, connection.Connect());
                // Closing the form shuts the connection's SDK down, so device access afterwards
                // throws.
                form.Close();
                Assert.Throws<Ixdalin.Vms.CameoSdk.CameoSdkShutdownException>(() => connection.Sdk.DeviceManager.GetDevices<Ixdalin.Vms.CameoSdk.IDevice>());
            }
        }
    }
}
