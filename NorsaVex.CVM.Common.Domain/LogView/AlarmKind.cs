/*
 * Colour class of an alarm; ToAlarmKind never returns AllAlarmKind, which is the zero default.
 */
namespace NorsaVex.CVM.Common.Domain.LogView
{
    using System.Runtime.Serialization;

    [DataContract]
    public enum AlarmKind
    {
        [EnumMember]
        AllAlarmKind = 0,

        [EnumMember]
        Yellow = 1,

        [EnumMember]
        Red = 2,

        [EnumMember]
        Blue = 3,
    }
}
