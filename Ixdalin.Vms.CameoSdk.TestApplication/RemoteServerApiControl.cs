/*
 * Connects to a remote server using the server, user and password fields, shows the connection
 * state, and lists the events of one selected device. Pressing Connect or calling SetDevice first
 * runs TearDown, which unregisters the current receiver and clears the list. It then changes the
 * connection or the device and runs Setup. Setup finds the selected device on the server by its id
 * and registers a DeviceEventReceiver for it. That receiver passes each event to AddEvent on the
 * UI thread. TearDown has to run while the old api is still alive, so the receiver is unregistered
 * from the same api it was registered with.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using Ixdalin.Vms.SDK;

namespace Ixdalin.Vms.CameoSdk.TestApplication
{
    public class RemoteServerApiControl : UserControl
    {
        private IContainer components = null;

        private TextBox textBoxServer;
        private Label   labelServer;
        private TextBox textBoxPassword;
        private Label   labelPassword;
        private TextBox textBoxUser;
        private Label   labelUser;
        private Button  buttonConnect;
        private Label   labelState;
        private TextBox textBoxState;

        private Label   labelEvents;
        private ListBox listBoxEvents;
        private Button  buttonClearEventsList;
        private Panel   panelMain;

        /// <summary>
        /// Stays null until a connection attempt returns a value; Setup and TearDown skip their
        /// server calls while it is null.
        /// </summary>
        private RemoteServerApi   api;
        private DeviceEventReceiver receiver;
        private IDevice           selectedDevice;

        public RemoteServerApiControl()
            => InitializeComponent();

        void ButtonConnectClick(object sender, EventArgs e)
        {
            // This must run before the old api is disposed, because TearDown unregisters the
            // receiver through that api.
            TearDown();
            // The previous connection is closed, so its loss is not reported for the new one.
            if (api != null)
            {
                api.ConnectionLostEvent -= ApiConnectionLostEvent;
                api.Dispose();
            }

            api = Logger.LogOnError(() => new RemoteServerApi(textBoxServer.Text, textBoxUser.Text, textBoxPassword.Text));
            if (api != null)
            {
                textBoxState.Text = "Connected";
                api.ConnectionLostEvent += ApiConnectionLostEvent;
            }
            else
            {
                textBoxState.Text = "Connection Failed";
            }

            // If the new api is null or no device is selected, Setup registers nothing and the
            // list stays empty.
            Setup();
        }

        void ApiConnectionLostEvent(object sender, EventArgs e)
        {
            ((RemoteServerApi)sender).ConnectionLostEvent -= ApiConnectionLostEvent;
            if (InvokeRequired)
            {
                Invoke(new Action(() => textBoxState.Text = "Connection Lost"));
                return;
            }

            textBoxState.Text = "Connection Lost";
        }

        public void SetDevice(IDevice device)
        {
            // A null device is allowed: TearDown still clears the old registration, and Setup then
            // registers nothing.
            TearDown();
            selectedDevice = device;
            Setup();
        }

        private void TearDown()
        {
            if (receiver != null && api != null)
            {
                Logger.LogOnError(() => api.EventManager.Unregister(receiver));
            }

            // The receiver is dropped even if unregistering failed, and the label is reset so
            // Setup's concatenation starts again from "Events".
            receiver = null;
            listBoxEvents.Items.Clear();
            labelEvents.Text = "Events";
        }

        private void Setup()
        {
            if (selectedDevice != null && api != null)
            {
                // A receiver is created only when the server resolves the id; otherwise the miss
                // is just logged.
                var serverApiDevice = Logger.LogOnError(() => api.DeviceManager.GetDeviceById(selectedDevice.Id.DeviceId));
                if (serverApiDevice != null)
                {
                    var deviceDisplayName = Logger.LogOnError(() => selectedDevice.DisplayName) ?? "";
                    // For example, the display name "Cam 1" turns the label into "Events for 'Cam
                    // 1':"; a null name gives "Events for '':".
                    labelEvents.Text = string.Concat(labelEvents.Text, " for '", deviceDisplayName, "':");
                    receiver         = new DeviceEventReceiver(this);
                    Logger.LogOnError(() => api.EventManager.Register(receiver, serverApiDevice));
                }
                else
                {
                    Logger.Log($"Device {selectedDevice} was not found in the RemoteServerApi");
                }
            }
        }

        /// <summary>
        /// Must run on the UI thread. Builds one line, such as "time: Type; key=value; key=value",
        /// with one pair for each entry in the event data.
        /// </summary>
        internal void AddEvent(EventData eventData)
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendFormat("{0}: ", eventData.Time);
            stringBuilder.Append(eventData.Type);
            foreach (var kvp in eventData)
            {
                stringBuilder.AppendFormat("; {0}={1}", kvp.Key, kvp.Value);
            }

            // The StringBuilder itself is stored, and the list box displays it through ToString.
            listBoxEvents.Items.Add(stringBuilder);
        }

        void ButtonClearEventsListClick(object sender, EventArgs e)
            => listBoxEvents.Items.Clear();

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The receiver is unregistered and the connection closed, so no later event reaches
                // the disposed control.
                TearDown();
                api?.Dispose();
                components?.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            buttonConnect = new Button();
            textBoxServer = new TextBox();
            labelServer = new Label();
            textBoxPassword = new TextBox();
            labelPassword = new Label();
            textBoxUser = new TextBox();
            labelUser = new Label();
            labelState = new Label();
            textBoxState = new TextBox();
            labelEvents = new Label();
            listBoxEvents = new ListBox();
            buttonClearEventsList = new Button();
            panelMain = new Panel();
            panelMain.SuspendLayout();
            SuspendLayout();
            // 
            // buttonConnect
            // 
            buttonConnect.Location = new System.Drawing.Point(373, -1);
            buttonConnect.Name = "buttonConnect";
            buttonConnect.Size = new System.Drawing.Size(75, 23);
            buttonConnect.TabIndex = 35;
            buttonConnect.Text = "Connect";
            buttonConnect.UseVisualStyleBackColor = true;
            buttonConnect.Click += ButtonConnectClick;
            // 
            // textBoxServer
            // 
            textBoxServer.Location = new System.Drawing.Point(41, 0);
            textBoxServer.Name = "textBoxServer";
            textBoxServer.Size = new System.Drawing.Size(80, 20);
            textBoxServer.TabIndex = 34;
            textBoxServer.Text = "127.0.0.1:5390";
            // 
            // labelServer
            // 
            labelServer.AutoSize = true;
            labelServer.Location = new System.Drawing.Point(-3, 3);
            labelServer.Name = "labelServer";
            labelServer.Size = new System.Drawing.Size(38, 13);
            labelServer.TabIndex = 33;
            labelServer.Text = "Server";
            // 
            // textBoxPassword
            // 
            textBoxPassword.Location = new System.Drawing.Point(307, 0);
            textBoxPassword.Name = "textBoxPassword";
            textBoxPassword.Size = new System.Drawing.Size(60, 20);
            textBoxPassword.TabIndex = 31;
            // 
            // labelPassword
            // 
            labelPassword.AutoSize = true;
            labelPassword.Location = new System.Drawing.Point(248, 3);
            labelPassword.Name = "labelPassword";
            labelPassword.Size = new System.Drawing.Size(53, 13);
            labelPassword.TabIndex = 30;
            labelPassword.Text = "Password";
            // 
            // textBoxUser
            // 
            textBoxUser.Location = new System.Drawing.Point(162, 0);
            textBoxUser.Name = "textBoxUser";
            textBoxUser.Size = new System.Drawing.Size(80, 20);
            textBoxUser.TabIndex = 29;
            textBoxUser.Text = "Admin";
            // 
            // labelUser
            // 
            labelUser.AutoSize = true;
            labelUser.Location = new System.Drawing.Point(127, 3);
            labelUser.Name = "labelUser";
            labelUser.Size = new System.Drawing.Size(29, 13);
            labelUser.TabIndex = 28;
            labelUser.Text = "User";
            // 
            // labelState
            // 
            labelState.AutoSize = true;
            labelState.Location = new System.Drawing.Point(-3, 29);
            labelState.Name = "labelState";
            labelState.Size = new System.Drawing.Size(32, 13);
            labelState.TabIndex = 36;
            labelState.Text = "State";
            // 
            // textBoxState
            // 
            textBoxState.Location = new System.Drawing.Point(41, 26);
            textBoxState.Name = "textBoxState";
            textBoxState.ReadOnly = true;
            textBoxState.Size = new System.Drawing.Size(201, 20);
            textBoxState.TabIndex = 37;
            textBoxState.Text = "Not connected";
            // 
            // labelEvents
            // 
            labelEvents.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            labelEvents.Location = new System.Drawing.Point(-3, 54);
            labelEvents.Name = "labelEvents";
            labelEvents.Size = new System.Drawing.Size(479, 13);
            labelEvents.TabIndex = 38;
            labelEvents.Text = "Events";
            // 
            // listBoxEvents
            // 
            listBoxEvents.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listBoxEvents.FormattingEnabled = true;
            listBoxEvents.IntegralHeight = false;
            listBoxEvents.Location = new System.Drawing.Point(0, 71);
            listBoxEvents.Name = "listBoxEvents";
            listBoxEvents.Size = new System.Drawing.Size(476, 237);
            listBoxEvents.TabIndex = 39;
            // 
            // buttonClearEventsList
            // 
            buttonClearEventsList.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonClearEventsList.Location = new System.Drawing.Point(0, 314);
            buttonClearEventsList.Name = "buttonClearEventsList";
            buttonClearEventsList.Size = new System.Drawing.Size(95, 23);
            buttonClearEventsList.TabIndex = 40;
            buttonClearEventsList.Text = "Clear Event List";
            buttonClearEventsList.UseVisualStyleBackColor = true;
            buttonClearEventsList.Click += ButtonClearEventsListClick;
            // 
            // panelMain
            // 
            panelMain.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            panelMain.Controls.Add(labelServer);
            panelMain.Controls.Add(buttonClearEventsList);
            panelMain.Controls.Add(labelPassword);
            panelMain.Controls.Add(listBoxEvents);
            panelMain.Controls.Add(textBoxUser);
            panelMain.Controls.Add(labelEvents);
            panelMain.Controls.Add(textBoxPassword);
            panelMain.Controls.Add(textBoxState);
            panelMain.Controls.Add(labelUser);
            panelMain.Controls.Add(labelState);
            panelMain.Controls.Add(textBoxServer);
            panelMain.Controls.Add(buttonConnect);
            panelMain.Location = new System.Drawing.Point(10, 10);
            panelMain.Name = "panelMain";
            panelMain.Size = new System.Drawing.Size(476, 337);
            panelMain.TabIndex = 41;
            // 
            // RemoteServerApiControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(panelMain);
            Name = "RemoteServerApiControl";
            Size = new System.Drawing.Size(501, 357);
            panelMain.ResumeLayout(false);
            panelMain.PerformLayout();
            ResumeLayout(false);

        }
        #endregion
    }

    /// <summary>
    /// Forwards server events to the control, using a blocking Invoke when the call arrives on
    /// another thread.
    /// </summary>
    class DeviceEventReceiver : EventReceiver
    {
        private readonly RemoteServerApiControl control;

        public DeviceEventReceiver(RemoteServerApiControl control)
        {
            this.control = control;
        }

        public override void OnEvent(EventData eventData)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(new Action(() => control.AddEvent(eventData)));
            }
            else
            {
                control.AddEvent(eventData);
            }
        }
    }
}
