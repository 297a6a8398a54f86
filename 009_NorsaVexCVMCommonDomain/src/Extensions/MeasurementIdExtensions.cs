namespace NorsaVex.CVM.Common.Domain.Extensions
{
    using System.Collections.Generic;
    using NorsaVex.CVM.Common.Domain.Compression;
    using log4net;

    public static class MeasurementIdExtensions
    {
        /// <summary>
        /// The scalar entities among the given measurements; any other measurement is skipped and,
        /// with a log given, reported.
        /// </summary>
        public static IEnumerable<ScalarEntity> ConvertMeasurementIdToScalarEntities(this IEnumerable<MeasurementId> measurements, ILog log = null)
        {
            foreach (var measurement in measurements)
            {
                var scalar = measurement as ScalarEntity;
                if (scalar != null)
                {
                    yield return scalar;
                }
                else if (log != null)
                {
                    log.WarnFormat("Skipped a measurement that is no scalar: {0}", measurement);
                }
            }
        }
    }
}
