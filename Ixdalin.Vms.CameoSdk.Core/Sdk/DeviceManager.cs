/*
 * Turns the central server manager's device entries into SDK device objects. GetDevices reads
 * every entry, wraps an entry as a Camera when its kind is "camera" and as a plain Device
 * otherwise, then keeps only those of the requested type. GetDevice builds that whole list and
 * searches it, so each lookup rereads all entries. Cameras receive the state factory and pass it
 * on to the Ptz objects they create.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Vms.Client.OpClient.Ptz.PtzController.Controller;
using Ixdalin.Vms.Frontend.OpClient.ServerManagement;

namespace Ixdalin.Vms.CameoSdk.Core
{
    /// <summary>The devices of the configuration the SDK logged on with.</summary>
    internal class DeviceManager : IDeviceManager
    {
        private readonly CentralServerManager centralServerManager;
        /// <summary>
        /// A factory rather than a provider: it is called anew on each GetDevices, so each call
        /// sees the SDK state of that moment.
        /// </summary>
        private readonly Func<ISdkStateProvider> state;

        public DeviceManager(CentralServerManager centralServerManager, Func<ISdkStateProvider> state)
        {
            this.centralServerManager = centralServerManager;
            this.state = state;
        }

        public IEnumerable<T> GetDevices<T>() where T : IDevice
        {
            // ToList materialises the result inside ThrowOnError, so the entries are read under
            // its handling and not later, when a caller enumerates. OfType filters by type:
            // GetDevices<ICamera> returns only Camera instances, and GetDevices<IDevice> returns
            // every device.
            return ExceptionHandling.ThrowOnError(state(), () =>
                centralServerManager.GetDevices().Select(Create).OfType<T>().ToList());
        }

        /// <summary>Null for an id that is not configured.</summary>
        public IDevice GetDevice(DeviceIdentifier id)
        {
            // Linear search using DeviceIdentifier.Equals, which compares both the device id and
            // the server id; the first match wins.
            return GetDevices<IDevice>().FirstOrDefault(d => d.Id.Equals(id));
        }

        private Device Create(DeviceEntry entry)
        {
            // Ordinal, case-sensitive comparison: a kind of "Camera" yields a plain Device with no
            // PTZ.
            return entry.Kind == "camera" ? new Camera(entry, state) : new Device(entry);
        }
    }

    internal class Device : IDevice
    {
        protected readonly DeviceEntry Entry;

        public Device(DeviceEntry entry)
        {
            Entry = entry;
            Id = new DeviceIdentifier(entry.Id, entry.ServerId);
        }

        public DeviceIdentifier Id { get; }
        public string DisplayName => Entry.Name;
        public string NetworkAddress => Entry.Address;

        /// <summary>
        /// Needs the same runtime type as well as the same Id, so a Camera and a Device sharing one
        /// Id are unequal. The hash uses Id alone, which still agrees with Equals.
        /// </summary>
        public override bool Equals(object obj) => obj is Device other && other.GetType() == GetType() && other.Id.Equals(Id);
        public override int GetHashCode() => Id.GetHashCode();
        public override string ToString() => DisplayName;
    }

    internal class Camera : Device, ICamera
    {
        private readonly Func<ISdkStateProvider> state;

        public Camera(DeviceEntry entry, Func<ISdkStateProvider> state) : base(entry)
        {
            this.state = state;
        }

        public DeviceEntry Data => Entry;
        public int LogicalNumber => Entry.Number;
        /// <summary>
        /// Example: server number 3 and logical number 12 give "3:12".
        /// </summary>
        public string EnterpriseLogicalNumber => Entry.ServerNumber + ":" + Entry.Number;
        /// <summary>Null for a camera without a dome.</summary>
        public IPtz Ptz => Entry.Ptz ? new Ptz(PtzDome.Of(Entry.Id, Entry.PtzLockedBy), state) : null;
    }
}
