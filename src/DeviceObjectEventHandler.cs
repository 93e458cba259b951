/*
 * Callback signature that carries an event raised by a device object.
 */
namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public delegate void DeviceObjectEventHandler(RacsNetDeviceObjectEventArgs e);
}
