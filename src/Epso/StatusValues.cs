using Dratara.Infrastructure.Communication.DeviceBus.Objects;

namespace Dratara.Infrastructure.Communication.Epso
{
    /// <summary>
    /// An input's status value (SV) as the device sends it. Two values are equal when their
    /// texts are.
    /// </summary>
    public class EpsoInputStatusValue : IDeviceObjectValue
    {
        private readonly string _presentValue;

        public EpsoInputStatusValue(string statusValue)
        {
            _presentValue = statusValue;
        }

        public string PresentValue
        {
            get { return _presentValue; }
        }

        public override bool Equals(object obj)
        {
            var other = obj as EpsoInputStatusValue;
            return other != null && string.Equals(_presentValue, other._presentValue);
        }

        public override int GetHashCode()
        {
            return (_presentValue ?? string.Empty).GetHashCode();
        }

        public override string ToString()
        {
            return _presentValue;
        }
    }

    /// <summary>
    /// A reader's status value: "type:class:value", the credential's type and class and the data
    /// read. The value part may hold further ':'.
    /// </summary>
    public class EpsoCredentialDataInputStatusValue : IDeviceObjectValue
    {
        private readonly string _type;
        private readonly string _class;
        private readonly string _statusValue;

        public EpsoCredentialDataInputStatusValue(string statusValue)
        {
            var parts = statusValue.Split(new[] { ':' }, 3);
            _type = parts[0];
            _class = parts[1];
            _statusValue = parts[2];
        }

        public string Type
        {
            get { return _type; }
        }

        public string Class
        {
            get { return _class; }
        }

        public string StatusValue
        {
            get { return _statusValue; }
        }

        public override string ToString()
        {
            return _type + ":" + _class + ":" + _statusValue;
        }
    }

    /// <summary>
    /// A keypad's status value: the key or keys pressed, as the device sends them.
    /// </summary>
    public class EpsoKeypadStatusValue : IDeviceObjectValue
    {
        private readonly string _presentValue;

        public EpsoKeypadStatusValue(string statusValue)
        {
            _presentValue = statusValue;
        }

        public string PresentValue
        {
            get { return _presentValue; }
        }

        public override string ToString()
        {
            return _presentValue;
        }
    }

    /// <summary>
    /// Codes of the terminal's function keys.
    /// </summary>
    public enum KeyCodes : short
    {
        F1 = 1,
        F2,
        F3,
        F4
    }
}
