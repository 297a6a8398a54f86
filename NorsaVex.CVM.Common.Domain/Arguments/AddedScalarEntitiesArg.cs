namespace NorsaVex.CVM.Common.Domain.Arguments
{
    using System.Collections.Generic;
    using NorsaVex.CVM.Common.Core.Events;
    using NorsaVex.CVM.Common.Domain.Compression;

    /// <summary>
    /// Published when scalar measurements of a plant were stored.
    /// </summary>
    public class AddedScalarEntitiesArg : BaseArg
    {
        public AddedScalarEntitiesArg(string databaseName, IEnumerable<MeasurementId> entities)
            : base(databaseName)
        {
            Entities = entities;
        }

        public IEnumerable<MeasurementId> Entities { get; private set; }
    }
}
