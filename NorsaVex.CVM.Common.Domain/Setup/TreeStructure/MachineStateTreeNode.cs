namespace NorsaVex.CVM.Common.Domain.Setup.TreeStructure
{
    /// <summary>
    /// A machine state node of a plant's tree, with the name of its machine state.
    /// </summary>
    public class MachineStateTreeNode : TreeNode
    {
        public string MachineStateName { get; set; }
    }
}
