using System.ComponentModel;
using System.Windows.Forms;

namespace Ixdalin.Vms.CameoSdk.TestApplication
{
    public partial class MainForm
    {
        private IContainer components;
        private ConnectionUserControl connectionUserControl;
        private DevicesUserControl devicesUserControl;
        private LiveViewControl liveViewControl;
        private RemoteServerApiControl remoteServerApiControl;
        private TabControl tabControl;
        private TabPage tabPageLive;
        private TabPage tabPagePTZ;
        private PtzControl ptzControl;
        private TabPage tabPageGartevoSdk;
        private TabPage tabPagePlayback;
        private PlaybackControl playbackControl;
        private Button buttonMultiCameoView;
        private SplitContainer splitContainerMain;
        private TabPage tabPageDevices;
        private DeviceInfoControl deviceInfoControl;
        private LogControl logControl;
        private TabPage tabPageExport;
        private ExportVideoControl exportVideoControl;
        private TabPage tabPageDewarp;
        private DewarpControl dewarpControl;
        private Button btnLicences;

        // Form overrides dispose to clean up the component list.
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(MainForm));
            this.splitContainerMain = new SplitContainer();
            this.devicesUserControl = new DevicesUserControl();
            this.buttonMultiCameoView = new Button();
            this.connectionUserControl = new ConnectionUserControl();
            this.tabControl = new TabControl();
            this.tabPageLive = new TabPage();
            this.liveViewControl = new LiveViewControl();
            this.tabPagePlayback = new TabPage();
            this.playbackControl = new PlaybackControl();
            this.tabPagePTZ = new TabPage();
            this.ptzControl = new PtzControl();
            this.tabPageGartevoSdk = new TabPage();
            this.remoteServerApiControl = new RemoteServerApiControl();
            this.tabPageDevices = new TabPage();
            this.deviceInfoControl = new DeviceInfoControl();
            this.tabPageExport = new TabPage();
            this.exportVideoControl = new ExportVideoControl();
            this.tabPageDewarp = new TabPage();
            this.dewarpControl = new DewarpControl();
            this.btnLicences = new Button();
            this.logControl = new LogControl();
            ((ISupportInitialize)this.splitContainerMain).BeginInit();
            this.splitContainerMain.Panel1.SuspendLayout();
            this.splitContainerMain.Panel2.SuspendLayout();
            this.splitContainerMain.SuspendLayout();
            this.tabControl.SuspendLayout();
            this.tabPageLive.SuspendLayout();
            this.tabPagePlayback.SuspendLayout();
            this.tabPagePTZ.SuspendLayout();
            this.tabPageGartevoSdk.SuspendLayout();
            this.tabPageDevices.SuspendLayout();
            this.tabPageExport.SuspendLayout();
            this.tabPageDewarp.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainerMain
            // 
            this.splitContainerMain.Dock = DockStyle.Fill;
            this.splitContainerMain.FixedPanel = FixedPanel.Panel2;
            this.splitContainerMain.Location = new System.Drawing.Point(0, 0);
            this.splitContainerMain.Name = "splitContainerMain";
            this.splitContainerMain.Orientation = Orientation.Horizontal;
            // 
            // splitContainerMain.Panel1
            // 
            this.splitContainerMain.Panel1.Controls.Add(this.devicesUserControl);
            this.splitContainerMain.Panel1.Controls.Add(this.buttonMultiCameoView);
            this.splitContainerMain.Panel1.Controls.Add(this.connectionUserControl);
            this.splitContainerMain.Panel1.Controls.Add(this.tabControl);
            this.splitContainerMain.Panel1MinSize = 200;
            // 
            // splitContainerMain.Panel2
            // 
            this.splitContainerMain.Panel2.Controls.Add(this.btnLicences);
            this.splitContainerMain.Panel2.Controls.Add(this.logControl);
            this.splitContainerMain.Size = new System.Drawing.Size(704, 545);
            this.splitContainerMain.SplitterDistance = 348;
            this.splitContainerMain.SplitterWidth = 8;
            this.splitContainerMain.TabIndex = 7;
            // 
            // devicesUserControl
            // 
            this.devicesUserControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.devicesUserControl.Location = new System.Drawing.Point(8, 89);
            this.devicesUserControl.Name = "devicesUserControl";
            this.devicesUserControl.Size = new System.Drawing.Size(182, 208);
            this.devicesUserControl.TabIndex = 2;
            // 
            // buttonMultiCameoView
            // 
            this.buttonMultiCameoView.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.buttonMultiCameoView.Location = new System.Drawing.Point(8, 304);
            this.buttonMultiCameoView.Name = "buttonMultiCameoView";
            this.buttonMultiCameoView.Size = new System.Drawing.Size(182, 35);
            this.buttonMultiCameoView.TabIndex = 6;
            this.buttonMultiCameoView.Text = "Multi-cameo View";
            this.buttonMultiCameoView.UseVisualStyleBackColor = true;
            this.buttonMultiCameoView.Click += new System.EventHandler(this.ButtonMultiCameoViewClick);
            // 
            // connectionUserControl
            // 
            this.connectionUserControl.Location = new System.Drawing.Point(3, 3);
            this.connectionUserControl.Name = "connectionUserControl";
            this.connectionUserControl.Size = new System.Drawing.Size(695, 80);
            this.connectionUserControl.TabIndex = 0;
            // 
            // tabControl
            // 
            this.tabControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tabControl.Controls.Add(this.tabPageLive);
            this.tabControl.Controls.Add(this.tabPagePlayback);
            this.tabControl.Controls.Add(this.tabPagePTZ);
            this.tabControl.Controls.Add(this.tabPageGartevoSdk);
            this.tabControl.Controls.Add(this.tabPageDevices);
            this.tabControl.Controls.Add(this.tabPageExport);
            this.tabControl.Controls.Add(this.tabPageDewarp);
            this.tabControl.Location = new System.Drawing.Point(207, 89);
            this.tabControl.Margin = new Padding(10, 10, 15, 10);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(491, 250);
            this.tabControl.TabIndex = 5;
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.TabControlSelectedIndexChanged);
            // 
            // tabPageLive
            // 
            this.tabPageLive.Controls.Add(this.liveViewControl);
            this.tabPageLive.Location = new System.Drawing.Point(4, 22);
            this.tabPageLive.Name = "tabPageLive";
            this.tabPageLive.Size = new System.Drawing.Size(483, 224);
            this.tabPageLive.TabIndex = 0;
            this.tabPageLive.Text = "Live";
            this.tabPageLive.UseVisualStyleBackColor = true;
            // 
            // liveViewControl
            // 
            this.liveViewControl.Dock = DockStyle.Fill;
            this.liveViewControl.Location = new System.Drawing.Point(0, 0);
            this.liveViewControl.Name = "liveViewControl";
            this.liveViewControl.Padding = new Padding(10, 10, 15, 10);
            this.liveViewControl.Size = new System.Drawing.Size(483, 224);
            this.liveViewControl.TabIndex = 3;
            // 
            // tabPagePlayback
            // 
            this.tabPagePlayback.Controls.Add(this.playbackControl);
            this.tabPagePlayback.Location = new System.Drawing.Point(4, 22);
            this.tabPagePlayback.Name = "tabPagePlayback";
            this.tabPagePlayback.Size = new System.Drawing.Size(483, 228);
            this.tabPagePlayback.TabIndex = 3;
            this.tabPagePlayback.Text = "Playback";
            this.tabPagePlayback.UseVisualStyleBackColor = true;
            // 
            // playbackControl
            // 
            this.playbackControl.Dock = DockStyle.Fill;
            this.playbackControl.Location = new System.Drawing.Point(0, 0);
            this.playbackControl.Name = "playbackControl";
            this.playbackControl.Padding = new Padding(10, 10, 15, 10);
            this.playbackControl.Size = new System.Drawing.Size(483, 228);
            this.playbackControl.TabIndex = 0;
            // 
            // tabPagePTZ
            // 
            this.tabPagePTZ.Controls.Add(this.ptzControl);
            this.tabPagePTZ.Location = new System.Drawing.Point(4, 22);
            this.tabPagePTZ.Name = "tabPagePTZ";
            this.tabPagePTZ.Size = new System.Drawing.Size(483, 228);
            this.tabPagePTZ.TabIndex = 1;
            this.tabPagePTZ.Text = "PTZ";
            this.tabPagePTZ.UseVisualStyleBackColor = true;
            // 
            // ptzControl
            // 
            this.ptzControl.Dock = DockStyle.Fill;
            this.ptzControl.Enabled = false;
            this.ptzControl.Location = new System.Drawing.Point(0, 0);
            this.ptzControl.Name = "ptzControl";
            this.ptzControl.Padding = new Padding(10, 10, 15, 10);
            this.ptzControl.Size = new System.Drawing.Size(483, 228);
            this.ptzControl.TabIndex = 0;
            // 
            // tabPageGartevoSdk
            // 
            this.tabPageGartevoSdk.Controls.Add(this.remoteServerApiControl);
            this.tabPageGartevoSdk.Location = new System.Drawing.Point(4, 22);
            this.tabPageGartevoSdk.Name = "tabPageGartevoSdk";
            this.tabPageGartevoSdk.Size = new System.Drawing.Size(483, 228);
            this.tabPageGartevoSdk.TabIndex = 2;
            this.tabPageGartevoSdk.Text = "RemoteServerApi";
            this.tabPageGartevoSdk.UseVisualStyleBackColor = true;
            // 
            // remoteServerApiControl
            // 
            this.remoteServerApiControl.Dock = DockStyle.Fill;
            this.remoteServerApiControl.Location = new System.Drawing.Point(0, 0);
            this.remoteServerApiControl.Name = "remoteServerApiControl";
            this.remoteServerApiControl.Size = new System.Drawing.Size(483, 228);
            this.remoteServerApiControl.TabIndex = 4;
            // 
            // tabPageDevices
            // 
            this.tabPageDevices.Controls.Add(this.deviceInfoControl);
            this.tabPageDevices.Location = new System.Drawing.Point(4, 22);
            this.tabPageDevices.Name = "tabPageDevices";
            this.tabPageDevices.Size = new System.Drawing.Size(483, 228);
            this.tabPageDevices.TabIndex = 4;
            this.tabPageDevices.Text = "Device Info";
            this.tabPageDevices.UseVisualStyleBackColor = true;
            // 
            // deviceInfoControl
            // 
            this.deviceInfoControl.Dock = DockStyle.Fill;
            this.deviceInfoControl.Location = new System.Drawing.Point(0, 0);
            this.deviceInfoControl.Margin = new Padding(10, 10, 15, 10);
            this.deviceInfoControl.Name = "deviceInfoControl";
            this.deviceInfoControl.Padding = new Padding(10, 10, 15, 10);
            this.deviceInfoControl.Size = new System.Drawing.Size(483, 228);
            this.deviceInfoControl.TabIndex = 0;
            // 
            // tabPageExport
            // 
            this.tabPageExport.Controls.Add(this.exportVideoControl);
            this.tabPageExport.Location = new System.Drawing.Point(4, 22);
            this.tabPageExport.Name = "tabPageExport";
            this.tabPageExport.Size = new System.Drawing.Size(483, 224);
            this.tabPageExport.TabIndex = 5;
            this.tabPageExport.Text = "Export";
            this.tabPageExport.UseVisualStyleBackColor = true;
            // 
            // exportVideoControl
            // 
            this.exportVideoControl.Enabled = false;
            this.exportVideoControl.Location = new System.Drawing.Point(10, 10);
            this.exportVideoControl.Name = "exportVideoControl";
            this.exportVideoControl.Size = new System.Drawing.Size(430, 145);
            this.exportVideoControl.TabIndex = 0;
            // 
            // tabPageDewarp
            // 
            this.tabPageDewarp.Controls.Add(this.dewarpControl);
            this.tabPageDewarp.Location = new System.Drawing.Point(4, 22);
            this.tabPageDewarp.Name = "tabPageDewarp";
            this.tabPageDewarp.Size = new System.Drawing.Size(483, 224);
            this.tabPageDewarp.TabIndex = 6;
            this.tabPageDewarp.Text = "Dewarp";
            this.tabPageDewarp.UseVisualStyleBackColor = true;
            // 
            // dewarpControl
            // 
            this.dewarpControl.Dock = DockStyle.Fill;
            this.dewarpControl.Enabled = false;
            this.dewarpControl.Location = new System.Drawing.Point(0, 0);
            this.dewarpControl.Name = "dewarpControl";
            this.dewarpControl.Padding = new Padding(10, 10, 15, 10);
            this.dewarpControl.Size = new System.Drawing.Size(483, 228);
            this.dewarpControl.TabIndex = 0;
            // 
            // btnLicences
            // 
            this.btnLicences.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnLicences.Enabled = false;
            this.btnLicences.ImeMode = ImeMode.NoControl;
            this.btnLicences.Location = new System.Drawing.Point(552, 153);
            this.btnLicences.Name = "btnLicences";
            this.btnLicences.Size = new System.Drawing.Size(144, 23);
            this.btnLicences.TabIndex = 6;
            this.btnLicences.Text = "Open source licences...";
            this.btnLicences.UseVisualStyleBackColor = true;
            this.btnLicences.Click += new System.EventHandler(this.BtnLicencesClick);
            // 
            // logControl
            // 
            this.logControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.logControl.Location = new System.Drawing.Point(8, 0);
            this.logControl.Name = "logControl";
            this.logControl.Size = new System.Drawing.Size(688, 147);
            this.logControl.TabIndex = 0;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(744, 575);
            this.MinimumSize = new System.Drawing.Size(760, 614);
            this.Controls.Add(this.splitContainerMain);
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.Name = "MainForm";
            this.Text = "CameoSdk Sample Application";
            this.Load += new System.EventHandler(this.MainFormLoad);
            this.splitContainerMain.Panel1.ResumeLayout(false);
            this.splitContainerMain.Panel2.ResumeLayout(false);
            ((ISupportInitialize)this.splitContainerMain).EndInit();
            this.splitContainerMain.ResumeLayout(false);
            this.tabControl.ResumeLayout(false);
            this.tabPageLive.ResumeLayout(false);
            this.tabPagePlayback.ResumeLayout(false);
            this.tabPagePTZ.ResumeLayout(false);
            this.tabPageGartevoSdk.ResumeLayout(false);
            this.tabPageDevices.ResumeLayout(false);
            this.tabPageExport.ResumeLayout(false);
            this.tabPageDewarp.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
