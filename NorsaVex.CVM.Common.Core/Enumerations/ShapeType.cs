namespace NorsaVex.CVM.Common.Core.Enumerations
{
    /// <summary>
    /// Types of shapes.
    /// </summary>
    public enum ShapeType : int
    {
        /// <summary>
        /// The numbers are explicit, so they stay fixed if members are reordered.
        /// </summary>
        Import = 0,
        Cmm = 1,
    }
}
