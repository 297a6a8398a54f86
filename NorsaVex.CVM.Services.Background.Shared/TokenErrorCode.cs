/*
 * Token result codes with fixed values; Ok is zero, so an unset code reads as Ok.
 */
namespace NorsaVex.CVM.Services.Background.Shared
{
    using System.Runtime.Serialization;

    [DataContract]
    public enum TokenErrorCode
    {
        [EnumMember]
        Ok = 0,

        [EnumMember]
        Duplicate = 1,

        [EnumMember]
        NotExist = 2,

        [EnumMember]
        Unknown = 3,
    }
}
