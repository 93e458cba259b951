/*
 * Holds a fixed, serializable snapshot of one device object: its kind, type text, index, name,
 * description, comment, default function and state. Every field is set once in the constructor and
 * exposed only through read-only properties, so a built instance never changes. The one derived
 * value is the state, which the constructor parses from the raw status text by reading just the
 * code before the first colon.
 */
using System;
using System.Linq;
using Dratara.Domain.Common;
using Dratara.Infrastructure.Communication.DeviceBus.Objects;
using Dratara.Infrastructure.Communication.Epso;
using Dratara.Infrastructure.Utils.Extensions;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    [Serializable]
    public class DeviceObjectInfo
    {
        private readonly DeviceObjectKind _kind;
        private readonly string _type;
        private readonly int _index;
        private readonly string _name;
        private readonly string _description;
        private readonly string _comment;
        private readonly EpsoObjectFunction _defaultFunction;
        private readonly ObjectState _state;

        public DeviceObjectInfo(DeviceObjectKind cls, string type, int index, string name, string description, string comment,
            EpsoObjectFunction defaultFunction, string statVal)
        {
            _kind = cls;
            _type = type;
            _index = index;
            _name = name;
            _description = description;
            _comment = comment;
            _defaultFunction = defaultFunction;
            _state = ParseObjectState(statVal);
        }

        /// <summary>
        /// Maps the status text to a state by its leading code. Null or empty text gives OK, and so
        /// does any code not listed. For example "OF:12" splits into "OF" and "12" and yields
        /// Offline, while "XY" yields OK.
        /// </summary>
        private ObjectState ParseObjectState(string statVal)
        {
            if (statVal.IsNullOrEmpty())
            {
                return ObjectState.OK;
            }

            // Only the first segment is inspected, and whatever follows the first colon is
            // ignored. Text with no colon is taken whole as the code.
            string[] opts = statVal.Split(new[] { ":" }, StringSplitOptions.None);
            if (opts.Any())
            {
                switch (opts[0])
                {
                    case "NO":
                        return ObjectState.NO;
                    case "OF":
                        return ObjectState.Offline;
                    case "FA":
                        return ObjectState.Failure;
                    case "RE":
                        return ObjectState.Read;
                    default:
                        return ObjectState.OK;
                }
            }
            return ObjectState.OK;
        }

        public DeviceObjectKind Kind
        {
            get { return _kind; }
        }

        public string Type
        {
            get { return _type; }
        }

        public int Index
        {
            get { return _index; }
        }

        public string Name
        {
            get { return _name; }
        }
        public string Description
        {
            get { return _description; }
        }

        public string Comment
        {
            get { return _comment; }
        }

        public EpsoObjectFunction DefaultFunction
        {
            get { return _defaultFunction; }
        }

        public ObjectState State
        {
            get { return _state; }
        }
    }
}
