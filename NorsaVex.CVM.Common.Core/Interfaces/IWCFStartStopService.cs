/*
 * Declares a session-based WCF contract for coordinating the start and stop of services. Clients
 * register and unregister by id, report their state through SetState and Ping, and can query the
 * state for an id. The service sends Init, Start and Stop to clients as one-way calls through the
 * callback contract. The OnCommand event, typed by the StateChangeCommand delegate, passes a
 * WCFStateCommand to code that holds the service instance.
 */
#region Using Directives

using System.ServiceModel;

#endregion

namespace NorsaVex.CVM.Common.Core.Interfaces
{
    public delegate void StateChangeCommand(object sender, WCFStateCommand command);

    /// <summary>
    /// ConfigurationName fixes the name under which WCF configuration looks up this contract.
    /// </summary>
    [ServiceContract(
        ConfigurationName = "NorsaVex.CVM.Common.Core.Interfaces.IWCFStartStopService",
        CallbackContract = typeof(IWCFStartStopServiceCallback),
        SessionMode = SessionMode.Required)]
    [ServiceKnownType(typeof(WCFServiceState))]
    public interface IWCFStartStopService
    {
        /// <summary>
        /// The event is not an operation contract, so WCF does not expose it to remote clients;
        /// only in-process code can subscribe to it.
        /// </summary>
        event StateChangeCommand OnCommand;
        [OperationContract]
        void SetState(string id, WCFServiceState serviceState);
        [OperationContract]
        void RegisterClient(string id);
        [OperationContract]
        void UnRegisterClient(string id);
        [OperationContract]
        void Ping(string id, WCFServiceState serviceState);
        [OperationContract]
        WCFServiceState GetServiceState(string id);
    }

    public enum WCFStateCommand
    {
        Stop,
        Initiate,
        Start
    }

    public interface IWCFStartStopServiceCallback
    {
        [OperationContract(IsOneWay = true)]
        void Init();

        [OperationContract(IsOneWay = true)]
        void Start();

        [OperationContract(IsOneWay = true)]
        void Stop();
    }

    /// <summary>
    /// Stopped is declared first, so it is the default value of this enum, just as Stop is the
    /// default of WCFStateCommand.
    /// </summary>
    public enum WCFServiceState
    {
        Stopped,
        Initiating,
        ReadyToStart,
        Starting,
        Started,
        Stopping
    }
}
