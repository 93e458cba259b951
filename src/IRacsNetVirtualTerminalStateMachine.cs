/*
 * Joins the core state machine with the RACS terminal events and actions, so one object offers all
 * three.
 */
using Dratara.Infrastructure.VirtualController.Core;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public interface IRacsNetVirtualTerminalStateMachine : IVirtualTerminalStateMachine, IRacsNetVirtualTerminalEvents, IRacsNetVirtualTerminalActions
    {
    }
}
