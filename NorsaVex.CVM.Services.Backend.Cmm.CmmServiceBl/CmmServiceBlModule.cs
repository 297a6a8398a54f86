/*
 * Registers the Cmm business-logic objects as single instances in the Unity container, each built
 * with that same container, so every later resolve of ICmmBl, ICmmInstanceLogic or
 * IImportClientValidator returns that one object.
 */
using NorsaVex.CVM.Common.Core.Events;
using NorsaVex.CVM.Common.Core.Interfaces;
using NorsaVex.CVM.Common.DataAccessLayer.ConnectionManagement;
using NorsaVex.CVM.Common.DataAccessLayer.Interfaces;
using NorsaVex.CVM.Common.Domain;
using NorsaVex.CVM.Common.Domain.Arguments;
using NorsaVex.CVM.Common.Domain.Cmm;
using NorsaVex.CVM.Services.Background.Shared;
using NorsaVex.CVM.Services.Backend.Cmm.ICmmServiceBl;
using log4net;
using Unity;

namespace NorsaVex.CVM.Services.Backend.Cmm.CmmServiceBl
{
    public class CmmServiceBlModule : IModule
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(CmmServiceBlModule));
        public void Initialize(IUnityContainer container)
        {
            log.Debug("Initialize: initialize the Cmm Service BL");

            container.RegisterInstance<ICmmBl>(new CmmBl(container));
            // Constructing this object resolves IEventAggregator immediately, so that service must
            // already be registered when Initialize runs.
            container.RegisterInstance<ICmmInstanceLogic>(new CmmInstanceLogic(container));
            container.RegisterInstance<IImportClientValidator>(new ImportClientValidator(container));
        }
    }
}
