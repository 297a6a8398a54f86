/*
 * Declares saving and reading the alarms of a plant database, and running a named CVM command.
 */
namespace NorsaVex.CVM.Services.Background.Shared.Interfaces
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using NorsaVex.CVM.Common.Core;
    using NorsaVex.CVM.Common.Domain;
    using NorsaVex.CVM.Common.Domain.Common;
    using NorsaVex.CVM.Services.Background.Shared.Command;

    public interface IAlarmServer
    {
        IEnumerable<ReturnInfo> SaveAlarms(string databaseName, List<Alarm> alarms);

        Task<ReturnInfo[]> SaveAlarmsAsync(string databaseName, List<Alarm> alarms);

        IEnumerable<Alarm> GetAlarms(string databaseName, NodeKey nodeKey);

        /// <summary>
        /// Takes a command name and an args object of a CVMCommandArgs subtype, and returns a bool.
        /// </summary>
        bool ExecuteCVMCommand(CVMCommandNames commandName, CVMCommandArgs args);
    }
}
