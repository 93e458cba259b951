/*
 * Terminal events for a read credential, a keypad press and a triggered input, added to the core
 * terminal events.
 */
using Dratara.Infrastructure.Communication.Epso;
using Dratara.Infrastructure.VirtualController.Core;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public interface IRacsNetVirtualTerminalEvents : IVirtualTerminalEvents
    {
        void OnFactorRead(EpsoCredentialDataInputStatusValue value);
        void OnKeyPressed(EpsoKeypadStatusValue value);
        void OnInputTriggered(RacsNetInputTriggeredEvent ev);
    }
}
