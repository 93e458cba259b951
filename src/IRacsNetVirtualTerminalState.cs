namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    /// <summary>
    /// A state of a RacsNet terminal state machine.
    /// </summary>
    public interface IRacsNetVirtualTerminalState : IRacsNetVirtualTerminalEvents
    {
    }
}
