using System;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using NorsaVex.CVM.Common.Core.Interfaces;
using NorsaVex.Common.Core.Extensions;
using log4net;
using Unity;

namespace NorsaVex.CVM.Common.Core.BaseClasses
{
    /// <summary>
    /// Base class for a wcf service bridge. <see cref="ServiceHost"/>
    /// </summary>
    public abstract class BaseCommunicationService : ICommunicationService, IModule
    {
        /// <summary>
        /// Name of the service.
        /// </summary>
        protected readonly String ServiceName;

        /// <summary>
        /// The actual service host.
        /// </summary>
        protected ServiceHost Host;

        /// <summary>
        /// Logger for this base type, so entries from every derived service share one logger name.
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(typeof (BaseCommunicationService));

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseCommunicationService"/> class.
        /// </summary>
        /// <param name="serviceId">The service id.</param>
        protected BaseCommunicationService(string serviceId)
        {
            // ServiceName is both the ToString text and the key under which Initialize registers
            // this instance in the container, so it must be unique per registered service.
            ServiceName = serviceId;
        }

        ///<summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        ///</summary>
        ///
        ///<returns>
        ///A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        ///</returns>
        ///<filterpriority>2</filterpriority>
        public override string ToString()
        {
            return ServiceName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseCommunicationService"/> class.
        /// </summary>
        protected BaseCommunicationService() : this("BaseCommunicationService")
        {
        }

        /// <summary>
        /// Occurs, when Initialization is finished.
        /// </summary>
        public event EventHandler InitFinished;

        /// <summary>
        /// Occurs, when starting is finished.
        /// </summary>
        public event EventHandler StartFinished;

        /// <summary>
        /// Occurs, when stopping is finished.
        /// </summary>
        public event EventHandler StopFinished;

        /// <summary>
        /// The current state of the service.
        /// </summary>
        public WCFServiceState CurrentState { get; protected set; }

        /// <summary>
        /// Gets the name of the service.
        /// </summary>
        public string ServiceId
        {
            get { return ServiceName; }
        }

        /// <summary>
        /// Inits the service.
        /// </summary>
        public virtual void Init()
        {
            try
            {
                // A closed host cannot be reopened, so a new one is built by the derived class;
                // after this line Host is assumed non-null.
                if (Host == null || Host.State == CommunicationState.Closed)
                {
                    CreateHost();
                }

                // Initialization is only run when the hosted service type implements
                // IInitializable; otherwise the service counts as initialized at once.
                if (Host.Description.ServiceType.GetInterfaces().Contains(typeof (IInitializable)))
                {
                    Console.WriteLine("Initializing");
                    CurrentState = WCFServiceState.Initiating;

                    // Initialization runs on a pool thread, so Init returns while CurrentState is
                    // still Initiating; callers must wait for InitFinished, or StopFinished when it
                    // fails.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            // A separate instance of the service type is created just to run
                            // Initialize; it is not the instance the host uses for calls. The false
                            // argument allows only a public parameterless constructor.
                            var initializable = (IInitializable) Activator.CreateInstance(Host.Description.ServiceType, false);

                            // The handler is attached before Initialize is called so a synchronous
                            // completion event is not lost.
                            initializable.OnInitialized += OnOnInitialized;

                            initializable.Initialize();
                        }
                        catch (Exception ex)
                        {
                            log.Error("Exception while Initializing service <{0}>.".FormatWith(ServiceName), ex);
                            ServiceStopped(this, EventArgs.Empty);
                        }
                    });
                }
                else
                {
                    Console.WriteLine("This service does not need to be initialized.");
                    FireInitializiationFinished();
                }
            }
            catch (Exception ex)
            {
                // Fall back to the service name when the host was never created or has no
                // description, so the log entry still names the service.
                var serviceType = ServiceName;
                if (Host != null && Host.Description != null && Host.Description.ServiceType != null)
                {
                    serviceType = Host.Description.ServiceType.ToString();
                }
                log.Error("Exception while Initializing service <{0}>.".FormatWith(serviceType), ex);
                ServiceStopped(this, EventArgs.Empty);
            }
        }

        private void OnOnInitialized(object sender, EventArgs eventArgs)
        {
            FireInitializiationFinished();
        }

        /// <summary>
        /// Fires the initializiation finished. <see cref="FireInitFinished"/>
        /// </summary>
        protected void FireInitializiationFinished()
        {
            // Initialization may complete after the host has already opened; a Started state is
            // kept rather than moved back to ReadyToStart.
            if (CurrentState != WCFServiceState.Started)
            {
                CurrentState = WCFServiceState.ReadyToStart;
            }
            var text = String.Format("WCF Service <{0}> initialized.", ServiceName);
            Console.WriteLine(text);
            log.Debug(text);
            FireInitFinished();
        }

        /// <summary>
        /// Fires the init finished.
        /// </summary>
        protected void FireInitFinished()
        {
            InitFinished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Starts the service.
        /// </summary>
        public virtual void Start()
        {
            // Start can be called without Init; the host is then created here.
            if (Host == null)
            {
                CreateHost();
            }
            // A host that is not freshly created cannot be opened again, so its current state is
            // reported instead: Opened counts as started, anything else as stopped.
            if (Host.State != CommunicationState.Created)
            {
                Task.Factory.StartNew(() =>
                {
                    if (Host.State == CommunicationState.Opened)
                    {
                        ServiceStarted(this, EventArgs.Empty);
                    }
                    else
                    {
                        ServiceStopped(this, EventArgs.Empty);
                    }
                });
            }
            else
            {
                // Opening happens on a pool thread, so Start returns before the host is open;
                // StartFinished or StopFinished carries the outcome.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // The handlers are attached before Open so the Opened event is observed. A
                        // failed Open aborts the host, so the next Init builds a new one, and
                        // reports the service stopped.
                        Host.Opened += ServiceStarted;
                        Host.Closed += ServiceStopped;

                        Host.Open();
                    }
                    catch (Exception ex)
                    {
                        log.Error("Failed to open host <" + ServiceName + ">", ex);
                        Host.Closed -= ServiceStopped;
                        Host.Abort();
                        ServiceStopped(this, EventArgs.Empty);
                    }
                   
                });
            }
        }

        /// <summary>
        /// Called when [service stopped].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void ServiceStopped(object sender, EventArgs e)
        {
            CurrentState = WCFServiceState.Stopped;
            var text = String.Format("WCF Service <{0}> stopped.", ServiceName);
            Console.WriteLine(text);
            log.Debug(text);
            FireStopFinished();
        }

        /// <summary>
        /// Fires the stop finished.
        /// </summary>
        protected void FireStopFinished()
        {
            StopFinished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when [service started].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void ServiceStarted(object sender, EventArgs e)
        {
            CurrentState = WCFServiceState.Started;
            var text = String.Format("WCF Service <{0}> started.", ServiceName);
            Console.WriteLine(text);
            log.Debug(text);
            FireStartFinished();
        }

        /// <summary>
        /// Fires the start finished.
        /// </summary>
        protected void FireStartFinished()
        {
            StartFinished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stops the service.
        /// </summary>
        public virtual void Stop()
        {
            // Stop returns at once; StopFinished signals completion, raised by every path
            // including the error path.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    if (Host == null)
                    {
                        ServiceStopped(this, EventArgs.Empty);
                        return;
                    }
                    // Hosts that are faulted, closing, closed or never opened cannot be closed
                    // gracefully, so they are aborted.
                    if (Host.State == CommunicationState.Faulted || Host.State == CommunicationState.Closed ||
                        Host.State == CommunicationState.Closing ||
                        Host.State == CommunicationState.Created)
                    {
                        // The Closed handler is detached before Abort so ServiceStopped runs only
                        // once, by the explicit call below.
                        Host.Closed -= ServiceStopped;
                        Host.Abort();
                        ServiceStopped(this, EventArgs.Empty);
                    }
                    else
                    {
                        // A graceful close waits up to 10 seconds for pending calls before it
                        // throws, which leads to the abort path in the catch. The Closed handler
                        // is detached first here too, so ServiceStopped runs only once.
                        Host.Closed -= ServiceStopped;
                        Host.Close(new TimeSpan(0, 0, 10));
                        ServiceStopped(this, EventArgs.Empty);
                    }
                    Host.Opened -= ServiceStarted;
                    Host.Closed -= ServiceStopped;
                }
                catch (Exception ex)
                {
                    log.Error(
                        string.Format(
                            "Received an unexpected error during the stop Operation of the {0} service.",
                            ServiceName),
                        ex);
                    // Abort failures are swallowed so that ServiceStopped is still reached and
                    // listeners are always told the service stopped.
                    try
                    {
                        if (Host != null)
                        {
                            Host.Abort();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    ServiceStopped(this, EventArgs.Empty);
                }
            });
        }

        /// <summary>
        /// Creates the host.
        /// </summary>
        protected abstract void CreateHost();

        /// <summary>
        /// Initializes the specified Unity container.
        /// </summary>
        /// <param name="container">The Unity container.</param>
        public virtual void Initialize(IUnityContainer container)
        {
            // The pushed method name stays on the log4net thread context stack only for the
            // duration of the using block.
            using (log4net.ThreadContext.Stacks[Log.LogConstants.Method].Push("Initialize"))
            {
                log.DebugFormat("Initialize module {0}.", ServiceName);
                // Registers this instance as ICommunicationService under its name; a second
                // service with the same name replaces the earlier registration.
                container.RegisterInstance(ServiceName, (ICommunicationService) this);
            }
        }
    }
}
