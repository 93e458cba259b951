/*
 * Two commands that switch one output of one networked device: Execute resolves the device by the
 * target's address and the output by the target's description, logging an error and returning if
 * either is missing. The switch-on command also carries a pattern and a priority, fixed when it is
 * built, which it passes unchanged to the output.
 */
using System;
using Dratara.Infrastructure.Communication.DeviceBus.Objects;
using Dratara.Infrastructure.Utils.Extensions;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public class OutputSwitchOffCommand : DeviceCommand
    {
        public OutputSwitchOffCommand(INetwork network, DeviceCommandTarget target) : base(network, target)
        {

        }

        public override void Execute()
        {
            IRacsNetDevice device = Network.FindDevice(Target.DeviceAddress);
            if (device == null)
            {
                LogError("Output switch off. Device is disconneced. DeviceAddress: {0}.".FormatWith(Target.DeviceAddress));
                return;
            }

            IOutput output = device.FindOutputByDescription(Target.ObjectDescription);
            if (output == null)
            {
                LogError("Output switch off. Object not found. DeviceAddress: {0}. Object name: {1}".FormatWith(Target.DeviceAddress, Target.ObjectDescription));
                return;
            }

            output.SwitchOff();
        }
    }

    public class OutputSwitchOnCommand : DeviceCommand
    {
        private readonly string _pattern;
        /// <summary>
        /// The constructor defaults are an empty pattern and Low priority, the same defaults as the
        /// controller's SwitchOn, which forwards its own arguments here.
        /// </summary>
        private readonly OutputPriority _priority;

        public OutputSwitchOnCommand(
            INetwork network,
            DeviceCommandTarget target,
            string pattern = "",
            OutputPriority priority = OutputPriority.Low) : base(network, target)
        {
            _pattern = pattern;
            _priority = priority;
        }

        public override void Execute()
        {
            IRacsNetDevice device = Network.FindDevice(Target.DeviceAddress);
            if (device == null)
            {
                LogError("Output switch on. Device is disconneced. DeviceAddress: {0}.".FormatWith(Target.DeviceAddress));
                return;
            }

            // The output is resolved with FindOutputByDescription, the same call the switch-off
            // command uses, so both commands reach the same output for a given target.
            IOutput output = device.FindOutputByDescription(Target.ObjectDescription);
            if (output == null)
            {
                LogError("Output switch on. Object not found. DeviceAddress: {0}. Object name: {1}".FormatWith(Target.DeviceAddress, Target.ObjectDescription));
                return;
            }

            output.SwitchOn(_pattern, _priority);
        }
    }
}
