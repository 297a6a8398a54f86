using System.Linq;
using System.ServiceModel;
using System.ServiceProcess;
using NorsaVex.CVM.Common.Core.BaseClasses;
using NorsaVex.CVM.Common.Core.Configuration;
using NorsaVex.CVM.Common.Core.Interfaces;
using Unity;

namespace NorsaVex.CVM.TestService
{
    /// <summary>
    /// A small CVM service for the supervisor tests, run with mono-service: it registers with the
    /// supervisor's controller through 002's WcfServiceController and 001's client, which bring the
    /// Echo module through Init, Start and Stop. Started, Echo answers on net.tcp://localhost:8603/Echo.
    /// </summary>
    public class Program : BaseProgramInitializiation
    {
        public static void Main()
        {
            ServiceBase.Run(new BaseWindowsService(new Program(), "NorsaVex.TestService"));
        }

        public override void Run(params string[] args)
        {
            Controller = new WcfServiceController(container, "NorsaVex.TestService");
            Controller.AddServices(container.ResolveAll<ICommunicationService>().ToArray());
            Controller.Run();
        }

        public override void Stop()
        {
            Controller.Dispose();
        }
    }

    public class EchoModule : BaseCommunicationService
    {
        public EchoModule() : base("Echo")
        {
        }

        protected override void CreateHost()
        {
            Host = new ServiceHost(typeof(Echo));
        }
    }
}
