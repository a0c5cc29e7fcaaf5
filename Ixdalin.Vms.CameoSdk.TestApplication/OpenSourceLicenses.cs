/*
 * Builds a dialog from LicenseLoader's output: the path info on top, a read-only scrolling text
 * box filling the rest, and a Close button that returns OK and also answers Enter.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Ixdalin.Vms.CameoSdk.TestApplication
{
    /// <summary>Shows the open-source licence texts that LicenseLoader finds from the bin path, and where they are.</summary>
    public class OpenSourceLicenses : Form
    {
        public OpenSourceLicenses(string binPath)
        {
            LicenseLoader.LoadLicenses(binPath, out string licensesText, out string licensesPathInfo);
            var close = new Button { Text = "Close", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            // TextBox needs CRLF breaks: "\r\n" first becomes "\r\r\n", and the second Replace
            // turns that back into "\r\n".
            Controls.Add(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = licensesText.Replace("\n", "\r\n").Replace("\r\r", "\r") });
            Controls.Add(new Label { Text = licensesPathInfo, Dock = DockStyle.Top, Height = 30 });
            Controls.Add(close);
            AcceptButton = close;
            Text = "Open-source licences";
            ClientSize = new Size(600, 400);
        }
    }
}
