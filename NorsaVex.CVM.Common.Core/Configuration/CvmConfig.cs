/*
 * Serializable data contract holding one flag: whether the target state is started.
 */
using System.Runtime.Serialization;

namespace NorsaVex.CVM.Common.Core.Configuration
{
    [DataContract]
    public class CvmConfig
    {
        [DataMember]
        public bool CvmTargetStateIsStarted { get; set; }
    }
}
