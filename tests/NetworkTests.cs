/*
 * Exercises Racs4NetNetwork against simulated devices. Initialize connects devices or marks them
 * lost, DiscoveryDevice reads a device's description and objects, and RacsNetNetworkDiscovery
 * finds the devices that answer. A run of failed sends loses a device, and the restore process
 * brings it back from its database record. The Lost and Restored helpers collect connection events
 * into concurrent queues because those events are raised off the test thread. The last test drives
 * DatabaseRacsNetDeviceListListMonitor through a subclass that records when its loop starts and
 * ends, to check observer registration and how Stop, the shared wait handle and the loop's sleep
 * interact.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dratara.Domain.Common;
using Dratara.Infrastructure.Communication.DeviceBus;
using Dratara.Infrastructure.Communication.Epso3Net.Core.Communication.Implementation;
using Dratara.Infrastructure.Communication.Epso3Net.Views;
using Dratara.Infrastructure.VirtualController.Core;
using Dratara.Infrastructure.VirtualController.RacsNet;
using Stubs;
using Xunit;

namespace RacsNet.Tests
{
    /// <summary>
    /// Connecting, discovering, losing and restoring devices through Racs4NetNetwork.
    /// </summary>
    public class NetworkTests
    {
        /// <summary>
        /// Subscribe before the call that raises the event, or early notifications are missed. The
        /// concurrent queue lets the test read while handlers enqueue from other threads.
        /// </summary>
        private static ConcurrentQueue<string> Lost(INetwork network)
        {
            var lost = new ConcurrentQueue<string>();
            network.DeviceConnectionLost += e => lost.Enqueue(e.Device.IPAddress);
            return lost;
        }

        private static ConcurrentQueue<string> Restored(INetwork network)
        {
            var restored = new ConcurrentQueue<string>();
            network.DeviceConnectionRestored += e => restored.Enqueue(e.Device.IPAddress);
            return restored;
        }

        [Fact]
        public void InitializeConnectsReachableDevicesAndAttachesTheOthersAsLost()
        {
            using var rig = new Rig("127.0.0.10", "127.0.0.11");
            rig[1].Online = false;
            var lost = Lost(rig.Network);

            // Only the second device is offline, so it is attached but reported lost exactly once.
            rig.Network.Initialize(rig.Database.GetDevices(1));

            var online = rig.Network.FindDevice("127.0.0.10");
            Assert.True(online.IsConnected());
            // The kinds follow the object index order set in Rig.Device: display, three outputs,
            // input, reader, keypad, system.
            Assert.Equal(new[] { DeviceObjectKind.Display, DeviceObjectKind.Output, DeviceObjectKind.Output, DeviceObjectKind.Output,
                DeviceObjectKind.Input, DeviceObjectKind.Cdi, DeviceObjectKind.Keypad, DeviceObjectKind.System }, online.Objects.Select(o => o.Info.Kind));
            Assert.All(online.Objects, o => Assert.Equal(ObjectState.OK, o.Info.State));
            Assert.Equal("SN-127.0.0.10", online.Info.SerialNumber);
            Assert.False(rig.Network.FindDevice("127.0.0.11").IsConnected());
            Assert.Equal(new[] { "127.0.0.11" }, lost);
        }

        [Fact]
        public void DiscoveryDescribesTheDeviceAndItsObjectsAndRefusesDevicesThatDoNotAnswer()
        {
            using var rig = new Rig("127.0.0.20");
            var progress = new ConcurrentQueue<int>();
            // A subscriber that takes a moment, on enough pool threads, has many reports run at once.
            ThreadPool.SetMinThreads(8, 8);
            rig.Network.DiscoveryProgressChanged += p => { progress.Enqueue(p); Thread.Sleep(1); };

            var data = rig.Network.DiscoveryDevice("127.0.0.20", Rig.Port, Rig.Key, 1000);

            Assert.Equal(new[] { "SN-127.0.0.20", "2.1", "B", "Door 127.0.0.20" }, new[] { data.Signature, data.FirmwareRevision, data.HardwareRevision, data.Description });
            Assert.Equal(8, data.DeviceObjects.Count);
            var lockObject = data.DeviceObjects.Single(o => o.Name == "OUT3");
            // Type and default function come from the hex text "2A" and "00030004" that Rig.Device
            // gives OUT3.
            Assert.Equal((4, "Lock", (byte)DeviceObjectKind.Output, 0x2A, 0x00030004),
                (lockObject.Index, lockObject.Description, lockObject.ObjectKind, lockObject.Type, lockObject.DefaultFunction));
            Assert.True(Rig.WaitUntil(() => progress.Contains(100)));

            var attached = rig.Network.FindDevice("127.0.0.20");
            var reported = new List<string>();
            // Discovering an already attached device again updates that same instance, which
            // reports each object again; no second device is added.
            attached.DeviceObjectDiscovered += reported.Add;
            Assert.Equal(8, rig.Network.DiscoveryDevice("127.0.0.20", Rig.Port, Rig.Key, 1000).DeviceObjects.Count);
            Assert.Same(attached, Assert.Single(rig.Network.Devices));
            Assert.Equal(8, reported.Count);

            // Each of many objects counts once towards the progress.
            Assert.True(Rig.WaitUntil(() => progress.Count == 16));
            // Cleared so that the next count holds only the reports of the large device.
            progress.Clear();
            rig.Devices.Add(SimulatedDevices.Register(new SimulatedDevice("127.0.0.23", Rig.Port, Rig.Key,
                Enumerable.Range(1, 2000).Select(i => new SimulatedObject(i, "IN" + i, "Input " + i, "30", "00000000")).ToArray())));
            rig.Network.DiscoveryDevice("127.0.0.23", Rig.Port, Rig.Key, 1000);
            Assert.True(Rig.WaitUntil(() => progress.Count == 2000));
            // Parallel subscribers may report in any order, so the values are sorted before
            // comparing. Each value is the integer percentage 100*i/2000: object 1 gives 0, object
            // 20 gives 1 and object 2000 gives 100.
            Assert.Equal(Enumerable.Range(1, 2000).Select(i => 100 * i / 2000), progress.OrderBy(p => p));

            // This device answers but is queried with the wrong key, and the next address has no
            // simulated device at all. Both fail with DeviceConnectionException.
            rig.Device("127.0.0.21");
            Assert.Throws<DeviceConnectionException>(() => rig.Network.DiscoveryDevice("127.0.0.21", Rig.Port, "wrong key", 1000));
            Assert.Throws<DeviceConnectionException>(() => rig.Network.DiscoveryDevice("127.0.0.22", Rig.Port, Rig.Key, 1000));
        }

        [Fact]
        public void NetworkDiscoveryGivesOneDevicePerAnsweringDevice()
        {
            using var rig = new Rig("127.0.0.30", "127.0.0.31", "127.0.0.32");
            rig[2].Online = false;

            // Only the communication password is set, with no address, yet the two online devices
            // are each found exactly once.
            var found = new RacsNetNetworkDiscovery().Find(new Racs4NetConnectionParameters { CommunicationPassword = Rig.Key });

            Assert.Single(found, d => d.IPAddress == "127.0.0.30");
            Assert.Single(found, d => d.IPAddress == "127.0.0.31");
            Assert.DoesNotContain(found, d => d.IPAddress == "127.0.0.32");
        }

        [Fact]
        public void FiveFailedSendsInARowLoseTheDeviceWhichIsThenRestored()
        {
            using var rig = new Rig("127.0.0.40");
            var lost = Lost(rig.Network);
            var restored = Restored(rig.Network);
            rig.Network.Initialize(rig.Database.GetDevices(1));
            var device = rig.Network.FindDevice("127.0.0.40");
            // Switching an output sends to the device, so each call made while it is offline is
            // one failed send.
            var output = device.FindOutputByDescription("Lock");

            // Four failures, one success, then four more: the success resets the run, so nine
            // failures in all still leave the device connected.
            rig[0].Online = false;
            for (var i = 0; i < 4; i++) output.SwitchOff();
            rig[0].Online = true;
            output.SwitchOff();
            rig[0].Online = false;
            for (var i = 0; i < 4; i++) output.SwitchOff();
            Assert.Empty(lost);
            Assert.True(device.IsConnected());

            // The fifth failure in a row raises DeviceConnectionLost and marks the device
            // disconnected.
            output.SwitchOff();
            Assert.Equal(new[] { "127.0.0.40" }, lost);
            Assert.False(device.IsConnected());

            // Once back online, the restore process reconnects the device and raises
            // DeviceConnectionRestored with no further call from the test.
            rig[0].Online = true;
            Assert.True(Rig.WaitUntil(() => restored.Contains("127.0.0.40")));

            // Connected again, the lost device counts its failures from none.
            Assert.True(device.Connect());
            rig[0].Online = false;
            // A single failure after Connect does not lose the device, as it would if the earlier
            // run of five were still counted.
            output.SwitchOff();
            Assert.True(device.IsConnected());
        }

        [Fact]
        public void RestoreReconnectsFromTheRecordAndKeepsAnAddressWithoutOneListedOrWhoseAttemptFails()
        {
            using var rig = new Rig("127.0.0.50", "127.0.0.51");
            // Registered as a simulated device but, unlike the constructor's addresses, not
            // recorded in the database.
            var unrecorded = rig.Device("127.0.0.52");
            var failing = rig.Device("127.0.0.53");
            // The database gets a record for this address whose first object name ObjectClass
            // cannot parse, so restores from that record fail. Initialize still gets a well-formed
            // copy.
            var badRecord = failing.ToRecord();
            badRecord.Objects[0].Name = "XYZ1";
            rig.Database.Add(1, badRecord);
            rig[0].Online = rig[1].Online = unrecorded.Online = failing.Online = false;
            var restored = Restored(rig.Network);
            // All four start lost; the unrecorded and failing entries come straight from ToRecord,
            // not from the database.
            rig.Network.Initialize(new[] { rig.Database.GetDevice("127.0.0.50"), rig.Database.GetDevice("127.0.0.51"), unrecorded.ToRecord(), failing.ToRecord() });

            rig[1].Online = unrecorded.Online = failing.Online = true;
            Assert.True(Rig.WaitUntil(() => restored.Contains("127.0.0.51")));
            var device = rig.Network.FindDevice("127.0.0.51");
            Assert.True(device.IsConnected());
            Assert.Equal(8, device.Objects.Count);
            // The device is online but has no database record, so it stays lost.
            Assert.DoesNotContain("127.0.0.52", restored);

            // Once it is recorded, a later restore pass can reconnect it.
            rig.Database.Add(1, unrecorded.ToRecord());
            Assert.True(Rig.WaitUntil(() => restored.Contains("127.0.0.52")));
            // The first device never came back online, and the exact sequence below shows the
            // failing one is never restored.
            Assert.DoesNotContain("127.0.0.50", restored);
            Assert.Equal(new[] { "127.0.0.51", "127.0.0.52" }, restored);
        }

        [Fact]
        public void DisposeStopsRestoringDisconnectsAndClosesTheListenSlots()
        {
            using var rig = new Rig("127.0.0.60", "127.0.0.61");
            rig[1].Online = false;
            var restored = Restored(rig.Network);
            rig.Network.Initialize(rig.Database.GetDevices(1));
            Assert.NotNull(rig[0].Transport.ListenSlot);

            // The controller was never started, so Stop disposes the network directly.
            rig.Stop();

            Assert.False(rig.Network.FindDevice("127.0.0.60").IsConnected());
            Assert.Null(rig[0].Transport.ListenSlot);
            rig[1].Online = true;
            // False means nothing was restored within six seconds after disposal.
            Assert.False(Rig.WaitUntil(() => !restored.IsEmpty, 6000));
        }

        /// <summary>
        /// Records each callback, so the test can count how often one registered observer is told
        /// of a change.
        /// </summary>
        private class RecordingObserver : IRacsNetDeviceListObserver
        {
            public readonly List<string> Calls = new List<string>();
            public void Attach(IRacsNetDevice device) => Calls.Add("attach " + device.IPAddress);
            public void Remove(IRacsNetDevice device) => Calls.Add("remove " + device.IPAddress);
        }

        /// <summary>
        /// Marks the loop thread and signals when the base loop starts and when it returns.
        /// </summary>
        private class ProbeMonitor : DatabaseRacsNetDeviceListListMonitor
        {
            public readonly ManualResetEventSlim Started = new ManualResetEventSlim();
            public readonly ManualResetEventSlim Ended = new ManualResetEventSlim();
            public Thread LoopThread;

            public ProbeMonitor(IRacsDatabase database) : base(database)
            {
            }

            /// <summary>
            /// Sets the base class's static AutoResetEvent, which every monitor shares; each Set
            /// releases at most one waiting loop.
            /// </summary>
            public static void Signal() => AutoResetEvent.Set();

            protected override void CheckDeviceListChanges(CancellationToken cancellationToken)
            {
                LoopThread = Thread.CurrentThread;
                Started.Set();
                base.CheckDeviceListChanges(cancellationToken);
                Ended.Set();
            }
        }

        [Fact]
        public void MonitorTellsEachObserverOnceAndItsLoopEndsAfterTheWaitAndSleep()
        {
            using var rig = new Rig();
            var monitor = new ProbeMonitor(rig.Database);
            var observer = new RecordingObserver();
            // The network is registered as an observer as well, which is how Attach and Remove
            // reach its device list.
            monitor.RegistryObserver(rig.Network);
            monitor.RegistryObserver(observer);
            // Registering the same observer a second time adds no second call below.
            monitor.RegistryObserver(observer);
            var device = new RacsNetDevice(new RacsEpsoDeviceView(new Racs4NetConnectionParameters { IPAddress = "127.0.0.70" }));

            monitor.Attach(device);
            Assert.Same(device, rig.Network.FindDevice("127.0.0.70"));
            monitor.Remove(device);
            Assert.Empty(rig.Network.Devices);
            Assert.Equal(new[] { "attach 127.0.0.70", "remove 127.0.0.70" }, observer.Calls);

            // Two monitors run at once, and each Stop ends its own loop.
            var other = new ProbeMonitor(rig.Database);
            monitor.Start();
            other.Start();
            Assert.True(monitor.Started.Wait(5000) && other.Started.Wait(5000));
            // Stop only once the loops block in their wait, or they would see the cancel before their first pass.
            Assert.True(SpinWait.SpinUntil(() => (monitor.LoopThread.ThreadState & other.LoopThread.ThreadState & ThreadState.WaitSleepJoin) != 0, 5000));
            monitor.Stop();
            other.Stop();
            // Stop alone does not end a loop blocked in its wait; the loop stays there until
            // signalled.
            Assert.False(monitor.Ended.Wait(500));
            // Two Sets, one for each waiting loop, since an AutoResetEvent releases a single
            // waiter per Set.
            ProbeMonitor.Signal();
            ProbeMonitor.Signal();
            // After release the loops sleep before they see the cancel, so neither has ended
            // within three seconds.
            Assert.False(monitor.Ended.Wait(3000) || other.Ended.IsSet);
            Assert.True(monitor.Ended.Wait(5000) && other.Ended.Wait(5000));
        }
    }
}
