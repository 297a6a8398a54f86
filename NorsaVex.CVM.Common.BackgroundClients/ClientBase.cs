/*
 * Wraps a single lazily created WCF client proxy so that derived service wrappers can run calls
 * through it with locking, reconnection and retries. Every call goes through
 * ExecuteFunctionOnClient, which under threadSynchronizer drops a faulted proxy, creates a new one
 * through the derived CreateClient, opens it and runs the supplied delegate. On communication,
 * timeout, disposal or invalid-operation errors it discards the proxy and calls itself again with
 * a higher retry count. The proxy's Faulted event and Dispose both end in DisposeCommunication,
 * which nulls the field so the next call builds a fresh proxy.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using NorsaVex.CVM.Common.BackgroundClients.Extensions;
using LicenceServiceClient = NorsaVex.CVM.Common.BackgroundClients.LicenceService.LicenceServiceClient;
using NorsaVex.CVM.Common.Core.Configuration;
using NorsaVex.CVM.Common.Core.Log;
using NorsaVex.CVM.Common.Core.Tools;
using NorsaVex.CVM.Services.Background.Shared.Interfaces;
using Unity;
using log4net;
using log4net.Core;

namespace NorsaVex.CVM.Common.BackgroundClients
{
    /// <summary>
    ///     Base class for usage of wcf communication.
    /// </summary>
    /// <typeparam name="TClient">The WCF Client type</typeparam>
    public abstract class ClientBase<TClient> : IDisposable
        where TClient : class, ICommunicationObject
    {
        /// <summary>
        /// True for Opening as well as Opened, the same states in which ExecuteFunctionOnClient
        /// skips opening.
        /// </summary>
        public bool CommunicationOpen => client != null && (client.State == CommunicationState.Opened || client.State == CommunicationState.Opening);

        protected ILog log = LogManager.GetLogger(typeof(ClientBase<TClient>));
        /// <summary>
        /// Guards the single client proxy; every open, call and dispose of it runs under this lock.
        /// A call also holds the proxy's own lock, which the tasks of its Async operations take too, so one request
        /// at a time is on the channel.
        /// </summary>
        protected readonly object threadSynchronizer = new object();
        /// <summary>
        /// Null until the first call and again after any DisposeCommunication; only
        /// ExecuteFunctionOnClient recreates it.
        /// </summary>
        private TClient client;

        private string serviceName = "";

        private bool restartProcess = true;

        protected bool RestartProcess
        {
            get { return restartProcess; }
            set { restartProcess = value; }
        }

        /// <summary>
        /// Suppresses the debug lines and the open-failure errors; errors from
        /// LogCommunicationException are written regardless.
        /// </summary>
        protected bool DoNotLog { get; set; }

        /// <summary>
        /// Wcf Service Base Class
        /// </summary>
        /// <param name="name">Name of the server must match nam eof service in config file</param>
        protected ClientBase(string name)
        {
            serviceName = name;
            DoNotLog = false;
        }

        protected abstract TClient CreateClient();

        public void Dispose()
        {
            log.DebugFormat("Dispose: Dispose the <{0}> Client.", serviceName);
            Dispose(true);
            GC.SuppressFinalize(this);
        }

       /// <summary>
       /// With disposing false nothing is released; only the true path tears down the proxy.
       /// </summary>
       protected virtual void Dispose(bool disposing)
        {
            log.DebugFormat("Dispose: Dispose the <{0}> Client.", serviceName);
            if (!disposing)
                return;
            DisposeCommunication();
        }

        /// <summary>
        /// Executes a process without return value.
        /// </summary>
        /// <param name="action">function to execute</param>
        protected void ExecuteActionOnClient(Action<TClient> action)
        {
            // The action is wrapped in a function returning null so it gets the same locking,
            // reconnect and retry handling; a failure that survives the retries is logged and
            // swallowed, not thrown.
            ExecuteFunctionOnClient<object>(connection =>
            {
                action(connection);
                return null;
            });
        }

        private static ServicesConfig GetServiceConfigSection()
        {
            return ConfigurationManager.GetSection("P64Services") as ServicesConfig;
        }

        /// <summary>
        /// Caps retries at three. A call starting at 0 fails and recurses with 1, 2 and 3; when the
        /// attempt at 3 fails it gives up, so at most four attempts are made.
        /// </summary>
        private static int GetMaxRestartTrials()
        {
            return 3;
        }

        /// <summary>
        /// Executes a process with return value.
        /// </summary>
        /// <typeparam name="TReturn">Type of return value.</typeparam>
        /// <param name="function"></param>
        /// <returns>Returns the value of given function.</returns>
        protected TReturn ExecuteFunctionOnClient<TReturn>(Func<TClient, TReturn> function, int amountOfRetrays = 0)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("ExecuteFunctionOnClient"))
            {
                if (!DoNotLog)
                {
                    log.DebugFormat("ExecuteFunctionOnClient: Execute a function on client for background service <{0}>.", serviceName);
                }

                // The recursive retries re-enter this lock on the same thread, which Monitor
                // allows, so a retry never waits on itself.
                lock (threadSynchronizer)
                {
                    var stopwatch = Tools.StartStopWatch();
                    // A proxy in the Faulted state cannot be reused, so it is discarded before a
                    // new one is built.
                    if (client != null && client.State == CommunicationState.Faulted)
                    {
                        DisposeCommunication();
                    }
                    if (client == null)
                    {
                        client = CreateClient();
                        // Subscribed for each new proxy, so a fault the channel raises later, even
                        // between calls, disposes it and lets the next call reconnect.
                        client.Faulted += OnFaulted;
                    }
                    if (!(client.State == CommunicationState.Opened || client.State == CommunicationState.Opening))
                    {
                        try
                        {
                            if (!DoNotLog)
                            {
                                log.DebugFormat("ExecuteFunctionOnClient: Open connection to the service <{0}>", serviceName);
                            }
                            client.Open();
                            // Runs only after a successful Open, giving derived classes a hook to
                            // restore server-side state on each new session.
                            OnNewEstablishedConnection();
                        }
                        catch (ObjectDisposedException ex)
                        {
                            log.WarnFormat("Restart WCF call because of exception for Method {0}", function.Method.Name);
                            DisposeCommunication();
                            if (amountOfRetrays < GetMaxRestartTrials())
                                return ExecuteFunctionOnClient(function, ++amountOfRetrays);
                            LogCommunicationException(ex, function.Method.Name);
                            return default(TReturn);
                        }
                        catch (EndpointNotFoundException endpointNotFoundException)
                        {
                            DisposeCommunication();
                            throw endpointNotFoundException;
                        }
                        catch (CommunicationException communicationException)
                        {
                            log.WarnFormat("Restart WCF call because of exception for Method {0}", function.Method.Name);
                            DisposeCommunication();
                            if (amountOfRetrays < GetMaxRestartTrials())
                                return ExecuteFunctionOnClient(function, ++amountOfRetrays);
                            LogCommunicationException(communicationException, function.Method.Name);
                            return default(TReturn);
                        }
                        catch (Exception ex)
                        {
                            // Any other open failure is logged and answered with the default
                            // value, without a retry.
                            LogExceptionOpenCommunication(ex);
                            DisposeCommunication();
                            return default(TReturn);
                        }
                    }
                    // This time covers waiting for the lock plus any proxy creation and opening.
                    log.Performance(string.Format("Establish of connection to {0} needed {1}ms", typeof(TClient).Name,
                        stopwatch.ElapsedMilliseconds));
                    var result = default(TReturn);
                    try
                    {
                        // The stopwatch is restarted so the next measurement covers only the
                        // delegate.
                        stopwatch.Stop();
                        stopwatch = Tools.StartStopWatch();
                        lock (client) result = function(client);
                        log.Performance(string.Format("Execute of function to service needed {0}ms", stopwatch.ElapsedMilliseconds));
                        stopwatch.Stop();
                    }
                    catch (ObjectDisposedException ex)
                    {
                        log.WarnFormat("Restart WCF call because of exception for Method {0}", function.Method.Name);

                        DisposeCommunication();
                        if (amountOfRetrays < GetMaxRestartTrials())
                            return ExecuteFunctionOnClient(function, ++amountOfRetrays);
                        LogCommunicationException(ex, function.Method.Name);
                    }
                    catch (CommunicationException communicationException)
                    {
                        log.WarnFormat("Restart WCF call because of exception for Method {0}", function.Method.Name);
                        DisposeCommunication();
                        if (amountOfRetrays < GetMaxRestartTrials())
                            return ExecuteFunctionOnClient(function, ++amountOfRetrays);
                        LogCommunicationException(communicationException, function.Method.Name);
                    }
                    catch (TimeoutException timeoutException)
                    {
                        log.WarnFormat("Restart WCF call because of exception for Method {0}", function.Method.Name);
                        DisposeCommunication();
                        if (amountOfRetrays < GetMaxRestartTrials())
                            return ExecuteFunctionOnClient(function, ++amountOfRetrays);
                        LogCommunicationException(timeoutException, function.Method.Name);
                    }
                    catch (InvalidOperationException invalidOperationException)
                    {
                        log.WarnFormat("Restart WCF call because of exception for Method {0}", function.Method.Name);
                        DisposeCommunication();
                        if (amountOfRetrays < GetMaxRestartTrials())
                            return ExecuteFunctionOnClient(function, ++amountOfRetrays);
                        LogCommunicationException(invalidOperationException, function.Method.Name);
                    }
                    catch (Exception ex)
                    {
                        LogCommunicationException(ex, function.Method.Name);
                    }
                    return result;
                }
            }
        }

        protected virtual void OnNewEstablishedConnection()
        {
        }

        /// <summary>
        /// Takes the same reentrant lock, so calling it from inside ExecuteFunctionOnClient does
        /// not block, while a Faulted handler on another thread waits for any running call.
        /// </summary>
        protected virtual void DisposeCommunication()
        {
            lock (threadSynchronizer)
            {
                if (client != null)
                {
                    // The handler is removed before disposal so the discarded proxy no longer
                    // calls back into this instance; setting the field to null forces the next
                    // call to create a new proxy.
                    client.Faulted -= OnFaulted;
                    client.TryDispose();
                    client = null;
                }
            }
        }

        /// <summary>
        /// Overridable so derived classes can react to a fault; the base only logs and drops the
        /// proxy and does not reconnect by itself.
        /// </summary>
        protected virtual void OnFaulted(object sender, EventArgs e)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("OnFaulted"))
            {
                log.WarnFormat("The open connection to the {0} went into the faulted state.", serviceName);
                DisposeCommunication();
            }
        }

        private void LogCommunicationException(Exception ex, string functionName)
        {
            log.Error("An error occured while executing function on client", ex);
            log.Error("Executed Method Name: " + functionName);
        }

        private void LogExceptionOpenCommunication(Exception ex)
        {
            var frameMessage = string.Format("ExecuteFunctionOnClient failed: {0}", ex.Message);
            var serviceMessage = string.Format("Failed on Service: {0}", serviceName);
            if (!DoNotLog)
            {
                log.Error(frameMessage, ex);
                log.Error(serviceMessage);
            }
           
        }
    }

    public class LicenceServer : ClientBase<LicenceServiceClient>, ILicenceService
    {
        public LicenceServer() : this(CommonServiceLocator.ServiceLocator.Current
            .GetInstance<IUnityContainer>())
        {
        }

        public LicenceServer(IUnityContainer container) : base("NorsaVex.CVM.Services.Background.Licence.LicenceService")
        {
        }

        /// <summary>
        /// A new generated proxy is built each time the base needs one, after a fault or a
        /// discarded connection.
        /// </summary>
        protected override LicenceServiceClient CreateClient()
        {
            return new LicenceServiceClient();
        }

        /// <summary>
        /// If every attempt fails, the default LicenceStatus value comes back instead of an
        /// exception.
        /// </summary>
        public LicenceStatus CheckLicence(object checkInfo, LicenceCheckType licenceType)
        {
            return ExecuteFunctionOnClient(client => client.CheckLicence(checkInfo, licenceType));
        }
        
        public void UpdateLicence()
        {
            ExecuteActionOnClient(client => client.UpdateLicence());
        }

        public string GetSerialized()
        {
            // Returns null when the call cannot be completed.
            return ExecuteFunctionOnClient(client => client.GetSerialized());
        }
    }
}
