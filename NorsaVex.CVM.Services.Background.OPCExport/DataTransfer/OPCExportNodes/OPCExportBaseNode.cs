using System.Collections.Generic;
using System.Xml.Serialization;
using NorsaVex.CVM.Common.Core.OpcExport;

namespace NorsaVex.CVM.Services.Background.OPCExport.DataTransfer.OPCExportNodes
{
    /// <summary>
    /// A node of the exported plant tree. The tree is sent to the OPC hosts as XML; Parent and the
    /// alarm nodes are left out of it (alarms travel as dynamic data).
    /// </summary>
    [XmlInclude(typeof(OPCExportPlantNode))]
    [XmlInclude(typeof(OPCExportMachineGroupNode))]
    [XmlInclude(typeof(OPCExportMachineNode))]
    [XmlInclude(typeof(OPCExportMachinePartNode))]
    [XmlInclude(typeof(OPCExportMachineStateNode))]
    [XmlInclude(typeof(OPCExportChannelNode))]
    [XmlInclude(typeof(OPCExportMeasurementNode))]
    public class OPCExportBaseNode
    {
        private uint id;

        public OPCExportBaseNode() : this(OpcStructureType.Base)
        {
        }

        public OPCExportBaseNode(OpcStructureType type)
        {
            Type = type;
        }

        /// <summary>
        /// The node key id; the node's alarm nodes carry the same id.
        /// </summary>
        public uint Id
        {
            get { return id; }
            set
            {
                id = value;
                AlarmNode.Id = value;
                SystemAlarmNode.Id = value;
            }
        }

        public string Caption { get; set; }

        public OpcStructureType Type { get; set; }

        public List<OPCExportBaseNode> Children { get; set; } = new List<OPCExportBaseNode>();

        [XmlIgnore]
        public OPCExportBaseNode Parent { get; set; }

        [XmlIgnore]
        public OPCAlarmNode AlarmNode { get; set; } = new OPCAlarmNode();

        [XmlIgnore]
        public OPCSystemAlarmNode SystemAlarmNode { get; set; } = new OPCSystemAlarmNode();

        /// <summary>
        /// Adds the tag of this node, the tags of its properties and those of its subtree below
        /// parent; below an empty parent the node's caption is the identifier.
        /// </summary>
        public void ToNamespaceTag(List<OPCNamespaceTag> tags, OPCNamespaceTag parent)
        {
            var tag = string.IsNullOrEmpty(parent.Identifier)
                ? new OPCNamespaceTag { Identifier = Caption, DataType = OpcNamespaceNames.String, Indentation = parent.Indentation }
                : parent.AppendNew(Caption, OpcNamespaceNames.String);
            tag.StructureType = Type;
            tags.Add(tag);
            AddPropertyTags(tags, tag);
            foreach (var child in Children)
            {
                child.ToNamespaceTag(tags, tag);
            }
        }

        protected virtual void AddPropertyTags(List<OPCNamespaceTag> tags, OPCNamespaceTag tag)
        {
            var systemAlarm = tag.AppendNew(OpcNamespaceNames.SystemAlarm, OpcNamespaceNames.String);
            tags.Add(systemAlarm);
            tags.Add(systemAlarm.AppendNew(OpcNamespaceNames.CVMSystemAlarm, OpcNamespaceNames.Boolean));
            tags.Add(systemAlarm.AppendNew(OpcNamespaceNames.DataConnectionLost, OpcNamespaceNames.Boolean));
            tags.Add(systemAlarm.AppendNew(OpcNamespaceNames.SensorFailureDetected, OpcNamespaceNames.Boolean));
            tags.Add(systemAlarm.AppendNew(OpcNamespaceNames.ChannelDataQualityIsBad, OpcNamespaceNames.Boolean));
        }

        public override string ToString()
        {
            return $"{Type} {Id} <{Caption}>";
        }
    }
}
