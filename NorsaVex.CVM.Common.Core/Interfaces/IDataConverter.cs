namespace NorsaVex.CVM.Common.Core.Interfaces
{
    /// <summary>
    /// This interface provides a simple data conversion uisng AutoMapper
    /// </summary>
    public interface IDataConverter
    {
        /// <summary>
        /// Will be called when mapper should be initialized.
        /// </summary>
        void InitializeMapping();

        /// <summary>
        /// Gets the mapping for source type 'TSource' and destination type 'TDestination'.
        /// </summary>
        /// <typeparam name="TSource">Type of the source instance.</typeparam>
        /// <typeparam name="TDestination">Type of the destination.</typeparam>
        /// <param name="source">The source item.</param>
        /// <returns>Returns converted source instance.</returns>
        TDestination Convert<TSource, TDestination>(TSource source);

        /// <summary>
        /// Gets the destination type 'TDestination' of the source instance.
        /// </summary>
        /// <typeparam name="TDestination">The type of the destination.</typeparam>
        /// <param name="source">The source item.</param>
        /// <returns>Returns converted source instance. </returns>
        TDestination Convert<TDestination>(object source);
    }
}
