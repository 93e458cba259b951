/*
 * Common base for RACS terminal states. Every RACS event defaults to doing nothing, so a subclass
 * overrides only the events it reacts to. Stopping ends the processing-LED pulse, and a lost
 * connection moves the machine to its Disconnected state.
 */
using Dratara.Infrastructure.Communication.Epso;
using Dratara.Infrastructure.VirtualController.Core;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public abstract class RacsNetVirtualTerminalState : VirtualTerminalState, IRacsNetVirtualTerminalState
    {
        #region Constructors

        protected RacsNetVirtualTerminalState(IRacsNetVirtualTerminalStateMachine fsm, IRacsNetVirtualTerminalActions actions) : base(fsm, actions)
        {
        }

        #endregion

        #region Convenience Accesors

        /// <summary>
        /// FSM and Actions hide the base members with typed casts; a state machine that is not a
        /// RACS machine yields null here.
        /// </summary>
        protected new IRacsNetVirtualTerminalStateMachine FSM => base.FSM as IRacsNetVirtualTerminalStateMachine;
        /// <summary>
        /// This resolves to the state machine itself, which implements the actions interface,
        /// rather than to the actions object given to the constructor.
        /// </summary>
        protected new IRacsNetVirtualTerminalActions Actions => base.FSM as IRacsNetVirtualTerminalActions;

        #endregion

        #region Event Operations

        public virtual void OnFactorRead(EpsoCredentialDataInputStatusValue value)
        {
        }

        public virtual void OnKeyPressed(EpsoKeypadStatusValue value)
        {
        }

        public virtual void OnInputTriggered(RacsNetInputTriggeredEvent ev)
        {
        }

        public virtual void OnFunctionKeyPressed(RacsNetKeyPressedEvent ev)
        {
        }

        #endregion

        #region Template Methods

        public override void OnNetworkReady()
        {
            // Nic nie rośbi
        }
        
        public override void OnStop()
        {
            Actions.StopPulseLedProcessing();
        }

        /// <summary>
        /// Subclasses that do not override this all fall back to Disconnected on a lost connection.
        /// </summary>
        public override void OnDeviceConnectionLost()
        {
            FSM.CurrentState = FSM.Disconnected;
        }


        #endregion
    }
}
