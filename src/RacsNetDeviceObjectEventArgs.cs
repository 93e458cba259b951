/*
 * Defines three event-argument types, each wrapping one read-only value: a device-object event, or
 * the device whose connection was lost or restored. Values are stored as given, null included.
 */
using System;
using Dratara.Infrastructure.Communication.DeviceBus;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public class RacsNetDeviceObjectEventArgs : EventArgs
    {
        private readonly IRacsNetDeviceObjectEvent _event;

        public RacsNetDeviceObjectEventArgs(IRacsNetDeviceObjectEvent ev)
        {
            _event = ev;
        }

        public IRacsNetDeviceObjectEvent Event
        {
            get { return _event; }
        }
    }

    /// <summary>
    /// Lost and restored arguments have the same shape, so handlers tell them apart only by type.
    /// </summary>
    public class DeviceConnectionLostEventArgs : EventArgs
    {
        private readonly IRacsNetDevice _device;

        public DeviceConnectionLostEventArgs(IRacsNetDevice device)
        {
            _device = device;
        }

        public IRacsNetDevice Device
        {
            get { return _device; }
        }
    }

    public class DeviceConnectionRestoredEventArgs : EventArgs
    {
        private readonly IRacsNetDevice _device;

        public DeviceConnectionRestoredEventArgs(IRacsNetDevice device)
        {
            _device = device;
        }

        public IRacsNetDevice Device
        {
            get { return _device; }
        }
    }
}
