/*
 * Abstract RACS terminal state machine that also implements the terminal's actions. Each action
 * reads the configured display, buzzer, LED or output from the VirtualTerminal, then forwards a
 * command to the virtual controller with that object's device address and description. Incoming
 * events go to the current state, which calls these actions back through its Actions accessor. An
 * action whose device object is not configured does nothing. Output switching runs on a background
 * task, and the finders look up configured function keys and inputs.
 */
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Dratara.Infrastructure.Communication.DeviceBus.Objects;
using Dratara.Infrastructure.Communication.Epso;
using Dratara.Infrastructure.Licensing.Validation;
using Dratara.Infrastructure.VirtualController.Core;
using Dratara.Racs.Domain.MainModule.Entities;
using KeyCodes = Dratara.Infrastructure.Communication.Epso.KeyCodes;
using OutputPriority = Dratara.Infrastructure.Communication.DeviceBus.Objects.OutputPriority;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public abstract class RacsNetVirtualTerminalStateMachine : VirtualTerminalStateMachine, IRacsNetVirtualTerminalStateMachine
    {
        #region Constructors

        protected RacsNetVirtualTerminalStateMachine(VirtualTerminal virtualTerminal,
                                                      IVirtualController virtualController,
                                                      ILicenseValidator licenseValidator)
            : base(virtualTerminal, virtualController, licenseValidator)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// The getter casts the base state, so a base state that is not a RACS state reads as null;
        /// the setter goes through the base SetCurrentState.
        /// </summary>
        public new IRacsNetVirtualTerminalState CurrentState
        {
            get => base.CurrentState as IRacsNetVirtualTerminalState;
            set => base.SetCurrentState(value);
        }

        /// <summary>
        /// Casts to the RACS controller; if the injected controller is of another kind this is
        /// null, and any action that reaches a controller call throws NullReferenceException.
        /// </summary>
        public new IRacsNetVirtualController VirtualController => base.VirtualController as IRacsNetVirtualController;

        #endregion

        #region Events

        /// <summary>
        /// The event methods forward to the current state. A null state, or one that is not an
        /// IRacsNetVirtualTerminalState, throws NullReferenceException.
        /// </summary>
        public void OnFactorRead(EpsoCredentialDataInputStatusValue value)
        {
            CurrentState.OnFactorRead(value);
        }

        public void OnKeyPressed(EpsoKeypadStatusValue value)
        {
            CurrentState.OnKeyPressed(value);
        }

        public void OnInputTriggered(RacsNetInputTriggeredEvent ev)
        {
            CurrentState.OnInputTriggered(ev);
        }

        #endregion

        #region Actions

        #region Display Actions

        /// <summary>
        /// Sends the whole text to the terminal's display; with no display configured, the text is
        /// dropped without error.
        /// </summary>
        protected void DisplayText(DisplayText text)
        {
            if (VirtualTerminal.Display != null)
            {
                var deviceAddress = VirtualTerminal.Display.DeviceAddress;
                var description = VirtualTerminal.Display.Description;
                VirtualController.SetDisplayText(deviceAddress, description, text);
            }
        }

        /// <summary>
        /// Single-line variant that always uses a black background, with the same no-display skip.
        /// </summary>
        protected void DisplayLineText(int lineNumber, string text, Color color)
        {
            if (VirtualTerminal.Display != null)
            {
                var deviceAddress = VirtualTerminal.Display.DeviceAddress;
                var description = VirtualTerminal.Display.Description;
                VirtualController.SetDisplayLineText(deviceAddress, description, lineNumber, text, color, Color.Black);
            }
        }

        /// <summary>
        /// Same as the overload above, but the caller picks the background colour.
        /// </summary>
        protected void DisplayLineText(int lineNumber, string text, Color color, Color backColor)
        {
            if (VirtualTerminal.Display != null)
            {
                var deviceAddress = VirtualTerminal.Display.DeviceAddress;
                var description = VirtualTerminal.Display.Description;
                VirtualController.SetDisplayLineText(deviceAddress, description, lineNumber, text, color, backColor);
            }
        }

        #endregion

        #region Buzzer Actions

        /// <summary>
        /// Goes through the private Buzz with BuzzTime.SHORT; repeatCount reaches the controller
        /// unchanged, so 3 is passed on as 3.
        /// </summary>
        public void ShortBuzz(int repeatCount = 1)
        {
            Buzz(BuzzTime.SHORT, repeatCount);
        }

        /// <summary>
        /// Error, Ok, Deny and Continue each send one named signal to the terminal's buzzer, and
        /// each is skipped silently when no buzzer is configured.
        /// </summary>
        public void ErrorBuzz()
        {
            if (VirtualTerminal.Buzzer != null)
            {
                var deviceAddress = VirtualTerminal.Buzzer.DeviceAddress;
                var description = VirtualTerminal.Buzzer.Description;
                VirtualController.Error(deviceAddress, description);
            }
        }

        public void OkBuzz()
        {
            if (VirtualTerminal.Buzzer != null)
            {
                var deviceAddress = VirtualTerminal.Buzzer.DeviceAddress;
                var description = VirtualTerminal.Buzzer.Description;
                VirtualController.Ok(deviceAddress, description);
            }
        }

        public void DenyBuzz()
        {
            if (VirtualTerminal.Buzzer != null)
            {
                var deviceAddress = VirtualTerminal.Buzzer.DeviceAddress;
                var description = VirtualTerminal.Buzzer.Description;
                VirtualController.Deny(deviceAddress, description);
            }
        }

        public void ContinueBuzz()
        {
            if (VirtualTerminal.Buzzer != null)
            {
                var deviceAddress = VirtualTerminal.Buzzer.DeviceAddress;
                var description = VirtualTerminal.Buzzer.Description;
                VirtualController.Continue(deviceAddress, description);
            }
        }

        /// <summary>
        /// Used by ShortBuzz; the only buzzer path here that picks a buzz time and repeat count.
        /// </summary>
        private void Buzz(BuzzTime time, int repeatCount = 1)
        {
            if (VirtualTerminal.Buzzer != null)
            {
                var deviceAddress = VirtualTerminal.Buzzer.DeviceAddress;
                var description = VirtualTerminal.Buzzer.Description;
                VirtualController.Buzz(deviceAddress, description, time, repeatCount);
            }
        }

        #endregion

        #region LED Actions

        /// <summary>
        /// Starts pulsing the processing LED; the base state's OnStop stops it again through
        /// StopPulseLedProcessing.
        /// </summary>
        public void StartPulseLedProcessing()
        {
            if (VirtualTerminal.LedProcessing != null)
            {
                var deviceAddress = VirtualTerminal.LedProcessing.DeviceAddress;
                var description = VirtualTerminal.LedProcessing.Description;
                VirtualController.StartPulse(deviceAddress, description);
            }
        }

        public void StopPulseLedProcessing()
        {
            if (VirtualTerminal.LedProcessing != null)
            {
                var deviceAddress = VirtualTerminal.LedProcessing.DeviceAddress;
                var description = VirtualTerminal.LedProcessing.Description;
                VirtualController.StopPulse(deviceAddress, description);
            }
        }

        /// <summary>
        /// The success and error LEDs use plain on/off controller commands, each guarded by its own
        /// configured LED.
        /// </summary>
        public void SwitchOnLedSuccess()
        {
            if (VirtualTerminal.LedSuccess != null)
            {
                var deviceAddress = VirtualTerminal.LedSuccess.DeviceAddress;
                var description = VirtualTerminal.LedSuccess.Description;
                VirtualController.SwitchOnLed(deviceAddress, description);
            }
        }

        public void SwitchOffLedSuccess()
        {
            if (VirtualTerminal.LedSuccess != null)
            {
                var deviceAddress = VirtualTerminal.LedSuccess.DeviceAddress;
                var description = VirtualTerminal.LedSuccess.Description;
                VirtualController.SwitchOffLed(deviceAddress, description);
            }
        }

        public void SwitchOnLedError()
        {
            if (VirtualTerminal.LedError != null)
            {
                var deviceAddress = VirtualTerminal.LedError.DeviceAddress;
                var description = VirtualTerminal.LedError.Description;
                VirtualController.SwitchOnLed(deviceAddress, description);
            }
        }

        public void SwitchOffLedError()
        {
            if (VirtualTerminal.LedError != null)
            {
                var deviceAddress = VirtualTerminal.LedError.DeviceAddress;
                var description = VirtualTerminal.LedError.Description;
                VirtualController.SwitchOffLed(deviceAddress, description);
            }
        }

        #endregion

        #region Output Actions

        /// <summary>
        /// Returns at once: the lookup and controller calls run on a thread-pool task, so the
        /// caller is not blocked, and an exception inside the task does not reach the caller.
        /// </summary>
        public void SwitchOnOutputs(int functionCode)
        {
            Task.Factory.StartNew(() =>
            {
                // Matching outputs are switched in ascending Priority, so priorities 3, 1, 2 run
                // as 1, 2, 3, and ties keep configuration order. ToList takes the snapshot before
                // the first command is sent.
                var outputs = VirtualTerminal.Outputs
                                                .Where(o => o.FunctionCode == functionCode)
                                                .OrderBy(o => o.Priority)
                                                .ToList();
                
                foreach (var output in outputs)
                {
                    // Outputs are addressed by their device's ExternalAddress, whereas display,
                    // buzzer and LEDs use DeviceAddress. A null DeviceObject or Device throws
                    // inside the task and ends the loop early.
                    var devAddress = output.DeviceObject.Device.ExternalAddress;
                    var devDescription = output.DeviceObject.Description;
                    var pattern = output.GetPattern();
                    // The stored integer is cast straight to OutputPriority; a value outside the
                    // enum's members passes through unchecked.
                    var priority = (OutputPriority)output.Priority;
                    VirtualController.SwitchOn(devAddress, devDescription, pattern, priority);
                }
            });
        }

        /// <summary>
        /// Also runs on a background task. Unlike switching on, only matching outputs whose
        /// TriggeringMode is 2 are switched off, and the other matching outputs are left as they
        /// are.
        /// </summary>
        public void SwitchOffOutputs(int functionCode)
        {
            Task.Factory.StartNew(() =>
            {
                var outputs = VirtualTerminal.Outputs
                                                .Where(o => (o.FunctionCode == functionCode) && (o.TriggeringMode == 2))
                                                .OrderBy(o => o.Priority)
                                                .ToList();
                
                foreach (var output in outputs)
                {
                    var devAddress = output.DeviceObject.Device.ExternalAddress;
                    var devDescription = output.DeviceObject.Description;
                    VirtualController.SwitchOff(devAddress, devDescription);
                }
            });
        }

        #endregion

        #region Finders

        /// <summary>
        /// Compares the key code as a short. When several keys share a code the first match wins,
        /// and null comes back when none matches.
        /// </summary>
        public VirtualTerminalFunctionKey FindFunctionByKey(KeyCodes functionKeyCode)
        {
            return VirtualTerminal.FunctionKeys.FirstOrDefault(fk => fk.KeyCode == (short)functionKeyCode);
        }
        
        /// <summary>
        /// Case-sensitive, ordinal match on the input's object description; returns null when none
        /// matches, and an input with a null DeviceObject or Description throws.
        /// </summary>
        public VirtualTerminalInput FindFunctionByInput(string objDescription)
        {
            return VirtualTerminal.Inputs.FirstOrDefault(input => input.DeviceObject.Description.Equals(objDescription));
        }

        #endregion

        #region License Actions

        /// <summary>
        /// Builds four lines: two heading lines in white on DodgerBlue, a status line and an empty
        /// fourth line. The license-check state shows this before it queries the license.
        /// </summary>
        public void DisplayLicenseCheckingScreen()
        {
            var text = new DisplayText();
            text.SetLine(1, "Weryfikacja", Color.White, Color.DodgerBlue, false);
            text.SetLine(2, "licencji", Color.White, Color.DodgerBlue, false);
            text.SetLine(3, "W trakcie", false);
            text.SetLine(4, "", false);
            DisplayText(text);
        }
        
        /// <summary>
        /// Same heading as the checking screen, with the status line in red; the license-check
        /// state shows it on refusal and does not move on, so it stays on screen.
        /// </summary>
        public void DisplayLicenseCheckingErrorScreen()
        {
            var text = new DisplayText();
            text.SetLine(1, "Weryfikacja", Color.White, Color.DodgerBlue, false);
            text.SetLine(2, "licencji", Color.White, Color.DodgerBlue, false);
            text.SetLine(3, "Błąd", DisplayColor.RED, false);
            text.SetLine(4, "", false);
            DisplayText(text);
        }

        #endregion
        
        #endregion
    }
}
