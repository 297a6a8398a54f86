/*
 * Declares a performance counter that adds a value to the counter of a given TypeOfCounter.
 */
#region Using Directives


using NorsaVex.CVM.Common.Core.Enumerations;

#endregion

namespace NorsaVex.CVM.Common.Core.Interfaces
{
    public interface IPerformanceCounter
    {
        void IncrementCounter(TypeOfCounter type, long value);
    }
}
