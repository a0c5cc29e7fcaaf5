/*
 * Holds the connected SDK and the selected device, and passes them to the child controls on the
 * tabs. A change in connection state sets or clears `sdk`, hands it to each child control, then
 * refreshes the multi-cameo button and the visible tab. A change in device selection only updates
 * the tab that is showing. Switching tabs pushes the stored selection into the newly shown
 * control, so a hidden tab gets its camera when it is opened. Closing the form shuts down the
 * connection.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Ixdalin.Vms.CameoSdk.TestApplication
{
    public partial class MainForm : Form
    {
        private ICameoSdk sdk;
        private IDevice selectedDevice;

        public MainForm()
        {
            this.InitializeComponent();
        }

        private void MainFormLoad(object sender, EventArgs e)
        {
            // The title gains the assembly version of the ICameoSdk interface's assembly.
            Text = Text + string.Format(" (CameoSdk version: {0})", typeof(ICameoSdk).Assembly.GetName().Version);

            // This runs before any connection exists, so `sdk` is null and the multi-cameo button
            // starts disabled.
            UpdateState();

            connectionUserControl.ConnectionStateChanged += this.ConnectionUserControlConnectionStateChanged;
            connectionUserControl.SdkConnectionStateOnline += this.SdkConnectionStateOnline;
            devicesUserControl.SelectedDeviceChanged += this.DevicesUserControlSelectedDeviceChanged;
        }

        private void UpdateState()
        {
            // `Show(this)` in the click handler makes the multi-cameo window an owned form. That
            // is what this check counts, so the button stays off while such a window is open.
            buttonMultiCameoView.Enabled = sdk != null && !OwnedForms.OfType<MultiCameoForm>().Any();
        }

        private void DevicesUserControlSelectedDeviceChanged(object sender, SelectedDeviceChangedEventArgs e)
        {
            // A non-camera device is stored as well. Tabs that need a camera get null through the
            // `as` cast in UpdateCurrentTab.
            this.selectedDevice = e.Selected;
            this.UpdateCurrentTab();
        }

        private void ConnectionUserControlConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            // When disconnected, `sdk` becomes null, and every child control below receives that
            // null.
            this.sdk = e.IsConnected
                       ? connectionUserControl.Sdk
                       : null;
            btnLicences.Enabled = sdk != null;
            liveViewControl.SetSdk(sdk);
            playbackControl.SetSdk(sdk);
            ptzControl.SetSdk(sdk);
            exportVideoControl.Init(sdk);
            devicesUserControl.Update(sdk);
            dewarpControl.SetSdk(sdk);
            this.UpdateState();
            // This runs after `sdk` is updated. On disconnect it clears `selectedDevice`.
            this.UpdateCurrentTab();
        }

        private void SdkConnectionStateOnline(object sender, EventArgs e)
        {
            // Refreshes the device list from the connection's Sdk without changing the `sdk` field
            // or the tabs.
            devicesUserControl.Update(connectionUserControl.Sdk);
        }

        private void ButtonMultiCameoViewClick(object sender, EventArgs e)
        {
            var dlgMultiCameo = new MultiCameoForm();
            if (dlgMultiCameo.Init(sdk))
            {
                // The button stays disabled while the window is open, so only one multi-cameo
                // window exists at a time. If Init fails, the form is disposed and the button stays
                // enabled.
                buttonMultiCameoView.Enabled = false;
                dlgMultiCameo.Closed += this.MultiCameoFormClosed;
                dlgMultiCameo.Show(this);
            }
            else
            {
                dlgMultiCameo.Dispose();
            }
        }

        private void MultiCameoFormClosed(object sender, EventArgs e)
        {
            if (sender is Form form)
            {
                form.Closed -= this.MultiCameoFormClosed;
                // Re-enables the button only if the connection is still up when the window closes.
                this.buttonMultiCameoView.Enabled = sdk != null;
            }
        }

        private void TabControlSelectedIndexChanged(object sender, EventArgs e)
        {
            this.UpdateCurrentTab();
        }

        private void UpdateCurrentTab()
        {
            // Forgets the selection while disconnected, so a later connection does not push an old
            // device into the tabs.
            if (sdk == null)
            {
                this.selectedDevice = null;
                return;
            }

            // This is null when nothing is selected or the device is not an ICamera.
            var camera = this.selectedDevice as ICamera;

            if (this.tabControl.SelectedTab == this.tabPageLive)
            {
                this.liveViewControl.SetCamera(camera);
            }

            if (this.tabControl.SelectedTab == this.tabPagePTZ)
            {
                this.ptzControl.SetCamera(camera);
            }

            if (this.tabControl.SelectedTab == this.tabPagePlayback)
            {
                this.playbackControl.SetCamera(camera);
            }

            if (this.tabControl.SelectedTab == this.tabPageDevices)
            {
                this.deviceInfoControl.SetDevice(this.selectedDevice);
            }

            if (this.tabControl.SelectedTab == this.tabPageGartevoSdk)
            {
                this.remoteServerApiControl.SetDevice(this.selectedDevice);
            }

            if (this.tabControl.SelectedTab == this.tabPageExport)
            {
                // The export control takes a list, which here holds zero or one camera.
                var cameras = new System.Collections.Generic.List<ICamera>();
                if (camera != null)
                {
                    cameras.Add(camera);
                }

                this.exportVideoControl.SetCamerasList(cameras);
            }

            if (this.tabControl.SelectedTab == this.tabPageDewarp)
            {
                this.dewarpControl.SetCamera(camera);
            }
        }

        private void BtnLicencesClick(object sender, EventArgs e)
        {
            // Does nothing when there are no parameters or BinPath is empty.
            if (this.connectionUserControl.Parameters != null && !string.IsNullOrEmpty(this.connectionUserControl.Parameters.BinPath))
            {
                try
                {
                    var form = new OpenSourceLicenses(this.connectionUserControl.Parameters.BinPath);
                    form.ShowDialog(this);
                    // A form shown with ShowDialog is not disposed when it closes, so it is
                    // disposed here.
                    form.Dispose();
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                    MessageBox.Show(string.Format("An error is occurred. {0}", ex.Message));
                }
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            try
            {
                // The connection is shut down before the base handler runs. A CameoSdkException is
                // swallowed so the form still closes, but other exceptions propagate.
                connectionUserControl.Shutdown();
            }
            catch (CameoSdkException)
            {
                // ignored
            }

            base.OnFormClosing(e);
        }
    }
}
