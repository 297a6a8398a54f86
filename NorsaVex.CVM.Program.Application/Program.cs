using System;

namespace NorsaVex.CVM.Program.Application
{
    using System.Configuration;
    using System.IO;
    using System.ServiceModel;

    using log4net;
    using global::NorsaVex.CVM.Common.Core.BaseClasses;
    using global::NorsaVex.CVM.Common.Core.Log;
    using global::NorsaVex.CVM.Common.Core.Tools;

    /// <summary>
    /// The main program class for the CVM host process
    /// </summary>
    /// <seealso cref="global::NorsaVex.CVM.Common.Core.BaseClasses.BaseProgramInitializiation"  hasSeen="true"/>
    /// <remarks>To my satisfaction seen </remarks>
    public class Program : BaseProgramInitializiation
    {
        /// <summary>
        /// The host that is opened and handles all request that are done to controll the services
        /// </summary>
        private static ServiceHost host = null;

        /// <summary>
        /// Defines the Title for the LogTypeFile and the event viewer source.
        /// </summary>
        private static readonly string eventLogSource = "Contoso CVM Service";

        /// <summary>
        /// Initializes a new instance of the <see cref="Program" /> class.
        /// </summary>
        public Program()
        {
            log = LogManager.GetLogger(this.GetType());
            log.Debug(eventLogSource + " Constructor");
        }

        /// <summary>
        /// Defines the main method of the program, besides some inicialization data it also defines the service depndeny and the contract.
        /// </summary>
        public static void Main()
        {
            #region ThreadingContext
            using (ThreadContext.Stacks[LogConstants.Method].Push("CVM_Main"))
            {
                #endregion ThreadingContext

                #region Executeinformation
                // When started by the service control manager there is no interactive session, so
                // the program is wrapped in a Windows service; in every other case it runs in
                // place as a console program.
                if (!Environment.UserInteractive)
                {
                    using (var winService = new BaseWindowsService(new Program(), eventLogSource))
                    {
                        log.Debug(eventLogSource + " Main");
                        // This blocks until the service is stopped; the wrapper calls Run and
                        // Stop, so the console path below is never reached.
                        System.ServiceProcess.ServiceBase.Run(winService);
                        return;
                    }
                }

                // In console mode Stop always runs in finally, even when Run throws, so the
                // started background processes get cleaned up.
                Program program = new Program();
                try
                {
                    program.Run();
                }
                catch (Exception ex)
                {
                    log.Error("Main: An unexpected error occurred in the CVM server.", ex);
                }
                finally
                {
                    program.Stop();
                }
                #endregion Executeinformation
            }
        }

        /// <inheritdoc />
        public override void Run(params string[] args)
        {
            #region ThreadingContext
            using (ThreadContext.Stacks[LogConstants.Method].Push("Run"))
            {
                #endregion ThreadingContext

                // Create a ServiceHost for the SuperVisor instance.
                log.Debug("Starting CVM Service");

                try
                {
                    // The host is given a ready instance and its mode is set to Single, so one
                    // SuperVisor answers every request and SingletonInstance can be cast below.
                    host = new ServiceHost(new SuperVisor());

                    // Open the ServiceHost to start listening for messages. Since
                    // no endpoints are explicitly configured, the runtime will create
                    // one endpoint per base address for each service contract implemented
                    // by the service.

                    host.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.Single;
                    // The host is opened before Initialize runs, so remote calls may arrive while
                    // the services are still starting.
                    host.Open();

                    ((SuperVisor)host.SingletonInstance).Initialize(IsRunningAsConsole);

                    /*Simple System.Console in Case of the Supervisor*/
                    if (IsRunningAsConsole)
                    {
                        Console.WriteLine("All services started. Closing this window in 30 seconds.");
                        // This blocks until Enter is pressed; the program does not close itself
                        // after thirty seconds, whatever the message says.
                        Console.ReadLine();
                    }
                    else if (bool.Parse(ConfigurationManager.AppSettings["RedirectOutput"]))
                    {
                        // Supervisor.txt of an earlier run is appended to. A missing RedirectOutput
                        // setting throws into the catch below when bool.Parse runs.
                        Console.SetOut(new StreamWriter(new FileStream(Path.Combine(GlobalConstants.ProgramDataCVM, "Log", "Supervisor.txt"), FileMode.Append)) { AutoFlush = true });
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error during Runtime occurred. Press key to shutdown application.");
                    Console.WriteLine(e);
                    log.Error("Error during runtime occurred.");
                    log.Error(e.Message);
                    // In service mode there is no console, so this ReadLine returns at once; it
                    // only waits for a key in console mode.
                    Console.ReadLine();
                    throw;
                }
            }
        }

        /// <inheritdoc />
        public override void Stop()
        {
            #region ThreadingContext
            using (ThreadContext.Stacks[LogConstants.Method].Push("Stop"))
            {
                #endregion ThreadingContext
                log.Debug("System shut down started");

                // A stop in service mode leaves the stored target state as it is, so the services
                // come back at the next start. In console mode the stop is recorded.
                if (!IsRunningAsConsole)
                {
                    ((SuperVisor)host.SingletonInstance).StopCvmServicesVolatile();
                }
                else
                {
                    ((SuperVisor)host.SingletonInstance).StopCvmServices();
                }
                
                // Remove all singletons instances
                container.Dispose();
                host.Close();

                log.Debug("CVM Service Closed");

                if (IsRunningAsConsole)
                {
                    Console.WriteLine("CVM Service Closed");
                }

            }
        }
    }
}
