/*
 * Declares a component with an explicit Initialize step and an event that signals when
 * initialization has finished.
 */
#region Using Directives

using System;

#endregion

namespace NorsaVex.CVM.Common.Core.Interfaces
{
    public interface IInitializable
    {
        void Initialize();

        event EventHandler OnInitialized;
    }
}
