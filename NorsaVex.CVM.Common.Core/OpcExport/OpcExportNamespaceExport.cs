/*
 * Describes an export of tags into an OPC UA namespace. One export object carries the plant, a
 * namespace URI and identifier type that are the same for every export, and a flat list of tags.
 * Tags form a tree only through their dotted identifiers and their indentation depth, with
 * AppendNew deriving a child tag from a parent. A static class supplies the literal node names as
 * read-only string properties.
 */
using System.Collections.Generic;

namespace NorsaVex.CVM.Common.Core.OpcExport
{
    public class OpcExportNamespaceExport
    {
        public string Plant { get; set; }
        /// <summary>
        /// There is no setter and the value does not depend on Plant, so every export reports the
        /// same namespace URI.
        /// </summary>
        public string Namespace
        {
            get { return "http://www.vendor.example/Compass6000OPCUAServer"; }
            }

        /// <summary>
        /// Also fixed, and equal to OpcNamespaceNames.String; the tags' Identifier values are
        /// strings built by dotted concatenation.
        /// </summary>
        public string IdentifierType 
        {
            get { return "String"; }
        }
        /// <summary>
        /// Starts as an empty list so tags can be added right after construction; the setter can
        /// still replace it, including with null.
        /// </summary>
        public List<OPCNamespaceTag> OpcTags { get; set; } = new List<OPCNamespaceTag>();
    }

    public class OPCNamespaceTag
    {
        /// <summary>
        /// Joins the parent and child parts in AppendNew.
        /// </summary>
        private static string Separator = ".";
        public string Identifier { get;set; }
        public string DataType { get; set; }
        /// <summary>
        /// Depth in the tag tree; AppendNew gives a child its parent's depth plus one, e.g. 0 for a
        /// root tag and 2 for a grandchild.
        /// </summary>
        public int Indentation { get; set; }
        public OpcStructureType StructureType{ get; set; }

        /// <summary>
        /// Creates a child tag but does not add it anywhere; the caller must add it to OpcTags.
        /// Example: a parent "P.C" at Indentation 1 and AppendNew("UpperScale", "Double") give
        /// "P.C.UpperScale" at Indentation 2. StructureType is not copied and keeps its default,
        /// and a null parent Identifier concatenates as empty, giving ".UpperScale".
        /// </summary>
        public OPCNamespaceTag AppendNew(string subItem, string dataType)
        {
            return new OPCNamespaceTag() { Identifier = this.Identifier + Separator + subItem, DataType = dataType, Indentation = this.Indentation + 1 };
        }
    }
    /// <summary>
    /// This class holds the names of names of the xml nodes in the CVM Namespace file in the Server in a central place, 
    /// in case one wants to change one.
    /// 
    /// use OpcNamespaceNames.Upperscale, etc for names :-)
    /// </summary>
    public static class OpcNamespaceNames
    {

        public static string String { get { return "String"; } }

        public static string Double { get { return "Double"; } }

        public static string Boolean { get { return "Boolean"; } }

        public static string SystemAlarm { get { return "SystemAlarm"; } }

        public static string DataConnectionLost { get { return "DataConnectionLost"; } }
        public static string CVMConnectionLost { get { return "CVMConnectionLost"; } }
        public static string CVMSystemAlarm { get { return "CVMSystemAlarm"; } }
        public static string SensorFailureDetected { get { return "SensorFailureDetected"; } }
        public static string ChannelDataQualityIsBad { get { return "ChannelDataQualityIsBad"; } }

        public  static string MeasurementUnit
        {
            get { return "MeasurementUnit"; }
        }

        public static string MeasurementType
        {
            get { return "MeasurementType"; }
        }

        public static string Detector
        {
            get { return "Detector";}
        }

        public static string ReferenceValue
        {
            get { return "ReferenceValue";}
        }

        /// <summary>
        /// The property name and the returned node name differ in casing; "UpperScale" is the value
        /// callers get.
        /// </summary>
        public static string Upperscale 
        { 
            get {return "UpperScale";}
        }
        public static string LowerScale
        {
            get { return "LowerScale"; }
        }

        public static string DangerHigh
        {
            get { return "DangerHigh"; }
        }

        public static string DangerLow
        {
            get { return "DangerLow"; }
        }

        public static string AlertHigh
        {
            get { return "AlertHigh"; }
        }
        
        public static string AlertLow
        {
            get { return "AlertLow"; }
        }

        public static string Limit
        {
            get { return "Limit"; }
        }

        public static string ChannelUnit
        {
            get { return "ChannelUnit"; }
        }

        public static string MountingAngle
        {
            get { return "MountingAngle"; }
        }
        
        public static string ZeroOffset
        {
            get { return "ZeroOffset"; }
        }

        public static string Name { get { return "Name"; } }
        public static string Description { get { return "Description"; } }
    }
}
