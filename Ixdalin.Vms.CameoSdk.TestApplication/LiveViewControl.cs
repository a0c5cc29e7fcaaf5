/*
 * Hosts a live video control from the SDK inside a panel and shows its content state, snapshots
 * and VCA overlays. SetSdk drops any earlier control, creates a new one through the SDK's control
 * factory and embeds its Windows Forms UI; SetCamera then sends a camera to it. The SDK control
 * and its UI control have separate lifetimes: Destroy disposes only the UI control, which
 * SetCamera recreates when needed, while the SDK control stays until the next SetSdk.
 */
using System;
using System.Windows.Forms;

namespace Ixdalin.Vms.CameoSdk.TestApplication
{
    public partial class LiveViewControl : UserControl
    {
        #region Fields

        private IVideoCameoControl cameoControl;
        private Control uiControl;

        #endregion

        #region Constructors and Destructors

        public LiveViewControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Public Methods

        public void SetSdk(ICameoSdk sdk)
        {
            // The UI control belongs to the old SDK control, so it is disposed before that control
            // is detached.
            DestroyUiControl();

            if (cameoControl != null)
            {
                cameoControl.ContentStateChanged -= CameoControlContentStateChanged;
                cameoControl = null;
            }

            if (sdk != null)
            {
                // Gives null when the factory throws; the panel then stays empty and UpdateState
                // disables the buttons.
                cameoControl = Logger.LogOnError(() => sdk.ControlFactory.CreateLiveCameoControl());
                if (cameoControl != null)
                {
                    cameoControl.ContentStateChanged += CameoControlContentStateChanged;
                    InitUiControl();
                }
            }

            UpdateState();
        }

        private void InitUiControl()
        {
            // Callers must make sure cameoControl is non-null; the null check keeps at most one UI
            // control in the panel.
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
                // Recreates the UI control if Destroy removed it earlier.
                InitUiControl();
                Logger.LogOnError(() => cameoControl.SetCamera(camera));

                // Overlays can only be set on controls that implement IVideoCameoControl3, and the
                // check box state is applied again on every camera change.
                IVideoCameoControl3 ctrl3 = cameoControl as IVideoCameoControl3;
                if (ctrl3 != null && camera != null)
                {
                    Logger.LogOnError(() => ctrl3.VcaOverlaysVisible = this.vcaOverlaysCheckBox.Checked);
                }
            }
        }

        #endregion

        #region Methods

        private void CameoControlContentStateChanged(object sender, ContentStateChangedEventArgs e)
        {
            UpdateState();
        }

        private void UpdateState()
        {
            // ContentStateChanged may be raised off the UI thread; BeginInvoke queues the update
            // without blocking the caller.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(UpdateState));
                return;
            }

            textBoxState.Text = cameoControl != null ? cameoControl.ContentState.ToString() : string.Empty;
            buttonSnapshot.Enabled = cameoControl != null;
            // Snapshot depends on the SDK control, while Destroy and overlays depend on the UI
            // control, so after Destroy only the snapshot button stays enabled.
            buttonDestroy.Enabled = uiControl != null;
            this.vcaOverlaysCheckBox.Enabled = uiControl != null;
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
                panelCameo.Controls.Clear();
                uiControl.Dispose();
                uiControl = null;

                UpdateState();
            }
        }

        private void VcaOverlaysCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            IVideoCameoControl3 ctrl3 = cameoControl as IVideoCameoControl3;
            if (ctrl3 != null)
            {
                ctrl3.VcaOverlaysVisible = this.vcaOverlaysCheckBox.Checked;
            }
        }

        #endregion
    }
}
