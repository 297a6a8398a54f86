/*
 * Data contract enum naming the commands passed to IAlarmServer.ExecuteCVMCommand.
 */
namespace NorsaVex.CVM.Services.Background.Shared.Command
{
    using System.Runtime.Serialization;

    [DataContract]
    public enum CVMCommandNames
    {
        [EnumMember]
        ModifyDatabaseAccessRights = 0,
    }
}
