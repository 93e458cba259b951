/*
 * Virtual controller for RACS networks: it adds device commands and a network, and it receives
 * credential reads, input triggers, key presses, and connection loss or restore per device.
 */
using Dratara.Infrastructure.VirtualController.Core;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public interface IRacsNetVirtualController : IVirtualController, IRacsNetVirtualControllerCommands
    {
        void OnFactorRead(RacsNetFactorReadEvent eventData);
        void OnInputTriggered(RacsNetInputTriggeredEvent eventData);
        void OnKeyPressedEvent(RacsNetKeyPressedEvent eventData);
        void OnDeviceConnectionLost(IRacsNetDevice device);
        void OnDeviceConnectionRestored(IRacsNetDevice device);
        
        INetwork Network { get; }
    }
}
