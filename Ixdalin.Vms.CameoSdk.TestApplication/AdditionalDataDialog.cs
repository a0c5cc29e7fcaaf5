using System.Drawing;
using System.Windows.Forms;

namespace Ixdalin.Vms.CameoSdk.TestApplication
{
    /// <summary>Lists the data recorded with the cameo's current picture.</summary>
    public class AdditionalDataDialog : Form
    {
        private readonly IVideoCameoControl2 cameoControl;
        private readonly ListView listView;

        public AdditionalDataDialog(IVideoCameoControl2 cameoControl)
        {
            this.cameoControl = cameoControl;
            listView = new ListView { View = View.Details, Dock = DockStyle.Fill, FullRowSelect = true };
            listView.Columns.Add("Name", 150);
            listView.Columns.Add("Value", 250);
            Controls.Add(listView);
            Text = "Additional Data";
            ClientSize = new Size(420, 260);
        }

        /// <summary>Fills the list and shows the dialog; a failing read is logged and no dialog shown.</summary>
        public void ShowData()
        {
            var data = Logger.LogOnError(() => cameoControl.GetAdditionalData());
            if (data == null)
            {
                return;
            }

            foreach (var item in data)
            {
                listView.Items.Add(new ListViewItem(new[] { item.Key, item.Value }));
            }

            ShowDialog();
        }
    }
}
