/*
 * Declares a module that initializes itself against a Unity dependency container.
 */
#region using Directives

using Unity;

#endregion

namespace NorsaVex.CVM.Common.Core.Interfaces
{
    public interface IModule
    {
        void Initialize(IUnityContainer container);
    }
}
