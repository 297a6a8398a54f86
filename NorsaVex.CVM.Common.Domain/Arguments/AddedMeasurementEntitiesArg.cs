namespace NorsaVex.CVM.Common.Domain.Arguments
{
    using System.Collections.Generic;
    using NorsaVex.CVM.Common.Core.Events;
    using NorsaVex.CVM.Common.Domain.Compression;

    /// <summary>
    /// Published when other measurements of a plant (DUTs, segmented measurements) were stored.
    /// </summary>
    public class AddedMeasurementEntitiesArg : BaseArg
    {
        public AddedMeasurementEntitiesArg(string databaseName, IEnumerable<MeasurementId> measurements)
            : base(databaseName)
        {
            Measurements = measurements;
        }

        public IEnumerable<MeasurementId> Measurements { get; private set; }
    }
}
