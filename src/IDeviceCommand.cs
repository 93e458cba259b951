/*
 * Command contract: Execute runs the command, and Executed reports the command together with its
 * result.
 */
namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public interface IDeviceCommand
    {
        void Execute();
        event DeviceCommandExecutedEventHandler Executed;
    }
}
