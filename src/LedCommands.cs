/*
 * Four commands that each act on one LED of one networked device: Execute looks up the device by
 * the target's address, then the LED on that device by the target's object description, and calls
 * a single LED operation (start pulse, stop pulse, switch off or switch on). If either lookup
 * gives null, the command logs an error naming what was missing and returns without touching
 * anything. The controller below builds these commands from its network and a target and puts them
 * on its queue. Execute therefore runs later on the controller's command thread, not on the thread
 * that asked for it.
 */
using System;
using Dratara.Infrastructure.Utils.Extensions;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public class LedStartPulseCommand : DeviceCommand
    {
        /// <summary>
        /// Holds no state of its own; the network and target go to the base class, and Execute
        /// reads them back through Network and Target.
        /// </summary>
        public LedStartPulseCommand(INetwork network, DeviceCommandTarget target) : base(network, target)
        {

        }

        public override void Execute()
        {
            // The device is looked up when the command runs, not when it is built, so a device
            // that left the network between queueing and running lands in the null branch.
            IRacsNetDevice device = Network.FindDevice(Target.DeviceAddress);
            if (device == null)
            {
                LogError("Start pulse. Device is disconneced. DeviceAddress: {0}.".FormatWith(Target.DeviceAddress));
                return;
            }

            // This lookup is the same in all four commands; only the log prefix and the final LED
            // call differ, so a change to lookup or error handling belongs in all four.
            ILed led = device.FindLed(Target.ObjectDescription);
            if (led == null)
            {
                LogError("Start pulse. Object not found: LED {0}. DeviceAddress: {1}.".FormatWith(Target.ObjectDescription, Target.DeviceAddress));
                return;
            }

            led.StartPulse();
        }
    }

    public class LedStopPulseCommand : DeviceCommand
    {
        public LedStopPulseCommand(INetwork network, DeviceCommandTarget target) : base(network, target)
        {

        }

        public override void Execute()
        {
            IRacsNetDevice device = Network.FindDevice(Target.DeviceAddress);
            if (device == null)
            {
                LogError("Stop pulse. Device is disconneced. DeviceAddress: {0}.".FormatWith(Target.DeviceAddress));
                return;
            }

            ILed led = device.FindLed(Target.ObjectDescription);
            if (led == null)
            {
                LogError("Stop pulse. Object not found: LED {0}. DeviceAddress: {1}".FormatWith(Target.ObjectDescription, Target.DeviceAddress));
                return;
            }

            led.StopPulse();
        }
    }

    public class LedSwitchOffCommand : DeviceCommand
    {
        public LedSwitchOffCommand(INetwork network, DeviceCommandTarget target) : base(network, target)
        {

        }

        public override void Execute()
        {
            IRacsNetDevice device = Network.FindDevice(Target.DeviceAddress);
            if (device == null)
            {
                LogError("Switch off. Device is disconneced. DeviceAddress: {0}.".FormatWith(Target.DeviceAddress));
                return;
            }

            ILed led = device.FindLed(Target.ObjectDescription);
            if (led == null)
            {
                LogError("Switch off. Object not found: LED {0}. DeviceAddress: {1}.".FormatWith(Target.ObjectDescription, Target.DeviceAddress));
                return;
            }

            led.SwitchOff();
        }
    }

    public class LedSwitchOnCommand : DeviceCommand
    {
        public LedSwitchOnCommand(INetwork network, DeviceCommandTarget target) : base(network, target)
        {

        }

        public override void Execute()
        {
            IRacsNetDevice device = Network.FindDevice(Target.DeviceAddress);
            if (device == null)
            {
                LogError("Switch on. Device is disconneced. DeviceAddress: {0}.".FormatWith(Target.DeviceAddress));
                return;
            }

            ILed led = device.FindLed(Target.ObjectDescription);
            if (led == null)
            {
                LogError("Switch on. Object not found: LED {0}. DeviceAddress: {1}.".FormatWith(Target.ObjectDescription, Target.DeviceAddress));
                return;
            }

            led.SwitchOn();
        }
    }
}
