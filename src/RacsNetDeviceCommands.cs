/*
 * Provides a base for device commands, each carrying a network, a target descriptor and a fresh
 * identity. Subclasses implement Execute and report completion through RaiseCommandExecuted, which
 * invokes any Executed handlers. Equality and hashing rest only on the per-instance Guid, so two
 * commands with identical targets are still distinct.
 */
using System;
using Dratara.Infrastructure.Utils.Extensions;
using NLog;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public abstract class DeviceCommand : IDeviceCommand
    {
        protected readonly INetwork Network;
        protected readonly DeviceCommandTarget Target;

        protected readonly Guid Uid;

        protected DeviceCommand(INetwork network, DeviceCommandTarget target)
        {
            Network = network;
            Target = target;
            // A new Guid per instance makes Equals true in practice only for the same command
            // object, so collections find or remove commands by identity rather than by content.
            Uid = Guid.NewGuid();
        }

        public event DeviceCommandExecutedEventHandler Executed;

        public override string ToString()
        {
            return "Command: {0}. Target object: {1}".FormatWith(GetType().Name, Target.ObjectDescription);
        }

        /// <summary>
        /// The logger is looked up on each access by the runtime type's full name, so each subclass
        /// logs under its own name.
        /// </summary>
        private Logger Logger { get { return LogManager.GetLogger(GetType().FullName); } }

        protected virtual void LogInfo(string info) { Logger.Info(info); }
        protected virtual void LogWarn(string warn) { Logger.Warn(warn); }
        protected virtual void LogError(string error) { Logger.Error(error); }

        #region IDeviceCommand Members

        public abstract void Execute();

        #endregion
        protected void RaiseCommandExecuted(DeviceCommandResult result)
        {
            // With no handlers attached the result is simply dropped.
            if (Executed != null) Executed(this, result);
        }

        public override bool Equals(object obj)
        {
            var deviceCommand = obj as DeviceCommand;
            if (deviceCommand == null) return false;
            return deviceCommand.Uid.Equals(Uid);
        }

        public override int GetHashCode()
        {
            return Uid.GetHashCode();
        }
    }

    public class DeviceCommandTarget
    {
        private readonly string _deviceAddress;
        private readonly string _objectDescription;

        /// <summary>
        /// objectDescription defaults to an empty string, which ToString then prints as the target
        /// object.
        /// </summary>
        public DeviceCommandTarget(string deviceAddress, string objectDescription = "")
        {
            _deviceAddress = deviceAddress;
            _objectDescription = objectDescription;
        }

        public string DeviceAddress { get { return _deviceAddress; } }

        public string ObjectDescription { get { return _objectDescription; } }
    }
}
