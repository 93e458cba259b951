/*
 * Builds the shared fixture: simulated devices registered at the given addresses, their records
 * stored for controller 1 in an in-memory database, a Racs4NetNetwork whose restore process reads
 * that database, and a TestController over both. Tests call Start to run the controller or use the
 * network directly, and Dispose stops whichever was used and unregisters every device the rig
 * added. Log output at Info and above goes to one static memory target, shared by all rigs, which
 * Logged searches.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dratara.Infrastructure.VirtualController.Core;
using Dratara.Infrastructure.VirtualController.RacsNet;
using Dratara.Racs.Domain.MainModule.Entities;
using NLog;
using NLog.Targets;
using Stubs;
using Xunit;

namespace RacsNet.Tests
{
    /// <summary>
    /// Simulated devices at the given loopback addresses, recorded in an in-memory database for
    /// controller 1, and the network and controller as a caller joins them. Each test uses its own
    /// addresses, so tests sharing the device registry do not meet.
    /// </summary>
    sealed class Rig : IDisposable
    {
        public const string Key = "secret";
        public const ushort Port = 4001;

        /// <summary>
        /// Static, so the single target set up in the static constructor keeps lines from every
        /// rig; tests tell theirs apart by address.
        /// </summary>
        private static readonly MemoryTarget Log = new MemoryTarget { Layout = "${level} ${message}" };
        private bool _started;
        private bool _stopped;

        static Rig()
        {
            LogManager.Setup().LoadConfiguration(c => c.ForLogger().FilterMinLevel(LogLevel.Info).WriteTo(Log));
        }

        /// <summary>
        /// Each address gets a simulated device and a database record before the network and
        /// controller are built, so both see the devices from the start.
        /// </summary>
        public Rig(params string[] addresses)
        {
            foreach (var address in addresses)
            {
                Database.Add(1, Device(address).ToRecord());
            }
            // The restore process reads this same database, which is why a test can change records
            // and see restores follow.
            Network = new Racs4NetNetwork(Settings(), new DeviceConnectionRestoreProcess(Database));
            // ID 1 matches the controller number under which the constructor stored the records.
            Controller = new TestController(Network, Database) { VirtualController = new VirtualController { ID = 1 } };
        }

        public InMemoryRacsDatabase Database { get; } = new InMemoryRacsDatabase();
        public Racs4NetNetwork Network { get; }
        public TestController Controller { get; }
        public List<SimulatedDevice> Devices { get; } = new List<SimulatedDevice>();

        /// <summary>
        /// The index follows registration order: constructor addresses first, then any added later
        /// through Device.
        /// </summary>
        public SimulatedDevice this[int index] => Devices[index];

        public static SettingsConfigurationManager Settings() =>
            new SettingsConfigurationManager(new Dictionary<string, string> { { "VirtualControllerLocalIPAddress", "127.0.0.1" } });

        /// <summary>
        /// Registers a device with one object of each kind that the tests use.
        /// </summary>
        public SimulatedDevice Device(string address)
        {
            // The type text is the class code and the next text the default function in hex; only
            // IN1 is given a starting value.
            var device = SimulatedDevices.Register(new SimulatedDevice(address, Port, Key,
                new SimulatedObject(1, "DSP1", "Display", "10", "00000001"),
                new SimulatedObject(2, "OUT1", "Buzzer", "20", "00010002"),
                new SimulatedObject(3, "OUT2", "Led", "20", "00020003"),
                new SimulatedObject(4, "OUT3", "Lock", "2A", "00030004"),
                new SimulatedObject(5, "IN1", "Door sensor", "30", "00000005", "0"),
                new SimulatedObject(6, "CDI1", "Reader", "40", "00000006"),
                new SimulatedObject(7, "KPD1", "Keypad", "50", "00000007"),
                new SimulatedObject(8, "SYS1", "System", "01", "00000008"))
            {
                Id = 3, Firmware = "2.1", Hardware = "B", SerialNumber = "SN-" + address, Description = "Door " + address
            });
            Devices.Add(device);
            return device;
        }

        public Rig Start()
        {
            Controller.Start();
            _started = true;
            return this;
        }

        /// <summary>
        /// Returns false on timeout instead of throwing, so callers assert on the result; the
        /// default timeout is ten seconds.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition, int milliseconds = 10000) => SpinWait.SpinUntil(condition, milliseconds);

        /// <summary>
        /// Waits until the object received as many writes as expected, then checks them in order.
        /// </summary>
        public static void AssertWrites(SimulatedObject deviceObject, params string[] expected)
        {
            // Waits for at least the expected count, and the exact comparison then also fails on
            // extra writes. A failure message lists the writes that arrived.
            Assert.True(WaitUntil(() => deviceObject.Writes.Count >= expected.Length), string.Join(", ", deviceObject.Writes));
            Assert.Equal(expected, deviceObject.Writes);
        }

        /// <summary>
        /// ToArray takes a snapshot, because log lines may be added from other threads during the
        /// search.
        /// </summary>
        public static IList<string> Logged(string text) => Log.Logs.ToArray().Where(line => line.Contains(text)).ToList();

        /// <summary>
        /// Stops the controller, or disposes the network when the controller was not started; once.
        /// </summary>
        public void Stop()
        {
            // Guards against the second call that Dispose makes after a test has already stopped
            // the rig.
            if (_stopped)
            {
                return;
            }
            _stopped = true;
            if (_started)
            {
                Controller.Stop();
            }
            else
            {
                // Tests that never start the controller use the network directly, so disposing it
                // here ends its connections and its restoring.
                Network.Dispose();
            }
        }

        public void Dispose()
        {
            Stop();
            // Unregisters every device the rig added, including those added after construction, so
            // the shared registry keeps none of them after the test.
            Devices.ForEach(d => SimulatedDevices.Unregister(d.Address));
        }
    }

    /// <summary>
    /// The smallest controller a caller would write, recording what reaches its handlers.
    /// </summary>
    class TestController : RacsNetVirtualController
    {
        public TestController(INetwork network, IRacsDatabase database)
            : base(network, database, Rig.Settings(), new RefusingLicenseValidator())
        {
        }

        /// <summary>
        /// Holds event objects for the three event handlers and "lost"/"restored" strings for
        /// connection changes, in arrival order.
        /// </summary>
        public ConcurrentQueue<object> Calls { get; } = new ConcurrentQueue<object>();

        public override void OnFactorRead(RacsNetFactorReadEvent eventData)
        {
            // The base handler runs first, so a call is recorded only after the controller has
            // finished with the event.
            base.OnFactorRead(eventData);
            Calls.Enqueue(eventData);
        }

        public override void OnInputTriggered(RacsNetInputTriggeredEvent eventData)
        {
            base.OnInputTriggered(eventData);
            Calls.Enqueue(eventData);
        }

        public override void OnKeyPressedEvent(RacsNetKeyPressedEvent eventData)
        {
            base.OnKeyPressedEvent(eventData);
            Calls.Enqueue(eventData);
        }

        public override void OnDeviceConnectionLost(IRacsNetDevice device)
        {
            base.OnDeviceConnectionLost(device);
            Calls.Enqueue("lost " + device.IPAddress);
        }

        public override void OnDeviceConnectionRestored(IRacsNetDevice device)
        {
            base.OnDeviceConnectionRestored(device);
            Calls.Enqueue("restored " + device.IPAddress);
        }

        /// <summary>
        /// Takes a snapshot of the recorded calls of one type, in arrival order.
        /// </summary>
        public IList<T> CallsOf<T>() => Calls.OfType<T>().ToList();
    }
}
