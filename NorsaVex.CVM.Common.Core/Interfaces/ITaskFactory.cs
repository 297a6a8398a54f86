/*
 * Declares a factory that starts an action or a value-returning function and returns its task.
 */
#region Using Directives

using System;
using System.Threading.Tasks;

#endregion

namespace NorsaVex.CVM.Common.Core.Interfaces
{
    public interface ITaskFactory
    {
        Task StartNewTask(Action action);
        Task<T> StartNewTask<T>(Func<T> func);
    }
}
