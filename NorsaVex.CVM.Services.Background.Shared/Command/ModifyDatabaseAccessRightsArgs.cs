/*
 * Args kind with no data members, registered as a known type of CVMCommandArgs.
 */
namespace NorsaVex.CVM.Services.Background.Shared.Command
{
    using System.Runtime.Serialization;

    [DataContract]
    public class ModifyDatabaseAccessRightsArgs : CVMCommandArgs
    {
    }
}
