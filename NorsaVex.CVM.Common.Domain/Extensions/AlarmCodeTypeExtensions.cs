namespace NorsaVex.CVM.Common.Domain.Extensions
{
    using NorsaVex.CVM.Common.Core.Enumerations;
    using NorsaVex.CVM.Common.Domain.LogView;

    public static class AlarmCodeTypeExtensions
    {
        /// <summary>
        /// Alert codes (1 to 9) are yellow, danger codes (11 to 18) red, all other codes system alarms (blue).
        /// </summary>
        public static AlarmKind ToAlarmKind(this AlarmCodeType alarmCode)
        {
            int code = (int)alarmCode;
            if (code >= 1 && code <= 9)
            {
                return AlarmKind.Yellow;
            }

            return code >= 11 && code <= 18 ? AlarmKind.Red : AlarmKind.Blue;
        }
    }
}
