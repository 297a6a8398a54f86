/*
 * Exported channel node whose namespace adds tags for unit, mounting angle and zero offset after
 * the base system-alarm tags.
 */
using System.Collections.Generic;
using NorsaVex.CVM.Common.Core.OpcExport;

namespace NorsaVex.CVM.Services.Background.OPCExport.DataTransfer.OPCExportNodes
{
    /// <summary>
    /// A channel (sensor input) with its unit, mounting angle and zero offset.
    /// </summary>
    public class OPCExportChannelNode : OPCExportBaseNode
    {
        public OPCExportChannelNode() : base(OpcStructureType.Channel)
        {
        }

        public string ChannelUnit { get; set; }

        public double MountingAngle { get; set; }

        public double ZeroOffset { get; set; }

        /// <summary>
        /// Calls the base first, so the SystemAlarm branch comes before the channel's String unit
        /// tag and its two Double tags under the node's tag.
        /// </summary>
        protected override void AddPropertyTags(List<OPCNamespaceTag> tags, OPCNamespaceTag tag)
        {
            base.AddPropertyTags(tags, tag);
            tags.Add(tag.AppendNew(OpcNamespaceNames.ChannelUnit, OpcNamespaceNames.String));
            tags.Add(tag.AppendNew(OpcNamespaceNames.MountingAngle, OpcNamespaceNames.Double));
            tags.Add(tag.AppendNew(OpcNamespaceNames.ZeroOffset, OpcNamespaceNames.Double));
        }
    }
}
