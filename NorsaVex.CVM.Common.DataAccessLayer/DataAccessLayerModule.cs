/*
 * Builds the data-access services once and registers them as singleton instances in the Unity
 * container. The factory is handed the container itself, and the DatabaseHandler is built on that
 * same factory instance, so the two share it.
 */
namespace NorsaVex.CVM.Common.DataAccessLayer
{
    using NorsaVex.CVM.Common.Core.Interfaces;
    using NorsaVex.CVM.Common.DataAccessLayer.ConnectionManagement;
    using NorsaVex.CVM.Common.DataAccessLayer.Connector;
    using NorsaVex.CVM.Common.DataAccessLayer.Interfaces;
    using NorsaVex.CVM.Common.DataAccessLayer.Interfaces.Connector;

    using Unity;

    /// <summary>
    /// Registers the connection factory, the database handler and the connectors of the plant databases.
    /// The factory asks the registered IAdminServer for each plant's connection string when it opens a connection.
    /// </summary>
    public class DataAccessLayerModule : IModule
    {
        public void Initialize(IUnityContainer container)
        {
            // The factory is created first because the handler needs it.
            var connectionFactory = new DbConnectionFactory(container);
            container.RegisterInstance<IDbConnectionFactory>(connectionFactory);
            container.RegisterInstance<IDatabaseHandler>(new DatabaseHandler(connectionFactory));

            // One MeasurementConnector instance is registered under six interfaces, so resolving
            // any of them yields the same object, and any state it holds is shared.
            var measurementConnector = new MeasurementConnector();
            container.RegisterInstance<IScalarDbConnector>(measurementConnector);
            container.RegisterInstance<IMachineStateEntityConnector>(measurementConnector);
            container.RegisterInstance<IBinaryEntityConnector>(measurementConnector);
            container.RegisterInstance<IDutEntityConnector>(measurementConnector);
            container.RegisterInstance<ISpectrumEntityConnector>(measurementConnector);
            container.RegisterInstance<ISegConnector>(measurementConnector);
            // The node key, alarm and OPC export connectors each get their own instance.
            container.RegisterInstance<INodeKeyDbConnector>(new NodeKeyDbConnector());
            container.RegisterInstance<IAlarmDbConnector>(new AlarmDbConnector());
            container.RegisterInstance<IOPCExportConnector>(new OPCExportConnector());
        }
    }
}
