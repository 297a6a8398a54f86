/*
 * Enumerates the kinds of node in an OPC export structure, with explicit values running from Base,
 * 0, to Invalid, 9.
 */
namespace NorsaVex.CVM.Common.Core.OpcExport
{
    public enum OpcStructureType
    {
        Base = 0,
        Channel = 1,
        MachineGroup = 2,
        Machine = 3,
        MachinePart = 4,
        MachineState = 5,
        Measurement = 6,
        Plant = 7,
        MessageBundle = 8,
        Invalid = 9,
    }
}
