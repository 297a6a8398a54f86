/*
 * Declares a publish/subscribe contract in which subscribers register a callback for an argument
 * type derived from BaseArg, publishers send arguments, and subscriptions can be removed one at a
 * time or cleared.
 */
#region Using Directives

using System;

using NorsaVex.CVM.Common.Core.Events;

#endregion

namespace NorsaVex.CVM.Common.Core.Interfaces
{
    public interface IEventAggregator
    {
        bool Subscribe<T>(object subscriber, Action<T> callback)
            where T : BaseArg;

        bool UnSubscribe<T>(object subscriber);

        void Publish<T>(T args);

        bool Clear();
    }
}
