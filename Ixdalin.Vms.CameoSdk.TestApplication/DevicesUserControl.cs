/*
 * Lists the devices reported by an SDK's device manager in a list box and raises
 * SelectedDeviceChanged with the chosen device whenever the selection changes. Update refills the
 * list, checks each device against a second lookup by its Id, and then selects the first entry.
 * That selection fires the event, so listeners learn the initial device without further calls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Ixdalin.Vms.CameoSdk.TestApplication
{
    public partial class DevicesUserControl : UserControl 
    {
        public DevicesUserControl()
        {
            InitializeComponent();
        }

        public event EventHandler<SelectedDeviceChangedEventArgs> SelectedDeviceChanged;

        /// <summary>
        /// The list is cleared before the null check, so passing a null SDK leaves the control
        /// empty.
        /// </summary>
        public void Update(ICameoSdk sdk)
        {
            listBoxDevices.Items.Clear();
            if (sdk == null)
            {
                return;
            }

            IDeviceManager manager = sdk.DeviceManager;
            IEnumerable<IDevice> devices = manager.GetDevices<IDevice>();
            foreach (IDevice device in devices)
            {
                TestDevice(manager, device);
                listBoxDevices.Items.Add(device);
            }

            if (listBoxDevices.Items.Count > 0)
            {
                listBoxDevices.SelectedIndex = 0;
            }       
        }

        /// <summary>
        /// Looks the device up again by its Id and compares with object.Equals, where a null lookup
        /// result counts as unequal. A mismatch is only logged, so the list is still filled.
        /// </summary>
        private static void TestDevice(IDeviceManager manager, IDevice device)
        {
            IDevice d = manager.GetDevice(device.Id);
            if (!Equals(d, device))
            {
                Logger.Log("Error: '{0}' is not equal to '{1}'", device, d);
            }
        }

        private void ListBoxDevicesSelectedIndexChanged(object sender, EventArgs e)
        {
            if (SelectedDeviceChanged != null)
            {
                // When nothing is selected, SelectedItem is null and the "as" cast passes Selected
                // = null to listeners.
                SelectedDeviceChanged(this, new SelectedDeviceChangedEventArgs{Selected = listBoxDevices.SelectedItem as IDevice});
            }
        }
    }

    public class SelectedDeviceChangedEventArgs : EventArgs
    {
        public IDevice Selected { get; set; }
    }
}
