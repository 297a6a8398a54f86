namespace NorsaVex.CVM.Common.Domain.Compression
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// Base of every measurement the compression service takes and hands back. Its kinds are known types here, as
    /// Mono's WCF passes a synchronous operation's ServiceKnownTypes to no serializer.
    /// </summary>
    [DataContract]
    [KnownType(nameof(Kinds))]
    public class MeasurementId : NodeKeyBase
    {
        private static IEnumerable<Type> Kinds()
        {
            return typeof(MeasurementId).Assembly.GetTypes().Where(type => type.IsSubclassOf(typeof(MeasurementId)));
        }
    }
}
