/*
 * Builds an OPC export tree from a plant database's setup tree. ReadFromDatabase opens a
 * connection and loads tree nodes, channel setup data, scale parameters and node keys through
 * connectors resolved from the Unity container. It stores them in dictionaries keyed by node id,
 * then converts the tree from the visible root with node key 1. RecursiveNodeTransformation walks
 * enabled, visible nodes depth first and calls CreateOPCNode, which maps each node type to an OPC
 * node and fills units, limits, scales and captions from those dictionaries. A node that cannot be
 * mapped yields null and is dropped together with its whole subtree. The dictionaries are instance
 * state replaced on every read, so conversion must run after they are filled in the same call.
 */
namespace NorsaVex.CVM.Services.Background.OPCExport
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;

    using NorsaVex.CVM.Common.Core.Log;
    using NorsaVex.CVM.Common.Core.OpcExport;
    using NorsaVex.CVM.Common.DataAccessLayer.Interfaces;
    using NorsaVex.CVM.Common.DataAccessLayer.Interfaces.Connector;
    using NorsaVex.CVM.Common.Domain;
    using NorsaVex.CVM.Common.Domain.Setup;
    using NorsaVex.CVM.Common.Domain.Setup.Channel;
    using NorsaVex.CVM.Common.Domain.Setup.Enums;
    using NorsaVex.CVM.Common.Domain.Setup.TreeStructure;
    using NorsaVex.CVM.Services.Background.OPCExport.DataTransfer.OPCExportNodes;
    using NorsaVex.CVM.Services.Background.OPCExport.Interfaces;

    using Unity;

    using log4net;

    using DetectorType = NorsaVex.CVM.Services.Background.OPCExport.DataTransfer.DetectorType;
    using MeasurementType = NorsaVex.CVM.Services.Background.OPCExport.DataTransfer.MeasurementType;

    /// <summary>
    /// The OPC export tree reader.
    /// </summary>
    public class OPCExportTreeReader : IOPCExportTreeReader
    {
        #region Static Fields

        /// <summary>
        /// The log.
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(typeof(OPCExportTreeReader));

        #endregion

        #region Fields

        /// <summary>
        /// Used to save upper LimitValue from GenericParameters to OpcItem Range.High
        /// </summary>
        private Dictionary<int, GenericParameter> upperLimits = new Dictionary<int, GenericParameter>();

        /// <summary>
        /// Used to save lower LimitValue from GenericParameters to OpcItem Range.Low
        /// </summary>
        private Dictionary<int, GenericParameter> lowerLimits = new Dictionary<int, GenericParameter>();

        /// <summary>
        /// The setup data from the <see cref="IDbConnection"/>.
        /// </summary>
        private Dictionary<int, ChannelSetupData> chanSetupData = new Dictionary<int, ChannelSetupData>();

        /// <summary>
        /// The tree nodes from the <see cref="IDbConnection"/>.
        /// </summary>
        private Dictionary<int, TreeNode> treeNodes = new Dictionary<int, TreeNode>();

        /// <summary>
        /// Node keys from the database, keyed by NodeKey.Id and filled on each read; CreateOPCNode
        /// looks up a node's DbNodeKey here to get its SetupNo, and uses 0 when no key is found.
        /// </summary>
        private Dictionary<int, NodeKey> nodeKeys = new Dictionary<int, NodeKey>();

        /// <summary>
        /// The Unity container.
        /// </summary>
        private readonly IUnityContainer container;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OPCExportTreeReader"/> class.
        /// </summary>
        /// <param name="unity">
        /// The unity.
        /// </param>
        public OPCExportTreeReader(IUnityContainer unity)
        {
            // log4net's ThreadContext stack Push returns a disposable scope, so the method name
            // stays on the log context only until the using block ends; every method here follows
            // the same pattern.
            using (ThreadContext.Stacks[LogConstants.Method].Push("OPCExportTreeReader"))
            {
                this.log.Debug("Initialize a new instance of OPCExportTreeReader.");

                // The container is kept, not the services: each connector property resolves its
                // service anew from it on every access.
                this.container = unity;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the <see cref="IDbConnectionFactory"/>.
        /// </summary>
        private IDbConnectionFactory ConnectionFactory => this.container.Resolve<IDbConnectionFactory>();

        /// <summary>
        /// Gets the <see cref="INodeKeyDbConnector"/>.
        /// </summary>
        private INodeKeyDbConnector NodekeyConnector => this.container.Resolve<INodeKeyDbConnector>();

        /// <summary>
        /// Gets the <see cref="IOPCExportConnector"/>.
        /// </summary>
        private IOPCExportConnector OpcExportConnector => container.Resolve<IOPCExportConnector>();

        /// <summary>
        /// Gets or sets the name of plant database.
        /// </summary>
        private string PlantDatabaseName { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the <see cref="OPCExportBaseNode"/> from the Database.
        /// The format of the result is a tree. 
        /// (The root node is in fact a base node, too.)
        /// </summary>
        /// <param name="database">
        /// Database to read the tree from
        /// </param>
        /// <returns>
        /// The <see cref="OPCExportBaseNode"/>.
        /// </returns>
        public OPCExportBaseNode ReadFromDatabase(string database)
        {
            // Returns null on any failed step (no connection, no data, no root), so callers must
            // handle a null tree.
            using (ThreadContext.Stacks[LogConstants.Method].Push("ReadFromDatabase"))
            {
                // One connection per call, disposed when the using block ends; all loading below
                // runs on it.
                using (IConnection connection = this.ConnectionFactory.Create(database))
                {
                    // Stored before the null check so the error message can name the database;
                    // CreateOPCNode later uses it for the plant node caption.
                    this.PlantDatabaseName = database;

                    var stopWatch = Stopwatch.StartNew();

                    // The factory may return null instead of throwing; a using block on a null
                    // reference does not fail, so the check can sit inside it.
                    if (connection == null)
                    {
                        this.log.ErrorFormat("Failed to establish a connection to <" + this.PlantDatabaseName + ">");
                        return null;
                    }

                    IEnumerable<ChannelSetupData> setupData;
                    IEnumerable<GenericParameter> genericParams;
                    IEnumerable<TreeNode> tree;

                    // Fills the three sequences from the one connection; they are enumerated
                    // several times below.
                    this.OpcExportConnector.GetData(connection, out tree, out genericParams, out setupData);

                    // ToDictionary throws on a duplicate Id, so node key ids must be unique.
                    this.nodeKeys =
                        this.NodekeyConnector.LoadAllNodeKeys(connection)
                            .ToDictionary(item => item.Id);

                    // Gives up only when both tree and setup data are empty; with an empty tree
                    // alone, the root lookup below finds nothing and also returns null.
                    if (tree.Any() == false && setupData.Any() == false)
                    {
                        this.log.Error("Receiving data from database failed.");
                        return null;
                    }

                    // The root is the visible node whose DbNodeKey is 1; an invisible node with
                    // that key counts as no root.
                    var rootNode = tree.FirstOrDefault(node => node.Visible && node.DbNodeKey == 1);

                    // Keyed by DbNodeKey, so duplicate keys throw; ConvertDbItemsToOPCExportItems
                    // reads the root back from this map.
                    this.treeNodes = tree.ToDictionary(item => item.DbNodeKey);

                    if (rootNode == null)
                    {
                        this.log.Error("No root node found");
                        return null;
                    }

                    // One setup entry per channel node key; measurement branches look up their
                    // channel here by the parent or grandparent key.
                    this.chanSetupData = setupData.ToDictionary(item => item.DbNodeKey);

                    // Treats two parameters as equal when their NodeKey.Id matches, so Distinct
                    // keeps one parameter per node.
                    var equalityComparer = new GenericParameterEqualityComparer();

                    // Distinct keeps the first parameter seen for each node id, so ToDictionary
                    // cannot hit a duplicate key; later rows for the same node are ignored.
                    this.lowerLimits = genericParams.Where(parameter => parameter.Name == "LowerScale")
                        .Distinct(equalityComparer).ToDictionary(item => item.NodeKey.Id);

                    this.upperLimits = genericParams.Where(parameter => parameter.Name == "UpperScale")
                        .Distinct(equalityComparer).ToDictionary(item => item.NodeKey.Id);

                    // Compares the deduplicated count with the raw count; for example three
                    // LowerScale rows with two for node 7 give 2 against 3, so the error is
                    // logged, while the first row for node 7 is still used.
                    if (genericParams.Where(parameter => parameter.Name == "LowerScale")
                        .Distinct(equalityComparer)
                        .Count() != genericParams.Where(parameter => parameter.Name == "LowerScale").Count()
                        || genericParams.Where(parameter => parameter.Name == "UpperScale")
                        .Distinct(equalityComparer)
                        .Count() != genericParams.Where(parameter => parameter.Name == "UpperScale").Count())
                    {
                        this.log.Error(
                            "There are multiple entries for lower/upperscale for the same node id in the database. This might lead to wrong display scaling.");
                    }

                    // Must run after all five dictionaries and PlantDatabaseName are set, since
                    // the conversion reads only that instance state.
                    OPCExportBaseNode result = this.ConvertDbItemsToOPCExportItems();

                    stopWatch.Stop();

                    // Timing is logged only on this success path; the early returns above skip it.
                    this.log.Performance(string.Format(LogConstants.TimePerformanceText, stopWatch.ElapsedMilliseconds));

                    return result;
                }
            }
        }

        /// <summary>
        /// The convert db items to base nodes.
        /// </summary>
        /// <returns>The <see cref="OPCExportBaseNode"/>.</returns>
        private OPCExportBaseNode ConvertDbItemsToOPCExportItems()
        {
            // Because keys in treeNodes are unique, at most one node can have key 1, so the order
            // of Values does not change which root is found; the result matches the root checked
            // in ReadFromDatabase.
            using (ThreadContext.Stacks[LogConstants.Method].Push("ConvertDbItemsToOPCExportItems"))
            {
                TreeNode rootNode = treeNodes.Values.FirstOrDefault(node => node.Visible && node.DbNodeKey == 1);
                // A disabled root, or one whose type maps to null, makes the whole result null.
                return this.RecursiveNodeTransformation(rootNode);
            }
        }

        /// <summary>
        /// The recursive node transformation.
        /// </summary>
        /// <param name="source">
        /// Source node
        /// </param>
        /// <returns>
        /// Corresponding OPC-Object <see cref="OPCExportBaseNode"/>.
        /// </returns>
        private OPCExportBaseNode RecursiveNodeTransformation(TreeNode source)
        {
            // Depth-first: the node is built before its children, and each child is attached only
            // once its own subtree is done.
            using (ThreadContext.Stacks[LogConstants.Method].Push("RecursiveNodeTransformation"))
            {
                // Scalar primary and scalar secondary measurements, and any disabled node, return
                // null here, so their subtrees are never visited.
                if (source.NodeType == SetupNodeType.ScalarPrimaryMeasurement
                    || source.NodeType == SetupNodeType.ScalarSecondaryMeasurement
                    || !source.Enabled)
                {
                    return null;
                }

                // CreateOPCNode returns null for types it drops (for example MachinePart) or when
                // setup data is missing.
                var node = this.CreateOPCNode(source);

                // A null node stops the descent, so children of a dropped node are lost too.
                if (node != null && source?.Children != null)
                {
                    if (source.Children.Any())
                    {
                        foreach (TreeNode child in source.Children)
                        {
                            // Invisible children are skipped with their whole subtrees; unlike the
                            // root, child visibility is checked by the parent.
                            if (child.Visible)
                            {
                                OPCExportBaseNode opcChild = this.RecursiveNodeTransformation(child);

                                if (opcChild != null)
                                {
                                    // The parent link is set before the child is added, so every
                                    // attached node knows its parent.
                                    opcChild.Parent = node;
                                    node.Children.Add(opcChild);
                                }
                            }
                        }
                    }
                }

                // Children come out in the order of source.Children, less the skipped ones.
                return node;
            }
        }

        /// <summary>
        /// Says whether a primary measurement of this OPC type carries a detector; only the primary
        /// branch of CreateOPCNode uses it, and types that return false get DetectorType.None.
        /// </summary>
        private static bool PrimaryHasDetector(MeasurementType mt)
        {
            switch (mt)
            {
                case MeasurementType.Frequency:
                case MeasurementType.Tachometer:
                case MeasurementType.Value:
                case MeasurementType.Speed:
                case MeasurementType.Acceleration:
                case MeasurementType.Velocity:
                case MeasurementType.Position:
                case MeasurementType.Displacement:
                case MeasurementType.Distance:
                case MeasurementType.Envelope:
                case MeasurementType.AccelerationEnvelope:
                case MeasurementType.VelocityEnvelope:
                case MeasurementType.ShaftDisplacement:
                case MeasurementType.ShaftVelocity:
                case MeasurementType.RelativeDisplacement:
                case MeasurementType.AbsoluteDisplacement:
                    // Each listed type, sixteen in all, keeps the detector converted from its
                    // setup.
                    return true;
                default:
                    // Any type not listed above, including new enum members, gets no detector.
                    return false;
            }
        }

        /// <summary>
        /// Creates a specific <see cref="OPCExportBaseNode"/> depending on the SetupNodeType.
        /// </summary>
        /// <param name="node">
        /// Node to convert.
        /// </param>
        /// <returns>
        /// New <see cref="OPCExportBaseNode"/>.
        /// </returns>
        private OPCExportBaseNode CreateOPCNode(TreeNode node)
        {
            // Measurement and machine-state nodes return from the first block; channel, machine,
            // machine group and invalid types fall through to the shared Id and caption lines at
            // the end.
            using (ThreadContext.Stacks[LogConstants.Method].Push("CreateOPCNode"))
            {
                OPCExportBaseNode result;

                // special handling for measurements
                if (node.NodeType == SetupNodeType.ScalarMeasurement
                    || node.NodeType == SetupNodeType.PrimaryMeasurement
                    || node.NodeType == SetupNodeType.MachineState)
                {
                    // Built up front for both measurement branches; a MachineState node discards
                    // it and returns its own node type.
                    var measurementNode = new OPCExportMeasurementNode();
                    // Id is the DbNodeKey cast to uint; the scale lookups below cast it back to
                    // int to match the parameter dictionaries.
                    measurementNode.Id = (uint)node.DbNodeKey;

                    // Only logs, for a scalar measurement whose own key and grandparent key both
                    // lack setup data; node.Parent.Parent is read only when the first two
                    // conditions hold, and the branches below decide whether the node is dropped.
                    if (this.chanSetupData.ContainsKey(node.DbNodeKey) == false
                        && node.NodeType == SetupNodeType.ScalarMeasurement
                        && this.chanSetupData.ContainsKey(node.Parent.Parent.DbNodeKey) == false)
                    {
                        this.log.ErrorFormat(
                            "No setup data available for Node Id: " + node.DbNodeKey);
                    }

                    if (node.NodeType == SetupNodeType.PrimaryMeasurement)
                    {
                        // The parent of a primary measurement must have an entry in chanSetupData,
                        // as the indexer is used directly; the measurement is then matched by its
                        // own DbNodeKey.
                        var measurementSetup =
                            this.chanSetupData[node.Parent.DbNodeKey].PrimaryMeasurement.FirstOrDefault(
                                item => item.DbNodeKey == node.DbNodeKey);

                        // A measurement without a node key still gets a setup number of 0, which
                        // shows as [00] in the caption.
                        var setupNumber = this.nodeKeys.ContainsKey(node.DbNodeKey)
                            ? this.nodeKeys[node.DbNodeKey].SetupNo
                            : 0;

                        // No matching measurement setup drops this node and its subtree.
                        if (measurementSetup == null)
                        {
                            return null;
                        }

                        measurementNode.SetupNumber = setupNumber;
                        // A null unit becomes an empty string, so consumers never see null here.
                        measurementNode.MeasurementUnit = measurementSetup.Unit ?? string.Empty;
                        measurementNode.MeasurementType = measurementSetup.Type.ToOPCMeausrementMeasurementType();

                        // The detector is converted only for types that carry one; for example a
                        // type not listed in PrimaryHasDetector gets DetectorType.None whatever
                        // the setup holds.
                        if (PrimaryHasDetector(measurementNode.MeasurementType))
                        {
                            measurementNode.Detector =
                                measurementSetup.Detector.ToOPCDetectorType(measurementNode.MeasurementType);
                        }
                        else
                        {
                            measurementNode.Detector = DetectorType.None;
                        }

                        measurementNode.Description = node.Name;
                        // D2 pads to at least two digits: setup number 3 with description Overall
                        // gives [03] Overall, and 123 stays [123].
                        measurementNode.Caption = string.Format(
                            "[{0:D2}] {1}",
                            measurementNode.SetupNumber,
                            measurementSetup.Description ?? string.Empty);

                        if (measurementSetup.ScalarLimits != null)
                        {
                            // NaN marks a value as absent: the reference needs only to exist,
                            // while each limit below also needs Enable true, so a disabled limit
                            // exports as NaN even when it holds a value.
                            measurementNode.ReferenceValue = measurementSetup.ScalarLimits.Reference != null
                                                                 ? measurementSetup.ScalarLimits.Reference.ReferenceValue
                                                                 : double.NaN;
                            measurementNode.AlertHigh = measurementSetup.ScalarLimits.AlertHigh != null
                                                        && measurementSetup.ScalarLimits.AlertHigh.Enable
                                                            ? measurementSetup.ScalarLimits.AlertHigh.LimitValue
                                                            : double.NaN;
                            measurementNode.AlertLow = measurementSetup.ScalarLimits.AlertLow != null
                                                       && measurementSetup.ScalarLimits.AlertLow.Enable
                                                           ? measurementSetup.ScalarLimits.AlertLow.LimitValue
                                                           : double.NaN;
                            measurementNode.DangerHigh = measurementSetup.ScalarLimits.DangerHigh != null
                                                         && measurementSetup.ScalarLimits.DangerHigh.Enable
                                                             ? measurementSetup.ScalarLimits.DangerHigh.LimitValue
                                                             : double.NaN;
                            measurementNode.DangerLow = measurementSetup.ScalarLimits.DangerLow != null
                                                        && measurementSetup.ScalarLimits.DangerLow.Enable
                                                            ? measurementSetup.ScalarLimits.DangerLow.LimitValue
                                                            : double.NaN;
                        }
                        else
                        {
                            // Without ScalarLimits all five values are NaN, the same as every
                            // limit being absent or disabled.
                            measurementNode.ReferenceValue = double.NaN;
                            measurementNode.AlertHigh = double.NaN;
                            measurementNode.AlertLow = double.NaN;
                            measurementNode.DangerHigh = double.NaN;
                            measurementNode.DangerLow = double.NaN;
                        }

                        // Scales come from the UpperScale parameters keyed by node id; without an
                        // entry UpperScale is not set here.
                        if (this.upperLimits.Keys.Contains((int)measurementNode.Id))
                        {
                            double val = 0d;

                            // The stored text has a point as decimal separator, whatever the culture,
                            // and double.TryParse leaves val at 0 when it fails. On failure the scale
                            // becomes 0 and the raw text is logged.
                            if (double.TryParse(this.upperLimits[(int)measurementNode.Id].Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val) == false)
                            {
                                measurementNode.UpperScale = val;
                                this.log.Error(
                                    string.Format(
                                        "Failed to parse Upper Limit entry: <{0}> Writing <{1}>",
                                        this.upperLimits[(int)measurementNode.Id].Value,
                                        val));
                            }
                            else
                            {
                                // With the given styles and invariant culture, text such as
                                // 1,250.5 parses to 1250.5.
                                measurementNode.UpperScale = val;
                            }
                        }

                        // Same handling as the upper scale, with the LowerScale parameters; a
                        // parse failure writes 0 and logs the raw text.
                        if (this.lowerLimits.Keys.Contains((int)measurementNode.Id))
                        {
                            double val = 0d;

                            if (double.TryParse(this.lowerLimits[(int)measurementNode.Id].Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val) == false)
                            {
                                measurementNode.LowerScale = val;
                                this.log.Error(
                                    string.Format(
                                        "Failed to parse Lower Limit entry: <{0}>. Writing <{1}>",
                                        this.lowerLimits[(int)measurementNode.Id].Value,
                                        val));
                            }
                            else
                            {
                                measurementNode.LowerScale = val;
                            }
                        }
                    }
                    else if (node.NodeType == SetupNodeType.ScalarMeasurement)
                    {
                        // A scalar measurement sits two levels below its channel, so the channel
                        // setup is found by the grandparent's key.
                        var channelId = node.Parent.Parent.DbNodeKey;
                        if (this.chanSetupData.ContainsKey(channelId) == false)
                        {
                            // Unlike the primary branch, a missing channel setup drops the node
                            // instead of indexing the dictionary directly.
                            return null;
                        }

                        // A null ScalarMeasurement list leaves measurementSetup null, and the node
                        // is dropped below.
                        var measurementSetup =
                            this.chanSetupData[channelId].ScalarMeasurement?.FirstOrDefault(
                                item => item.DbNodeKey == node.DbNodeKey);

                        var setupNumber = this.nodeKeys.ContainsKey(node.DbNodeKey)
                            ? this.nodeKeys[node.DbNodeKey].SetupNo
                            : 0;

                        if (measurementSetup == null)
                        {
                            return null;
                        }

                        measurementNode.SetupNumber = setupNumber;
                        measurementNode.MeasurementUnit = measurementSetup.Unit ?? string.Empty;
                        measurementNode.MeasurementType = measurementSetup.Type.ToOPCMeausrementMeasurementType();
                        // Scalar measurements always convert their detector, without the
                        // PrimaryHasDetector filter, and this branch sets no upper or lower scale.
                        measurementNode.Detector =
                            measurementSetup.Detector.ToOPCDetectorType(measurementNode.MeasurementType);

                        if (measurementSetup.ScalarLimits != null)
                        {
                            measurementNode.ReferenceValue = measurementSetup.ScalarLimits.Reference != null
                                                                 ? measurementSetup.ScalarLimits.Reference.ReferenceValue
                                                                 : double.NaN;
                            measurementNode.AlertHigh = measurementSetup.ScalarLimits.AlertHigh != null
                                                        && measurementSetup.ScalarLimits.AlertHigh.Enable
                                                            ? measurementSetup.ScalarLimits.AlertHigh.LimitValue
                                                            : double.NaN;
                            measurementNode.AlertLow = measurementSetup.ScalarLimits.AlertLow != null
                                                       && measurementSetup.ScalarLimits.AlertLow.Enable
                                                           ? measurementSetup.ScalarLimits.AlertLow.LimitValue
                                                           : double.NaN;
                            measurementNode.DangerHigh = measurementSetup.ScalarLimits.DangerHigh != null
                                                         && measurementSetup.ScalarLimits.DangerHigh.Enable
                                                             ? measurementSetup.ScalarLimits.DangerHigh.LimitValue
                                                             : double.NaN;
                            measurementNode.DangerLow = measurementSetup.ScalarLimits.DangerLow != null
                                                        && measurementSetup.ScalarLimits.DangerLow.Enable
                                                            ? measurementSetup.ScalarLimits.DangerLow.LimitValue
                                                            : double.NaN;
                        }
                        else
                        {
                            measurementNode.ReferenceValue = double.NaN;
                            measurementNode.AlertHigh = double.NaN;
                            measurementNode.AlertLow = double.NaN;
                            measurementNode.DangerHigh = double.NaN;
                            measurementNode.DangerLow = double.NaN;
                        }

                        // Same caption scheme as the primary branch: setup number padded to two
                        // digits, then the setup description or empty text.
                        measurementNode.Caption = string.Format(
                            "[{0:D2}] {1}",
                            measurementNode.SetupNumber,
                            measurementSetup.Description ?? string.Empty);

                        measurementNode.Description = node.Name;
                    }
                    else if (node.NodeType == SetupNodeType.MachineState)
                    {
                        // Only MachineStateTreeNode instances carry a state name; any other node
                        // typed as MachineState is dropped.
                        var machineStateNode = node as MachineStateTreeNode;

                        if (machineStateNode == null)
                        {
                            return null;
                        }

                        // A null state name becomes an empty caption; the shared Id and caption
                        // lines at the end are not reached.
                        result = new OPCExportMachineStateNode
                                     {
                                         Caption =
                                             machineStateNode.MachineStateName ?? string.Empty,
                                         Id = (uint)node.DbNodeKey
                                     };

                        return result;
                    }

                    // Returned for both measurement branches; its caption already holds the setup
                    // number and is not replaced by the node name.
                    return measurementNode;
                }

                if (node.NodeType == SetupNodeType.Channel)
                {
                    var channelNode = new OPCExportChannelNode();

                    // A channel without setup data is dropped, and so are all its measurements.
                    var setup = this.chanSetupData.ContainsKey(node.DbNodeKey)
                        ? this.chanSetupData[node.DbNodeKey]
                        : null;

                    if (setup == null)
                    {
                        return null;
                    }

                    // ChannelSetting is used without a null check, so every channel setup must
                    // provide one.
                    var channelSetup = setup.ChannelSetting;

                    channelNode.ChannelUnit = channelSetup.Unit;
                    channelNode.MountingAngle = channelSetup.SensorAngle;
                    channelNode.ZeroOffset = channelSetup.OffsetValue;

                    // The same name is written again by the shared caption line at the end.
                    channelNode.Caption = node.Name;
                    result = channelNode;
                }
                else if (node.NodeType == SetupNodeType.Plant)
                {
                    result = new OPCExportPlantNode();
                    result.Id = (uint)node.DbNodeKey;
                    // Caption joins database and node name, for example database PlantA and node
                    // Site gives PlantA [Site]; the early return keeps the shared lines below from
                    // overwriting it.
                    result.Caption = this.PlantDatabaseName + " [" + node.Name + "]";

                    return result;
                }
                else
                    if (node.NodeType == SetupNodeType.Machine)
                {
                    result = new OPCExportMachineNode();
                }
                else if (node.NodeType == SetupNodeType.MachineGroup)
                {
                    result = new OPCExportMachineGroupNode();
                }
                else if (node.NodeType == SetupNodeType.MachinePart)
                {
                    // MachinePart and ResourceGroup nodes are logged at info level and dropped
                    // with their subtrees.
                    this.log.Info("Invalid node type: MachinePart");
                    return null;
                }
                else if (node.NodeType == SetupNodeType.ResourceGroup)
                {
                    this.log.Info("Invalid node type: ResourceGroup");
                    return null;
                }
                else
                {
                    // Any other type, for example one of the scalar measurement types if it
                    // reached here, is logged and exported as an Invalid base node rather than
                    // dropped.
                    this.log.Error("Invalid node type: " + node.NodeType);
                    result = new OPCExportBaseNode(OpcStructureType.Invalid)
                                 {
                                     Caption = "Invalid node type: " + node.NodeType
                                 };
                }

                // Every node reaching here (channel, machine, machine group or invalid type) gets
                // its Id from DbNodeKey.
                result.Id = (uint)node.DbNodeKey;
                // The tree node's name becomes the caption, overwriting any caption set above for
                // these types.
                result.Caption = node.Name;

                return result;
            }
        }

        #endregion

        /// <summary>
        /// Equality and hash both use only NodeKey.Id, so equal parameters always hash alike and
        /// Distinct collapses rows of any name or value that share a node.
        /// </summary>
        private class GenericParameterEqualityComparer : IEqualityComparer<GenericParameter>
        {
            #region Public Methods and Operators

            public bool Equals(GenericParameter x, GenericParameter y)
            {
                // Two parameters for the same node id are equal whatever their name or value;
                // ReadFromDatabase filters by name before comparing.
                return x.NodeKey.Id == y.NodeKey.Id;
            }

            public int GetHashCode(GenericParameter obj)
            {
                // Hashing the same Id that Equals compares keeps the comparer consistent for
                // Distinct.
                return obj.NodeKey.Id.GetHashCode();
            }

            #endregion
        }
    }
}
