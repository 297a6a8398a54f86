namespace NorsaVex.CVM.Common.DataAccessLayer.Interfaces.Connector
{
    using System.Collections.Generic;
    using NorsaVex.CVM.Common.Domain.Setup;
    using NorsaVex.CVM.Common.Domain.Setup.Channel;
    using NorsaVex.CVM.Common.Domain.Setup.TreeStructure;

    public interface IOPCExportConnector
    {
        /// <summary>
        /// Reads the plant tree (every node, linked to its parent and children), the generic parameters and the
        /// channel setups.
        /// </summary>
        void GetData(
            IConnection connection,
            out IEnumerable<TreeNode> treeNodes,
            out IEnumerable<GenericParameter> genericParameters,
            out IEnumerable<ChannelSetupData> channelSetupData);
    }
}
