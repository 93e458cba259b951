/*
 * Bridges a device network and the application through two background queues. The network's
 * callback puts events on an events queue, and one long-running task takes them off and routes
 * them by type to virtual hooks; an input event is passed on only when the input's value differs
 * from the last one seen. Public operations wrap an address and object description into a command
 * and put it on a commands queue, which a second long-running task executes one at a time in
 * arrival order. OnStart wires the network and starts both tasks; OnStopping disposes the network,
 * detaches its handlers and cancels both tasks. GetInputValue is the one synchronous call: it
 * queues a read and polls for its result.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Dratara.Domain.Common.Entities;
using Dratara.Infrastructure.Communication.DeviceBus.Objects;
using Dratara.Infrastructure.Communication.Epso;
using Dratara.Infrastructure.Configuration.Core;
using Dratara.Infrastructure.Licensing.Validation;
using Dratara.Infrastructure.Utils.Extensions;
using Dratara.Infrastructure.VirtualController.Core;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public abstract class RacsNetVirtualController : AbstractVirtualController, IRacsNetVirtualController
    {
        private readonly INetwork _network;

        /// <summary>
        /// Filled by InitializeData and handed to the network in OnStart, so OnStart relies on
        /// InitializeData having run first.
        /// </summary>
        protected IList<Device> Devices;
        /// <summary>
        /// Filled from the network's callback thread and drained by EventsProcessing;
        /// BlockingCollection lets both sides run at once without extra locking.
        /// </summary>
        private readonly BlockingCollection<IRacsNetDeviceObjectEvent> _eventsQueue = new BlockingCollection<IRacsNetDeviceObjectEvent>();
        private readonly BlockingCollection<IDeviceCommand> _commandsQueue = new BlockingCollection<IDeviceCommand>();

        /// <summary>
        /// Holds the outcome of each executed command that GetInputValue is waiting on, keyed by
        /// the command object; CommandExecuted adds an entry and GetInputValue removes it.
        /// </summary>
        private readonly ConcurrentDictionary<IDeviceCommand, DeviceCommandResult> _commandResults =
            new ConcurrentDictionary<IDeviceCommand, DeviceCommandResult>();

        /// <summary>
        /// Last value seen for each input object, used only by EventsProcessing to drop
        /// InputTriggered events that repeat the previous value.
        /// </summary>
        private readonly ConcurrentDictionary<IEpsoDeviceObject, IDeviceObjectValue> _inputValues = new ConcurrentDictionary<IEpsoDeviceObject, IDeviceObjectValue>();

        /// <summary>
        /// Each processor has its own source, so each can be cancelled separately; a new source is
        /// made on every start.
        /// </summary>
        private CancellationTokenSource _eventsProcessorCancellationSource;
        private CancellationTokenSource _commandsProcessorCancellationSource;

        protected RacsNetVirtualController(INetwork network, IRacsDatabase database, IConfigurationManager configurationManager, ILicenseValidator licenseValidator) : base(database, configurationManager, licenseValidator)
        {
            // The network is required because every command and all of the event wiring go through
            // it.
            if (network == null)
            {
                throw new ArgumentNullException(nameof(network));
            }
            _network = network;
        }

        protected override void InitializeData()
        {
            Devices = GetDevicesFromDatabase();
        }

        protected override void OnStart()
        {
            // Connection-lost is hooked before Initialize, so a loss raised during initialization
            // reaches OnDeviceConnectionLost; object events and restorations raised before their
            // handlers are attached on the next lines are not seen.
            _network.DeviceConnectionLost += OnNetworkDeviceConnectionLost;
            _network.Initialize(Devices);
            _network.DeviceObjectEvent += DeviceObjectEvent;
            _network.DeviceConnectionRestored += OnNetworkDeviceConnectionRestored;
            // The processors start after the handlers are attached, but events that arrive first
            // are not lost: Add only queues them until the consumer begins taking.
            StartEventsProcessor();
            StartCommandsProcessor();
        }

        private void OnNetworkDeviceConnectionLost(DeviceConnectionLostEventArgs e)
        {
            OnDeviceConnectionLost(e.Device);
        }

        private void OnNetworkDeviceConnectionRestored(DeviceConnectionRestoredEventArgs e)
        {
            OnDeviceConnectionRestored(e.Device);
        }

        protected override void OnStopping()
        {
            base.OnStopping();
            _network.Dispose();
            _network.DeviceObjectEvent -= DeviceObjectEvent;
            _network.DeviceConnectionLost -= OnNetworkDeviceConnectionLost;
            _network.DeviceConnectionRestored -= OnNetworkDeviceConnectionRestored;
            // Cancelling the tokens makes GetConsumingEnumerable throw OperationCanceledException
            // inside each task, which ends its loop; events and commands still queued at that
            // point are not processed.
            StopEventsProcessor();
            StopCommandsProcessor();
        }

        /// <summary>
        /// Virtual, so a subclass can supply its device list another way; the default asks the
        /// database for the devices of this virtual controller's ID.
        /// </summary>
        protected virtual IList<Device> GetDevicesFromDatabase()
        {
            return _database.GetDevices(VirtualController.ID);
        }

        /// <summary>
        /// Runs on whatever thread the network raises the event on; it only queues the event, so
        /// handling happens on the events thread instead.
        /// </summary>
        private void DeviceObjectEvent(RacsNetDeviceObjectEventArgs e)
        {
            Logger.Trace("DeviceObjectEvent");
            AddEventToQueue(e.Event);
        }

        private void AddEventToQueue(IRacsNetDeviceObjectEvent ev)
        {
            _eventsQueue.Add(ev);
        }

        private void StartEventsProcessor()
        {
            _eventsProcessorCancellationSource = new CancellationTokenSource();
            // LongRunning hints the scheduler to give the loop its own thread, since it blocks for
            // the controller's lifetime; the token is also passed to StartNew, so a source
            // cancelled before the task starts keeps it from running.
            Task.Factory.StartNew(() => EventsProcessing(_eventsProcessorCancellationSource.Token), _eventsProcessorCancellationSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Current);
        }

        private void StopEventsProcessor()
        {
            _eventsProcessorCancellationSource?.Cancel();
        }

        private void EventsProcessing(CancellationToken cancellationToken)
        {
            // Blocks until an event is queued; events are handled one at a time in queue order, so
            // the hooks on this path never run concurrently with each other.
            foreach (var ev in _eventsQueue.GetConsumingEnumerable(cancellationToken))
            {
                try
                {
                    switch (ev.EventType)
                    {
                        case DeviceObjectEventType.FactorRead:
                            OnFactorRead(ev as RacsNetFactorReadEvent);
                            break;
                        case DeviceObjectEventType.InputTriggered:
                            // Example: an input reports A, A, B. The first A is not yet stored, so
                            // it is added and forwarded; the second equals the stored A and is
                            // dropped; B differs, replaces A and is forwarded. This holds because
                            // this single loop is the only user of _inputValues, so the check and
                            // the update cannot interleave.
                            var valueChanged = false;
                            if (_inputValues.ContainsKey(ev.Object))
                            {
                                _inputValues.TryGetValue(ev.Object, out IDeviceObjectValue currentValue);
                                // Values are compared with Equals, so what counts as a change
                                // depends on the value type's equality.
                                if (!currentValue.Equals(ev.Value))
                                {
                                    valueChanged = true;
                                    _inputValues.TryUpdate(ev.Object, ev.Value, currentValue);
                                }
                            }
                            else
                            {
                                _inputValues.TryAdd(ev.Object, ev.Value);
                                valueChanged = true;
                            }
                            if (valueChanged)
                            {
                                OnInputTriggered(ev as RacsNetInputTriggeredEvent);
                            }
                            break;
                        case DeviceObjectEventType.KeyPressed:
                            OnKeyPressedEvent(ev as RacsNetKeyPressedEvent);
                            break;
                        case DeviceObjectEventType.None:
                        case DeviceObjectEventType.Buzz:
                        case DeviceObjectEventType.Print:
                            break;
                        default:
                            // Thrown for event types not listed here; the catch below logs it and
                            // the loop goes on.
                            throw new ArgumentOutOfRangeException();
                    }
                }
                catch (Exception e)
                {
                    // A failing event is logged with its message only, and the loop moves on to
                    // the next event. An unknown event has no object, so its name reads as empty.
                    Logger.Error("Event processing error. Device: {0}. Event type: {1}. Object: {2}. Value: {3}. Error details: {4}"
                        .FormatWith(
                            ev.Device.Info.Address,
                            ev.EventType,
                            ev.Object?.Info.Name,
                            ev.Value,
                            e.Message));
                }
            }
        }

        private void StartCommandsProcessor()
        {
            _commandsProcessorCancellationSource = new CancellationTokenSource();
            Task.Factory.StartNew(() => CommandsProcessing(_commandsProcessorCancellationSource.Token), _commandsProcessorCancellationSource.Token,
                TaskCreationOptions.LongRunning, TaskScheduler.Current);
        }

        private void StopCommandsProcessor()
        {
            _commandsProcessorCancellationSource?.Cancel();
        }

        private void CommandsProcessing(CancellationToken cancellationToken)
        {
            // Commands run one at a time on this thread in the order they were queued, so a slow
            // command delays every command behind it, including reads that GetInputValue is
            // waiting on.
            foreach (var command in _commandsQueue.GetConsumingEnumerable(cancellationToken))
            {
                try
                {
                    // A command that throws is logged with its ToString and message, and the loop
                    // moves on; the LED and output commands above log a missing device or object
                    // instead of throwing.
                    command.Execute();
                }
                catch (Exception e)
                {
                    Logger.Error("Command processing error. Command: {0}. Error details: {1}"
                        .FormatWith(
                            command.ToString(),
                            e.Message));
                }
            }
        }

        /// <summary>
        /// Returns as soon as the command is queued; the command runs later on the commands thread,
        /// and nothing here reports its result except through the command's own Executed event.
        /// </summary>
        protected void ExecuteCommand(IDeviceCommand command)
        {
            AddCommandToQueue(command);
        }

        private void AddCommandToQueue(IDeviceCommand command)
        {
            _commandsQueue.Add(command);
        }

        /// <summary>
        /// This hook and the ones below are virtual and run on the events thread, and the defaults
        /// only log; an exception thrown in an override is caught and logged by EventsProcessing.
        /// </summary>
        public virtual void OnFactorRead(RacsNetFactorReadEvent eventData)
        {
            Logger.Info("FACTOR READ. Object name: {0}. Object index: {1}. Factor Type: {2}. Factor Class: {3}. Factor Value: {4}".FormatWith(
                eventData.Object.Info.Name,
                eventData.Object.Info.Index,
                eventData.Value.Type,
                eventData.Value.Class,
                eventData.Value.StatusValue));
        }

        public virtual void OnInputTriggered(RacsNetInputTriggeredEvent eventData)
        {
            Logger.Info("INPUT TRIGGERED. Object name: {0}. Object index: {1}. Value: {2}".FormatWith(eventData.Object.Info.Name, eventData.Object.Info.Index, eventData.Value.PresentValue));
        }

        public virtual void OnKeyPressedEvent(RacsNetKeyPressedEvent eventData)
        {
            Logger.Info("KEY PRESSED. Object name: {0}. Object index: {1}. Value: {2}".FormatWith(eventData.Object.Info.Name, eventData.Object.Info.Index, eventData.Value.PresentValue));
        }

        /// <summary>
        /// Runs on whatever thread the network raises the event on, not on the events thread,
        /// because connection changes are passed on directly rather than queued.
        /// </summary>
        public virtual void OnDeviceConnectionLost(IRacsNetDevice device)
        {
            Logger.Error("CONNECTION LOST. Device address: {0}".FormatWith(device.IPAddress));
        }

        public virtual void OnDeviceConnectionRestored(IRacsNetDevice device)
        {
            Logger.Info("CONNECTION RESTORED. Device address: {0}".FormatWith(device.IPAddress));
        }

        public INetwork Network => _network;

        /// <summary>
        /// Each operation from here on builds a target from the address and object description,
        /// wraps it in a command and queues it, returning before the device is touched.
        /// </summary>
        public void SetDisplayTextColor(string addressAndPort, string objectDescription, Color color)
        {
            ExecuteCommand(new DisplaySetTextColorCommand(_network, new DeviceCommandTarget(addressAndPort, objectDescription), color));
        }

        public void SetDisplayBackgroundColor(string addressAndPort, string objectDescription, Color color)
        {
            ExecuteCommand(new DisplaySetBackgroundColorCommand(_network, new DeviceCommandTarget(addressAndPort, objectDescription), color));
        }

        public void SetDisplayLineText(string addressAndPort, string objectDescription, int lineNumber, string text)
        {
            ExecuteCommand(new DisplaySetLineTextCommand(_network, new DeviceCommandTarget(addressAndPort, objectDescription), lineNumber, text));
        }

        public void SetDisplayLineText(string addressAndPort, string objectDescription, int lineNumber, string text, Color textColor, Color backColor)
        {
            ExecuteCommand(new DisplaySetLineTextCommand(_network, new DeviceCommandTarget(addressAndPort, objectDescription), lineNumber, text, textColor, backColor));
        }

        public void SetDisplayText(string addressAndPort, string objectDescription, DisplayText text)
        {
            ExecuteCommand(new DisplaySetTextCommand(_network, new DeviceCommandTarget(addressAndPort, objectDescription), text));
        }

        public void ClearDisplayText(string addressAndPort, string objectDescription)
        {
            ExecuteCommand(new DisplayClearTextCommand(_network, new DeviceCommandTarget(addressAndPort, objectDescription)));
        }

        public void Buzz(string addressAndPort, string objectDescription, BuzzTime buzzTime = BuzzTime.MediumLong, int repeatCount = 1)
        {
            ExecuteCommand(new BuzzerBuzzCommand(_network, new DeviceCommandTarget(addressAndPort, objectDescription), buzzTime, repeatCount));
        }

        public void Ok(string addressAndPort, string objectDescription)
        {
            ExecuteCommand(new BuzzerOkCommand(_network, new DeviceCommandTarget(addressAndPort, objectDescription)));
        }

        public void Error(string addressAndPort, string objectDescription)
        {
            ExecuteCommand(new BuzzerErrorCommand(_network, new DeviceCommandTarget(addressAndPort, objectDescription)));
        }

        public void Deny(string addressAndPort, string objectDescription)
        {
            ExecuteCommand(new BuzzerDenyCommand(_network, new DeviceCommandTarget(addressAndPort, objectDescription)));
        }

        public void Continue(string addressAndPort, string objectDescription)
        {
            ExecuteCommand(new BuzzerContinueCommand(_network, new DeviceCommandTarget(addressAndPort, objectDescription)));
        }

        public void StartPulse(string addressAndPort, string objectDescription)
        {
            ExecuteCommand(new LedStartPulseCommand(_network, new DeviceCommandTarget(addressAndPort, objectDescription)));
        }

        public void StopPulse(string addressAndPort, string objectDescription)
        {
            ExecuteCommand(new LedStopPulseCommand(_network, new DeviceCommandTarget(addressAndPort, objectDescription)));
        }

        public void SwitchOnLed(string addressAndPort, string objectDescription)
        {
            ExecuteCommand(new LedSwitchOnCommand(_network, new DeviceCommandTarget(addressAndPort, objectDescription)));
        }

        public void SwitchOffLed(string addressAndPort, string objectDescription)
        {
            ExecuteCommand(new LedSwitchOffCommand(_network, new DeviceCommandTarget(addressAndPort, objectDescription)));
        }

        public void SwitchOn(string addressAndPort, string objectDescription, string pattern = "", OutputPriority priority = OutputPriority.Low)
        {
            ExecuteCommand(new OutputSwitchOnCommand(_network, new DeviceCommandTarget(addressAndPort, objectDescription), pattern, priority));
        }

        public void SwitchOff(string addressAndPort, string objectDescription)
        {
            ExecuteCommand(new OutputSwitchOffCommand(_network, new DeviceCommandTarget(addressAndPort, objectDescription)));
        }

        public EpsoInputStatusValue GetInputValue(string addressAndPort, string objectDescription)
        {
            var readCommand = new ReadObjectPropertyCommand(_network, 
                new DeviceCommandTarget(addressAndPort, objectDescription), 
                DeviceObjectProperty.STATUS_VALUE);
            // Subscribing before queueing makes sure a fast command cannot finish before the
            // handler is attached.
            readCommand.Executed += CommandExecuted;
            ExecuteCommand(readCommand);
            var stopPolling = new CancellationTokenSource();
            // Checks every 5 ms whether CommandExecuted has stored a result for this command; Wait
            // returns true if that happens within five seconds, so the caller blocks for five
            // seconds at most.
            var success = Task.Factory.StartNew(() =>
            {
                while (!_commandResults.ContainsKey(readCommand) && !stopPolling.IsCancellationRequested)
                {
                    Thread.Sleep(5);
                }

            }).Wait(TimeSpan.FromSeconds(5));
            // The polling ends with the wait, and a result that comes later is not kept.
            stopPolling.Cancel();
            // Detaching keeps this call's handler from storing later results for the command.
            readCommand.Executed -= CommandExecuted;

            if (success)
            {
                // On success the entry is removed so the dictionary does not keep the command, and
                // its Data becomes the returned status value.
                _commandResults.TryRemove(readCommand, out DeviceCommandResult commandResult);
                return new EpsoInputStatusValue(commandResult.Data);
            }

            // After a timeout, a result may still have landed between the wait and this line, so
            // it is removed as well; the caller then gets a value built from an empty string.
            _commandResults.TryRemove(readCommand, out _);
            return new EpsoInputStatusValue(string.Empty);
        }

        /// <summary>
        /// TryAdd leaves an existing entry in place, so a command that reports twice keeps its
        /// first result.
        /// </summary>
        private void CommandExecuted(IDeviceCommand command, DeviceCommandResult result)
        {
            _commandResults.TryAdd(command, result);
        }
    }
}
