/*
 * Holds a shared constant naming the local alarm server.
 */
namespace NorsaVex.CVM.Common.Core.Configuration
{
    public class CvmConstants
    {
        public const string LocalAlarmServerName = "LocalAlarmServer";
    }
}
