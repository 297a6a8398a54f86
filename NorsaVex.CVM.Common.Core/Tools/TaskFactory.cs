/*
 * Starts actions and functions on the default task scheduler through Task.Factory.StartNew and
 * returns the started task to the caller.
 */
using System;
using System.Threading.Tasks;
using NorsaVex.CVM.Common.Core.Interfaces;

namespace NorsaVex.CVM.Common.Core.Tools
{
    public class TaskFactory : ITaskFactory
    {
        public Task StartNewTask(Action action)
        {
            return Task.Factory.StartNew(action);
        }

        public Task<T> StartNewTask<T>(Func<T> func)
        {
            return Task.Factory.StartNew(func);
        }
    }
}
