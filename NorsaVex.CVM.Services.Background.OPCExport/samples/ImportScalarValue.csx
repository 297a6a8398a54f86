// Sends one measurement value to the running OPC export service, as 001's OpcExportEventClient does (csharp, README).
using System.ServiceModel;
using NorsaVex.CVM.Common.Domain;
using NorsaVex.CVM.Services.Background.Shared.Interfaces;

var factory = new ChannelFactory<IOPCExportEventService>(new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:8603/OPCExportEventService");
factory.CreateChannel().ImportScalarValues("Plant1", new System.Collections.Generic.List<ScalarEntity> { new ScalarEntity { NodeKeyId = 5, Value = 4.2, TimeStamp = System.DateTime.UtcNow } });
