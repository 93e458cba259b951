/*
 * Callback signature pairing an executed device command with its result.
 */
namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public delegate void DeviceCommandExecutedEventHandler(IDeviceCommand command, DeviceCommandResult result);
}
