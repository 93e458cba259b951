/*
 * Immutable record of one object property change: the object's index, the property name and the
 * new value as text. RacsNetDevice.OnObjectPropertyChanged builds one per view callback and hands
 * it to the event factory.
 */
namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    using System;

    public class DevicePropertyChangedEventArgs
    {
        private readonly int _index;
        private readonly string _propertyName;
        private readonly string _value;

        public DevicePropertyChangedEventArgs(
            int index, string propertyName, string value)
        {
            _index = index;
            _propertyName = propertyName;
            _value = value;
        }

        public int Index
        {
            get
            {
                return _index;
            }
        }

        public string PropertyName
        {
            get
            {
                return _propertyName;
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }
        }
    }
}
