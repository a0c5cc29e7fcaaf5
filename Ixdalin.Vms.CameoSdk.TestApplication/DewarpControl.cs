/*
 * Hosts a live video control from the SDK and lets the user change its dewarping view mode and
 * steer its pan, tilt and zoom. SetSdk builds the video control and subscribes to
 * DewarpingAvailable, and SetCamera passes a camera on to it. The whole UserControl stays disabled
 * until that event supplies a dewarp object and its controller. Those then serve the view-mode
 * combo box, the press-and-hold buttons and the Get/Set buttons. Each SetSdk or SetCamera call
 * disables it again until the event fires anew.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Ixdalin.Vms.CameoSdk.TestApplication
{
    public class DewarpControl : UserControl
    {
        /// <summary>
        /// Set by OnDewarpingAvailable and cleared by SetSdk; the view-mode handler ignores
        /// selection changes while it is null.
        /// </summary>
        private IDewarp dewarp;
        /// <summary>
        /// The move and Get/Set handlers use this without a null check. They are reachable only
        /// while the control is Enabled, and only OnDewarpingAvailable enables it, right after
        /// assigning this field.
        /// </summary>
        private IDewarpController dewarpController;
        private IVideoCameoControl cameoControl;
        private Control uiControl;
        /// <summary>
        /// Each button sends this magnitude, signed, on one axis; for example, Left sends (-40, 0,
        /// 0) and ZoomIn sends (0, 0, 40).
        /// </summary>
        private const float Speed = 40f;

        private IContainer components;
        private Panel panelCameo;
        private GroupBox groupBoxViewMode;
        private ComboBox comboBoxViewMode;
        private Button buttonMoveLeft;
        private Button buttonMoveRight;
        private Button buttonMoveUp;
        private Button buttonMoveDown;
        private Button buttonZoomIn;
        private Button buttonZoomOut;
        private Label labelPan;
        private Label labelTilt;
        private Label labelZoom;
        private Button buttonGetPtz;
        private Button buttonSetPtz;
        private NumericUpDown numericPan;
        private NumericUpDown numericTilt;
        private NumericUpDown numericZoom;

        public DewarpControl()
        {
            InitializeComponent();

            // Binding to Enum.GetValues makes each SelectedItem a boxed DewarpingViewMode, which
            // the selection handler casts back.
            comboBoxViewMode.DataSource = Enum.GetValues(typeof(DewarpingViewMode));
            Enabled = false;
        }

        /// <summary>
        /// Any previous UI control is taken out of the panel and disposed before a new one is made.
        /// A null sdk leaves the panel empty and cameoControl null.
        /// </summary>
        public void SetSdk(ICameoSdk sdk)
        {
            if (uiControl != null)
            {
                panelCameo.Controls.Clear();
                uiControl.Dispose();
                uiControl = null;
            }

            dewarp = null;
            // The old control's dewarp controller is gone, so input waits for the new one.
            Enabled = false;
            cameoControl = sdk == null ? null : Logger.LogOnError(() => sdk.ControlFactory.CreateLiveCameoControl());

            if (cameoControl != null)
            {
                // Only controls that implement IVideoCameoControl4 get the DewarpingAvailable
                // handler; with any other control this UserControl stays disabled.
                var control = cameoControl as IVideoCameoControl4;
                if (control != null)
                {
                    control.DewarpingAvailable += OnDewarpingAvailable;
                }

                uiControl = cameoControl.UIControl();
                uiControl.Dock = DockStyle.Fill;
                panelCameo.Controls.Add(uiControl);
            }
        }

        /// <summary>
        /// With no video control the camera is not passed on. Either way, input stays off until
        /// DewarpingAvailable fires again.
        /// </summary>
        public void SetCamera(ICamera camera)
        {
            if (cameoControl != null)
            {
                Logger.LogOnError(() => cameoControl.SetCamera(camera));
            }

            Enabled = false;
        }

        /// <summary>
        /// The cast holds because this handler is attached only to IVideoCameoControl4 instances. A
        /// null Dewarp leaves the control disabled.
        /// </summary>
        private void OnDewarpingAvailable(object sender, EventArgs e)
        {
            dewarp = ((IVideoCameoControl4)sender).Dewarp;
            if (dewarp != null)
            {
                dewarpController = dewarp.DewarpController;
                // If this changes the selection, SelectedIndexChanged writes the same mode back to
                // dewarp, which is already assigned.
                comboBoxViewMode.SelectedItem = dewarp.ViewMode;
                this.Enabled = true;
            }
        }

        private void OnComboBoxViewModeSelectedIndexChanged(object sender, EventArgs e)
        {
            if (dewarp != null)
            {
                dewarp.ViewMode = (DewarpingViewMode)comboBoxViewMode.SelectedItem;
            }
        }

        private void buttonMoveLeft_MouseDown(object sender, MouseEventArgs e)
        {
            MovePtz(e, -Speed, 0f, 0f);
        }

        private void buttonMoveLeft_MouseUp(object sender, MouseEventArgs e)
        {
            StopPtz(e);
        }

        private void buttonMoveRight_MouseDown(object sender, MouseEventArgs e)
        {
            MovePtz(e, Speed, 0f, 0f);
        }

        private void buttonMoveRight_MouseUp(object sender, MouseEventArgs e)
        {
            StopPtz(e);
        }

        private void buttonMoveUp_MouseDown(object sender, MouseEventArgs e)
        {
            MovePtz(e, 0f, Speed, 0f);
        }

        private void buttonMoveUp_MouseUp(object sender, MouseEventArgs e)
        {
            StopPtz(e);
        }

        private void buttonMoveDown_MouseDown(object sender, MouseEventArgs e)
        {
            MovePtz(e, 0f, -Speed, 0f);
        }

        private void buttonMoveDown_MouseUp(object sender, MouseEventArgs e)
        {
            StopPtz(e);
        }

        private void buttonZoomIn_MouseDown(object sender, MouseEventArgs e)
        {
            MovePtz(e, 0f, 0f, Speed);
        }

        private void buttonZoomIn_MouseUp(object sender, MouseEventArgs e)
        {
            StopPtz(e);
        }

        private void buttonZoomOut_MouseDown(object sender, MouseEventArgs e)
        {
            MovePtz(e, 0f, 0f, -Speed);
        }

        private void buttonZoomOut_MouseUp(object sender, MouseEventArgs e)
        {
            StopPtz(e);
        }

        /// <summary>
        /// Only the left mouse button acts, so a right-click neither starts nor stops motion.
        /// </summary>
        private void MovePtz(MouseEventArgs e, float panSpeed, float tiltSpeed, float zoomSpeed)
        {
            if (e.Button == MouseButtons.Left)
            {
                dewarpController.MovePanTiltZoom(panSpeed, tiltSpeed, zoomSpeed);
            }
        }

        /// <summary>
        /// Stopping is a move with all three speeds at zero, sent on each button's mouse-up.
        /// </summary>
        private void StopPtz(MouseEventArgs e)
        {
            MovePtz(e, 0f, 0f, 0f);
        }

        /// <summary>
        /// A controller value outside a spinner's Minimum–Maximum range makes setting Value throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void buttonGetPtz_Click(object sender, EventArgs e)
        {
            numericPan.Value = Convert.ToDecimal(dewarpController.Pan);
            numericTilt.Value = Convert.ToDecimal(dewarpController.Tilt);
            numericZoom.Value = Convert.ToDecimal(dewarpController.Zoom);
        }

        /// <summary>
        /// Sends the three spinner values as one absolute position, converted from decimal back to
        /// double.
        /// </summary>
        private void buttonSetPtz_Click(object sender, EventArgs e)
        {
            dewarpController.PanTiltZoom(
                Convert.ToDouble(numericPan.Value),
                Convert.ToDouble(numericTilt.Value),
                Convert.ToDouble(numericZoom.Value)
                );
        }

        /// <summary>
        /// components is disposed only on an explicit dispose; base.Dispose handles the child
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.panelCameo = new Panel();
            this.groupBoxViewMode = new GroupBox();
            this.comboBoxViewMode = new ComboBox();
            this.buttonMoveLeft = new Button();
            this.buttonMoveRight = new Button();
            this.buttonMoveUp = new Button();
            this.buttonMoveDown = new Button();
            this.buttonZoomIn = new Button();
            this.buttonZoomOut = new Button();
            this.labelPan = new Label();
            this.labelTilt = new Label();
            this.labelZoom = new Label();
            this.buttonGetPtz = new Button();
            this.buttonSetPtz = new Button();
            this.numericPan = new NumericUpDown();
            this.numericTilt = new NumericUpDown();
            this.numericZoom = new NumericUpDown();
            this.groupBoxViewMode.SuspendLayout();
            ((ISupportInitialize)(this.numericPan)).BeginInit();
            ((ISupportInitialize)(this.numericTilt)).BeginInit();
            ((ISupportInitialize)(this.numericZoom)).BeginInit();
            this.SuspendLayout();
            // 
            // panelCameo
            // 
            this.panelCameo.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panelCameo.BorderStyle = BorderStyle.FixedSingle;
            this.panelCameo.Location = new Point(4, 76);
            this.panelCameo.Margin = new Padding(4, 5, 4, 5);
            this.panelCameo.Name = "panelCameo";
            this.panelCameo.Size = new Size(569, 396);
            this.panelCameo.TabIndex = 7;
            // 
            // groupBoxViewMode
            // 
            this.groupBoxViewMode.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBoxViewMode.Controls.Add(this.comboBoxViewMode);
            this.groupBoxViewMode.Location = new Point(4, 5);
            this.groupBoxViewMode.Margin = new Padding(4, 5, 4, 5);
            this.groupBoxViewMode.Name = "groupBoxViewMode";
            this.groupBoxViewMode.Padding = new Padding(4, 5, 4, 5);
            this.groupBoxViewMode.Size = new Size(569, 71);
            this.groupBoxViewMode.TabIndex = 0;
            this.groupBoxViewMode.TabStop = false;
            this.groupBoxViewMode.Text = "View mode";
            // 
            // comboBoxViewMode
            // 
            this.comboBoxViewMode.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.comboBoxViewMode.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxViewMode.FormattingEnabled = true;
            this.comboBoxViewMode.Location = new Point(9, 29);
            this.comboBoxViewMode.Margin = new Padding(4, 5, 4, 5);
            this.comboBoxViewMode.Name = "comboBoxViewMode";
            this.comboBoxViewMode.Size = new Size(549, 28);
            this.comboBoxViewMode.TabIndex = 1;
            this.comboBoxViewMode.SelectedIndexChanged += new EventHandler(this.OnComboBoxViewModeSelectedIndexChanged);
            // 
            // buttonMoveLeft
            // 
            this.buttonMoveLeft.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonMoveLeft.Location = new Point(580, 5);
            this.buttonMoveLeft.Name = "buttonMoveLeft";
            this.buttonMoveLeft.Size = new Size(158, 39);
            this.buttonMoveLeft.TabIndex = 28;
            this.buttonMoveLeft.Text = "Left";
            this.buttonMoveLeft.UseVisualStyleBackColor = true;
            this.buttonMoveLeft.MouseDown += new MouseEventHandler(this.buttonMoveLeft_MouseDown);
            this.buttonMoveLeft.MouseUp += new MouseEventHandler(this.buttonMoveLeft_MouseUp);
            // 
            // buttonMoveRight
            // 
            this.buttonMoveRight.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonMoveRight.Location = new Point(580, 50);
            this.buttonMoveRight.Name = "buttonMoveRight";
            this.buttonMoveRight.Size = new Size(158, 36);
            this.buttonMoveRight.TabIndex = 29;
            this.buttonMoveRight.Text = "Right";
            this.buttonMoveRight.UseVisualStyleBackColor = true;
            this.buttonMoveRight.MouseDown += new MouseEventHandler(this.buttonMoveRight_MouseDown);
            this.buttonMoveRight.MouseUp += new MouseEventHandler(this.buttonMoveRight_MouseUp);
            // 
            // buttonMoveUp
            // 
            this.buttonMoveUp.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonMoveUp.Location = new Point(580, 92);
            this.buttonMoveUp.Name = "buttonMoveUp";
            this.buttonMoveUp.Size = new Size(158, 31);
            this.buttonMoveUp.TabIndex = 30;
            this.buttonMoveUp.Text = "Up";
            this.buttonMoveUp.UseVisualStyleBackColor = true;
            this.buttonMoveUp.MouseDown += new MouseEventHandler(this.buttonMoveUp_MouseDown);
            this.buttonMoveUp.MouseUp += new MouseEventHandler(this.buttonMoveUp_MouseUp);
            // 
            // buttonMoveDown
            // 
            this.buttonMoveDown.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonMoveDown.Location = new Point(580, 129);
            this.buttonMoveDown.Name = "buttonMoveDown";
            this.buttonMoveDown.Size = new Size(158, 36);
            this.buttonMoveDown.TabIndex = 31;
            this.buttonMoveDown.Text = "Down";
            this.buttonMoveDown.UseVisualStyleBackColor = true;
            this.buttonMoveDown.MouseDown += new MouseEventHandler(this.buttonMoveDown_MouseDown);
            this.buttonMoveDown.MouseUp += new MouseEventHandler(this.buttonMoveDown_MouseUp);
            // 
            // buttonZoomIn
            // 
            this.buttonZoomIn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonZoomIn.Location = new Point(580, 171);
            this.buttonZoomIn.Name = "buttonZoomIn";
            this.buttonZoomIn.Size = new Size(158, 34);
            this.buttonZoomIn.TabIndex = 32;
            this.buttonZoomIn.Text = "ZoomIn";
            this.buttonZoomIn.UseVisualStyleBackColor = true;
            this.buttonZoomIn.MouseDown += new MouseEventHandler(this.buttonZoomIn_MouseDown);
            this.buttonZoomIn.MouseUp += new MouseEventHandler(this.buttonZoomIn_MouseUp);
            // 
            // buttonZoomOut
            // 
            this.buttonZoomOut.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonZoomOut.Location = new Point(580, 211);
            this.buttonZoomOut.Name = "buttonZoomOut";
            this.buttonZoomOut.Size = new Size(158, 36);
            this.buttonZoomOut.TabIndex = 33;
            this.buttonZoomOut.Text = "ZoomOut";
            this.buttonZoomOut.UseVisualStyleBackColor = true;
            this.buttonZoomOut.MouseDown += new MouseEventHandler(this.buttonZoomOut_MouseDown);
            this.buttonZoomOut.MouseUp += new MouseEventHandler(this.buttonZoomOut_MouseUp);
            // 
            // labelPan
            // 
            this.labelPan.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.labelPan.AutoSize = true;
            this.labelPan.Location = new Point(4, 501);
            this.labelPan.Name = "labelPan";
            this.labelPan.Size = new Size(41, 20);
            this.labelPan.TabIndex = 35;
            this.labelPan.Text = "Pan:";
            // 
            // labelTilt
            // 
            this.labelTilt.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.labelTilt.AutoSize = true;
            this.labelTilt.Location = new Point(188, 501);
            this.labelTilt.Name = "labelTilt";
            this.labelTilt.Size = new Size(33, 20);
            this.labelTilt.TabIndex = 36;
            this.labelTilt.Text = "Tilt:";
            // 
            // labelZoom
            // 
            this.labelZoom.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.labelZoom.AutoSize = true;
            this.labelZoom.Location = new Point(365, 501);
            this.labelZoom.Name = "labelZoom";
            this.labelZoom.Size = new Size(54, 20);
            this.labelZoom.TabIndex = 38;
            this.labelZoom.Text = "Zoom:";
            // 
            // buttonGetPtz
            // 
            this.buttonGetPtz.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonGetPtz.Location = new Point(580, 491);
            this.buttonGetPtz.Name = "buttonGetPtz";
            this.buttonGetPtz.Size = new Size(77, 41);
            this.buttonGetPtz.TabIndex = 40;
            this.buttonGetPtz.Text = "Get";
            this.buttonGetPtz.UseVisualStyleBackColor = true;
            this.buttonGetPtz.Click += new EventHandler(this.buttonGetPtz_Click);
            // 
            // buttonSetPtz
            // 
            this.buttonSetPtz.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonSetPtz.Location = new Point(663, 491);
            this.buttonSetPtz.Name = "buttonSetPtz";
            this.buttonSetPtz.Size = new Size(75, 41);
            this.buttonSetPtz.TabIndex = 41;
            this.buttonSetPtz.Text = "Set";
            this.buttonSetPtz.UseVisualStyleBackColor = true;
            this.buttonSetPtz.Click += new EventHandler(this.buttonSetPtz_Click);
            // 
            // numericPan
            // 
            this.numericPan.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.numericPan.DecimalPlaces = 2;
            this.numericPan.Location = new Point(51, 499);
            this.numericPan.Maximum = new decimal(new int[] { 31415928, 0, 0, 458752 });
            this.numericPan.Minimum = new decimal(new int[] { 31415928, 0, 0, -2147024896 });
            this.numericPan.Name = "numericPan";
            this.numericPan.Size = new Size(120, 26);
            this.numericPan.TabIndex = 42;
            this.numericPan.Value = new decimal(new int[] { 1102470953, 185874565, 1703060790, 1835008 });
            // 
            // numericTilt
            // 
            this.numericTilt.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.numericTilt.DecimalPlaces = 2;
            this.numericTilt.Location = new Point(227, 499);
            this.numericTilt.Maximum = new decimal(new int[] { 31415928, 0, 0, 458752 });
            this.numericTilt.Minimum = new decimal(new int[] { 31415928, 0, 0, -2147024896 });
            this.numericTilt.Name = "numericTilt";
            this.numericTilt.Size = new Size(120, 26);
            this.numericTilt.TabIndex = 43;
            this.numericTilt.Value = new decimal(new int[] { 1102470953, 185874565, 1703060790, 1835008 });
            // 
            // numericZoom
            // 
            this.numericZoom.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.numericZoom.DecimalPlaces = 2;
            this.numericZoom.Location = new Point(425, 499);
            this.numericZoom.Maximum = new decimal(new int[] { 31415928, 0, 0, 458752 });
            this.numericZoom.Name = "numericZoom";
            this.numericZoom.Size = new Size(120, 26);
            this.numericZoom.TabIndex = 43;
            // 
            // DewarpControl
            // 
            this.AutoScaleDimensions = new SizeF(9F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.numericZoom);
            this.Controls.Add(this.numericTilt);
            this.Controls.Add(this.numericPan);
            this.Controls.Add(this.buttonSetPtz);
            this.Controls.Add(this.buttonGetPtz);
            this.Controls.Add(this.labelZoom);
            this.Controls.Add(this.labelTilt);
            this.Controls.Add(this.labelPan);
            this.Controls.Add(this.buttonZoomOut);
            this.Controls.Add(this.buttonZoomIn);
            this.Controls.Add(this.buttonMoveDown);
            this.Controls.Add(this.buttonMoveUp);
            this.Controls.Add(this.buttonMoveRight);
            this.Controls.Add(this.buttonMoveLeft);
            this.Controls.Add(this.groupBoxViewMode);
            this.Controls.Add(this.panelCameo);
            this.Margin = new Padding(4, 5, 4, 5);
            this.Name = "DewarpControl";
            this.Size = new Size(752, 549);
            this.groupBoxViewMode.ResumeLayout(false);
            ((ISupportInitialize)(this.numericPan)).EndInit();
            ((ISupportInitialize)(this.numericTilt)).EndInit();
            ((ISupportInitialize)(this.numericZoom)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
