/*
 * A form for picking cameras from a list and showing their live video in a two-by-two grid. Init
 * must run first: it stores the SDK and fills the list with its cameras. Each Add creates a live
 * cameo control from the SDK's factory, docks its view into the next grid cell, then sets the
 * camera, and keeps the cameo in a list whose count enforces MaxCameos. Closing the form clears
 * that list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Ixdalin.Vms.CameoSdk.TestApplication.Properties;

namespace Ixdalin.Vms.CameoSdk.TestApplication
{
    /// <summary>A grid of live cameos of chosen cameras, up to MaxCameos.</summary>
    public class MultiCameoForm : Form
    {
        /// <summary>
        /// Matches the grid below: two columns by two rows, each at 50 percent.
        /// </summary>
        public const int MaxCameos = 4;

        private readonly ComboBox comboBoxCameras;
        private readonly TableLayoutPanel grid;
        private readonly List<IVideoCameoControl> cameos = new List<IVideoCameoControl>();
        private ICameoSdk sdk;

        public MultiCameoForm()
        {
            comboBoxCameras = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(6, 6), Size = new Size(200, 21) };
            var buttonAdd = new Button { Text = "Add cameo", Location = new Point(212, 5), Size = new Size(90, 23) };
            buttonAdd.Click += (s, e) => AddCameo(comboBoxCameras.SelectedItem as ICamera);
            var top = new Panel { Dock = DockStyle.Top, Height = 34 };
            top.Controls.Add(comboBoxCameras);
            top.Controls.Add(buttonAdd);
            // Views added to the grid fill its cells row by row, left to right.
            grid = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 2 };
            for (var i = 0; i < 2; i++)
            {
                grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
                grid.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
            }

            Controls.Add(grid);
            // Docked controls lay out in reverse order of addition. Adding the grid first lets the
            // top panel take the upper strip while the grid fills the rest.
            Controls.Add(top);
            Text = "Multi-cameo View";
            ClientSize = new Size(700, 520);
            FormClosed += (s, e) => cameos.Clear();
        }

        /// <summary>Lists the SDK's cameras; false without an SDK or when they cannot be read.</summary>
        public bool Init(ICameoSdk cameoSdk)
        {
            sdk = cameoSdk;
            // ToList runs inside LogOnError, so a failure while reading the cameras is caught
            // there and yields null.
            var cameras = sdk == null ? null : Logger.LogOnError(() => sdk.DeviceManager.GetDevices<ICamera>().ToList());
            if (cameras == null)
            {
                return false;
            }

            // The items are the camera objects themselves, shown through ToString; for the Core
            // Camera class that is the display name.
            comboBoxCameras.Items.AddRange(cameras.Cast<object>().ToArray());
            if (cameras.Count > 0)
            {
                // The first camera is preselected so Add works at once. An empty list leaves
                // nothing selected, and Add then receives null.
                comboBoxCameras.SelectedIndex = 0;
            }

            return true;
        }

        /// <summary>Adds a live cameo of the camera; past the limit only the limit message is shown.</summary>
        public bool AddCameo(ICamera camera)
        {
            // Covers the case where nothing is selected in the list.
            if (camera == null)
            {
                return false;
            }

            // Checked before any cameo is created, so a fifth request shows the message and
            // creates nothing.
            if (cameos.Count >= MaxCameos)
            {
                MessageBox.Show(this, Resources.CameosMaxLimitReached, Text);
                return false;
            }

            // A failing factory call yields null, and nothing is added.
            var cameo = Logger.LogOnError(() => sdk.ControlFactory.CreateLiveCameoControl());
            if (cameo == null)
            {
                return false;
            }

            // The view goes into the grid before SetCamera. A SetCamera failure is only logged,
            // and the cameo still counts toward the limit.
            var view = cameo.UIControl();
            view.Dock = DockStyle.Fill;
            grid.Controls.Add(view);
            Logger.LogOnError(() => cameo.SetCamera(camera));
            cameos.Add(cameo);
            return true;
        }
    }
}
