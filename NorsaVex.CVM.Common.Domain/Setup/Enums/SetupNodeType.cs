namespace NorsaVex.CVM.Common.Domain.Setup.Enums
{
    /// <summary>
    /// The kind of a node of the plant tree; stored by name in the plant database.
    /// </summary>
    public enum SetupNodeType
    {
        Plant,
        MachineGroup,
        Machine,
        MachinePart,
        ResourceGroup,
        Channel,
        PrimaryMeasurement,
        ScalarMeasurement,
        ScalarPrimaryMeasurement,
        ScalarSecondaryMeasurement,
        MachineState,
    }
}
