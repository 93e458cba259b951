/*
 * Callback signature that reports a lost device connection through its event arguments.
 */
namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public delegate void DeviceConnectionLostEventHandler(DeviceConnectionLostEventArgs e);
}
