namespace NorsaVex.CVM.Common.Domain.Arguments
{
    using System.Collections.Generic;
    using NorsaVex.CVM.Common.Core.Events;

    /// <summary>
    /// Published when alarms of a plant were inserted or updated.
    /// </summary>
    public class AlarmChangedArg : BaseArg
    {
        public AlarmChangedArg(string databaseName, List<int> alarmIdList)
            : base(databaseName)
        {
            AlarmIdList = alarmIdList;
        }

        public List<int> AlarmIdList { get; private set; }
    }
}
