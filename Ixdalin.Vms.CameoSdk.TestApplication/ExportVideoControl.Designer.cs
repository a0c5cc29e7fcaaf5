namespace Ixdalin.Vms.CameoSdk.TestApplication
{
    partial class ExportVideoControl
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
            this.buttonExport = new System.Windows.Forms.Button();
            this.dateTimePickerEndTime = new System.Windows.Forms.DateTimePicker();
            this.labelEndTime = new System.Windows.Forms.Label();
            this.dateTimePickerStartTime = new System.Windows.Forms.DateTimePicker();
            this.labelStartTime = new System.Windows.Forms.Label();
            this.labelName = new System.Windows.Forms.Label();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.textBoxExportPath = new System.Windows.Forms.TextBox();
            this.progressBarExport = new System.Windows.Forms.ProgressBar();
            this.radioButtonMov = new System.Windows.Forms.RadioButton();
            this.radioButtonMp4 = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // buttonExport
            // 
            this.buttonExport.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonExport.Location = new System.Drawing.Point(216, 110);
            this.buttonExport.Name = "buttonExport";
            this.buttonExport.Size = new System.Drawing.Size(75, 23);
            this.buttonExport.TabIndex = 0;
            this.buttonExport.Text = "Export";
            this.buttonExport.Click += new System.EventHandler(this.ButtonExportClick);
            // 
            // dateTimePickerEndTime
            // 
            this.dateTimePickerEndTime.CustomFormat = "dd.MM.yy HH:mm:ss";
            this.dateTimePickerEndTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePickerEndTime.Location = new System.Drawing.Point(253, 25);
            this.dateTimePickerEndTime.Name = "dateTimePickerEndTime";
            this.dateTimePickerEndTime.ShowUpDown = true;
            this.dateTimePickerEndTime.Size = new System.Drawing.Size(119, 20);
            this.dateTimePickerEndTime.TabIndex = 13;
            // 
            // labelEndTime
            // 
            this.labelEndTime.AutoSize = true;
            this.labelEndTime.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelEndTime.Location = new System.Drawing.Point(198, 28);
            this.labelEndTime.Name = "labelEndTime";
            this.labelEndTime.Size = new System.Drawing.Size(49, 13);
            this.labelEndTime.TabIndex = 12;
            this.labelEndTime.Text = "EndTime";
            this.labelEndTime.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // dateTimePickerStartTime
            // 
            this.dateTimePickerStartTime.CustomFormat = "dd.MM.yy HH:mm:ss";
            this.dateTimePickerStartTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePickerStartTime.Location = new System.Drawing.Point(61, 25);
            this.dateTimePickerStartTime.Name = "dateTimePickerStartTime";
            this.dateTimePickerStartTime.ShowUpDown = true;
            this.dateTimePickerStartTime.Size = new System.Drawing.Size(120, 20);
            this.dateTimePickerStartTime.TabIndex = 11;
            // 
            // labelStartTime
            // 
            this.labelStartTime.AutoSize = true;
            this.labelStartTime.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelStartTime.Location = new System.Drawing.Point(0, 28);
            this.labelStartTime.Name = "labelStartTime";
            this.labelStartTime.Size = new System.Drawing.Size(55, 13);
            this.labelStartTime.TabIndex = 8;
            this.labelStartTime.Text = "Start Time";
            this.labelStartTime.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelName
            // 
            this.labelName.AutoSize = true;
            this.labelName.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelName.Location = new System.Drawing.Point(0, 3);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(35, 13);
            this.labelName.TabIndex = 0;
            this.labelName.Text = "Name";
            this.labelName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new System.Drawing.Point(61, 0);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(120, 20);
            this.textBoxName.TabIndex = 1;
            // 
            // buttonCancel
            // 
            this.buttonCancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonCancel.Location = new System.Drawing.Point(297, 110);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.ButtonCancelClick);
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonBrowse.Location = new System.Drawing.Point(297, 78);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(75, 23);
            this.buttonBrowse.TabIndex = 4;
            this.buttonBrowse.Text = "Browse";
            this.buttonBrowse.Click += new System.EventHandler(this.ButtonBrowseClick);
            // 
            // textBoxExportPath
            // 
            this.textBoxExportPath.Location = new System.Drawing.Point(1, 80);
            this.textBoxExportPath.Name = "textBoxExportPath";
            this.textBoxExportPath.Size = new System.Drawing.Size(290, 20);
            this.textBoxExportPath.TabIndex = 16;
            this.textBoxExportPath.Text = @"C:\";
            // 
            // progressBarExport
            // 
            this.progressBarExport.Location = new System.Drawing.Point(0, 111);
            this.progressBarExport.Name = "progressBarExport";
            this.progressBarExport.Size = new System.Drawing.Size(210, 21);
            this.progressBarExport.TabIndex = 17;
            this.progressBarExport.Visible = false;
            // 
            // radioButtonMov
            // 
            this.radioButtonMov.AutoSize = true;
            this.radioButtonMov.Checked = true;
            this.radioButtonMov.Location = new System.Drawing.Point(200, 3);
            this.radioButtonMov.Name = "radioButtonMov";
            this.radioButtonMov.Size = new System.Drawing.Size(46, 17);
            this.radioButtonMov.TabIndex = 19;
            this.radioButtonMov.TabStop = true;
            this.radioButtonMov.Text = "Mov";
            this.radioButtonMov.UseVisualStyleBackColor = true;
            // 
            // radioButtonMp4
            // 
            this.radioButtonMp4.AutoSize = true;
            this.radioButtonMp4.Location = new System.Drawing.Point(249, 3);
            this.radioButtonMp4.Name = "radioButtonMp4";
            this.radioButtonMp4.Size = new System.Drawing.Size(46, 17);
            this.radioButtonMp4.TabIndex = 19;
            this.radioButtonMp4.Text = "Mp4";
            this.radioButtonMp4.UseVisualStyleBackColor = true;
            // 
            // ExportVideoControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.radioButtonMp4);
            this.Controls.Add(this.radioButtonMov);
            this.Controls.Add(this.progressBarExport);
            this.Controls.Add(this.textBoxExportPath);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.dateTimePickerEndTime);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.labelEndTime);
            this.Controls.Add(this.buttonExport);
            this.Controls.Add(this.dateTimePickerStartTime);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.labelStartTime);
            this.Controls.Add(this.labelName);
            this.Name = "ExportVideoControl";
            this.Size = new System.Drawing.Size(379, 151);
            this.Load += new System.EventHandler(this.OnLoad);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button buttonExport;
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.TextBox textBoxName;
        private System.Windows.Forms.Label labelStartTime;
        private System.Windows.Forms.DateTimePicker dateTimePickerStartTime;
        private System.Windows.Forms.DateTimePicker dateTimePickerEndTime;
        private System.Windows.Forms.Label labelEndTime;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.TextBox textBoxExportPath;
        private System.Windows.Forms.ProgressBar progressBarExport;
        private System.Windows.Forms.RadioButton radioButtonMov;
        private System.Windows.Forms.RadioButton radioButtonMp4;
    }
}
