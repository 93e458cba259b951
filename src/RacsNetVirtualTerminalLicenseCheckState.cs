/*
 * Base for license-check states. When the network is ready it shows the checking screen, then asks
 * the actions whether the license allows the terminal. If it does, the subclass's AllowedByLicense
 * decides what happens next. If it does not, only the error screen is shown and no state change
 * happens here.
 */
namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public abstract class RacsNetVirtualTerminalLicenseCheckState : RacsNetVirtualTerminalState
    {
        #region Constructors

        protected RacsNetVirtualTerminalLicenseCheckState(IRacsNetVirtualTerminalStateMachine fsm, IRacsNetVirtualTerminalActions actions)
            : base(fsm, actions)
        {
        }
        
        #endregion
        
        #region Template Methods

        public override void OnNetworkReady()
        {
            Actions.DisplayLicenseCheckingScreen();
            if (Actions.IsAllowedByLicense)
            {
                AllowedByLicense();
                return;
            }

            NotAllowedByLicense();
        }

        protected void NotAllowedByLicense()
        {
            Actions.DisplayLicenseCheckingErrorScreen();
        }


        protected abstract void AllowedByLicense();

        #endregion
        
        
    }
}
