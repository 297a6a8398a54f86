namespace NorsaVex.CVM.Common.Domain.Extensions
{
    using System.Collections.Generic;
    using NorsaVex.CVM.Common.Domain.Compression;
    using log4net;

    public static class MeasurementIdExtensions
    {
        /// <summary>
        /// A plain scalar entity for each scalar among the given measurements (whatever its
        /// compression type); any other measurement is skipped and, with a log given, reported.
        /// </summary>
        public static IEnumerable<ScalarEntity> ConvertMeasurementIdToScalarEntities(this IEnumerable<MeasurementId> measurements, ILog log = null)
        {
            foreach (var measurement in measurements)
            {
                var scalar = measurement as ScalarEntity;
                if (scalar != null)
                {
                    yield return new ScalarEntity { NodeKey = scalar.NodeKey, NodeKeyId = scalar.NodeKeyId, TimeStamp = scalar.TimeStamp, Value = scalar.Value };
                }
                else if (log != null)
                {
                    log.WarnFormat("Skipped a measurement that is no scalar: {0}", measurement);
                }
            }
        }
    }
}
