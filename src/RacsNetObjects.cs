/*
 * Binds device objects to the status-value property of their parent device. Each action builds a
 * text value and writes it with ParentDevice.SetObjectProperty at the object's index. Display
 * builds text, colour and clear commands, joining several with '|' into one write; Buzzer and Led
 * send named signals and inherit on and off from Output. The value is passed by ref, and on
 * failure what comes back in it is logged as the error, so each writer keeps a copy of the sent
 * value for its log line. Failures are logged, not thrown.
 */
using System.Drawing;
using Dratara.Domain.Common;
using Dratara.Infrastructure.Communication.Epso3Net.Views;
using Dratara.Infrastructure.Communication.DeviceBus.Objects;
using Dratara.Infrastructure.Utils.Extensions;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public class Display : EpsoDeviceObject, IDisplay
    {
        #region .ctor

        public Display(IEpsoObjectView internalDeviceObject, IEpsoDeviceView parentDevice)
            : base(internalDeviceObject, parentDevice)
        {
        }

        #endregion

        #region IDisplay Members

        public void SetLineText(int lineNumber, string text)
        {
            SetObjectProperty("@{0}{1}".FormatWith(lineNumber, text));
        }

        public void SetLineText(int lineNumber, string text, Color textColor)
        {
            var textBuilder = new System.Text.StringBuilder();

            // Color.Empty skips the colour command. Any other colour is written first, followed by
            // '|', so the display gets both parts in one write, as in "<text colour
            // command>|@1Hi".
            if (textColor != Color.Empty)
            {
                textBuilder.Append(DisplayCommands.CreateSetTextColorCommand(textColor));
                textBuilder.Append("|");
            }

            textBuilder.Append("@{0}{1}".FormatWith(lineNumber, text));

            SetObjectProperty(textBuilder.ToString());
        }

        public void SetLineText(int lineNumber, string text, Color textColor, Color backColor)
        {
            var textBuilder = new System.Text.StringBuilder();

            if (textColor != Color.Empty)
            {
                textBuilder.Append(DisplayCommands.CreateSetTextColorCommand(textColor));
                textBuilder.Append("|");
            }

            // As with the text colour, Color.Empty adds no background command, so the line keeps
            // whatever background the display already has.
            if (backColor != Color.Empty)
            {
                textBuilder.Append(DisplayCommands.CreateSetBackColorCommand(backColor));
                textBuilder.Append("|");
            }

            // The line part always comes last, after any colour commands.
            textBuilder.Append("@{0}{1}".FormatWith(lineNumber, text));

            SetObjectProperty(textBuilder.ToString());
        }

        /// <summary>
        /// No Color.Empty check is made; the colour goes to DisplayCommands as given.
        /// </summary>
        public void SetTextColor(Color color)
        {
            SetObjectProperty(DisplayCommands.CreateSetTextColorCommand(color));
        }

        public void SetBackColor(Color color)
        {
            SetObjectProperty(DisplayCommands.CreateSetBackColorCommand(color));
        }

        public void ClearText()
        {
            SetObjectProperty(DisplayCommands.CreateClearTextCommand());
        }

        public void SetText(DisplayText text)
        {
            // Each piece from SplitCommand is sent as its own write in order, so a long text costs
            // several round trips, and a failed piece does not stop the rest.
            var commands = text.ToString().SplitCommand(128);
            commands.ForEach(SetObjectProperty);
        }

        #endregion

        #region Privates

        private void SetObjectProperty(string value)
        {
            // The value is copied before the call because on failure the ref argument is logged as
            // the error text. The copy keeps the sent value for both log lines.
            var copyValue = value;
            if (ParentDevice.SetObjectProperty(Info.Index, DeviceObjectProperty.STATUS_VALUE, ref value))
            {
                LogTrace(copyValue);
            }
            else
            {
                LogError(copyValue, value);
            }
        }

        private void LogTrace(string value)
        {
            Logger.Trace("{0}:Display success: {1}".FormatWith(this, value));
        }

        private void LogError(string value, string error)
        {
            Logger.Error("{0}:Display error: {1}. Error: {2}".FormatWith(this, value, error));
        }

        #endregion
    }

    /// <summary>
    /// An output whose default function is a buzzer. Each signal is one SV write; Buzz writes
    /// "BUZZ:{time}:{repeat count}" with the time as its enum value.
    /// </summary>
    public class Buzzer : Output, IBuzzer
    {
        #region .ctor

        public Buzzer(IEpsoObjectView innerObject, IEpsoDeviceView parentDevice)
            : base(innerObject, parentDevice)
        {
        }

        #endregion

        #region IBuzzer Members

        /// <summary>
        /// The D format writes the enum as its decimal number, and the count is written as given.
        /// For example, repeatCount 3 gives "BUZZ:", then that number, then ":3".
        /// </summary>
        public void Buzz(BuzzTime buzzTime, int repeatCount)
        {
            SetSignal("BUZZ:{0:D}:{1}".FormatWith(buzzTime, repeatCount));
        }

        public void Ok()
        {
            SetSignal("OK");
        }

        public void Error()
        {
            SetSignal("ERROR");
        }

        public void Deny()
        {
            SetSignal("DENY");
        }

        public void Continue()
        {
            SetSignal("CONTINUE");
        }

        #endregion

        /// <summary>
        /// The signal is copied first for the same reason as in Display.SetObjectProperty: on
        /// failure, epsoValue is logged as the error.
        /// </summary>
        private void SetSignal(string epsoValue)
        {
            var signal = epsoValue;
            if (ParentDevice.SetObjectProperty(Info.Index, DeviceObjectProperty.STATUS_VALUE, ref epsoValue))
            {
                Logger.Trace("{0}: Buzz success: {1}".FormatWith(this, signal));
            }
            else
            {
                Logger.Error("{0}: Buzz error: {1}. Error: {2}".FormatWith(this, signal, epsoValue));
            }
        }
    }

    /// <summary>
    /// A credential data input (reader).
    /// </summary>
    public class Cdi : EpsoDeviceObject
    {
        public Cdi(IEpsoObjectView innerObject, IEpsoDeviceView parentDevice)
            : base(innerObject, parentDevice)
        {
        }
    }

    /// <summary>
    /// An admin or system object, read and written only through its properties.
    /// </summary>
    public class GeneralEpsoDeviceObject : EpsoDeviceObject
    {
        public GeneralEpsoDeviceObject(IEpsoObjectView innerObject, IEpsoDeviceView parentDevice)
            : base(innerObject, parentDevice)
        {
        }
    }

    /// <summary>
    /// Input and Keypad add nothing beyond the base constructor.
    /// </summary>
    public class Input:EpsoDeviceObject, IInput
    {
        #region .ctor

        public Input(IEpsoObjectView innerObject, IEpsoDeviceView parentDevice)
            : base(innerObject, parentDevice)
        {
        }

        #endregion
    }

    public class Keypad : EpsoDeviceObject, IKeypad
    {
        #region .ctor

        public Keypad(IEpsoObjectView innerObject, IEpsoDeviceView parentDevice)
            : base(innerObject, parentDevice)
        {
        }

        #endregion
    }

    /// <summary>
    /// An output that can also pulse. StartPulse writes "PULSING", although its log lines say "PU".
    /// </summary>
    public class Led : Output, ILed
    {
        #region .ctor

        public Led(IEpsoObjectView innerObject, IEpsoDeviceView parentDevice)
            : base(innerObject, parentDevice)
        {
        }

        #endregion

        #region ILed Members

        public void StartPulse()
        {
            var epsoValue = "PULSING";

            Logger.Trace("{0}: Start blink: PU".FormatWith(this));

            if (ParentDevice.SetObjectProperty(Info.Index, DeviceObjectProperty.STATUS_VALUE, ref epsoValue))
            {
                Logger.Trace("{0}: Start blink success: PU".FormatWith(this));
            }
            else
            {
                Logger.Error("{0}: Start blink error: PU. Error: {1}".FormatWith(this, epsoValue));
            }
        }

        /// <summary>
        /// Stopping writes "0" through SwitchOff, so the LED ends up off, not in whatever state it
        /// had before pulsing.
        /// </summary>
        public void StopPulse()
        {
            SwitchOff();
        }

        #endregion
    }

    /// <summary>
    /// Base for Led and Buzzer. On and off are each a single status-value write.
    /// </summary>
    public class Output:EpsoDeviceObject, IOutput
    {
        #region .ctor

        public Output(IEpsoObjectView innerObject, IEpsoDeviceView parentDevice)
            : base(innerObject, parentDevice)
        {
        }

        #endregion

        #region IOutput Members

        public void SwitchOn(string pattern="", OutputPriority priority=OutputPriority.Normal)
        {
            // An empty pattern becomes "1", and the priority follows a '/', formatted with X as
            // its enum value in hexadecimal. For example, pattern "101" gives "101/" followed by
            // that hex value.
            var epsoValue = "{0}/{1:X}".FormatWith(pattern.IsNullOrEmpty() ? "1" : pattern, priority);

            if (ParentDevice.SetObjectProperty(Info.Index, DeviceObjectProperty.STATUS_VALUE, ref epsoValue))
            {
                Logger.Trace("{0}: Switch on success".FormatWith(this));
            }
            else
            {
                Logger.Error("{0}: Switch on error. Error: {1}".FormatWith(this, epsoValue));
            }
        }

        public void SwitchOff()
        {
            // Off is the plain value "0", with no priority part.
            var epsoValue = "0";

            if (ParentDevice.SetObjectProperty(Info.Index, DeviceObjectProperty.STATUS_VALUE, ref epsoValue))
            {
                Logger.Trace("{0}: Switch off success".FormatWith(this));
            }
            else
            {
                Logger.Error("{0}: Switch off error. Error: {1}".FormatWith(this, epsoValue));
            }
        }

        #endregion
    }
}
