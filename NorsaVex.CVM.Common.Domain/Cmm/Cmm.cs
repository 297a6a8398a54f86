namespace NorsaVex.CVM.Common.Domain.Cmm
{
    using System;

    /// <summary>
    /// A monitoring unit of a plant: its node key, its setup version and its last contact.
    /// </summary>
    public class Cmm
    {
        public NodeKey NodeKey { get; set; }

        public int Version { get; set; }

        public DateTime LastContact { get; set; }
    }
}
