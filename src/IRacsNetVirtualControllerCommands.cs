/*
 * Commands a virtual controller runs on device objects. Each command is addressed by a device
 * address string and an object description. They cover display text and colours, buzzer signals,
 * LED pulsing and switching, general outputs, and reading an input's status.
 * RacsNetVirtualTerminalStateMachine calls them with the address and description configured for a
 * terminal's display, buzzer, LEDs and outputs.
 */
using System.Drawing;
using Dratara.Infrastructure.Communication.DeviceBus.Objects;
using Dratara.Infrastructure.Communication.Epso;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public interface IRacsNetVirtualControllerCommands
    {
        void SetDisplayTextColor(string addressAndPort, string objectDescription, Color color);
        void SetDisplayBackgroundColor(string addressAndPort, string objectDescription, Color color);
        void SetDisplayLineText(string addressAndPort, string objectDescription, int lineNumber, string text);
        void SetDisplayLineText(string addressAndPort, string objectDescription, int lineNumber, string text, Color textColor, Color backColor);
        void SetDisplayText(string addressAndPort, string objectDescription, DisplayText text);
        void ClearDisplayText(string addressAndPort, string objectDescription);
        /// <summary>
        /// With no optional arguments a caller gets BuzzTime.DEFAULT sounded once; ShortBuzz in the
        /// state machine passes BuzzTime.SHORT instead.
        /// </summary>
        void Buzz(string addressAndPort, string objectDescription, BuzzTime buzzTime = BuzzTime.DEFAULT, int repeatCount = 1);
        void Ok(string addressAndPort, string objectDescription);
        void Error(string addressAndPort, string objectDescription);
        void Deny(string addressAndPort, string objectDescription);
        void Continue(string addressAndPort, string objectDescription);
        void StartPulse(string address, string objectDescription);
        void StopPulse(string address, string objectDescription);
        void SwitchOnLed(string address, string objectDescription);
        void SwitchOffLed(string address, string objectDescription);
        /// <summary>
        /// Priority defaults to Normal; the state machine passes each output's own stored pattern
        /// and priority.
        /// </summary>
        void SwitchOn(string addressAndPort, string objectDescription, string pattern = "", OutputPriority priority = OutputPriority.Normal);
        void SwitchOff(string addressAndPort, string objectDescription);

        EpsoInputStatusValue GetInputValue(string addressAndPort, string objectDescription);
    }
}
