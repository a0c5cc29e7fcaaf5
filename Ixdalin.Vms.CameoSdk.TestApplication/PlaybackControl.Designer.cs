namespace Ixdalin.Vms.CameoSdk.TestApplication
{
    partial class PlaybackControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelCameo = new System.Windows.Forms.Panel();
            this.panelRight = new System.Windows.Forms.Panel();
            this.buttonAdditionalData = new System.Windows.Forms.Button();
            this.buttonDestroy = new System.Windows.Forms.Button();
            this.textBoxState = new System.Windows.Forms.TextBox();
            this.buttonSnapshot = new System.Windows.Forms.Button();
            this.labelContentState = new System.Windows.Forms.Label();
            this.mediaPlayerControl = new Ixdalin.Vms.CameoSdk.TestApplication.MediaPlayerControl();
            this.vcaOverlaysCheckBox = new System.Windows.Forms.CheckBox();
            this.panelRight.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelCameo
            // 
            this.panelCameo.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.panelCameo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelCameo.Location = new System.Drawing.Point(0, 0);
            this.panelCameo.Name = "panelCameo";
            this.panelCameo.Size = new System.Drawing.Size(354, 258);
            this.panelCameo.TabIndex = 0;
            // 
            // panelRight
            // 
            this.panelRight.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.panelRight.Controls.Add(this.vcaOverlaysCheckBox);
            this.panelRight.Controls.Add(this.buttonAdditionalData);
            this.panelRight.Controls.Add(this.buttonDestroy);
            this.panelRight.Controls.Add(this.textBoxState);
            this.panelRight.Controls.Add(this.buttonSnapshot);
            this.panelRight.Controls.Add(this.labelContentState);
            this.panelRight.Location = new System.Drawing.Point(363, 0);
            this.panelRight.Name = "panelRight";
            this.panelRight.Size = new System.Drawing.Size(138, 161);
            this.panelRight.TabIndex = 13;
            // 
            // buttonAdditionalData
            // 
            this.buttonAdditionalData.Location = new System.Drawing.Point(0, 104);
            this.buttonAdditionalData.Name = "buttonAdditionalData";
            this.buttonAdditionalData.Size = new System.Drawing.Size(94, 23);
            this.buttonAdditionalData.TabIndex = 15;
            this.buttonAdditionalData.Text = "Additional Data";
            this.buttonAdditionalData.UseVisualStyleBackColor = true;
            this.buttonAdditionalData.Click += new System.EventHandler(this.ButtonAdditionalDataClick);
            // 
            // buttonDestroy
            // 
            this.buttonDestroy.Location = new System.Drawing.Point(0, 75);
            this.buttonDestroy.Name = "buttonDestroy";
            this.buttonDestroy.Size = new System.Drawing.Size(94, 23);
            this.buttonDestroy.TabIndex = 9;
            this.buttonDestroy.Text = "Destroy Control";
            this.buttonDestroy.UseVisualStyleBackColor = true;
            this.buttonDestroy.Click += new System.EventHandler(this.ButtonDestroyClick);
            // 
            // textBoxState
            // 
            this.textBoxState.Location = new System.Drawing.Point(0, 20);
            this.textBoxState.Name = "textBoxState";
            this.textBoxState.ReadOnly = true;
            this.textBoxState.Size = new System.Drawing.Size(138, 20);
            this.textBoxState.TabIndex = 7;
            // 
            // buttonSnapshot
            // 
            this.buttonSnapshot.Enabled = false;
            this.buttonSnapshot.Location = new System.Drawing.Point(0, 46);
            this.buttonSnapshot.Name = "buttonSnapshot";
            this.buttonSnapshot.Size = new System.Drawing.Size(94, 23);
            this.buttonSnapshot.TabIndex = 6;
            this.buttonSnapshot.Text = "Get Snapshot";
            this.buttonSnapshot.UseVisualStyleBackColor = true;
            this.buttonSnapshot.Click += new System.EventHandler(this.ButtonSnapshotClick);
            // 
            // labelContentState
            // 
            this.labelContentState.AutoSize = true;
            this.labelContentState.Location = new System.Drawing.Point(-3, 4);
            this.labelContentState.Name = "labelContentState";
            this.labelContentState.Size = new System.Drawing.Size(72, 13);
            this.labelContentState.TabIndex = 0;
            this.labelContentState.Text = "Content State";
            // 
            // mediaPlayerControl
            // 
            this.mediaPlayerControl.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.mediaPlayerControl.Enabled = false;
            this.mediaPlayerControl.Location = new System.Drawing.Point(0, 264);
            this.mediaPlayerControl.Margin = new System.Windows.Forms.Padding(4);
            this.mediaPlayerControl.Name = "mediaPlayerControl";
            this.mediaPlayerControl.Size = new System.Drawing.Size(349, 93);
            this.mediaPlayerControl.TabIndex = 14;
            // 
            // vcaOverlaysCheckBox
            // 
            this.vcaOverlaysCheckBox.Enabled = false;
            this.vcaOverlaysCheckBox.AutoSize = true;
            this.vcaOverlaysCheckBox.Location = new System.Drawing.Point(0, 134);
            this.vcaOverlaysCheckBox.Name = "vcaOverlaysCheckBox";
            this.vcaOverlaysCheckBox.Size = new System.Drawing.Size(119, 17);
            this.vcaOverlaysCheckBox.TabIndex = 16;
            this.vcaOverlaysCheckBox.Text = "Show VCA overlays";
            this.vcaOverlaysCheckBox.UseVisualStyleBackColor = true;
            this.vcaOverlaysCheckBox.CheckedChanged += new System.EventHandler(this.VcaOverlaysCheckBoxCheckedChanged);
            // 
            // PlaybackControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.mediaPlayerControl);
            this.Controls.Add(this.panelRight);
            this.Controls.Add(this.panelCameo);
            this.Name = "PlaybackControl";
            this.Size = new System.Drawing.Size(501, 357);
            this.panelRight.ResumeLayout(false);
            this.panelRight.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Panel panelCameo;
        private System.Windows.Forms.Panel panelRight;
        private System.Windows.Forms.Label labelContentState;
        private System.Windows.Forms.Button buttonSnapshot;
        private Ixdalin.Vms.CameoSdk.TestApplication.MediaPlayerControl mediaPlayerControl;
        private System.Windows.Forms.TextBox textBoxState;
        private System.Windows.Forms.Button buttonDestroy;
        private System.Windows.Forms.Button buttonAdditionalData;
        private System.Windows.Forms.CheckBox vcaOverlaysCheckBox;

    }
}
