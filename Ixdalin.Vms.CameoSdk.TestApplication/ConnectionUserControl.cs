/*
 * A Windows Forms panel that logs an SDK instance on and off, using text boxes for server, user,
 * password, host id and bin path, plus a list of startup modes. Connect builds a new SDK only when
 * none exists or the host id has changed, attaches its handlers once per instance, and then calls
 * Startup. The connected flag drives the two buttons. Either Shutdown clears it, or SdkStopped
 * does when the SDK reports a schedule logoff or a changed configuration. SDK callbacks are moved
 * to the UI thread with BeginInvoke before they touch controls.
 */
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using Ixdalin.HostApplication.Api;

namespace Ixdalin.Vms.CameoSdk.TestApplication
{
    /// <summary>
    /// Logs on and off through the SDK. The SDK is created on the first Connect (one per host id) and kept for
    /// later logons. Both events are raised on the UI thread.
    /// </summary>
    public class ConnectionUserControl : UserControl
    {
        private TextBox textBoxServer;
        private TextBox textBoxUser;
        private TextBox textBoxPassword;
        private TextBox textBoxHostId;
        private TextBox textBoxBinPath;
        private ComboBox comboBoxStartupMode;
        private Button buttonConnect;
        private Button buttonDisconnect;
        private Label labelState;
        /// <summary>
        /// True only after Startup returned Succeeded and until a log off. It keeps Shutdown and
        /// SdkStopped from acting twice.
        /// </summary>
        private bool connected;
        /// <summary>
        /// The address from the last Connect. Each connection event's ServerAddress is compared
        /// with it to pick out the main server.
        /// </summary>
        private string serverAddress;

        public ConnectionUserControl()
        {
            InitializeComponent();
            // Lists every StartupMode value; Connect casts SelectedItem back to StartupMode.
            comboBoxStartupMode.DataSource = Enum.GetValues(typeof(StartupMode));
            textBoxBinPath.Text = AppDomain.CurrentDomain.BaseDirectory;
            UpdateState();
        }

        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

        /// <summary>Raised when the main server's connection state becomes Connected.</summary>
        public event EventHandler SdkConnectionStateOnline;

        public ICameoSdk Sdk { get; private set; }

        public CameoSdkParameters Parameters { get; private set; }

        /// <summary>Logs off if logged on; nothing otherwise.</summary>
        public void Shutdown()
        {
            if (!connected)
            {
                return;
            }

            // Cleared before the SDK call, so a throwing Shutdown still leaves the control logged
            // off. The finally block then updates the buttons and raises the event even on
            // failure.
            connected = false;
            try
            {
                using (Logger.MeasureTime("Shutdown"))
                {
                    Sdk.Shutdown();
                }
            }
            finally
            {
                UpdateState();
                ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(false));
            }
        }

        /// <summary>Logs on with the values in the boxes; returns the SDK's result (Undefined if it threw).</summary>
        public AuthenticationResult Connect()
        {
            var hostId = textBoxHostId.Text;
            // Parameters is read only when Sdk is set, and both are assigned together, so it is
            // never null here.
            if (Sdk == null || Parameters.HostId != hostId)
            {
                // MainForm is the form that hosts this control, or null when the control is not on
                // a form.
                var parameters = new CameoSdkParameters { BinPath = textBoxBinPath.Text, HostId = hostId, MainForm = FindForm() };
                // A null result means CreateSdk failed; it is reported as Undefined.
                var sdk = Logger.LogOnError(() => CameoSdkFactory.CreateSdk(parameters));
                if (sdk == null)
                {
                    labelState.Text = "SDK not created";
                    return AuthenticationResult.Undefined;
                }

                Sdk = sdk;
                Parameters = parameters;
                // Handlers are attached only when a new SDK is made, so repeated logons on the
                // same SDK do not stack them.
                Sdk.ConnectionStateChanged += SdkConnectionStateChanged;
                Sdk.ScheduleLogoffRequired += (s, e) => SdkStopped("The logon schedule has ended: logged off.");
                Sdk.ConfigurationStateChanged += (s, e) =>
                {
                    // Any other configuration state is ignored.
                    if (e.ConfigurationState == ConfigurationState.ConfigChanged)
                    {
                        SdkStopped("The configuration of " + e.ServerAddress + " has changed: logged off.");
                    }
                };
            }

            serverAddress = textBoxServer.Text;
            var mode = (StartupMode)comboBoxStartupMode.SelectedItem;
            // If Startup throws, the assignment inside the lambda never runs and the result stays
            // Undefined.
            var result = AuthenticationResult.Undefined;
            using (Logger.MeasureTime("Startup"))
            {
                Logger.LogOnError(() => result = Sdk.Startup(serverAddress, new NetworkCredential(textBoxUser.Text, textBoxPassword.Text), mode));
            }

            Logger.Log("Startup({0}, {1}, {2}): {3}", serverAddress, textBoxUser.Text, mode, result);
            labelState.Text = result.ToString();
            // Any result other than Succeeded leaves the control logged off.
            // ConnectionStateChanged fires only on success, so a failed attempt raises nothing.
            connected = result == AuthenticationResult.Succeeded;
            UpdateState();
            if (connected)
            {
                ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(true));
            }

