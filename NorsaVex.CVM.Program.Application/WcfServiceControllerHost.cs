/*
 * Coordinates a group of WCF client services, starting them level by level in ascending start
 * order and stopping them level by level in descending order. Clients announce themselves through
 * RegisterClient, Ping and SetState. These store each client's callback channel, reported state
 * and last contact time in a static dictionary keyed by client id. AddControlledServices fills the
 * level table and run-level bounds that the control loop reads, so without it the loop has no
 * service to drive. Start launches a background loop that runs once per second under one shared
 * lock: it waits until every controlled service has registered, drops clients that have not been
 * heard from within the timeout (which triggers Restart), picks the current level, and sends Init,
 * Start or Stop callbacks to the services of that level. Stop only sets flags, and the loop's
 * continuation keeps driving services toward the target until all of them match.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading.Tasks;
using NorsaVex.CVM.Common.Core.Configuration;
using NorsaVex.CVM.Common.Core.Interfaces;
using NorsaVex.CVM.Common.Core.Log;
using NorsaVex.CVM.Common.Core.Tools;
using log4net;
using Task = System.Threading.Tasks.Task;

namespace NorsaVex.CVM.Program.Application
{
    /// <summary>
    ///  Wcf Service Host for the CVM Windows Services
    /// </summary>
    public class WcfServiceControllerHost : IWCFStartStopService
    {
        #region WCF Service States
        /// <summary>
        /// Per-client record kept in RegisteredServices. ServiceId equals the key it is stored
        /// under. ServiceState starts as Stopped and then holds what the client last reported
        /// through SetState or Ping.
        /// </summary>
        class ServiceMetaDataContainer
        {
            public string ServiceId { get; set; }
            /// <summary>
            /// Refreshed by Ping and by registration, and compared against TimeOutInMilliSeconds by
            /// CheckLastContact. SetState does not touch it.
            /// </summary>
            public DateTime TimeOfLastContact { get; set; }
            public WCFServiceState ServiceState { get; set; }
            public WCFServiceState ServiceTargetState { get; set; }
            /// <summary>
            /// Replaced on every registration and Ping, so the newest channel the client used is
            /// the one that receives Init, Start and Stop.
            /// </summary>
            public IWCFStartStopServiceCallback ServiceCallback { get; set; }

            /// <summary>
            /// Used when a container is formatted into the ChangeServiceState log lines, giving
            /// text such as "&lt;id&gt; | Started".
            /// </summary>
            public override string ToString( )
            {
                return ServiceId + " | " + ServiceState;
            }
        }

        /// <summary>
        /// List of known Services
        /// </summary>
        private static readonly ConcurrentDictionary<string, ServiceMetaDataContainer> RegisteredServices = new ConcurrentDictionary<string, ServiceMetaDataContainer>( );

        /// <summary>
        ///  List of all Win Services to stop and Start
        /// </summary>
        private static List<WinService> servicesToControl = new List<WinService>( );

        /// <summary>
        ///  List of Win Services with the desired start oder
        /// </summary>
        private static Dictionary<int, List<WinService>> orderedList = new Dictionary<int, List<WinService>>( );

        /// <summary>
        /// A client whose last contact is older than this many milliseconds is treated as missing
        /// and removed by CheckLastContact.
        /// </summary>
        private int TimeOutInMilliSeconds { get; set; }

        /// <summary>
        /// Set by Stop and cleared by Start. The control loop ends when it is set, and
        /// CheckLastContact skips Restart while it is set.
        /// </summary>
        private bool stop;
        /// <summary>
        /// Ensures the start banner is logged once each time every registered service reaches
        /// Started. Start and Stop both clear it.
        /// </summary>
        private bool allSystemsStarted;

        private static ILog log = LogManager.GetLogger( typeof( WcfServiceControllerHost ) );
        /// <summary>
        /// The single lock taken by the control loop, registration, Ping and Restart's wait.
        /// Monitor locks are reentrant, so the nested locks taken when the loop calls
        /// CheckLastContact, or when Ping calls RegisterClient, do not block the thread that
        /// already holds the lock.
        /// </summary>
        private static readonly object ThreadSynchronization = new object( );

        /// <summary>
        /// Gets or sets the target state of the services.
        /// </summary>
        /// <value>
        /// The state of the service loop.
        /// </value>
        public WCFServiceState TargetState { get; private set; }

        /// <summary>
        /// Gets the current state of the service.
        /// </summary>
        /// <value>
        /// The state of the service.
        /// </value>
        public WCFServiceState CurrentState { get; private set; }

        /// <summary>
        ///  Checks if all registered Services are in the state 'Stopped'
        /// </summary>
        public bool AllServiecesStopped
        {
            // Also true when no client is registered, since All over an empty set returns true.
            get { return RegisteredServices.All( item => item.Value.ServiceState == WCFServiceState.Stopped ); }
        }

        #endregion

        #region Constructor

        public WcfServiceControllerHost( )
        {
            this.TargetState = WCFServiceState.Stopped;
            // The result is compared with elapsed milliseconds, so a setting of 10000 gives a 5000
            // ms timeout and 2500.7 truncates to 1250. An absent or non-numeric setting makes the
            // constructor throw from double.Parse.
            this.TimeOutInMilliSeconds = (int)( double.Parse( ConfigurationManager.AppSettings[ "ServiceCheckInterval" ] ) / 2 );
        }

        #endregion

        /// <summary>
        /// When true, CheckLastContact only drops a timed-out client and does not ask for its
        /// Windows service to be stopped.
        /// </summary>
        public static bool RunningInConsolMode { get; set; } 

        #region Methods

        /// <summary>
        /// Add WindowsService Controll List
        /// </summary>
        /// <param name="serviceList">List of Win Services of Type <see cref="WinService"/></param>
        public void AddControlledServices( IList<WinService> serviceList )
        {
            foreach ( var s in serviceList )
            {
                // Only Automatic services with a non-negative StartOrder are controlled. All
                // others are ignored here and are never driven by the loop.
                if ( s.StartOrder >= 0 && s.ServiceStartType == ServiceStartMode.Automatic )
                {
                    servicesToControl.Add( s );
                }
            }

            // Walks the whole accumulated list, so a repeated call skips names already present in
            // a level. servicesToControl itself keeps the duplicates.
            foreach ( var winService in servicesToControl )
            {
                var startOrder = winService.StartOrder;
                // Services sharing a StartOrder form one run level and receive their callbacks in
                // the same pass.
                if ( orderedList.ContainsKey( startOrder ) )
                {
                    if ( !orderedList[ startOrder ].Any( item => item.ServiceName == winService.ServiceName ) )
                    {
                        orderedList[ startOrder ].Add( winService );
                    }
                }
                else
                {
                    var winServices = new List<WinService>( );
                    winServices.Add( winService );
                    orderedList.Add( startOrder, winServices );
                }
            }

            // The bounds are recomputed from every key collected so far. If no service has passed
            // the filter yet, Min throws InvalidOperationException on the empty key set. For
            // orders 2, 0 and 5 the levels span 0 to 5, and curRunLevel starts at 0.
            this.curRunLevel = orderedList.Keys.Min( );
            this.maxRunLevel = orderedList.Keys.Max( );
            this.minRunLevel = curRunLevel;
        }

        /// <summary>
        /// Service Operation
        /// Invoked after the Client registered for this service
        /// </summary>
        public void Start( )
        {
            // The state is set before the lock is taken, so a loop that is still draining after
            // Stop sees the cleared flag and the new TargetState on its next check.
            TargetState = WCFServiceState.Started;
            CurrentState = WCFServiceState.Starting;
            stop = false;
            allSystemsStarted = false;

            lock ( ThreadSynchronization )
            {
                // If a loop task is still recorded, it is either running or draining. In both
                // cases it picks up the new target without a second task being created.
                if ( this.controlLoop == null )
                {
                    Run( );
                }
            }
        }

        /// <summary>
        /// Restarts All Systems if one connected client lost connection
        /// </summary>
        public void Restart( )
        {
            log.SystemStatus( "------- Restart CVM v10 System -----------" );
            // Stop makes the running loop exit, and its continuation drives every service to
            // Stopped. The task below only waits for that result.
            Stop( );

            // The wait runs on a pool thread, so the caller returns at once even when it is
            // CheckLastContact holding ThreadSynchronization. The lock inside blocks until that
            // caller releases it.
            Task.Factory.StartNew( ( ) =>
                                   {
                                       var allServicesStopped = false;
                                       while ( !allServicesStopped )
                                       {
                                           lock ( ThreadSynchronization )
                                           {
                                               // An empty registry counts as all stopped, so with
                                               // no clients Start follows after a single sleep.
                                               allServicesStopped = RegisteredServices.All( item => item.Value.ServiceState == WCFServiceState.Stopped );
                                           }

                                           // The sleep comes after the check, so even an immediate
                                           // match waits one second before Start runs.
                                           System.Threading.Thread.Sleep( 1000 );
                                       }

                                       // Start runs in the continuation once this task ends. That
                                       // continuation runs however the task finished.
                                       return;
                                   }
            ).ContinueWith(
                task => { Start( ); }
            );
        }

        /// <summary>
        /// Service Operation
        /// Invoked by the Winows Service to stop the whole control mechanism
        /// </summary>
        public void Stop( )
        {
            // Only flags change here. The loop sees stop at its next check, about one pass later,
            // and its continuation then sends the Stop callbacks from the highest level down.
            TargetState = WCFServiceState.Stopped;
            CurrentState = WCFServiceState.Stopping;
            stop = true;
            allSystemsStarted = false;
        }

        /// <summary>
        /// OnCommand event for commands
        /// </summary>
        public event StateChangeCommand OnCommand;

        /// <summary>
        /// Respond to state change command
        /// </summary>
        /// <param name="wcfStateCommand">Command</param>
        public void OnStateChangeCommand( WCFStateCommand wcfStateCommand )
        {
            // The event is raised synchronously on the calling thread. With no subscriber, the
            // command is dropped.
            if ( OnCommand != null ) OnCommand( this, wcfStateCommand );
        }

        /// <summary>
        ///  Handles a Status change of a WCF Service
        /// </summary>
        /// <param name="id"></param>
        /// <param name="serviceState"></param>
        public void SetState( string id, WCFServiceState serviceState )
        {
            using ( ThreadContext.Stacks[ LogConstants.Method ].Push( "SetState" ) )
            {
                string sMessage = string.Format( "Changing client <{0}> to {1}", id, serviceState );
                Console.WriteLine( sMessage );
                log.DebugFormat( sMessage );

                // This method runs without ThreadSynchronization. A known client only has its
                // state replaced. An unknown one is first added through SaveServiceCallback, which
                // needs the caller's WCF callback channel, and its initial Stopped state is then
                // overwritten with the reported one.
                if ( RegisteredServices.ContainsKey( id ) )
                {
                    log.DebugFormat( "Updating {0} to state {1}", id, serviceState );
                    RegisteredServices[ id ].ServiceState = serviceState;
                }
                else
                {
                    log.DebugFormat( "Adding {0} in state {1}", id, serviceState );
                    SaveServiceCallback( id );
                    RegisteredServices[ id ].ServiceState = serviceState;
                }
            }
        }

        /// <summary>
        /// Register a Client with the Control Mechanism
        /// </summary>
        /// <param name="id"></param>
        public void RegisterClient( string id )
        {
            using ( ThreadContext.Stacks[ LogConstants.Method ].Push( "RegisterClient" ) )
            {
                // Held so that registration does not interleave with a control-loop pass.
                // SaveServiceCallback already catches its own errors, so this catch only logs what
                // escapes it.
                lock ( ThreadSynchronization )
                {
                    try
                    {
                        SaveServiceCallback( id );
                    }
                    catch ( Exception ex )
                    {
                        log.Error( string.Format( "Some error in RegisterClient({0})", id ), ex );
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Must run inside a WCF operation, because the callback channel comes from
        /// OperationContext.Current. A known id keeps its state and only gets a fresh channel and
        /// contact time. A new id is added as Stopped. A null channel adds nothing, and any
        /// exception is written to the console and swallowed, so callers cannot tell from a return
        /// value whether an entry now exists.
        /// </summary>
        private static void SaveServiceCallback( string id )
        {
            using ( ThreadContext.Stacks[ LogConstants.Method ].Push( "SaveServiceCallback" ) )
            {
                try
                {
                    var callback = OperationContext.Current.GetCallbackChannel<IWCFStartStopServiceCallback>( );
                    Console.WriteLine( "{0} connected", id );
                    log.DebugFormat( "{0} connected", id );

                    if ( callback != null )
                    {
                        if ( RegisteredServices.ContainsKey( id ) )
                        {
                            RegisteredServices[ id ].ServiceCallback = callback;
                            RegisteredServices[ id ].TimeOfLastContact = DateTime.UtcNow;
                        }
                        else
                        {
                            var serviceContainer = new ServiceMetaDataContainer();
                            serviceContainer.TimeOfLastContact = DateTime.UtcNow;
                            serviceContainer.ServiceCallback = callback;
                            serviceContainer.ServiceId = id;
                            serviceContainer.ServiceState = WCFServiceState.Stopped;
                            // The update delegate returns the new container. If another thread
                            // added the id after the ContainsKey check, this entry replaces that
                            // one.
                            RegisteredServices.AddOrUpdate(
                                id,
                                serviceContainer,
                                ( s, container ) => serviceContainer
                            );
                        }
                    }
                }
                catch ( Exception ex )
                {
                    Console.Write( ex.Message );
                }
            }
        }

        /// <summary>
        /// Deregister a Client from the Control Mechanism
        /// </summary>
        /// <param name="id"></param>
        public void UnRegisterClient( string id )
        {
            using ( ThreadContext.Stacks[ LogConstants.Method ].Push( "UnRegisterClient" ) )
            {
                lock ( ThreadSynchronization )
                {
                    Console.WriteLine( "{0} disconnected", id );
                    log.DebugFormat( "{0} disconnected", id );

                    ServiceMetaDataContainer dummy;
                    // An id that is not registered is ignored. If the removed client is a
                    // controlled service, the running loop's integrity check then pauses all
                    // levels until it registers again.
                    if ( RegisteredServices.TryRemove( id, out dummy ) )
                    {
                        log.DebugFormat( "Removed item." );
                    }
                }
            }
        }

        /// <summary>
        /// Method that is called regularry by a WCF client to be aware that the channel is still open
        /// </summary>
        /// <param name="id"></param>
        /// <param name="serviceState"></param>
        public void Ping( string id, WCFServiceState serviceState )
        {
            // The lock wraps the using block, so the whole update happens under
            // ThreadSynchronization.
            lock ( ThreadSynchronization )
            using ( ThreadContext.Stacks[ LogConstants.Method ].Push( "Ping" ) )
            {
                try
                {
                    log.DebugFormat( "Ping from <{0}> with state <{1}>", id, serviceState );
                    if ( RegisteredServices.ContainsKey( id ) )
                    {
                        // Taking the channel again on every ping replaces a stale channel with the
                        // one the client is currently using.
                        RegisteredServices[ id ].ServiceCallback = OperationContext.Current.GetCallbackChannel<IWCFStartStopServiceCallback>( );
                        RegisteredServices[ id ].ServiceState = serviceState;
                        RegisteredServices[ id ].TimeOfLastContact = DateTime.UtcNow;
                    }
                    else
                    {
                        // RegisterClient re-enters the lock this thread already holds. If it added
                        // no entry, the indexer below throws, the catch only logs it, and this
                        // ping's state is lost until the next ping.
                        RegisterClient( id );
                        RegisteredServices[ id ].ServiceState = serviceState;
                        RegisteredServices[ id ].TimeOfLastContact = DateTime.UtcNow;
                    }
                }
                catch ( Exception ex )
                {
                    log.Error( "Some error in Ping()", ex );
                }
            }
        }

        /// <summary>
        /// Unknown ids report Stopped, matching the state a new registration starts with.
        /// </summary>
        public WCFServiceState GetServiceState( string id )
        {
            WCFServiceState state = WCFServiceState.Stopped;

            ServiceMetaDataContainer container;
            if ( RegisteredServices.ContainsKey( id ) && RegisteredServices.TryGetValue( id, out container ) )
            {
                state = container.ServiceState;
            }

            return state;
        }

        #endregion

        #region CVM Window Service Control Mechanism
        /// <summary>
        /// The level that ChangeServices acts on. CheckRunLevel rewrites it on each pass.
        /// </summary>
        private int curRunLevel;
        private int maxRunLevel;
        /// <summary>
        /// minRunLevel and maxRunLevel are the smallest and largest StartOrder found by
        /// AddControlledServices. Orders between them that have no service are skipped when
        /// scanning.
        /// </summary>
        private int minRunLevel;
        private Task controlLoop;
        /// <summary>
        /// Start and the continuation below call this only while holding ThreadSynchronization and
        /// with controlLoop null, so neither starts a second task while one is recorded.
        /// </summary>
        public void Run( )
        {
            // The loop runs until stop is set. The continuation then keeps driving services toward
            // TargetState in reverse level order, and it clears controlLoop only after all
            // registered services match. Start checks controlLoop, so it cannot begin a second
            // loop until then; the continuation begins the loop of a Start made meanwhile.
            controlLoop = Task.Factory.StartNew( ( ) =>
            {
                using ( ThreadContext.Stacks[ LogConstants.Method ].Push( "Control Loop" ) )
                {
                    while ( !stop )
                    {
                        try
                        {
                            var stopWatch = System.Diagnostics.Stopwatch.StartNew( );
                            // One pass holds the lock throughout, so registration, Ping and
                            // UnRegisterClient wait until the pass ends.
                            lock ( ThreadSynchronization )
                            {
                                // Check States

                                stopWatch.Restart( );
                                // Nothing is changed until every controlled service has
                                // registered, so a single absent service holds back all levels.
                                if ( CheckServiceIntegrity( ) )
                                {
                                    stopWatch.Restart( );
                                    // Timed-out clients are removed first, so the level choice and
                                    // the callbacks that follow act only on clients still present.
                                    CheckLastContact( );
                                    stopWatch.Restart( );
                                    // Together these move at most one level per pass.
                                    // CheckRunLevel picks the first level not yet at the target,
                                    // and ChangeServices sends callbacks only to that level.
                                    CheckRunLevel( );
                                    stopWatch.Restart( );
                                    ChangeServices( );
                                    stopWatch.Stop( );
                                }
                                else
                                {
                                    log.Debug( "Not all services have registered so far. Waiting for the remaining one(s)." );
                                }
                            }


                            // A pass that throws skips this sleep, so the next pass begins at
                            // once.
                            System.Threading.Thread.Sleep( 1000 );
                        }
                        catch ( Exception ex )
                        {
                            log.Error( "An unexpected error occured while validating the service states.", ex );
                            Console.WriteLine( ex );
                        }
                    }
                }
            }
            ).ContinueWith( ( taskResult ) =>
                            {
                                using ( ThreadContext.Stacks[ LogConstants.Method ].Push( "Control Loop Shutdown" ) )
                                {
                                    // Unlike the main loop, the drain skips CheckServiceIntegrity,
                                    // so services that are registered are driven even if others
                                    // are absent. With no registered clients the condition is met
                                    // immediately.
                                    while ( !AllServiceStatesInState( TargetState ) )
                                    {
                                        // Dropping a client that has vanished lets this wait end
                                        // without that client ever reporting Stopped.
                                        CheckLastContact( );
                                        CheckRunLevel( );
                                        ChangeServices( );
                                        Console.WriteLine( "Waiting for service shutdown." );
                                        System.Threading.Thread.Sleep( 1000 );
                                    }

                                    log.SystemStatus( "------CVM v10 System Stopped-----" );
                                    // A Start made while this loop drained found controlLoop set:
                                    // its new loop begins here.
                                    lock ( ThreadSynchronization )
                                    {
                                        controlLoop = null;
                                        if ( !stop )
                                        {
                                            Run( );
                                        }
                                    }
                                }
                            }
            );
        }

        /// <summary>
        /// Called inside a loop pass, where ThreadSynchronization is already held, and from the
        /// drain, where it takes the lock itself.
        /// </summary>
        private void CheckLastContact( )
        {
            lock ( ThreadSynchronization )
            {
                // All Services should be started again
                var now = DateTime.UtcNow;
                var serviceToRemove = new List<string>( );

                log.DebugFormat( "Checking Service Timeout for {0} services", RegisteredServices.Count );

                foreach ( var service in RegisteredServices )
                {
                    // With a 5000 ms timeout, a client last heard from 5001 ms ago is missing,
                    // while one at exactly 5000 ms is kept.
                    if ( ( now - service.Value.TimeOfLastContact ).TotalMilliseconds > TimeOutInMilliSeconds )
                    {
                        log.WarnFormat( "Service <{0}> is missing.", service.Key );
                        serviceToRemove.Add( service.Key );
                    }
                }

                // remove half dead services from list
                if ( serviceToRemove.Any( ) )
                {
                    var winManager = new WinServiceManager();

                    foreach ( var key in serviceToRemove )
                    {
                        ServiceMetaDataContainer removed;
                        Console.WriteLine( "Removing Client <{0}> because last contact limit is exceeded", RegisteredServices[ key ].ServiceId );
                        log.ErrorFormat( "Client <{0}> is no longer available. Restart CVM System required.", RegisteredServices[ key ].ServiceId );
                        if ( RegisteredServices.TryRemove( key, out removed ) )
                        {
                            if ( !RunningInConsolMode )
                            {
                                // A registered client that is not a controlled service has no
                                // service to stop; the Restart below still follows.
                                var winService = servicesToControl.FirstOrDefault( item => item.ServiceName == removed.ServiceId );
                                if ( winService != null )
                                {
                                    winManager.ChangeServiceState( winService, ServiceControllerStatus.Stopped );
                                }
                            }

                            log.DebugFormat( "Removed item." );
                        }
                    }

                    // Restart is reached while ThreadSynchronization is held. It sets stop, so the
                    // control loop leaves its while loop, and the restart task waits until every
                    // remaining registered service reports Stopped before calling Start again.
                    // While the host stops (or already restarts), a missing client is only dropped.
                    if ( !stop )
                    {
                        Restart();
                    }
                }
            }
        }

        /// <summary>
        /// Compares controlled service names with registered ids. It returns false at the first
        /// controlled service that has not registered yet, and otherwise returns true. On the pass
        /// where every registered service first reports Started, it also logs the start banner.
        /// Registered clients that are not controlled never cause false.
        /// </summary>
        private bool CheckServiceIntegrity( )
        {
            using ( ThreadContext.Stacks[ LogConstants.Method ].Push( "CheckServiceIntegrity" ) )
            {
                ICollection<string> serviceIds;
                lock ( ThreadSynchronization )
                {
                    // Keys returns a snapshot, so registrations made after this point are not seen
                    // by this check.
                    serviceIds = RegisteredServices.Keys;
                }

                log.DebugFormat( "Checking Service Integrity for {0} services", serviceIds.Count );

                foreach ( var entry in orderedList )
                {
                    foreach ( var service in entry.Value )
                    {
                        if ( !serviceIds.Contains( service.ServiceName ) )
                        {
                            var message = string.Format( "{0} is not registered yet.", service.ServiceName );
                            Console.WriteLine( message );
                            log.DebugFormat( message );
                            return false;
                        }
                    }
                }

                // Every registered client is checked, including clients that are not controlled,
                // so an extra client that is not Started keeps the banner from appearing.
                if ( RegisteredServices.Values.All( service => service.ServiceState == WCFServiceState.Started ) )
                {
                    if ( !allSystemsStarted )
                    {
                        log.SystemStatus( "------ CVM v10 System started -----" );
                    }

                    allSystemsStarted = true;
                    log.Debug( "All services are connected and started." );
                }
                else
                {
                    log.Debug( "All services are connected." );
                }

                return true;
            }
        }

        /// <summary>
        /// Only services at curRunLevel that are registered and not yet at TargetState get a
        /// callback. A service in the table with no registration is passed over. The same callback
        /// is repeated on each pass until the client reports a new state.
        /// </summary>
        private void ChangeServices( )
        {
            using ( ThreadContext.Stacks[ LogConstants.Method ].Push( "ChangeServices" ) )
            {
                ICollection<ServiceMetaDataContainer> values;
                lock ( ThreadSynchronization )
                {
                    values = RegisteredServices.Values;
                }

                var level = curRunLevel;
                if ( orderedList.ContainsKey( level ) )
                {
                    foreach ( var winService in orderedList[ level ] )
                    {
                        // The Windows service name is matched against the client id, so a client
                        // must register under its service's name to be driven.
                        var service = values.FirstOrDefault( item => item.ServiceId == winService.ServiceName );
                        if ( service != null )
                        {
                            if ( service.ServiceState != TargetState )
                            {
                                ChangeServiceState( service, TargetState );
                            }
                        }
                    }
                }
            }
        }

        private void CheckRunLevel( )
        {
            curRunLevel = DetermineNextRunLevel( );
            log.DebugFormat( "Current RunLevel : " + curRunLevel );
        }

        /// <summary>
        /// Picks the level to work on from the reported states. For Started it scans upward and
        /// returns the first level with a registered service that is not Started. For example, with
        /// levels 0, 1 and 2, level 0 all Started and one level 1 service ReadyToStart, it returns
        /// 1. Any other target scans downward for the first level with a registered service that is
        /// not Stopped. If nothing qualifies, the fallback is maxRunLevel going up and minRunLevel
        /// going down, except that a last level with no registered service yields the opposite end.
        /// </summary>
        private int DetermineNextRunLevel( )
        {
            using ( ThreadContext.Stacks[ LogConstants.Method ].Push( "DetermnieNextRunLevel" ) )
            {
                switch ( TargetState )
                {
                    case WCFServiceState.Started:
                        for ( var i = minRunLevel; i <= maxRunLevel; i++ )
                        {
                            // Start orders with no service, such as 1 to 4 between levels 0 and 5,
                            // are skipped.
                            if ( orderedList.ContainsKey( i ) )
                            {
                                foreach ( var service in orderedList[ i ] )
                                {
                                    if ( RegisteredServices.ContainsKey( service.ServiceName ) )
                                    {
                                        // Transitional states such as Starting count as not
                                        // Started, so the level is held until the client reports
                                        // Started.
                                        if ( RegisteredServices[ service.ServiceName ].ServiceState != WCFServiceState.Started )
                                        {
                                            log.DebugFormat( "Starting Runlevel {0}", i );
                                            return i;
                                        }

                                        // Reached only after the service just checked is Started.
                                        // At the top level this is the same answer the rest of the
                                        // scan would give, so the method returns early.
                                        if ( i == maxRunLevel )
                                        {
                                            return maxRunLevel;
                                        }
                                    }
                                }
                            }
                        }

                        return minRunLevel;

                    default:
                        // Scans from the highest level down, so higher levels are stopped before
                        // lower ones, the reverse of the start order.
                        for ( var i = maxRunLevel; i >= minRunLevel; i-- )
                        {
                            if ( orderedList.ContainsKey( i ) )
                            {
                                foreach ( var service in orderedList[ i ] )
                                {
                                    if ( RegisteredServices.ContainsKey( service.ServiceName ) )
                                    {
                                        if ( RegisteredServices[ service.ServiceName ].ServiceState != WCFServiceState.Stopped )
                                        {
                                            log.DebugFormat( "Stopping Runlevel {0}", i );
                                            return i;
                                        }

                                        // Mirrors the upward case: at the lowest level, a service
                                        // already Stopped ends the scan.
                                        if ( i == minRunLevel )
                                        {
                                            return minRunLevel;
                                        }
                                    }
                                }
                            }
                        }

                        return maxRunLevel;
                }
            }
        }

        /// <summary>
        /// Chooses the callback from the state last reported and the target: Stopped goes to Init,
        /// ReadyToStart goes to Start or Stop, and Started goes to Stop. Any other reported state,
        /// such as a transitional one, is only logged, and the service is retried on the next pass.
        /// </summary>
        private void ChangeServiceState( ServiceMetaDataContainer container, WCFServiceState targetState )
        {
            using ( ThreadContext.Stacks[ LogConstants.Method ].Push( "ChangeServiceState" ) )
            {
                try
                {
                    Console.WriteLine("ChangeServiceState ({0} to {1})", container, targetState);
                    log.DebugFormat( "ChangeServiceState ({0} to {1})", container, targetState );
                    switch (container.ServiceState)
                    {
                        case WCFServiceState.Stopped:
                            if (targetState == WCFServiceState.Started)
                            {
                                log.DebugFormat("Changing Service State of <{0}> from <{1}> to <{2}>", container.ServiceId, container.ServiceState, targetState);
                                Console.WriteLine("Changing Service State of <{0}> from <{1}> to <{2}>", container.ServiceId, container.ServiceState, targetState);
                                var watch2 = System.Diagnostics.Stopwatch.StartNew();
                                var commObject = container.ServiceCallback as ICommunicationObject;
                                // Init is sent only over a channel in the Opened state. Otherwise
                                // nothing is sent, and the next pass tries again, normally with a
                                // channel refreshed by Ping.
                                if (commObject != null && commObject.State == CommunicationState.Opened )
                                {
                                    container.ServiceCallback.Init( );
                                }

                                log.DebugFormat("Calling Initialize took {0}ms", watch2.ElapsedMilliseconds);
                            }
                            else
                            {
                                log.DebugFormat("Changing Service State of <{0}> from <{1}> to <{2}>", container.ServiceId, WCFServiceState.Stopped, targetState);
                                Console.WriteLine("Changing Service State of <{0}> from <{1}> to <{2}>", container.ServiceId, WCFServiceState.Stopped, targetState);
                                var commobject = container.ServiceCallback as ICommunicationObject;
                                var watch2 = System.Diagnostics.Stopwatch.StartNew();
                                if (commobject != null && commobject.State == CommunicationState.Opened)
                                {
                                    container.ServiceCallback.Stop();
                                }

                                log.DebugFormat("Calling Stop took {0}ms", watch2.ElapsedMilliseconds);
                            }

                            break;

                        case WCFServiceState.ReadyToStart:
                            if (targetState == WCFServiceState.Started)
                            {
                                log.DebugFormat("Changing Service State of <{0}> from <{1}> to <{2}>", container.ServiceId, WCFServiceState.Started, targetState);
                                Console.WriteLine("Changing Service State of <{0}> from <{1}> to <{2}>", container.ServiceId, container.ServiceState, targetState);
                                var watch1 = System.Diagnostics.Stopwatch.StartNew();
                                // Unlike the Stopped case, Start and Stop here are called without
                                // checking the channel state. A call over a closed or faulted
                                // channel throws and lands in one of the catch blocks below.
                                container.ServiceCallback.Start();
                                log.DebugFormat("Calling Start took {0}ms", watch1.ElapsedMilliseconds);
                            }
                            else
                            {
                                log.DebugFormat("Changing Service State of <{0}> from <{1}> to <{2}>", container.ServiceId, container.ServiceState, targetState);
                                Console.WriteLine("Changing Service State of <{0}> from <{1}> to <{2}>", container.ServiceId, WCFServiceState.Stopped, targetState);
                                var watch1 = System.Diagnostics.Stopwatch.StartNew();
                                container.ServiceCallback.Stop();
                                log.DebugFormat("Calling Stopped took {0}ms", watch1.ElapsedMilliseconds);
                            }

                            break;

                        case WCFServiceState.Started:
                            // A Started service with target Started gets nothing, since
                            // ChangeServices already skips services whose state equals the target.
                            if (targetState == WCFServiceState.Stopped)
                            {
                                log.DebugFormat("Changing Service State of <{0}> from <{1}> to <{2}>", container.ServiceId, container.ServiceState, targetState);
                                Console.WriteLine("Changing Service State of <{0}> from <{1}> to <{2}>", container.ServiceId, container.ServiceState, targetState);
                                var watch = System.Diagnostics.Stopwatch.StartNew();
                                container.ServiceCallback.Stop();
                                log.DebugFormat("Calling Stopped took {0}ms", watch.ElapsedMilliseconds);
                            }

                            break;

                        default:
                            log.DebugFormat("Service State of <{0}> is <{1}>", container.ServiceId, container.ServiceState);
                            Console.WriteLine("Service State of <{0}> is <{1}>", container.ServiceId, container.ServiceState);
                            break;
                    }
                }
                catch (CommunicationObjectAbortedException abortedException)
                {
                    ServiceMetaDataContainer removed;
                    // Removing the entry forces the client to register or ping again with a new
                    // channel. If it is a controlled service, the running loop's integrity check
                    // holds back every level until then.
                    RegisteredServices.TryRemove(container.ServiceId, out removed);

                    var commObject = container.ServiceCallback as ICommunicationObject;
                    if (commObject != null)
                    {
                        log.Error("Callback Channel State: " + commObject.State);
                    }

                    var errorMessage = string.Format("Error in Change Service State of <{0}> to <{1}>", container.ServiceId, targetState);
                    log.Error(errorMessage, abortedException);
                    log.Error(abortedException.StackTrace);
                    Console.WriteLine(errorMessage);
                }
                catch (Exception exception)
                {
                    // Any other failure keeps the entry, so the same callback is retried on the
                    // next pass.
                    var errorMessage = string.Format("Error in Change Service State of <{0}> to <{1}>", container.ServiceId, targetState);
                    log.Error(errorMessage, exception);
                    Console.WriteLine(errorMessage);
                }
            }
        }

        private bool AllServiceStatesInState( WCFServiceState state )
        {
            // True when no client is registered, which lets the drain after Stop end at once.
            return RegisteredServices.Values.All( item => item.ServiceState == state );
        }

        #endregion
    }
}
