/*
 * Callback signature that reports a restored device connection through its event arguments.
 */
namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public delegate void DeviceConnectionRestoredEventHandler(DeviceConnectionRestoredEventArgs e);
}
