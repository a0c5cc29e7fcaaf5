/*
* Create single cameo control once
* Bind it to different cameras during lifetime
* Create could be moved outside of this control
* Destroy it ony when usercontrol is removed
*/

using System;
using System.Windows.Forms;
using Ixdalin.Vms.SDK;

namespace Ixdalin.Vms.CameoSdk.TestApplication
{
    public partial class PlaybackControl : UserControl
    {
        /// <summary>
        /// Created once per SDK from the factory for the media player, and subscribed to
        /// ContentStateChanged for as long as it is held here.
        /// </summary>
        private IVideoCameoControl cameoControl;
        /// <summary>
        /// Hosted view taken from cameoControl. Null means no view is shown, which disables the
        /// Destroy button and the VCA overlays checkbox.
        /// </summary>
        private Control uiControl;

        public PlaybackControl()
        {
            InitializeComponent();

            UpdateState();
        }

        public void SetSdk(ICameoSdk sdk)
        {
            // The old view is removed before the cameo control is replaced, so a view from a
            // previous SDK never stays in the panel.
            DestroyUiControl();

            mediaPlayerControl.Init(sdk);

            if (cameoControl != null)
            {
                // unsubscribe old cameo control
                cameoControl.ContentStateChanged -= CameoControlContentStateChanged;
                cameoControl = null;
            }
            // A new cameo control is made only when both the SDK and the media player exist.
            // Otherwise cameoControl stays null and the buttons are disabled.
            if (sdk != null && mediaPlayerControl.Player != null)
            {
                cameoControl = Logger.LogOnError(() => sdk.ControlFactory.CreatePlaybackCameoControl(mediaPlayerControl.Player));
                if (cameoControl != null)
                {
                    cameoControl.ContentStateChanged += CameoControlContentStateChanged;
                    InitUiControl();
                }
            }
            UpdateState();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // ParentForm is null if the control is not yet on a form, and then no closing handler
            // is attached.
            if (ParentForm != null)
            {
                // handle form closing outside OnHandleDestroyed is required due to WebBrowser Destroy issues
                ParentForm.FormClosing += ParentFormFormClosing;
            }
        }

        private void InitUiControl()
        {
            // The guard stops a second view being added. After DestroyUiControl has set uiControl
            // to null, the next call asks cameoControl for a fresh one.
            if (uiControl == null)
            {
                uiControl = cameoControl.UIControl();
                uiControl.Dock = DockStyle.Fill;
                panelCameo.Controls.Add(uiControl);
            }
        }

        public void SetCamera(ICamera camera)
        {
            if (cameoControl != null)
            {
                // Restores the view if Destroy was pressed before this camera was set.
                InitUiControl();

                Logger.LogOnError(() => cameoControl.SetCamera(camera));

                var cameoControl3 = cameoControl as IVideoCameoControl3;
                // The checkbox state is reapplied for each new non-null camera, but only when the
                // control supports IVideoCameoControl3.
                if (cameoControl3 != null && camera != null)
                {
                    Logger.LogOnError(() => cameoControl3.VcaOverlaysVisible = vcaOverlaysCheckBox.Checked);
                }
            }
        }

        private void CameoControlContentStateChanged(object sender, ContentStateChangedEventArgs e)
        {
            UpdateState();
        }

        private void UpdateState()
        {
            // ContentStateChanged may be raised off the UI thread. BeginInvoke queues this same
            // method on the UI thread instead of touching the controls here.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(UpdateState));            
                return;
            }

            textBoxState.Text = cameoControl != null ? cameoControl.ContentState.ToString() : String.Empty;
            buttonSnapshot.Enabled = cameoControl != null;
            buttonDestroy.Enabled = uiControl != null;
            vcaOverlaysCheckBox.Enabled = uiControl != null;
        }

        private void ButtonSnapshotClick(object sender, EventArgs e)
        {
            SnapshotDlg.ShowDialog(cameoControl);
        }

        private void ButtonDestroyClick(object sender, EventArgs e)
        {
            DestroyUiControl();
        }

        private void DestroyUiControl()
        {
            if (uiControl != null)
            {
                // The view is detached from the panel before it is disposed.
                panelCameo.Controls.Clear();
                uiControl.Dispose();

                // recreate cameo object; required
                uiControl = null;

                UpdateState();
            }
        }

        private void ButtonAdditionalDataClick(object sender, EventArgs e)
        {
            AdditionalDataDialog dialog = new AdditionalDataDialog((IVideoCameoControl2)cameoControl);
            dialog.ShowData();
        }

        private void VcaOverlaysCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            var cameoControl3 = cameoControl as IVideoCameoControl3;
            if (cameoControl3 != null)
            {
                cameoControl3.VcaOverlaysVisible = vcaOverlaysCheckBox.Checked;
            }
        }

        private void ParentFormFormClosing(object sender, FormClosingEventArgs e)
        {
            if (ParentForm != null)
            {
                // The handler detaches itself first, so it runs at most once per subscription.
                ParentForm.FormClosing -= ParentFormFormClosing;
            }

            DestroyUiControl();
        }
    }
}
