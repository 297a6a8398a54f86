/*
 * Sets up the process for a hosted program. The constructor first moves the working directory to
 * the folder of this assembly, then calls Initialize, which hooks AppDomain exit and crash
 * logging, builds the Unity container, starts log4net and finally loads modules into that
 * container. The container, locator and logger are static, so they are shared by every instance,
 * and constructing a second instance replaces the container and locator for the whole process.
 * Derived classes supply Run and Stop.
 */
using System;
using System.IO;
using System.Reflection;
using NorsaVex.CVM.Common.Core.Configuration;
using NorsaVex.CVM.Common.Core.Events;
using NorsaVex.CVM.Common.Core.Interfaces;
using NorsaVex.CVM.Common.Core.Log;
using log4net;
using CommonServiceLocator;
using Unity;

namespace NorsaVex.CVM.Common.Core.BaseClasses
{
    public abstract class BaseProgramInitializiation
    {
        /// <summary>
        /// The Unity container
        /// </summary>
        protected static IUnityContainer container;

        /// <summary>
        /// The controller
        /// </summary>
        protected WcfServiceController Controller;

        /// <summary>
        /// The unityServiceLocator
        /// </summary>
        protected static IServiceLocator unityServiceLocator;

        /// <summary>
        /// The log
        /// </summary>
        protected static ILog log = LogManager.GetLogger(typeof (BaseProgramInitializiation));

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseProgramInitializiation"/> class.
        /// </summary>
        protected BaseProgramInitializiation()
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("BaseProgramInitializiation"))
            {
                // GetExecutingAssembly is this library's assembly, so the directory used is the
                // folder holding this DLL, and relative paths used afterwards resolve against it.
                var location = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (Directory.GetCurrentDirectory() != location)
                {
                    log.Info("Working Directory <" + Directory.GetCurrentDirectory() +
                             "> is not equal to assembly location <" + location + ">.");

                    // A null or empty directory name leaves the working directory unchanged; only
                    // the mismatch is logged.
                    if (!String.IsNullOrEmpty(location))
                    {
                        Directory.SetCurrentDirectory(location);
                        log.Info("Set working Directory to <" + location + ">");
                    }
                }

                // Initialize runs inside the base constructor, so it finishes before the body of
                // any derived constructor runs.
                Initialize();
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected void Initialize()
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("Initialize"))
            {
                log.Debug("Attaching unhandled exception handler");

                // The handlers are attached before the container and modules are built, so an
                // unhandled exception during module loading is still logged.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                AppDomain.CurrentDomain.ProcessExit += CurrentDomain_OnProcessExit;

                log.Debug("Initializing Unity Container");
                // The container must exist before LoadModules, which hands the static container to
                // ModuleInitializer.
                InitializeUnityContainer();
                log.Debug("Initializing Log4net");
                LogInitializer.Init();

                log.Debug("Application starting up");
                // Modules load last, after the container holds itself and the event aggregator, so
                // modules can resolve both.
                LoadModules();
            }
        }

        private void CurrentDomain_OnProcessExit(object sender, EventArgs e)
        {
            try
            {
                log.Info("Process exiting.");
            }
            catch (Exception ex)
            {
                log.Error("An exception occured while handling an unhandled exception.", ex);
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // ExceptionObject need not be an Exception; the 'as' cast then passes null to the
                // logger and the console.
                log.Error(e.ExceptionObject as Exception);
                Console.WriteLine(e.ExceptionObject as Exception);
            }
            catch (Exception ex)
            {
                log.Error("An exception occured while handling an unhandled exception.", ex);
            }
        }

        /// <summary>
        /// Runs this instance.
        /// </summary>
        /// <param name="args">The args.</param>
        public abstract void Run(params string[] args);

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public abstract void Stop();

        /// <summary>
        /// Gets a value indicating whether the service is running as a console instead of as an windows service.
        /// </summary>
        /// <value>
        /// <c>true</c> if [is running as console]; otherwise, <c>false</c>.
        /// </value>
        public static bool IsRunningAsConsole => Environment.UserInteractive;

        /// <summary>
        /// Disposes the unity instance.
        /// </summary>
        protected static void DisposeUnityInstance<T>()
        {
            // Any failure while checking, resolving or disposing is logged and swallowed, so
            // callers can dispose several instances in a row during shutdown.
            try
            {
                // Types with no registration return at once without calling Resolve.
                if (!container.IsRegistered<T>())
                {
                    return;
                }

                var disposable = container.Resolve<T>() as IDisposable;
                // Only resolved objects that implement IDisposable are disposed; others are left
                // alone.
                disposable?.Dispose();
            }
            catch (Exception ex)
            {
                log.Error(String.Format("Could not dispose the {0} in the unity environment.", typeof (T)), ex);
            }
        }

        private static void LoadModules()
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("LoadModules"))
            {
                var moduleInitializer = new ModuleInitializer(container);
                moduleInitializer.LoadModules();
            }
        }

        private static void InitializeUnityContainer()
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("InitializeUnityContainer"))
            {
                container = new UnityContainer();
                // The container registers itself so components can resolve IUnityContainer.
                container.RegisterInstance(container);
                // One EventAggregator instance is registered, so every resolve of IEventAggregator
                // returns the same aggregator.
                container.RegisterInstance<IEventAggregator>(new EventAggregator());

                unityServiceLocator = new UnityServiceLocator(container);
                // ServiceLocator.Current calls GetServiceLocator, which reads the static field, so
                // it always returns the latest locator built here.
                ServiceLocator.SetLocatorProvider(GetServiceLocator);
            }
        }

        private static IServiceLocator GetServiceLocator()
        {
            return unityServiceLocator;
        }
    }
}
