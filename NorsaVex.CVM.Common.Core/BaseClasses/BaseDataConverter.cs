using NorsaVex.CVM.Common.Core.Interfaces;
using log4net;
using Unity;
using System;

namespace NorsaVex.CVM.Common.Core.BaseClasses
{
    /// <summary>
    /// Base for AutoMapper-backed converters, registered in the container under ConverterName.
    /// </summary>
    public abstract class BaseDataConverter : IDataConverter, IModule
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BaseDataConverter));

        /// <summary>
        /// Name of the concrete instance.
        /// </summary>
        public abstract string ConverterName { get; }

        /// <summary>
        /// Will be called when mapper should be initialized.
        /// </summary>
        public abstract void InitializeMapping();

        /// <summary>
        /// Gets the mapping for source type 'TSource' and destination type 'TDestination'.
        /// </summary>
        /// <typeparam name="TSource">Type of the source instance.</typeparam>
        /// <typeparam name="TDestination">Type of the destination.</typeparam>
        /// <param name="source">The source item.</param>
        /// <returns>
        /// Returns converted source instance.
        /// </returns>
        public TDestination Convert<TSource, TDestination>(TSource source)
        {
            // Both overloads go through the static AutoMapper mapper, so every converter shares
            // one global configuration; mappings must already be configured before Convert is
            // called.
            return AutoMapper.Mapper.Map<TSource, TDestination>(source);
        }

        /// <summary>
        /// Gets the destination type 'TDestination' of the source instance.
        /// </summary>
        /// <typeparam name="TDestination">The type of the destination.</typeparam>
        /// <param name="source">The source item.</param>
        /// <returns>
        /// Returns converted source instance.
        /// </returns>
        public TDestination Convert<TDestination>(object source)
        {
            return AutoMapper.Mapper.Map<TDestination>(source);
        }

        public void Initialize(IUnityContainer container)
        {
            // Registration does not call InitializeMapping; that must be triggered separately
            // before any conversion.
            container.RegisterInstance<IDataConverter>(ConverterName, this);
            log.DebugFormat("Initialize: Initialize module {0}.", ConverterName);
            Console.WriteLine("----- Register DataConverter {0} -----", ConverterName);
        }
    }
}
