/*
 * Exported measurement node whose own tag carries the value as a double. Its property tags
 * describe its setup. The four limit values sit under a Limit branch, while Boolean tags of the
 * same four names sit directly on the node.
 */
using System.Collections.Generic;
using NorsaVex.CVM.Common.Core.OpcExport;

namespace NorsaVex.CVM.Services.Background.OPCExport.DataTransfer.OPCExportNodes
{
    /// <summary>
    /// A measurement with its setup: unit, type, detector, reference, limits (NaN where not set)
    /// and display scale. Its value is a double.
    /// </summary>
    public class OPCExportMeasurementNode : OPCExportBaseNode
    {
        public OPCExportMeasurementNode() : base(OpcStructureType.Measurement)
        {
        }

        public int SetupNumber { get; set; }

        public string Description { get; set; }

        public string MeasurementUnit { get; set; }

        public MeasurementType MeasurementType { get; set; }

        public DetectorType Detector { get; set; }

        public double ReferenceValue { get; set; }

        public double AlertHigh { get; set; }

        public double AlertLow { get; set; }

        public double DangerHigh { get; set; }

        public double DangerLow { get; set; }

        public double UpperScale { get; set; }

        public double LowerScale { get; set; }

        protected override void AddPropertyTags(List<OPCNamespaceTag> tags, OPCNamespaceTag tag)
        {
            // Marks the node's own tag as Double before the base adds the system-alarm children,
            // because the tree walk creates every node tag as String.
            tag.DataType = OpcNamespaceNames.Double;
            base.AddPropertyTags(tags, tag);
            tags.Add(tag.AppendNew(OpcNamespaceNames.Description, OpcNamespaceNames.String));
            tags.Add(tag.AppendNew(OpcNamespaceNames.MeasurementUnit, OpcNamespaceNames.String));
            tags.Add(tag.AppendNew(OpcNamespaceNames.MeasurementType, OpcNamespaceNames.String));
            tags.Add(tag.AppendNew(OpcNamespaceNames.Detector, OpcNamespaceNames.String));
            tags.Add(tag.AppendNew(OpcNamespaceNames.ReferenceValue, OpcNamespaceNames.Double));
            tags.Add(tag.AppendNew(OpcNamespaceNames.Upperscale, OpcNamespaceNames.Double));
            tags.Add(tag.AppendNew(OpcNamespaceNames.LowerScale, OpcNamespaceNames.Double));
            // Limit is a String branch tag that groups the four limit values.
            var limit = tag.AppendNew(OpcNamespaceNames.Limit, OpcNamespaceNames.String);
            tags.Add(limit);
            // Each limit name gives two tags. For example, AlertHigh becomes a Double under Limit
            // and a Boolean directly under the node, so a measurement ends with four Double and
            // four Boolean limit tags.
            foreach (var name in new[] { OpcNamespaceNames.AlertHigh, OpcNamespaceNames.AlertLow, OpcNamespaceNames.DangerHigh, OpcNamespaceNames.DangerLow })
            {
                tags.Add(limit.AppendNew(name, OpcNamespaceNames.Double));
                tags.Add(tag.AppendNew(name, OpcNamespaceNames.Boolean));
            }
        }
    }
}
