namespace NorsaVex.CVM.Common.Domain.Arguments
{
    using NorsaVex.CVM.Common.Core.Events;

    /// <summary>
    /// Published when the setup of a plant changed.
    /// </summary>
    public class SetupChangedArg : BaseArg
    {
        public SetupChangedArg(string databaseName)
            : base(databaseName)
        {
        }
    }
}
