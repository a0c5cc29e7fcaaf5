/*
 * Shows a device's properties in read-only text boxes that InitializeComponent lays out. SetDevice
 * sends each field through SetProperty, which reads one value with a lambda and writes it as text.
 * A missing device, a null value or a throwing getter all end up as text in the box instead of
 * escaping to the caller.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Ixdalin.Vms.CameoSdk.TestApplication
{
    public class DeviceInfoControl : UserControl
    {
        private IContainer components;
        private Label labelDisplayName;
        private TextBox textBoxDisplayName;
        private TextBox textBoxNetworkAddress;
        private Label labelNetworkAddress;
        private TextBox textBoxDeviceId;
        private Label labelDeviceId;
        private TextBox textBoxServerId;
        private Label labelServerId;
        private TextBox textBoxLogicalNumber;
        private Label labelLogicalNumber;
        private TextBox textBoxPtz;
        private Label labelPtz;
        private Panel panelMain;
        private TextBox textBoxEnterpriseLogicalNumber;
        private Label labelEnterpriseLogicalNumber;

        public DeviceInfoControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// For a device that is not an ICamera, `device as ICamera` is null. The three camera-only
        /// boxes are then emptied while the first four still show values, and a null device clears
        /// all seven.
        /// </summary>
        public void SetDevice(IDevice device)
        {
            SetProperty(textBoxDisplayName,    device, d => d.DisplayName);
            SetProperty(textBoxNetworkAddress, device, d => d.NetworkAddress);
            SetProperty(textBoxDeviceId,       device, d => d.Id.DeviceId);
            SetProperty(textBoxServerId,       device, d => d.Id.ServerId);
            SetProperty(textBoxLogicalNumber,  device as ICamera, d => ((ICamera)d).LogicalNumber);
            SetProperty(textBoxEnterpriseLogicalNumber, device as ICamera, d => ((ICamera)d).EnterpriseLogicalNumber);
            // This box shows only whether a Ptz object exists, not its contents.
            SetProperty(textBoxPtz, device as ICamera, d => ((ICamera)d).Ptz != null ? "<ptz available>" : "<null>");
        }

        /// <summary>
        /// Exceptions from func are caught per field, so one failing property leaves the other
        /// boxes filled in.
        /// </summary>
        private static void SetProperty(TextBox textBox, IDevice device, Func<IDevice, object> func)
        {
            if (device == null)
            {
                textBox.Text = string.Empty;
                return;
            }

            try
            {
                var value = func(device);
                // A null value shows as "<null>", which keeps it distinct from the empty text used
                // when there is no device.
                textBox.Text = value == null ? "<null>" : value.ToString();
            }
            catch (Exception exception)
            {
                // The exception message takes the value's place in the box, and the exception
                // itself goes to Logger.Log.
                textBox.Text = exception.Message;
                Logger.Log(exception);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Labels sit at x=-3 and boxes at x=126, with rows 28 pixels apart. The
        /// EnterpriseLogicalNumber row (y=138) sits between LogicalNumber (112) and Ptz (164), yet
        /// it has the highest tab indices, 12 and 13.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelDisplayName = new Label();
            this.textBoxDisplayName = new TextBox();
            this.textBoxNetworkAddress = new TextBox();
            this.labelNetworkAddress = new Label();
            this.textBoxDeviceId = new TextBox();
            this.labelDeviceId = new Label();
            this.textBoxServerId = new TextBox();
            this.labelServerId = new Label();
            this.textBoxLogicalNumber = new TextBox();
            this.labelLogicalNumber = new Label();
            this.textBoxPtz = new TextBox();
            this.labelPtz = new Label();
            this.panelMain = new Panel();
            this.textBoxEnterpriseLogicalNumber = new TextBox();
            this.labelEnterpriseLogicalNumber = new Label();
            this.panelMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelDisplayName
            // 
            this.labelDisplayName.AutoSize = true;
            this.labelDisplayName.Location = new Point(-3, 3);
            this.labelDisplayName.Name = "labelDisplayName";
            this.labelDisplayName.Size = new Size(69, 13);
            this.labelDisplayName.TabIndex = 0;
            this.labelDisplayName.Text = "DisplayName";
            // 
            // textBoxDisplayName
            // 
            this.textBoxDisplayName.Location = new Point(126, 0);
            this.textBoxDisplayName.Name = "textBoxDisplayName";
            this.textBoxDisplayName.ReadOnly = true;
            this.textBoxDisplayName.Size = new Size(222, 20);
            this.textBoxDisplayName.TabIndex = 1;
            // 
            // textBoxNetworkAddress
            // 
            this.textBoxNetworkAddress.Location = new Point(126, 28);
            this.textBoxNetworkAddress.Name = "textBoxNetworkAddress";
            this.textBoxNetworkAddress.ReadOnly = true;
            this.textBoxNetworkAddress.Size = new Size(222, 20);
            this.textBoxNetworkAddress.TabIndex = 3;
            // 
            // labelNetworkAddress
            // 
            this.labelNetworkAddress.AutoSize = true;
            this.labelNetworkAddress.Location = new Point(-3, 31);
            this.labelNetworkAddress.Name = "labelNetworkAddress";
            this.labelNetworkAddress.Size = new Size(85, 13);
            this.labelNetworkAddress.TabIndex = 2;
            this.labelNetworkAddress.Text = "NetworkAddress";
            // 
            // textBoxDeviceId
            // 
            this.textBoxDeviceId.Location = new Point(126, 56);
            this.textBoxDeviceId.Name = "textBoxDeviceId";
            this.textBoxDeviceId.ReadOnly = true;
            this.textBoxDeviceId.Size = new Size(222, 20);
            this.textBoxDeviceId.TabIndex = 5;
            // 
            // labelDeviceId
            // 
            this.labelDeviceId.AutoSize = true;
            this.labelDeviceId.Location = new Point(-3, 59);
            this.labelDeviceId.Name = "labelDeviceId";
            this.labelDeviceId.Size = new Size(62, 13);
            this.labelDeviceId.TabIndex = 4;
            this.labelDeviceId.Text = "Id.DeviceId";
            // 
            // textBoxServerId
            // 
            this.textBoxServerId.Location = new Point(126, 84);
            this.textBoxServerId.Name = "textBoxServerId";
            this.textBoxServerId.ReadOnly = true;
            this.textBoxServerId.Size = new Size(222, 20);
            this.textBoxServerId.TabIndex = 7;
            // 
            // labelServerId
            // 
            this.labelServerId.AutoSize = true;
            this.labelServerId.Location = new Point(-3, 87);
            this.labelServerId.Name = "labelServerId";
            this.labelServerId.Size = new Size(59, 13);
            this.labelServerId.TabIndex = 6;
            this.labelServerId.Text = "Id.ServerId";
            // 
            // textBoxLogicalNumber
            // 
            this.textBoxLogicalNumber.Location = new Point(126, 112);
            this.textBoxLogicalNumber.Name = "textBoxLogicalNumber";
            this.textBoxLogicalNumber.ReadOnly = true;
            this.textBoxLogicalNumber.Size = new Size(222, 20);
            this.textBoxLogicalNumber.TabIndex = 9;
            // 
            // labelLogicalNumber
            // 
            this.labelLogicalNumber.AutoSize = true;
            this.labelLogicalNumber.Location = new Point(-3, 115);
            this.labelLogicalNumber.Name = "labelLogicalNumber";
            this.labelLogicalNumber.Size = new Size(78, 13);
            this.labelLogicalNumber.TabIndex = 8;
            this.labelLogicalNumber.Text = "LogicalNumber";
            // 
            // textBoxPtz
            // 
            this.textBoxPtz.Location = new Point(126, 164);
            this.textBoxPtz.Name = "textBoxPtz";
            this.textBoxPtz.ReadOnly = true;
            this.textBoxPtz.Size = new Size(222, 20);
            this.textBoxPtz.TabIndex = 11;
            // 
            // labelPtz
            // 
            this.labelPtz.AutoSize = true;
            this.labelPtz.Location = new Point(-3, 167);
            this.labelPtz.Name = "labelPtz";
            this.labelPtz.Size = new Size(22, 13);
            this.labelPtz.TabIndex = 10;
            this.labelPtz.Text = "Ptz";
            // 
            // textBoxEnterpriseLogicalNumber
            // 
            this.textBoxEnterpriseLogicalNumber.Location = new Point(126, 138);
            this.textBoxEnterpriseLogicalNumber.Name = "textBoxEnterpriseLogicalNumber";
            this.textBoxEnterpriseLogicalNumber.ReadOnly = true;
            this.textBoxEnterpriseLogicalNumber.Size = new Size(222, 20);
            this.textBoxEnterpriseLogicalNumber.TabIndex = 13;
            // 
            // labelEnterpriseLogicalNumber
            // 
            this.labelEnterpriseLogicalNumber.AutoSize = true;
            this.labelEnterpriseLogicalNumber.Location = new Point(-3, 141);
            this.labelEnterpriseLogicalNumber.Name = "labelEnterpriseLogicalNumber";
            this.labelEnterpriseLogicalNumber.Size = new Size(125, 13);
            this.labelEnterpriseLogicalNumber.TabIndex = 12;
            this.labelEnterpriseLogicalNumber.Text = "EnterpriseLogicalNumber";
            // 
            // panelMain
            // 
            this.panelMain.Controls.Add(this.textBoxNetworkAddress);
            this.panelMain.Controls.Add(this.textBoxPtz);
            this.panelMain.Controls.Add(this.labelDisplayName);
            this.panelMain.Controls.Add(this.labelPtz);
            this.panelMain.Controls.Add(this.textBoxDisplayName);
            this.panelMain.Controls.Add(this.textBoxLogicalNumber);
            this.panelMain.Controls.Add(this.labelNetworkAddress);
            this.panelMain.Controls.Add(this.labelLogicalNumber);
            this.panelMain.Controls.Add(this.labelDeviceId);
            this.panelMain.Controls.Add(this.textBoxServerId);
            this.panelMain.Controls.Add(this.textBoxDeviceId);
            this.panelMain.Controls.Add(this.labelServerId);
            this.panelMain.Controls.Add(this.textBoxEnterpriseLogicalNumber);
            this.panelMain.Controls.Add(this.labelEnterpriseLogicalNumber);
            this.panelMain.Location = new Point(10, 10);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new Size(369, 197);
            this.panelMain.TabIndex = 12;
            // 
            // DeviceInfoControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.panelMain);
            this.Name = "DeviceInfoControl";
            this.Size = new Size(501, 357);
            this.panelMain.ResumeLayout(false);
            this.panelMain.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
