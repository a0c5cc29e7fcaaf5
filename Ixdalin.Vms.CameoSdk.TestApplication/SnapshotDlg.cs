/*
 * Displays one camera snapshot in a modal dialog. The static ShowDialog asks the cameo control for
 * a snapshot and opens the dialog only when the result is not null. A null result or any exception
 * is logged, so it never reaches the caller. When the form loads, it writes the image time and
 * size into the label, sizes the picture box to the image, and resizes the form around it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Ixdalin.Vms.CameoSdk.TestApplication
{
    public class SnapshotDlg : Form
    {
        #region member variables

        /// <summary>
        /// The snapshot stays held for the life of the form and is read only in the Load handler.
        /// </summary>
        private ISnapshotInfo info;

        private IContainer components = null;
        private PictureBox pictureBoxSnapshot;
        private Label labelResultDesc;
        private Button buttonClose;

        #endregion

        #region constructors

        public SnapshotDlg(ISnapshotInfo snapshotInfo)
        {
            info = snapshotInfo;
            InitializeComponent();
        }

        #endregion

        #region public methods

        public static void ShowDialog(IVideoCameoControl cameoControl)
        {
            try
            {
                var snapshotInfo = cameoControl.GetSnapshot();
                if (snapshotInfo != null)
                {
                    // Disposing the form after the modal ShowDialog returns frees its controls and
                    // components.
                    using (var dlg = new SnapshotDlg(snapshotInfo))
                    {
                        dlg.ShowDialog();
                    }

                    return;
                }

                Logger.Log("cameoControl.GetSnapshot() returned null");
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        #endregion

        #region event handling

        private void SnapshotDlgLoad(object sender, EventArgs e)
        {
            // A time equal to DateTime.MinValue is shown as the word "MinValue" rather than as a
            // formatted date.
            labelResultDesc.Text = string.Format("ImageTime: {0}, Width: {1}, Height: {2}", info.ImageTime == DateTime.MinValue ? "MinValue" : info.ImageTime.ToString(), info.Image.Width, info.Image.Height);
            pictureBoxSnapshot.Size = new System.Drawing.Size(info.Image.Width, info.Image.Height);
            // For example, a 640x480 image gives a form size of 675x590, leaving margins around
            // the picture box.
            Size = new System.Drawing.Size(pictureBoxSnapshot.Size.Width + 35, pictureBoxSnapshot.Size.Height + 110);

            pictureBoxSnapshot.Image = info.Image;
        }

        private void ButtonCloseClick(object sender, EventArgs e)
        {
            Close();
        }

        #endregion

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                components?.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            pictureBoxSnapshot = new PictureBox();
            labelResultDesc = new Label();
            buttonClose = new Button();
            ((ISupportInitialize)pictureBoxSnapshot).BeginInit();
            SuspendLayout();
            // 
            // pictureBoxSnapshot
            // 
            pictureBoxSnapshot.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            pictureBoxSnapshot.Location = new System.Drawing.Point(12, 39);
            pictureBoxSnapshot.Name = "pictureBoxSnapshot";
            pictureBoxSnapshot.Size = new System.Drawing.Size(318, 193);
            pictureBoxSnapshot.TabIndex = 0;
            pictureBoxSnapshot.TabStop = false;
            // 
            // labelResultDesc
            // 
            labelResultDesc.Location = new System.Drawing.Point(13, 13);
            labelResultDesc.Name = "labelResultDesc";
            labelResultDesc.Size = new System.Drawing.Size(317, 13);
            labelResultDesc.TabIndex = 1;
            // 
            // buttonClose
            // 
            buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonClose.Location = new System.Drawing.Point(255, 238);
            buttonClose.Name = "buttonClose";
            buttonClose.Size = new System.Drawing.Size(75, 23);
            buttonClose.TabIndex = 2;
            buttonClose.Text = "Close";
            buttonClose.UseVisualStyleBackColor = true;
            buttonClose.Click += ButtonCloseClick;
            // 
            // SnapshotDlg
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(342, 271);
            Controls.Add(buttonClose);
            Controls.Add(labelResultDesc);
            Controls.Add(pictureBoxSnapshot);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "SnapshotDlg";
            SizeGripStyle = SizeGripStyle.Hide;
            Text = "Snapshot Result";
            Load += SnapshotDlgLoad;
            ((ISupportInitialize)pictureBoxSnapshot).EndInit();
            ResumeLayout(false);

        }

        #endregion
    }
}
