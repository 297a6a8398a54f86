namespace NorsaVex.CVM.Services.Background.OPCExport.DataTransfer
{
    /// <summary>
    /// The machine state of one machine node: the state number as Value and its configured name.
    /// </summary>
    public class OPCMachineStateValue : OPCSampleValue
    {
        public string MachineState { get; set; }

        public override string ToString()
        {
            return base.ToString() + " " + MachineState;
        }
    }
}
