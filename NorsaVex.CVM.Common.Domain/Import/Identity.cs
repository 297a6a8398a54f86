namespace NorsaVex.CVM.Common.Domain.Import
{
    using System.Globalization;

    /// <summary>
    /// Who sent an import request: the plant's database, the sending unit (its node id as text), the request's
    /// timestamp as an ISO string and the unit's setup version.
    /// </summary>
    public class Identity
    {
        public string DatabaseName { get; set; }

        public string RequesterId { get; set; }

        public string TimeStampStr { get; set; }

        public int SetupVersion { get; set; }

        /// <summary>
        /// The node key of the sending unit in its plant's database.
        /// </summary>
        public NodeKey GetRequesterNodeKey()
        {
            return new NodeKey { Database = DatabaseName, NodeId = int.Parse(RequesterId, CultureInfo.InvariantCulture) };
        }
    }
}
