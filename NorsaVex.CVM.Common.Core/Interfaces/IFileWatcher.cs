/*
 * Declares a disposable watcher that is initialized with a path and raises the OnFileChanged event
 * when that path changes.
 */
#region Using Directives

using System;
using System.IO;

#endregion

namespace NorsaVex.CVM.Common.Core.Interfaces
{
    public interface IFileWatcher : IDisposable
    {
        void Initialize(string path);
        event FileSystemEventHandler OnFileChanged;
    }
}
