/*
 * Wraps single device actions as command objects: buzzer signals, display text and colours, and a
 * property read. Each command is built with the network and a target that holds a device address
 * and an object description, and it keeps any arguments in readonly fields. All the work happens
 * in Execute. Execute looks up the device by address, then looks up the buzzer, display or object
 * by description, and calls one method on it. A missing device or object is logged as an error,
 * nothing else happens, and no exception is thrown.
 */
using System.Drawing;
using Dratara.Infrastructure.Communication.DeviceBus.Objects;
using Dratara.Infrastructure.Communication.Epso3Net;
using Dratara.Infrastructure.Utils.Extensions;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    /// <summary>
    /// Sends a timed buzz with a repeat count. The other buzzer commands below send fixed signals
    /// and take no arguments of their own.
    /// </summary>
    public class BuzzerBuzzCommand: DeviceCommand
    {
        #region Consts

        /// <summary>
        /// Both values are captured at construction and passed unchanged to Buzzer.Buzz, which
        /// formats them into the written value. The repeat count is not checked here, so zero or a
        /// negative number reaches the buzzer as given.
        /// </summary>
        private readonly BuzzTime _buzzTime;
        private readonly int _repeatCount;

        #endregion

        #region .ctor

        /// <summary>
        /// The defaults give one long buzz, so new BuzzerBuzzCommand(network, target) behaves the
        /// same as passing BuzzTime.Long and 1.
        /// </summary>
        public BuzzerBuzzCommand(INetwork network, DeviceCommandTarget target, BuzzTime buzzTime = BuzzTime.Long, int repeatCount = 1)
            : base(network, target)
        {
            _buzzTime = buzzTime;
            _repeatCount = repeatCount;
        }

        #endregion

        #region Overrides of DeviceCommand

        public override void Execute()
        {
            // The device is looked up on every run, not at construction. The outcome therefore
            // depends on what the network holds when Execute runs, not when the command was built.
            var device = Network.FindDevice(Target.DeviceAddress);
            if (device == null)
            {
                // This error path ends Execute, so the buzzer lookup is skipped.
                LogError("Buzz. Device is disconneced. DeviceAddress: {0}.".FormatWith(Target.DeviceAddress));
            }
            else
            {
                // The search is within the found device only, by the target's description. A null
                // result, handled next, means that description names no buzzer on this device.
                var buzzer = device.FindBuzzer(Target.ObjectDescription);

                if (buzzer == null)
                {
                    LogError("Buzz. Object not found: Buzzer {0}. DeviceAddress: {1}.".FormatWith(Target.ObjectDescription, Target.DeviceAddress));
                }
                else
                {
                    // The buzzer turns time and count into one status-value write and logs its own
                    // success or failure. Nothing is reported back to this command.
                    buzzer.Buzz(_buzzTime, _repeatCount);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Uses the same lookup chain as BuzzerBuzzCommand and ends in the CONTINUE signal. Only the
    /// log prefix differs.
    /// </summary>
    public class BuzzerContinueCommand : DeviceCommand
    {
        public BuzzerContinueCommand(INetwork network, DeviceCommandTarget target)
            : base(network, target)
        {
        }

        #region Overrides of DeviceCommand

        public override void Execute()
        {
            var device = Network.FindDevice(Target.DeviceAddress);
            if (device == null)
            {
                LogError("Buzz (continue). Device is disconneced. DeviceAddress: {0}.".FormatWith(Target.DeviceAddress));
            }
            else
            {
                var buzzer = device.FindBuzzer(Target.ObjectDescription);

                if (buzzer == null)
                {
                    LogError("Buzz (continue). Object not found: Buzzer {0}. DeviceAddress: {1}.".FormatWith(Target.ObjectDescription, Target.DeviceAddress));
                }
                else
                {
                    buzzer.Continue();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Uses the same lookup chain as above and ends in the DENY signal.
    /// </summary>
    public class BuzzerDenyCommand : DeviceCommand
    {
        public BuzzerDenyCommand(INetwork network, DeviceCommandTarget target)
            : base(network, target)
        {
        }

        #region Overrides of DeviceCommand

        public override void Execute()
        {
            var device = Network.FindDevice(Target.DeviceAddress);
            if (device == null)
            {
                LogError("Buzz (deny). Device is disconneced. DeviceAddress: {0}.".FormatWith(Target.DeviceAddress));
            }
            else
            {
                var buzzer = device.FindBuzzer(Target.ObjectDescription);

                if (buzzer == null)
                {
                    LogError("Buzz (deny). Object not found: Buzzer {0}. DeviceAddress: {1}.".FormatWith(Target.ObjectDescription, Target.DeviceAddress));
                }
                else
                {
                    buzzer.Deny();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Uses the same lookup chain as above and ends in the ERROR signal.
    /// </summary>
    public class BuzzerErrorCommand: DeviceCommand
    {
        public BuzzerErrorCommand(INetwork network, DeviceCommandTarget target)
            : base(network, target)
        {
        }

        #region Overrides of DeviceCommand

        public override void Execute()
        {
            var device = Network.FindDevice(Target.DeviceAddress);
            if (device == null)
            {
                LogError("Buzz (error). Device is disconneced. DeviceAddress: {0}.".FormatWith(Target.DeviceAddress));
            }
            else
            {
                var buzzer = device.FindBuzzer(Target.ObjectDescription);

                if (buzzer == null)
                {
                    LogError("Buzz (error). Object not found: Buzzer {0}. DeviceAddress: {1}.".FormatWith(Target.ObjectDescription, Target.DeviceAddress));
                }
                else
                {
                    buzzer.Error();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Uses the same lookup chain as above and ends in the OK signal.
    /// </summary>
    public class BuzzerOkCommand : DeviceCommand
    {
        public BuzzerOkCommand(INetwork network, DeviceCommandTarget target)
            : base(network, target)
        {
        }

        #region Overrides of DeviceCommand

        public override void Execute()
        {
            var device = Network.FindDevice(Target.DeviceAddress);
            if (device == null)
            {
                LogError("Buzz (ok). Device is disconneced. DeviceAddress: {0}.".FormatWith(Target.DeviceAddress));
            }
            else
            {
                var buzzer = device.FindBuzzer(Target.ObjectDescription);

                if (buzzer == null)
                {
                    LogError("Buzz (ok). Object not found: Buzzer {0}. DeviceAddress: {1}.".FormatWith(Target.ObjectDescription, Target.DeviceAddress));
                }
                else
                {
                    buzzer.Ok();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// The display commands find their target with FindDisplayByDescription, so the description
    /// must name a display object on the device.
    /// </summary>
    public class DisplayClearTextCommand : DeviceCommand
    {
        #region .ctor

        public DisplayClearTextCommand(INetwork network, DeviceCommandTarget target)
            : base(network, target)
        {
        }

        #endregion

        #region Overrides of DeviceCommand

        public override void Execute()
        {
            var device = Network.FindDevice(Target.DeviceAddress);

            if (device == null)
            {
                LogError("Display clear text. Device is disconneced. DeviceAddress: {0}.".FormatWith(Target.DeviceAddress));
            }
            else
            {
                var display = device.FindDisplayByDescription(Target.ObjectDescription);

                if (display == null)
                {
                    LogError("Display clear text. Object not found. DeviceAddress: {0}. Object name: {1}".FormatWith(Target.DeviceAddress, Target.ObjectDescription));
                }
                else
                {
                    // Sends one clear command to the display as a single status-value write.
                    display.ClearText();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Sends only a background-colour command. Unlike the line-text path, the colour is passed
    /// through with no Color.Empty check at this level.
    /// </summary>
    public class DisplaySetBackgroundColorCommand : DeviceCommand
    {
        #region Consts

        private readonly Color _color;

        #endregion

        #region .ctor

        public DisplaySetBackgroundColorCommand(INetwork network, DeviceCommandTarget target, Color color)
            : base(network, target)
        {
            _color = color;
        }

        #endregion

        #region Overrides of DeviceCommand

        public override void Execute()
        {
            var device = Network.FindDevice(Target.DeviceAddress);

            if (device == null)
            {
                // This message has no prefix naming the action, so it reads the same as the ones
                // from DisplaySetTextColorCommand and ReadObjectPropertyCommand.
                LogError("Device is disconneced. DeviceAddress: {0}.".FormatWith(Target.DeviceAddress));
            }
            else
            {
                var display = device.FindDisplayByDescription(Target.ObjectDescription);

                if (display == null)
                {
                    LogError("Object not found. DeviceAddress: {0}. Object name: {1}".FormatWith(Target.DeviceAddress, Target.ObjectDescription));
                }
                else
                {
                    display.SetBackColor(_color);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Writes one numbered line with optional text and background colours. The display sends these
    /// ahead of the line text in a single write.
    /// </summary>
    public class DisplaySetLineTextCommand:DeviceCommand
    {
        #region Consts

        /// <summary>
        /// All four values go to Display.SetLineText in Execute. The two colours end up as set by
        /// the last constructor in the chain.
        /// </summary>
        private readonly int _lineNumber;
        private readonly string _text;
        private readonly Color _textColor;
        private readonly Color _backColor;

        #endregion

        #region .ctor

        /// <summary>
        /// The defaults are White text and Black background, so this form sends a text-colour
        /// command, a background command and the line.
        /// </summary>
        public DisplaySetLineTextCommand(INetwork network, DeviceCommandTarget target, int lineNumber, string text)
            : base(network, target)
        {
            _lineNumber = lineNumber;
            _text = text;
            _textColor = Color.White;
            _backColor = Color.Black;
        }

        /// <summary>
        /// Chains to the four-argument form, which sets White and Black, then overwrites the text
        /// colour while the background stays Black. Readonly fields may be assigned again inside a
        /// constructor, so the later assignment wins.
        /// </summary>
        public DisplaySetLineTextCommand(INetwork network, DeviceCommandTarget target, int lineNumber, string text, Color textColor)
            : this(network, target, lineNumber, text)
        {
            _lineNumber = lineNumber;
            _text = text;
            _textColor = textColor;
            _backColor = Color.Black;
        }

        /// <summary>
        /// Color.Empty as the text or background colour sends no command for that colour.
        /// </summary>
        public DisplaySetLineTextCommand(INetwork network, DeviceCommandTarget target, int lineNumber, string text, Color textColor, Color backColor)
            : this(network, target, lineNumber, text, textColor)
        {
            // Runs after both chained constructors. For example, with textColor Red and backColor
            // Color.Empty the fields go White/Black, then Red/Black, then Red/Empty, so Execute
            // sends a Red text command and no background command.
            _lineNumber = lineNumber;
            _text = text;
            _textColor = textColor;
            _backColor = backColor;
        }

        #endregion

        #region Overrides of DeviceCommand

        public override void Execute()
        {
            var device = Network.FindDevice(Target.DeviceAddress);

            if (device == null)
            {
                LogError("Displey. Set line text. Device is disconneced. DeviceAddress: {0}.".FormatWith(Target.DeviceAddress));
            }
            else
            {
                var display = device.FindDisplayByDescription(Target.ObjectDescription);

                if (display == null)
                {
                    LogError("Displey. Set line text. Object not found. DeviceAddress: {0}. Object name: {1}".FormatWith(Target.DeviceAddress, Target.ObjectDescription));
                }
                else
                {
                    // The display builds any colour commands and the line into one '|'-joined
                    // status-value write.
                    display.SetLineText(_lineNumber, _text, _textColor, _backColor);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Sends a single text-colour command, which Display.SetTextColor builds through
    /// DisplayCommands.
    /// </summary>
    public class DisplaySetTextColorCommand:DeviceCommand
    {
        #region Consts

        private readonly Color _color;

        #endregion

        #region .ctor

        public DisplaySetTextColorCommand(INetwork network, DeviceCommandTarget target, Color color)
            : base(network, target)
        {
            _color = color;
        }

        #endregion

        #region Overrides of DeviceCommand

        public override void Execute()
        {
            var device = Network.FindDevice(Target.DeviceAddress);

            if (device == null)
            {
                LogError("Device is disconneced. DeviceAddress: {0}.".FormatWith(Target.DeviceAddress));
            }
            else
            {
                var display = device.FindDisplayByDescription(Target.ObjectDescription);

                if (display == null)
                {
                    LogError("Object not found. DeviceAddress: {0}. Object name: {1}".FormatWith(Target.DeviceAddress, Target.ObjectDescription));
                }
                else
                {
                    display.SetTextColor(_color);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Passes a whole DisplayText to the display, which turns it into a string and may send it as
    /// several writes.
    /// </summary>
    public class DisplaySetTextCommand : DeviceCommand
    {
        private readonly DisplayText _text;
        #region .ctor

        public DisplaySetTextCommand(INetwork network, DeviceCommandTarget target, DisplayText text)
            : base(network, target)
        {
            _text = text;
        }

        #endregion

        #region Overrides of DeviceCommand

        public override void Execute()
        {
            var device = Network.FindDevice(Target.DeviceAddress);

            if (device == null)
            {
                LogError("Display. Set text. Device is disconneced. DeviceAddress: {0}.".FormatWith(Target.DeviceAddress));
            }
            else
            {
                var display = device.FindDisplayByDescription(Target.ObjectDescription);

                if (display == null)
                {
                    LogError("Display. Set text. Object not found. DeviceAddress: {0}. Object name: {1}".FormatWith(Target.DeviceAddress, Target.ObjectDescription));
                }
                else
                {
                    // The text's string form is split with SplitCommand(128) and each piece is
                    // written in order. A piece whose write returns false is logged, and the
                    // remaining pieces are still written.
                    display.SetText(_text);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// The only command here that yields a result: it reads one named property and hands the value
    /// on through RaiseCommandExecuted.
    /// </summary>
    public class ReadObjectPropertyCommand : DeviceCommand
    {
        #region Consts

        private readonly string _propertyName;

        #endregion

        #region .ctor

        public ReadObjectPropertyCommand(INetwork network, DeviceCommandTarget target, string propertyName)
            : base(network, target)
        {
            _propertyName = propertyName;
        }

        #endregion

        #region Overrides of DeviceCommand

        public override void Execute()
        {
            var device = Network.FindDevice(Target.DeviceAddress);

            if (device == null)
            {
                LogError("Device is disconneced. DeviceAddress: {0}.".FormatWith(Target.DeviceAddress));
            }
            else
            {
                // Uses the general FindObjectByDescription, so any object kind on the device can
                // be read, not only displays or buzzers.
                var deviceObject = device.FindObjectByDescription(Target.ObjectDescription);

                if (deviceObject == null)
                {
                    LogError("Object not found. DeviceAddress: {0}. Object name: {1}".FormatWith(Target.DeviceAddress, Target.ObjectDescription));
                }
                else
                {
                    // The property name is passed exactly as given at construction.
                    var result = deviceObject.ReadProperty(_propertyName);

                    // Raised only on success. When the device or object is missing, no executed
                    // event fires, so listeners get no result for that run.
                    RaiseCommandExecuted(result);
                }
            }
        }

        #endregion
    }
}
