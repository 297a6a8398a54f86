namespace NorsaVex.CVM.Services.Background.Shared.Command
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The args kinds are known types here, as Mono's WCF passes a synchronous operation's ServiceKnownTypes to no
    /// serializer.
    /// </summary>
    [DataContract]
    [KnownType(typeof(ModifyDatabaseAccessRightsArgs))]
    [KnownType(typeof(ChangeDatabaseLogicalNameArgs))]
    public class CVMCommandArgs
    {
    }
}
