/*
 * Alarm record stored against a node key and sent as a data contract.
 */
namespace NorsaVex.CVM.Common.Domain.Common
{
    using System;
    using System.Runtime.Serialization;
    using NorsaVex.CVM.Common.Core.Enumerations;
    using NorsaVex.CVM.Common.Domain.LogView;

    /// <summary>
    /// An alarm raised on a node.
    /// </summary>
    [DataContract]
    public class Alarm : NodeKeyBase
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public AlarmCodeType AlarmCode { get; set; }

        /// <summary>
        /// This is nullable; AlarmCodeTypeExtensions.ToAlarmKind can derive Yellow, Red or Blue
        /// from AlarmCode.
        /// </summary>
        [DataMember]
        public AlarmKind? AlarmKind { get; set; }

        [DataMember]
        public bool Active { get; set; }

        [DataMember]
        public DateTime OkTime { get; set; }
    }
}
