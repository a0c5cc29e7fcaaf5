/*
 * Lets the user export recorded video of a list of cameras over a chosen time span into a folder,
 * as MOV or MP4. The control stays disabled until Init receives an SDK, and on load it fills in
 * the time pickers and a default name. Each Export click asks the SDK's exporter factory for a new
 * exporter, hands it the cameras last passed to SetCamerasList and starts an asynchronous export.
 * Progress and completion events come back through handlers that switch to the UI thread, move the
 * progress bar and finally report which cameras failed, were canceled or succeeded.
 */
using System;
using System.Windows.Forms;

namespace Ixdalin.Vms.CameoSdk.TestApplication
{
    using System.Collections.Generic;
    using System.ComponentModel;

    public partial class ExportVideoControl : UserControl
    {
        #region Fields

        /// <summary>
        /// Set by Init; when it is null the whole control is disabled, so Export cannot be clicked
        /// without an SDK.
        /// </summary>
        private ICameoSdk cameoSdk;
        /// <summary>
        /// Replaced by every Export click, so Cancel acts on the exporter of the latest attempt; it
        /// becomes null when creating the exporter failed.
        /// </summary>
        private IExporter exporter;
        /// <summary>
        /// After SetCamerasList this is the caller's own list, so cameras added to it later are
        /// included in the next export; while it is empty the exporter receives no cameras.
        /// </summary>
        private List<ICamera> cameras = new List<ICamera>();

        #endregion

        #region Constructors and Destructors

        public ExportVideoControl()
        {
            InitializeComponent();
            Enabled = false;
        }
        #endregion

        #region Public Methods

        private void OnLoad(Object sender, EventArgs e)
        {
            LoadTime();
            InitializeDefaultValues();
        }

        public void Init(ICameoSdk sdk)
        {
            this.cameoSdk = sdk;
            // Passing null disables the control again, which also disables every button on it.
            this.Enabled = sdk != null;
        }


        private void ButtonBrowseClick(Object sender, EventArgs e)
        {
            // Opens the dialog at the typed path; if the user cancels, the text box keeps its
            // value.
            folderBrowserDialog.SelectedPath = textBoxExportPath.Text;
            if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
            {
                textBoxExportPath.Text = folderBrowserDialog.SelectedPath;
            }
        }

        private void ButtonExportClick(Object sender, EventArgs e)
        {
            // The two radio buttons exclude each other and MOV starts checked, so MP4 is used only
            // when the user picks it.
            if (radioButtonMp4.Checked)
            {
                // LogOnError logs any factory exception and returns null; the check below then
                // skips the export, leaving only the log entry.
                this.exporter = Logger.LogOnError(() => this.cameoSdk.ExporterFactory.CreateMp4Exporter());
            }
            else
            {
                this.exporter = Logger.LogOnError(() => this.cameoSdk.ExporterFactory.CreateMovExporter());
            }


            if (this.exporter != null)
            {
                // These handlers are attached for each export and removed again in
                // OnExporterExportComplete, or at once when the export does not start.
                this.exporter.ProgressChanged += this.OnExporterProgressChanged;
                this.exporter.ExportComplete += this.OnExporterExportComplete;

                try
                {
                    foreach (var camera in cameras)
                    {
                        exporter.AddCamera(camera);
                    }

                    // Picker values are local times and are converted to UTC first; the path and
                    // name are passed exactly as typed.
                    this.exporter.StartExportAsync(
                        this.dateTimePickerStartTime.Value.ToUniversalTime(),
                        this.dateTimePickerEndTime.Value.ToUniversalTime(),
                        this.textBoxExportPath.Text,
                        this.textBoxName.Text);

                    // The UI switches into export mode only after StartExportAsync returned
                    // without throwing, so a failed start leaves the Export button enabled.
                    this.progressBarExport.Value = 0;
                    this.progressBarExport.Visible = true;
                    this.buttonExport.Enabled = false;
                }
                catch (Exception ex)
                {
                    this.exporter.ProgressChanged -= this.OnExporterProgressChanged;
                    this.exporter.ExportComplete -= this.OnExporterExportComplete;
                    Logger.Log(ex);
                }
            }
        }

        private void ButtonCancelClick(Object sender, EventArgs e)
        {
            // Try canceling the exporting process
            try
            {
                if (this.exporter != null)
                {
                    this.exporter.Cancel();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        private void OnExporterProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Exporter events may arrive on a worker thread; Invoke blocks that thread until this
            // method runs again on the UI thread, where InvokeRequired is false.
            if (this.InvokeRequired)
            {
                this.Invoke(new EventHandler<ProgressChangedEventArgs>(this.OnExporterProgressChanged), sender, e);
                return;
            }

            this.progressBarExport.Value = e.ProgressPercentage;
        }

        private void OnExporterExportComplete(object sender, ExportCompleteEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new EventHandler<ExportCompleteEventArgs>(this.OnExporterExportComplete), sender, e);
                return;
            }

            // Restores the idle UI and detaches both handlers, so the finished exporter no longer
            // calls into this control.
            this.progressBarExport.Visible = false;
            this.buttonExport.Enabled = true;
            if (this.exporter != null)
            {
                this.exporter.ProgressChanged -= this.OnExporterProgressChanged;
                this.exporter.ExportComplete -= this.OnExporterExportComplete;
            }

            // Builds a report in three sections and prints each heading even when its section is
            // empty; for example, one failed camera alone gives the Failed heading with one
            // indented entry, followed by bare Canceled and Succeeded headings.
            string message = "Failed: \n";
            foreach (var failedCamera in e.Failed)
            {
                message += string.Format("  {0}({1})\n", failedCamera.DisplayName, failedCamera.NetworkAddress);
            }

            message += "Canceled: \n";
            foreach (var cancelledCamera in e.Canceled)
            {
                message += string.Format("{0}({1})\n", cancelledCamera.DisplayName, cancelledCamera.NetworkAddress);
            }

            message += "Succeeded: \n";
            foreach (var completedCamera in e.Succeeded)
            {
                message += string.Format("{0}({1})\n", completedCamera.DisplayName, completedCamera.NetworkAddress);
            }

            MessageBox.Show(message);
        }

        public void SetCamerasList(List<ICamera> camerasList)
        {
            this.cameras = camerasList;
        }
        #endregion

        #region Methods
        private void LoadTime()
        {
            // Both defaults come from a single UtcNow reading, so the span is exactly five minutes
            // long.
            var utcNow = DateTime.UtcNow;
            // Set default start time to 5 minutes in the past to make sure user will have at least some recording
            this.dateTimePickerStartTime.Value = utcNow.AddMinutes(-5).ToLocalTime();
            // Set end at now in case user wants to export shorter part of recording
            this.dateTimePickerEndTime.Value = utcNow.ToLocalTime();
        }

        private void InitializeDefaultValues()
        {
            // Runs only on load, so repeated exports keep this name unless the user edits it.
            textBoxName.Text = string.Format("Export_{0}", DateTime.Now.ToString("yyyy-MM-dd_HHmmss"));
        }
        #endregion

    }
}
