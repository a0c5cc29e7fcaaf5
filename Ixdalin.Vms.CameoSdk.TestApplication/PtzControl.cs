/*
 * Provides a WinForms control that shows a live video view from the SDK next to buttons that drive
 * the selected camera's PTZ. SetSdk creates or replaces the embedded video control, and SetCamera
 * points that control at a camera. SetCamera also fetches the camera's PTZ interface, fills the
 * preset and aux-command lists, and enables the whole control only when PTZ is available. Motion,
 * zoom, focus and iris buttons start an action on mouse down and stop everything on mouse up.
 * Every SDK call is wrapped in Logger.LogOnError.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Ixdalin.Vms.CameoSdk.TestApplication
{
    public class PtzControl : UserControl
    {
        /// <summary>
        /// Null when there is no camera or no PTZ for it, and every action checks it first.
        /// </summary>
        private IPtz ptz;
        private IVideoCameoControl cameoControl;
        /// <summary>
        /// Kept so the next SetSdk can remove this view from panelCameo and dispose it.
        /// </summary>
        private Control uiControl;

        public void SetSdk(ICameoSdk sdk)
        {
            // The old view is taken out of the panel before it is disposed and replaced.
            if (uiControl != null)
            {
                panelCameo.Controls.Clear();
                uiControl.Dispose();
                uiControl = null;
            }

            // A null sdk leaves the video panel empty, and SetCamera then only updates PTZ.
            cameoControl = sdk == null ? null : Logger.LogOnError(() => sdk.ControlFactory.CreateLiveCameoControl());
            if (cameoControl != null)
            {
                uiControl = cameoControl.UIControl();
                uiControl.Dock = DockStyle.Fill;
                panelCameo.Controls.Add(uiControl);
            }
        }

        public void SetCamera(ICamera camera)
        {
            if (cameoControl != null)
                Logger.LogOnError(() => cameoControl.SetCamera(camera));

            ptz = camera == null ? null : Logger.LogOnError(() => camera.Ptz);
            UpdatePrepositions();
            UpdateCommands();
            // Setting Enabled to false on this UserControl also disables every child button and
            // combo box.
            Enabled = ptz != null;
        }

        private void UpdatePrepositions()
        {
            comboBoxPrepositions.Items.Clear();
            if (ptz == null)
                return;

            var positions = Logger.LogOnError(() => ptz.PtzSettings.PredefinedPositions);
            if (positions != null)
            {
                // Presets are listed in ascending key order, and the first one is preselected.
                foreach (var position in positions.OrderBy(s => s.Key))
                    comboBoxPrepositions.Items.Add(new ComboBoxItem { Payload = position });
                if (comboBoxPrepositions.Items.Count > 0)
                    comboBoxPrepositions.SelectedIndex = 0;
            }
            // Buttons follow whether a list came back at all, so an empty list still enables them,
            // but their click handlers then find no selected item and do nothing.
            buttonSave.Enabled = positions != null;
            buttonMove.Enabled = positions != null;
        }

        private void UpdateCommands()
        {
            comboBoxCommands.Items.Clear();
            if (ptz == null)
                return;

            var commands = Logger.LogOnError(() => ptz.PtzSettings.AuxCommands);
            if (commands != null)
            {
                foreach (var command in commands.OrderBy(s => s.Key))
                    comboBoxCommands.Items.Add(new ComboBoxItem { Payload = command });
                if (comboBoxCommands.Items.Count > 0)
                    comboBoxCommands.SelectedIndex = 0;
            }
            buttonExec.Enabled = commands != null;
        }

        /// <summary>
        /// The track bar runs from 1 to 100 (default 50), and the button lambdas add the direction
        /// sign.
        /// </summary>
        private int Speed => trackBarSpeed.Value;

        public PtzControl()
        {
            InitializeComponent();
            // At the default speed, holding Left calls Move(-50, 0) and holding Up calls Move(0,
            // 50).
            SubscribeButton(buttonLeft, p => p.Move(-Speed, 0));
            SubscribeButton(buttonRight, p => p.Move(+Speed, 0));
            SubscribeButton(buttonUp, p => p.Move(0, +Speed));
            SubscribeButton(buttonDown, p => p.Move(0, -Speed));
            SubscribeButton(buttonIrisOpen, p => p.Iris(+Speed));
            SubscribeButton(buttonIrisClose, p => p.Iris(-Speed));
            SubscribeButton(buttonFocusFar, p => p.Focus(-Speed));
            SubscribeButton(buttonFocusNear, p => p.Focus(+Speed));
            SubscribeButton(buttonZoomIn, p => p.Zoom(+Speed));
            SubscribeButton(buttonZoomOut, p => p.Zoom(-Speed));
            Enabled = false;
        }

        private void SubscribeButton(Button button, Action<IPtzControl> action)
        {
            // Motion lasts only while the button is held down: pressing starts it and releasing
            // stops it.
            button.MouseDown += (s, e) => ExecuteAction(action);
            button.MouseUp += (s, e) => Logger.LogOnError(CancelActions);
        }

        /// <summary>
        /// Sends zero to pan/tilt/zoom, iris and focus together, whichever button was released.
        /// </summary>
        private void CancelActions()
        {
            if (ptz != null)
            {
                ptz.PtzControl.PanTiltZoom(0, 0, 0);
                ptz.PtzControl.Iris(0);
                ptz.PtzControl.Focus(0);
            }
        }

        private void ButtonSaveClick(object sender, EventArgs e)
        {
            // The pattern match skips the action when nothing is selected.
            if (comboBoxPrepositions.SelectedItem is ComboBoxItem item)
                ExecuteAction(p => p.SavePredefinedPosition(item.Payload.Key));
        }

        private void ButtonMoveClick(object sender, EventArgs e)
        {
            if (comboBoxPrepositions.SelectedItem is ComboBoxItem item)
                ExecuteAction(p => p.MoveToPredefinedPosition(item.Payload.Key));
        }

        private void ButtonExecClick(object sender, EventArgs e)
        {
            if (comboBoxCommands.SelectedItem is ComboBoxItem item)
                ExecuteAction(p => p.CallCommand(item.Payload.Key));
        }

        /// <summary>
        /// ptz.PtzControl is read at call time, so actions go to the camera last passed to
        /// SetCamera.
        /// </summary>
        private void ExecuteAction(Action<IPtzControl> action)
        {
            if (ptz != null)
                Logger.LogOnError(() => action(ptz.PtzControl));
        }

        /// <summary>
        /// The base Dispose also disposes child controls, including the hosted video view.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// panelCameo stretches with the control, panelRight stays top-right and panelBottom stays
        /// bottom-left. Only Save, Move and Execute get their handlers here.
        /// </summary>
        private void InitializeComponent()
        {
            panelCameo = new Panel();
            buttonLeft = new Button();
            buttonUp = new Button();
            buttonRight = new Button();
            buttonDown = new Button();
            buttonZoomIn = new Button();
            buttonZoomOut = new Button();
            buttonFocusFar = new Button();
            buttonFocusNear = new Button();
            buttonIrisClose = new Button();
            buttonIrisOpen = new Button();
            labelPrepositions = new Label();
            comboBoxPrepositions = new ComboBox();
            labelCommands = new Label();
            comboBoxCommands = new ComboBox();
            buttonSave = new Button();
            buttonExec = new Button();
            buttonMove = new Button();
            labelSpeed = new Label();
            trackBarSpeed = new TrackBar();
            panelBottom = new Panel();
            panelRight = new Panel();
            ((System.ComponentModel.ISupportInitialize)trackBarSpeed).BeginInit();
            panelBottom.SuspendLayout();
            panelRight.SuspendLayout();
            SuspendLayout();
            // 
            // panelCameo
            // 
            panelCameo.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            panelCameo.BorderStyle = BorderStyle.FixedSingle;
            panelCameo.Location = new Point(0, 0);
            panelCameo.Name = "panelCameo";
            panelCameo.Size = new Size(344, 258);
            panelCameo.TabIndex = 0;
            // 
            // buttonLeft
            // 
            buttonLeft.Location = new Point(20, 74);
            buttonLeft.Name = "buttonLeft";
            buttonLeft.Size = new Size(33, 23);
            buttonLeft.TabIndex = 1;
            buttonLeft.Text = "<";
            buttonLeft.UseVisualStyleBackColor = true;
            // 
            // buttonUp
            // 
            buttonUp.Location = new Point(54, 60);
            buttonUp.Name = "buttonUp";
            buttonUp.Size = new Size(37, 23);
            buttonUp.TabIndex = 2;
            buttonUp.Text = "^";
            buttonUp.UseVisualStyleBackColor = true;
            // 
            // buttonRight
            // 
            buttonRight.Location = new Point(93, 74);
            buttonRight.Name = "buttonRight";
            buttonRight.Size = new Size(32, 23);
            buttonRight.TabIndex = 3;
            buttonRight.Text = ">";
            buttonRight.UseVisualStyleBackColor = true;
            // 
            // buttonDown
            // 
            buttonDown.Location = new Point(54, 89);
            buttonDown.Name = "buttonDown";
            buttonDown.Size = new Size(37, 23);
            buttonDown.TabIndex = 4;
            buttonDown.Text = ".";
            buttonDown.UseVisualStyleBackColor = true;
            // 
            // buttonZoomIn
            // 
            buttonZoomIn.Location = new Point(0, 139);
            buttonZoomIn.Name = "buttonZoomIn";
            buttonZoomIn.Size = new Size(70, 23);
            buttonZoomIn.TabIndex = 5;
            buttonZoomIn.Text = "Zoom In";
            buttonZoomIn.UseVisualStyleBackColor = true;
            // 
            // buttonZoomOut
            // 
            buttonZoomOut.Location = new Point(81, 139);
            buttonZoomOut.Name = "buttonZoomOut";
            buttonZoomOut.Size = new Size(70, 23);
            buttonZoomOut.TabIndex = 6;
            buttonZoomOut.Text = "Zoom Out";
            buttonZoomOut.UseVisualStyleBackColor = true;
            // 
            // buttonFocusFar
            // 
            buttonFocusFar.Location = new Point(0, 168);
            buttonFocusFar.Name = "buttonFocusFar";
            buttonFocusFar.Size = new Size(70, 23);
            buttonFocusFar.TabIndex = 7;
            buttonFocusFar.Text = "Focus Far";
            buttonFocusFar.UseVisualStyleBackColor = true;
            // 
            // buttonFocusNear
            // 
            buttonFocusNear.Location = new Point(81, 168);
            buttonFocusNear.Name = "buttonFocusNear";
            buttonFocusNear.Size = new Size(70, 23);
            buttonFocusNear.TabIndex = 8;
            buttonFocusNear.Text = "Focus Near";
            buttonFocusNear.UseVisualStyleBackColor = true;
            // 
            // buttonIrisClose
            // 
            buttonIrisClose.Location = new Point(0, 197);
            buttonIrisClose.Name = "buttonIrisClose";
            buttonIrisClose.Size = new Size(70, 23);
            buttonIrisClose.TabIndex = 9;
            buttonIrisClose.Text = "Iris Close";
            buttonIrisClose.UseVisualStyleBackColor = true;
            // 
            // buttonIrisOpen
            // 
            buttonIrisOpen.Location = new Point(81, 197);
            buttonIrisOpen.Name = "buttonIrisOpen";
            buttonIrisOpen.Size = new Size(70, 23);
            buttonIrisOpen.TabIndex = 10;
            buttonIrisOpen.Text = "Iris Open";
            buttonIrisOpen.UseVisualStyleBackColor = true;
            // 
            // labelPrepositions
            // 
            labelPrepositions.AutoSize = true;
            labelPrepositions.Location = new Point(-3, 14);
            labelPrepositions.Name = "labelPrepositions";
            labelPrepositions.Size = new Size(64, 13);
            labelPrepositions.TabIndex = 11;
            labelPrepositions.Text = "Prepositions";
            // 
            // comboBoxPrepositions
            // 
            comboBoxPrepositions.FormattingEnabled = true;
            comboBoxPrepositions.Location = new Point(0, 30);
            comboBoxPrepositions.Name = "comboBoxPrepositions";
            comboBoxPrepositions.Size = new Size(131, 21);
            comboBoxPrepositions.TabIndex = 12;
            // 
            // labelCommands
            // 
            labelCommands.AutoSize = true;
            labelCommands.Location = new Point(-3, 55);
            labelCommands.Name = "labelCommands";
            labelCommands.Size = new Size(59, 13);
            labelCommands.TabIndex = 13;
            labelCommands.Text = "Commands";
            // 
            // comboBoxCommands
            // 
            comboBoxCommands.FormattingEnabled = true;
            comboBoxCommands.Location = new Point(0, 71);
            comboBoxCommands.Name = "comboBoxCommands";
            comboBoxCommands.Size = new Size(198, 21);
            comboBoxCommands.TabIndex = 14;
            // 
            // buttonSave
            // 
            buttonSave.Location = new Point(137, 28);
            buttonSave.Name = "buttonSave";
            buttonSave.Size = new Size(61, 23);
            buttonSave.TabIndex = 15;
            buttonSave.Text = "Save";
            buttonSave.UseVisualStyleBackColor = true;
            buttonSave.Click += ButtonSaveClick;
            // 
            // buttonExec
            // 
            buttonExec.Location = new Point(204, 71);
            buttonExec.Name = "buttonExec";
            buttonExec.Size = new Size(61, 23);
            buttonExec.TabIndex = 16;
            buttonExec.Text = "Execute";
            buttonExec.UseVisualStyleBackColor = true;
            buttonExec.Click += ButtonExecClick;
            // 
            // buttonMove
            // 
            buttonMove.Location = new Point(204, 28);
            buttonMove.Name = "buttonMove";
            buttonMove.Size = new Size(61, 23);
            buttonMove.TabIndex = 17;
            buttonMove.Text = "Move";
            buttonMove.UseVisualStyleBackColor = true;
            buttonMove.Click += ButtonMoveClick;
            // 
            // labelSpeed
            // 
            labelSpeed.AutoSize = true;
            labelSpeed.Location = new Point(0, 3);
            labelSpeed.Name = "labelSpeed";
            labelSpeed.Size = new Size(38, 13);
            labelSpeed.TabIndex = 18;
            labelSpeed.Text = "Speed";
            // 
            // trackBarSpeed
            // 
            trackBarSpeed.AutoSize = false;
            trackBarSpeed.BackColor = System.Drawing.SystemColors.ControlLightLight;
            trackBarSpeed.Location = new Point(39, 0);
            trackBarSpeed.Maximum = 100;
            trackBarSpeed.Minimum = 1;
            trackBarSpeed.Name = "trackBarSpeed";
            trackBarSpeed.Size = new Size(115, 30);
            trackBarSpeed.TabIndex = 19;
            trackBarSpeed.TickFrequency = 10;
            trackBarSpeed.TickStyle = TickStyle.None;
            trackBarSpeed.Value = 50;
            // 
            // panelBottom
            // 
            panelBottom.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            panelBottom.Controls.Add(labelPrepositions);
            panelBottom.Controls.Add(comboBoxPrepositions);
            panelBottom.Controls.Add(labelCommands);
            panelBottom.Controls.Add(buttonMove);
            panelBottom.Controls.Add(comboBoxCommands);
            panelBottom.Controls.Add(buttonExec);
            panelBottom.Controls.Add(buttonSave);
            panelBottom.Location = new Point(0, 263);
            panelBottom.Name = "panelBottom";
            panelBottom.Size = new Size(284, 94);
            panelBottom.TabIndex = 20;
            // 
            // panelRight
            // 
            panelRight.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            panelRight.Controls.Add(buttonZoomIn);
            panelRight.Controls.Add(buttonLeft);
            panelRight.Controls.Add(trackBarSpeed);
            panelRight.Controls.Add(buttonUp);
            panelRight.Controls.Add(labelSpeed);
            panelRight.Controls.Add(buttonRight);
            panelRight.Controls.Add(buttonIrisOpen);
            panelRight.Controls.Add(buttonDown);
            panelRight.Controls.Add(buttonIrisClose);
            panelRight.Controls.Add(buttonZoomOut);
            panelRight.Controls.Add(buttonFocusNear);
            panelRight.Controls.Add(buttonFocusFar);
            panelRight.Location = new Point(350, 0);
            panelRight.Name = "panelRight";
            panelRight.Size = new Size(151, 223);
            panelRight.TabIndex = 21;
            // 
            // PtzControl
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(panelRight);
            Controls.Add(panelBottom);
            Controls.Add(panelCameo);
            Name = "PtzControl";
            Size = new Size(501, 357);
            ((System.ComponentModel.ISupportInitialize)trackBarSpeed).EndInit();
            panelBottom.ResumeLayout(false);
            panelBottom.PerformLayout();
            panelRight.ResumeLayout(false);
            panelRight.PerformLayout();
            ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components;
        private Panel panelCameo;
        private Button buttonLeft;
        private Button buttonUp;
        private Button buttonRight;
        private Button buttonDown;
        private Button buttonZoomIn;
        private Button buttonZoomOut;
        private Button buttonFocusFar;
        private Button buttonFocusNear;
        private Button buttonIrisClose;
        private Button buttonIrisOpen;
        private Label labelPrepositions;
        private ComboBox comboBoxPrepositions;
        private Label labelCommands;
        private ComboBox comboBoxCommands;
        private Button buttonSave;
        private Button buttonExec;
        private Button buttonMove;
        private Label labelSpeed;
        private TrackBar trackBarSpeed;
        private Panel panelBottom;
        private Panel panelRight;
    }

    class ComboBoxItem
    {
        /// <summary>
        /// The key is the preset or command number passed to the SDK, and the value is shown only
        /// as text.
        /// </summary>
        public KeyValuePair<int, string> Payload;

        public override string ToString()
        {
            // For example, a payload of {3, "Gate"} displays as "3: Gate".
            return string.Format("{0}: {1}", Payload.Key, Payload.Value);
        }
    }
}
