/*
 * Kinds of client as a data contract; Mws is zero, so it is the default.
 */
namespace NorsaVex.CVM.Services.Background.Shared
{
    using System.Runtime.Serialization;

    [DataContract]
    public enum TokenType
    {
        [EnumMember]
        Mws = 0,

        [EnumMember]
        Cmm = 1,

        [EnumMember]
        Imex = 2,
    }
}
