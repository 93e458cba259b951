/*
 * Terminal state for a lost device connection. Other states enter it through the base
 * OnDeviceConnectionLost. When the connection is restored, it hands the machine to its
 * LicenseCheck state, so the license is checked again.
 */
namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public class RacsNetVirtualTerminalDisconnectedState : RacsNetVirtualTerminalState
    {
        #region Constructors

        public RacsNetVirtualTerminalDisconnectedState(IRacsNetVirtualTerminalStateMachine fsm,
                                                         IRacsNetVirtualTerminalActions actions)
            : base(fsm, actions)
        {
        }

        #endregion

        #region Override Events

        public override void OnDeviceConnectionRestored()
        {
            FSM.CurrentState = FSM.LicenseCheck;
        }

        #endregion
    }
}
