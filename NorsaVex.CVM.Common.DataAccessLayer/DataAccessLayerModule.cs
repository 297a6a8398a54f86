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
        public void Initialize(IUnityContainer unityBox)
        {
            var connectionFactory = new DbConnectionFactory(unityBox);
            unityBox.RegisterInstance<IDbConnectionFactory>(connectionFactory);
            unityBox.RegisterInstance<IDatabaseHandler>(new DatabaseHandler(connectionFactory));

            var measurementConnector = new MeasurementConnector();
            unityBox.RegisterInstance<IScalarDbConnector>(measurementConnector);
            unityBox.RegisterInstance<IMachineStateEntityConnector>(measurementConnector);
            unityBox.RegisterInstance<IBinaryEntityConnector>(measurementConnector);
            unityBox.RegisterInstance<IDutEntityConnector>(measurementConnector);
            unityBox.RegisterInstance<ISpectrumEntityConnector>(measurementConnector);
            unityBox.RegisterInstance<ISegConnector>(measurementConnector);
            unityBox.RegisterInstance<INodeKeyDbConnector>(new NodeKeyDbConnector());
            unityBox.RegisterInstance<IAlarmDbConnector>(new AlarmDbConnector());
            unityBox.RegisterInstance<IOPCExportConnector>(new OPCExportConnector());
        }
    }
}
