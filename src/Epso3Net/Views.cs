using System;
using System.Collections.Generic;

namespace Dratara.Infrastructure.Communication.Epso3Net.Views
{
    /// <summary>
    /// One controller on the network as the transport shows it: its identity, its objects, and
    /// reads and writes of their properties.
    /// </summary>
    public interface IEpsoDeviceView
    {
        byte Id { get; }
        string DeviceIpPort { get; }
        string Firmware { get; }
        string Hardware { get; }
        string SerialNumber { get; }
        string Comment { get; }
        string Description { get; }
        int NumberOfObjects { get; }
        object ConnectionParameters { get; }
        IList<IEpsoObjectView> Objects { get; }

        bool Connect();
        bool Disconnect();
        bool IsConnected();

        /// <summary>
        /// Reads the device's identity.
        /// </summary>
        void UpdateDevice();

        /// <summary>
        /// Lists the device's objects into Objects, raising ObjectDiscovered for each.
        /// </summary>
        void Update();

        bool ReadObjectProperty(int objectIndex, string property, out string value);

        /// <summary>
        /// On failure the value holds the error text.
        /// </summary>
        bool SetObjectProperty(int objectIndex, string property, ref string value);

        event Action<int, string, string> OnObjectPropertyChanged;
        event Action<int, int> DataSendingFailed;
        event Action<int> DataSendingSucceeded;
        event Action<string> ObjectDiscovered;
    }

    public interface IEpsoObjectView
    {
        ObjectClassCode ClassCode { get; }
        string ObjectType { get; }
        int Index { get; }
        string Name { get; }
        string Description { get; }
        string Comment { get; }
        string DefaultFunction { get; }
        string StatVal { get; }
    }

    public enum ObjectClassCode
    {
        CLS_ADMIN,
        CLS_SYSTEM,
        CLS_INPUT,
        CLS_OUTPUT,
        CLS_DISPLAY,
        CLS_CDI,
        CLS_KEYPAD
    }

    /// <summary>
    /// An object's class, read from its name: the class prefix followed by the object's number,
    /// as in "IN1" or "DSP1".
    /// </summary>
    public class ObjectClass
    {
        private static readonly Dictionary<string, ObjectClassCode> Prefixes = new Dictionary<string, ObjectClassCode>
        {
            { "ADM", ObjectClassCode.CLS_ADMIN },
            { "SYS", ObjectClassCode.CLS_SYSTEM },
            { "IN", ObjectClassCode.CLS_INPUT },
            { "OUT", ObjectClassCode.CLS_OUTPUT },
            { "DSP", ObjectClassCode.CLS_DISPLAY },
            { "CDI", ObjectClassCode.CLS_CDI },
            { "KPD", ObjectClassCode.CLS_KEYPAD }
        };

        private readonly ObjectClassCode _code;

        private ObjectClass(ObjectClassCode code)
        {
            _code = code;
        }

        public ObjectClassCode Code
        {
            get { return _code; }
        }

        public static ObjectClass Parse(string objectName)
        {
            ObjectClassCode code;
            if (!Prefixes.TryGetValue(objectName.TrimEnd("0123456789".ToCharArray()), out code))
            {
                throw new ArgumentException("Unknown object class: " + objectName, "objectName");
            }
            return new ObjectClass(code);
        }
    }

    /// <summary>
    /// An object view filled from a record or from what a device lists.
    /// </summary>
    public class GenericObjectView : IEpsoObjectView
    {
        private readonly ObjectClassCode _classCode;
        private readonly int _index;

        public GenericObjectView(ObjectClass objectClass, int index)
        {
            _classCode = objectClass.Code;
            _index = index;
        }

        public ObjectClassCode ClassCode
        {
            get { return _classCode; }
        }

        public int Index
        {
            get { return _index; }
        }

        public string ObjectType { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Comment { get; set; }
        public string DefaultFunction { get; set; }
        public string StatVal { get; set; }
        public bool Reporting { get; set; }
        public int Position { get; set; }
    }
}
