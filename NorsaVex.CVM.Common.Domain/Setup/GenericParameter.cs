namespace NorsaVex.CVM.Common.Domain.Setup
{
    /// <summary>
    /// A named setup value of a node, kept as text (e.g. "UpperScale" = "100").
    /// </summary>
    public class GenericParameter
    {
        public NodeKey NodeKey { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