            return result;
        }

        private void SdkConnectionStateChanged(object sender, ConnectionStateEventArgs e)
        {
            if (InvokeRequired)
            {
                // Re-enters this method on the UI thread. BeginInvoke does not wait, so the SDK's
                // thread is not blocked.
                BeginInvoke(new Action(() => SdkConnectionStateChanged(sender, e)));
                return;
            }

            Logger.Log("Server {0}: {1}", e.ServerAddress, e.ConnectionState);
            // Only the server typed at Connect counts; states from other servers are only logged.
            if (e.ServerAddress == serverAddress && e.ConnectionState == ServerConnectionState.Connected)
            {
                SdkConnectionStateOnline?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>The SDK shut itself down: shown as a log off.</summary>
        private void SdkStopped(string reason)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => SdkStopped(reason)));
                return;
            }

            Logger.Log(reason);
            // Checked after marshalling, so a stop reported after Shutdown, or reported twice,
            // changes nothing more.
            if (connected)
            {
                connected = false;
                labelState.Text = reason;
                UpdateState();
                ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(false));
            }
        }

        private void UpdateState()
        {
            buttonConnect.Enabled = !connected;
            buttonDisconnect.Enabled = connected;
        }

        private void ButtonConnectClick(object sender, EventArgs e)
        {
            Connect();
        }

        private void ButtonDisconnectClick(object sender, EventArgs e)
        {
            // Errors from Shutdown are logged; its finally block has already updated the buttons.
            Logger.LogOnError(Shutdown);
        }

        private void InitializeComponent()
        {
            textBoxServer = new TextBox { Location = new Point(52, 3), Size = new Size(110, 20), Text = "localhost", Name = "textBoxServer" };
            textBoxUser = new TextBox { Location = new Point(205, 3), Size = new Size(90, 20), Text = "admin", Name = "textBoxUser" };
            textBoxPassword = new TextBox { Location = new Point(360, 3), Size = new Size(90, 20), UseSystemPasswordChar = true, Name = "textBoxPassword" };
            textBoxHostId = new TextBox { Location = new Point(510, 3), Size = new Size(90, 20), Text = "TestApplication", Name = "textBoxHostId" };
            textBoxBinPath = new TextBox { Location = new Point(52, 29), Size = new Size(398, 20), Name = "textBoxBinPath" };
            comboBoxStartupMode = new ComboBox { Location = new Point(510, 29), Size = new Size(120, 21), DropDownStyle = ComboBoxStyle.DropDownList, Name = "comboBoxStartupMode" };
            buttonConnect = new Button { Location = new Point(3, 54), Size = new Size(90, 23), Text = "Connect", Name = "buttonConnect" };
            buttonDisconnect = new Button { Location = new Point(99, 54), Size = new Size(90, 23), Text = "Disconnect", Name = "buttonDisconnect" };
            labelState = new Label { Location = new Point(200, 59), Size = new Size(400, 16), Text = "Not connected", Name = "labelState" };
            buttonConnect.Click += ButtonConnectClick;
            buttonDisconnect.Click += ButtonDisconnectClick;
            Controls.AddRange(new Control[]
            {
                new Label { Location = new Point(0, 6), AutoSize = true, Text = "Server" }, textBoxServer,
                new Label { Location = new Point(168, 6), AutoSize = true, Text = "User" }, textBoxUser,
                new Label { Location = new Point(300, 6), AutoSize = true, Text = "Password" }, textBoxPassword,
                new Label { Location = new Point(456, 6), AutoSize = true, Text = "Host id" }, textBoxHostId,
                new Label { Location = new Point(0, 32), AutoSize = true, Text = "Bin path" }, textBoxBinPath,
                new Label { Location = new Point(456, 32), AutoSize = true, Text = "Mode" }, comboBoxStartupMode,
                buttonConnect, buttonDisconnect, labelState
            });
            Name = "ConnectionUserControl";
            Size = new Size(695, 80);
        }
    }

    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public ConnectionStateChangedEventArgs(bool isConnected)
        {
            IsConnected = isConnected;
        }

        public bool IsConnected { get; }
    }
}
