/*
 * Wraps a BaseProgramInitializiation as a Windows service. OnStart runs the program's Run on a
 * background task and waits a bounded time for it; OnStop calls the program's Stop directly. Start
 * failures and unhandled exceptions are written both to log4net and to the Windows Application
 * event log.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using NorsaVex.CVM.Common.Core.Log;
using NorsaVex.CVM.Common.Core.Tools;
using log4net;

namespace NorsaVex.CVM.Common.Core.BaseClasses
{
    /// <summary>
    /// Base class for a windows service, which has to register service <see cref="BaseProgramInitializiation"/>.
    /// </summary>
    /// <example>
    /// 
    /// <code>
    /// internal class MapperService : BaseWindowsService
    /// {
    ///     public MapperService()
    ///     : base(new CVP.IPS.MapperService.MapperService(), "CVP.IPS.MapperService")
    ///     {
    ///         log.Debug("Constructor");
    ///     }
    /// }
    /// </code>
    /// </example>
    public class BaseWindowsService : ServiceBase
    {
        private readonly BaseProgramInitializiation Service;

        private readonly ILog log = LogManager.GetLogger(typeof (BaseWindowsService));

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseWindowsService"/> class.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="serviceName">Name of the service.</param>
        public BaseWindowsService(BaseProgramInitializiation service, string serviceName)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("BaseWindowsService"))
            {
                // The handler is attached in the constructor, so exceptions are logged even before
                // OnStart.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;

                log.Debug("Start of Constructor");

                ServiceName = serviceName;
                Service = service;
                // AutoLog makes ServiceBase write its own start and stop entries to the
                // Application log set on the next line.
                AutoLog = true;
                EventLog.Log = "Application";

                log.Debug("End of Constructor");
            }
        }

        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs
            unhandledExceptionEventArgs)
        {
            var text = String.Format("Unexpected Excepetion received during execution of windows service {0}. \n Exception {1}",
                                     ServiceName, unhandledExceptionEventArgs.ExceptionObject);
            EventLog.WriteEntry(text, EventLogEntryType.Error);
            log.Error(text);
        }

        /// <summary>
        /// Called when [start].
        /// </summary>
        /// <param name="args">The args.</param>
        protected override void OnStart(string[] args)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("OnStart"))
            {
                log.Debug("Starting Service");

                // Run executes on a pool task so its exceptions are caught here and reported,
                // instead of escaping OnStart.
                var task = Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            Console.WriteLine("Calling Service.Run");
                            Service.Run(args);
                            Console.WriteLine("Finished Service.Run");
                        }
                        catch (Exception ex)
                        {
                            log.Error(String.Format("Unexpected Excepetion received during start of windows service {0}",
                                                    ServiceName), ex);
                            var text = String.Format("Unexpected Excepetion received during start of windows service {0}. " +
                                " \n Exception {1} --> {2}",
                                ServiceName, ex, ex.GetInnerExceptionCascade());

                            EventLog.WriteEntry(text, EventLogEntryType.Error);
                            Console.WriteLine(text);
                        }

                    }
                    );

                log.Debug("Finished Starting Service");

                // Waits at most about ten seconds in one-second steps. If Run takes 3.5 seconds,
                // the loop sleeps four times and OnStart returns after about four seconds; if Run
                // is still busy after ten, OnStart returns anyway and Run keeps going in the
                // background.
                for (var i = 0; !task.IsCompleted && i < 10; i++)
                {
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Called when [stop].
        /// </summary>
        protected override void OnStop()
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("OnStop"))
            {
                log.Debug("Stopping Service");
                Console.WriteLine("Stopping Service");

                // Stop is called on the service thread, so OnStop returns only when the program's
                // Stop returns.
                Service.Stop();

                log.Debug("Finished Stopping Service");
                Console.WriteLine("Finished Stopping Service");
            }
        }
    }
}
