/*
 * Event argument carrying the stored spectrum entities, with the plant database name passed on to
 * BaseArg.
 */
namespace NorsaVex.CVM.Common.Domain.Arguments
{
    using System.Collections.Generic;
    using NorsaVex.CVM.Common.Core.Events;
    using NorsaVex.CVM.Common.Domain.Cmm;

    /// <summary>
    /// Published when spectra of a plant were stored.
    /// </summary>
    public class AddedSpectrumEntitiesArg : BaseArg
    {
        public AddedSpectrumEntitiesArg(string databaseName, IEnumerable<SpectrumEntity> spectrumEntities)
            : base(databaseName)
        {
            SpectrumEntities = spectrumEntities;
        }

        /// <summary>
        /// Unlike the scalar and measurement arguments, this holds full entities rather than
        /// MeasurementId keys, and it keeps the caller's sequence reference.
        /// </summary>
        public IEnumerable<SpectrumEntity> SpectrumEntities { get; private set; }
    }
}
