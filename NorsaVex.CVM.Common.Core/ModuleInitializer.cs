namespace NorsaVex.CVM.Common.Core
{
    #region Using

    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    using NorsaVex.CVM.Common.Core.Exceptions;
    using NorsaVex.CVM.Common.Core.Interfaces;
    using NorsaVex.CVM.Common.Core.Log;

    using log4net;

    using Unity;

    #endregion
    /// <summary>
    /// loads and initializes all modules of a dll
    /// </summary>
    public class ModuleInitializer
    {
        #region Fields

        /// <summary>
        /// The log.
        /// </summary>
        private ILog log = LogManager.GetLogger(typeof(ModuleInitializer));

        /// <summary>
        /// The Unity container.
        /// </summary>
        private readonly IUnityContainer container;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="container">
        /// Unity container to initialize the modules
        /// </param>
        public ModuleInitializer(IUnityContainer container)
        {
            this.container = container;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Loads all dlls and executable in the folder of this executable and instantiates all classes that implement interface IModule and initializes them.
        /// </summary>
        /// <exception cref="ModuleLoadingException">
        /// This exception is thrown when there are problems with the loading of one of the modules.
        /// </exception>
        public void LoadModules()
        {
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("LoadModules"))
            {
                this.log.Debug("Start to load all modules.");

                // This is the folder of the assembly that called this method, which need not be
                // the entry executable; it is null for a root path, and then nothing is loaded.
                var directoryPath = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);

                if (directoryPath == null)
                {
                    return;
                }

                // DLLs come before EXEs; the filter is case sensitive and matches the file name.
                var executableFiles =
                    Directory.GetFiles(directoryPath, "*.dll").Concat(Directory.GetFiles(directoryPath, "*.exe"))
                        .Where(item => Path.GetFileName(item).Contains("NorsaVex.CVM."));

                foreach (var file in executableFiles)
                {
                    try
                    {
                        this.log.Debug("Loading file: " + Path.GetFileName(file));
                        // LoadFile loads by exact path; GetTypes throws if any type in the file
                        // cannot be loaded, which fails the whole file.
                        var types = Assembly.LoadFile(file).GetTypes();

                        foreach (var type in types)
                        {
                            // Only concrete classes that implement IModule qualify, matched by the
                            // interface's full name.
                            if (type.IsClass && type.GetInterface(typeof(IModule).FullName) != null && !type.IsAbstract)
                            {
                                try
                                {
                                    // Passing true allows non-public parameterless constructors; a
                                    // module without a parameterless constructor throws here.
                                    var module = Activator.CreateInstance(type, true) as IModule;

                                    if (module != null)
                                    {
                                        this.log.DebugFormat("Load module {0}", module.GetType().Name);
                                        module.Initialize(this.container);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    this.log.Error("Failed to Initialize Module <" + type + ">", ex);
                                    throw;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The first failure stops all remaining files from loading, while modules
                        // already initialized keep their registrations.
                        throw new ModuleLoadingException(string.Format("Error when loading the {0}.", file), ex);
                    }
                }
            }
        }

        #endregion
    }
}
