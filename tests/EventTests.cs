/*
 * Drives simulated device-side property changes through a started rig and checks what reaches the
 * test controller's recorded calls. Handlers run off the test thread, so each test first waits
 * with Rig.WaitUntil for a marker call and only then asserts. Each test uses its own address, so
 * the shared device registry and log keep the tests apart.
 */
using System.Linq;
using Dratara.Infrastructure.VirtualController.RacsNet;
using Xunit;

namespace RacsNet.Tests
{
    /// <summary>
    /// Changes made on a device's side travel through RacsNetDevice, the event factory, the
    /// network and the controller's events queue to its handlers.
    /// </summary>
    public class EventTests
    {
        [Fact]
        public void InputChangesReachOnInputTriggeredAndARepeatedValueIsDropped()
        {
            using var rig = new Rig("127.0.2.10").Start();

            rig[0].Change("IN1", "SV", "1");
            rig[0].Change("IN1", "SV", "1");
            rig[0].Change("IN1", "SV", "0");
            // The keypad change comes last and serves as the marker: once its call is recorded,
            // the input changes made before it have been handled too, as events are handled in
            // order.
            rig[0].Change("KPD1", "SV", "5");

            Assert.True(Rig.WaitUntil(() => rig.Controller.CallsOf<RacsNetKeyPressedEvent>().Any()));
            var inputs = rig.Controller.CallsOf<RacsNetInputTriggeredEvent>();
            // There are two input calls, not three, because the second "1" repeats the value
            // before it and yields no event.
            Assert.Equal(new[] { "1", "0" }, inputs.Select(e => e.Value.PresentValue));
            Assert.All(inputs, e => Assert.Equal("Door sensor", e.Object.Info.Description));
        }

        [Fact]
        public void AReaderChangeReachesOnFactorRead()
        {
            using var rig = new Rig("127.0.2.20").Start();

            rig[0].Change("CDI1", "SV", "3:1:0012345678");

            Assert.True(Rig.WaitUntil(() => rig.Controller.CallsOf<RacsNetFactorReadEvent>().Any()));
            var read = rig.Controller.CallsOf<RacsNetFactorReadEvent>().Single();
            Assert.Equal(new[] { "3", "1", "0012345678" }, new[] { read.Value.Type, read.Value.Class, read.Value.StatusValue });
            Assert.Equal("Reader", read.Object.Info.Description);
        }

        [Fact]
        public void AKeypadChangeReachesOnKeyPressedEvent()
        {
            using var rig = new Rig("127.0.2.30").Start();

            rig[0].Change("KPD1", "SV", "7");

            Assert.True(Rig.WaitUntil(() => rig.Controller.CallsOf<RacsNetKeyPressedEvent>().Any()));
            Assert.Equal("7", rig.Controller.CallsOf<RacsNetKeyPressedEvent>().Single().Value.PresentValue);
        }

        [Fact]
        public void UnknownEventsAreLoggedAndTheEventsThatFollowAreStillHandled()
        {
            using var rig = new Rig("127.0.2.40");
            var record = rig.Database.GetDevice("127.0.2.40");
            // Removing KPD1 from the stored record makes the keypad change below one of the events
            // expected to be logged as Unknown.
            record.Objects.Remove(record.Objects.Single(o => o.Name == "KPD1"));
            rig.Start();

            rig[0].Change("SYS1", "SV", "1");
            rig[0].Change("IN1", "ST", "1");
            rig[0].Change("IN1", "SV", "");
            rig[0].Change("KPD1", "SV", "7");
            rig[0].Change("IN1", "SV", "1");

            Assert.True(Rig.WaitUntil(() => rig.Controller.CallsOf<RacsNetInputTriggeredEvent>().Any()));
            // Each of the four changes before the last counts as Unknown: the system object, a
            // property other than SV, an empty value and the keypad missing from the record. Only
            // the final input change reaches a handler.
            Assert.Equal(4, Rig.Logged("Device: 127.0.2.40. Event type: Unknown").Count);
            Assert.Single(rig.Controller.Calls);
        }
    }
}
