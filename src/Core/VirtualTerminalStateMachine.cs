/*
 * Routes a terminal's four events to whichever state object is current. States reach the machine
 * through FSM, switch states by assigning FSM.CurrentState, and ask for the licence through
 * Actions.IsAllowedByLicense. Setting a state first runs the old state's OnStop. A subclass must
 * set CurrentState before any event arrives, because the forwarding methods call the current state
 * without a null check.
 */
namespace Dratara.Infrastructure.VirtualController.Core
{
    using Dratara.Infrastructure.Licensing.Validation;
    using Dratara.Racs.Domain.MainModule.Entities;

    /// <summary>
    /// Events a terminal reacts to; both the state machine and its states take them.
    /// </summary>
    public interface IVirtualTerminalEvents
    {
        void OnNetworkReady();
        void OnStop();
        void OnDeviceConnectionLost();
        void OnDeviceConnectionRestored();
    }

    public interface IVirtualTerminalActions
    {
        bool IsAllowedByLicense { get; }
    }

    public interface IVirtualTerminalStateMachine
    {
        IVirtualTerminalEvents CurrentState { get; set; }
        IVirtualTerminalEvents Disconnected { get; }
        IVirtualTerminalEvents LicenseCheck { get; }
    }

    /// <summary>
    /// Runs one terminal: forwards the terminal events to the current state and answers the
    /// licence question through the validator. Leaving a state runs its OnStop.
    /// </summary>
    public abstract class VirtualTerminalStateMachine : IVirtualTerminalStateMachine, IVirtualTerminalEvents, IVirtualTerminalActions
    {
        private readonly VirtualTerminal _virtualTerminal;
        private readonly IVirtualController _virtualController;
        private readonly ILicenseValidator _licenseValidator;
        /// <summary>
        /// Stays null until a subclass assigns CurrentState.
        /// </summary>
        private IVirtualTerminalEvents _currentState;

        protected VirtualTerminalStateMachine(VirtualTerminal virtualTerminal, IVirtualController virtualController, ILicenseValidator licenseValidator)
        {
            _virtualTerminal = virtualTerminal;
            _virtualController = virtualController;
            _licenseValidator = licenseValidator;
        }

        public VirtualTerminal VirtualTerminal
        {
            get { return _virtualTerminal; }
        }

        public IVirtualController VirtualController
        {
            get { return _virtualController; }
        }

        public IVirtualTerminalEvents CurrentState
        {
            get { return _currentState; }
            set { SetCurrentState(value); }
        }

        public abstract IVirtualTerminalEvents Disconnected { get; }

        public abstract IVirtualTerminalEvents LicenseCheck { get; }

        /// <summary>
        /// There is no equality check. Moving from LicenseCheck to Disconnected runs
        /// LicenseCheck.OnStop and then stores Disconnected, and assigning the current state again
        /// also runs its own OnStop.
        /// </summary>
        protected void SetCurrentState(IVirtualTerminalEvents state)
        {
            if (_currentState != null)
            {
                _currentState.OnStop();
            }
            _currentState = state;
        }

        public bool IsAllowedByLicense
        {
            // Calls the validator on every read, so a change in the licence shows up the next time
            // a state asks.
            get { return _licenseValidator.IsValid(); }
        }

        public void OnNetworkReady()
        {
            _currentState.OnNetworkReady();
        }

        /// <summary>
        /// Forwards the stop to the current state only. The state stays set, so later events still
        /// reach it.
        /// </summary>
        public void OnStop()
        {
            _currentState.OnStop();
        }

        public void OnDeviceConnectionLost()
        {
            _currentState.OnDeviceConnectionLost();
        }

        public void OnDeviceConnectionRestored()
        {
            _currentState.OnDeviceConnectionRestored();
        }
    }

    /// <summary>
    /// Base of the terminal states: every event does nothing unless a state overrides it.
    /// </summary>
    public abstract class VirtualTerminalState : IVirtualTerminalEvents
    {
        private readonly IVirtualTerminalStateMachine _fsm;
        private readonly IVirtualTerminalActions _actions;

        /// <summary>
        /// Both references are kept for the state's whole life; ExampleTerminal passes the same
        /// object for both.
        /// </summary>
        protected VirtualTerminalState(IVirtualTerminalStateMachine fsm, IVirtualTerminalActions actions)
        {
            _fsm = fsm;
            _actions = actions;
        }

        protected IVirtualTerminalStateMachine FSM
        {
            get { return _fsm; }
        }

        protected IVirtualTerminalActions Actions
        {
            get { return _actions; }
        }

        /// <summary>
        /// Every event is a no-op here, so a state handles only the events it overrides.
        /// </summary>
        public virtual void OnNetworkReady()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDeviceConnectionLost()
        {
        }

        public virtual void OnDeviceConnectionRestored()
        {
        }
    }
}
