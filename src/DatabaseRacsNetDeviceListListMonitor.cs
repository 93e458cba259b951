/*
 * Runs a monitor loop that blocks on the reset event shared by all monitors, then pauses five
 * seconds, repeating until its token is cancelled; the constructor rejects a null database.
 */
using System;
using System.Threading;
using Dratara.Infrastructure.VirtualController.Core;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public class DatabaseRacsNetDeviceListListMonitor : RacsNetDeviceListListMonitorSubject
    {
        private readonly IRacsDatabase _database;

        public DatabaseRacsNetDeviceListListMonitor(IRacsDatabase database)
        {
            if (database == null)
            {
                throw new ArgumentNullException("database");
            }
            _database = database;
        }

        protected override void CheckDeviceListChanges(CancellationToken cancellationToken)
        {
            // The token is read only at the top of each pass, so a stop takes effect after the
            // current wait and sleep return.
            while (!cancellationToken.IsCancellationRequested)
            {
                AutoResetEvent.WaitOne();
                Thread.Sleep(5000);
            }
        }
    }
}
