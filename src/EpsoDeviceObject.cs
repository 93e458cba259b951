/*
 * Wraps one object of a device by pairing the protocol's object view with the device view that
 * owns it. Details are read fresh from the object view each time Info is used. Property reads and
 * writes go through the parent device, addressed by the object's index. Identity rests on the
 * description alone, so two wrappers with equal descriptions are equal and hash alike, even when
 * they belong to different devices.
 */
using NLog;
using Dratara.Infrastructure.Communication.DeviceBus;
using Dratara.Infrastructure.Communication.DeviceBus.Objects;
using Dratara.Infrastructure.Communication.Epso;
using Dratara.Infrastructure.Communication.Epso3Net.Views;
using Dratara.Infrastructure.Utils.Extensions;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public abstract class EpsoDeviceObject : IEpsoDeviceObject
    {
        protected readonly IEpsoObjectView InnerObject;
        protected readonly IEpsoDeviceView ParentDevice;

        protected EpsoDeviceObject(IEpsoObjectView innerObject, IEpsoDeviceView parentDevice)
        {
            InnerObject = innerObject;
            ParentDevice = parentDevice;
        }

        /// <summary>
        /// Builds a new DeviceObjectInfo on every call, so each use parses the state and the class
        /// code again. An unknown class code throws here.
        /// </summary>
        public DeviceObjectInfo Info
        {
            get
            {
                return new DeviceObjectInfo(DeviceObjectKindParser.ObjectKindFromEpsoClass(InnerObject.ClassCode),
                    InnerObject.ObjectType, InnerObject.Index, InnerObject.Name, InnerObject.Description, InnerObject.Comment, new EpsoObjectFunction(InnerObject.DefaultFunction), InnerObject.StatVal);
            }
        }

        public DeviceCommandResult ReadProperty(string property)
        {
            string propertyValue;
            var result = ParentDevice.ReadObjectProperty(Info.Index, property, out propertyValue);
            // The flag returned by the device call is negated before it is passed on with the read
            // value.
            return new DeviceCommandResult(propertyValue, !result);
        }

        public bool SetProperty(string property, string value)
        {
            return ParentDevice.SetObjectProperty(Info.Index, property, ref value);
        }

        protected virtual Logger Logger
        {
            get { return LogManager.GetLogger(GetType().FullName); }
        }

        public override bool Equals(object obj)
        {
            var other = obj as EpsoDeviceObject;
            if (other == null)
                return false;
            return Info.Description.Equals(other.Info.Description);
        }

        public override int GetHashCode()
        {
            return Info.Description.GetHashCode();
        }

        public override string ToString()
        {
            return "{0}/{1}".FormatWith(ParentDevice.DeviceIpPort, Info.Description);
        }
    }
}
