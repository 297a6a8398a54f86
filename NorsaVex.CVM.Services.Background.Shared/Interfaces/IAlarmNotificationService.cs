/*
 * Declares per-plant alarm and setup change notifications, with a Task-returning variant of
 * ChangedAlarms and a PingPong call.
 */
namespace NorsaVex.CVM.Services.Background.Shared.Interfaces
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface IAlarmNotificationService
    {
        void PingPong();

        void ChangedAlarms(string plant, List<int> alarmIds);

        void ChangedSetup(string plant);

        Task ChangedAlarmsAsync(string plant, List<int> alarmIds);
    }
}
