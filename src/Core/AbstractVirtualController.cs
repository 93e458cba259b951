namespace Dratara.Infrastructure.VirtualController.Core
{
    using NLog;

    using Dratara.Infrastructure.Configuration.Core;
    using Dratara.Infrastructure.Licensing.Validation;
    using Dratara.Racs.Domain.MainModule.Entities;

    public interface IVirtualController
    {
        void Start();
        void Stop();
    }

    /// <summary>
    /// Base of the virtual controllers. Start loads the data and then starts the controller; Stop
    /// stops it.
    /// </summary>
    public abstract class AbstractVirtualController : IVirtualController
    {
        protected readonly IRacsDatabase _database;

        /// <summary>
        /// The settings and the licence validator are the controllers' own to use; this base
        /// needs only the database.
        /// </summary>
        protected AbstractVirtualController(IRacsDatabase database, IConfigurationManager configurationManager, ILicenseValidator licenseValidator)
        {
            _database = database;
        }

        /// <summary>
        /// The controller record that this controller runs; set before Start.
        /// </summary>
        public VirtualController VirtualController { get; set; }

        protected Logger Logger
        {
            get { return LogManager.GetLogger(GetType().FullName); }
        }

        public void Start()
        {
            InitializeData();
            OnStart();
        }

        public void Stop()
        {
            OnStopping();
        }

        protected abstract void InitializeData();

        protected abstract void OnStart();

        protected virtual void OnStopping()
        {
        }
    }
}
