/*
 * Keeps a table from subscriber object to a list of callbacks and hands each published argument to
 * every callback typed for it. Subscribe and UnSubscribe change the table under an exclusive lock,
 * and Subscribe creates the table when it is null. Publish copies the callback lists under a read
 * lock and then runs the matching Action<T> callbacks on the caller's thread, outside the lock.
 * Clear sets the table back to null, which the other methods treat as having no subscribers. Each
 * public method pushes its name onto the log4net method stack, so its log lines carry that name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorsaVex.CVM.Common.Core.Interfaces;
using NorsaVex.CVM.Common.Core.Log;
using log4net;
using log4net.Repository.Hierarchy;
using System.Threading;
using log4net.Core;

namespace NorsaVex.CVM.Common.Core.Events
{
    /// <summary>
    /// Passes events to subscribers by argument type; the subscription table and its lock are static
    /// and shared by all instances.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        #region private members
        /// <summary>
        /// Null until the first Subscribe and again after Clear. Keys are subscriber objects, so
        /// one subscriber can hold callbacks for several argument types in one list.
        /// </summary>
        private static Dictionary<object, List<Delegate>> subscriptions; 
        /// <summary>
        /// Created with the default no-recursion policy, so entering it again on a thread that
        /// already holds it throws.
        /// </summary>
        private static readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim();
        private static readonly ILog log = LogManager.GetLogger(typeof (EventAggregator));
        #endregion

        public bool Subscribe<T>(object subscriber, Action<T> callback) where T : BaseArg
        {
            // Disposing the pushed entry pops the method name when the block ends, even on an
            // early return.
            using (ThreadContext.Stacks[LogConstants.Method].Push("Subscribe"))
            {
                bool retVal = false;

                // The upgradeable lock is upgraded straight away, so Subscribe is exclusive
                // against every reader and writer for its whole body.
                rwLock.EnterUpgradeableReadLock();
                try
                {
                    rwLock.EnterWriteLock();

                    if (subscriptions == null)
                    {
                        subscriptions = new Dictionary<object, List<Delegate>>();
                    }

                    if (!subscriptions.ContainsKey(subscriber))
                    {
                        subscriptions.Add(subscriber, new List<Delegate>());
                    }
                    var actions = subscriptions[subscriber];
                    // The same delegate is added only once per subscriber; subscribing again still
                    // returns true.
                    if (!actions.Contains(callback))
                    {
                        actions.Add(callback);
                    }

                    // The type name is shortened to the part after its last dot, e.g. "A.B.FooArg"
                    // becomes "FooArg".
                    var msg = string.Format("{1} Subscribed to type: '{0}'", typeof (T).ToString().Split('.').Last(), subscriber);

                    log.Debug(msg);
                    // Reached only when no step above threw; on an exception the method logs Fatal
                    // and returns false.
                    retVal = true;
                }
                catch (Exception ex)
                {
                    var msg = string.Format("Could not lock action list: {0}", ex);
                    log.Fatal(msg);
                }
                finally
                {
                    // Both locks are released here even on error, which assumes EnterWriteLock
                    // succeeded.
                    rwLock.ExitWriteLock();
                    rwLock.ExitUpgradeableReadLock();
                }
                return retVal;
            }
        }

        public bool UnSubscribe<T>(object subscriber)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("UnSubscribe"))
            {
                bool retVal = false;

                rwLock.EnterUpgradeableReadLock();
                try
                {
                    rwLock.EnterWriteLock();

                    // The return inside try still runs the finally block, so both locks are
                    // released on this path.
                    if (subscriptions == null)
                    {
                        var msg = "Nothing to unsubscribe. List of actions is empty.";
                        log.Debug(msg);
                        return false;
                    }

                    var subscriptionKeysMarkedForRemoval = new List<KeyValuePair<object, List<Delegate>>>();
                    foreach (var pair in subscriptions)
                    {
                        // Dictionary keys are unique, so at most one pair matches.
                        if (pair.Key == subscriber)
                        {
                            var actionsMarkedForRemoval = new List<Delegate>();
                            foreach (var action in pair.Value)
                            {
                                // Removes every Action<T> of this subscriber, not just one
                                // callback; the key is matched by reference.
                                if (action is Action<T>)
                                {
                                    actionsMarkedForRemoval.Add(action);
                                }
                            }
                            foreach (var action in actionsMarkedForRemoval)
                            {
                                pair.Value.Remove(action);
                                // Logged once for each removed callback, so nothing is logged when
                                // the subscriber had no Action<T>.
                                var msg = string.Format("{1} Unsubscribed to type: '{0}'", typeof (T).ToString().Split('.').Last(), subscriber);
                                log.Debug(msg);
                            }

                            if (pair.Value.Count == 0)
                            {
                                subscriptionKeysMarkedForRemoval.Add(pair);
                            }

                            // Set whenever the subscriber was found, even if it held no Action<T>
                            // and nothing was removed.
                            retVal = true;
                        }
                    }

                    // Emptied subscribers are removed after the loop, because removing inside the
                    // foreach would invalidate the enumerator.
                    foreach (var pair in subscriptionKeysMarkedForRemoval)
                    {
                        subscriptions.Remove(pair.Key);
                    }
                }
                catch (Exception ex)
                {
                    var msg = string.Format("Could not lock action list: {0}", ex);
                    log.Fatal(msg);
                }
                finally
                {
                    rwLock.ExitWriteLock();
                    rwLock.ExitUpgradeableReadLock();
                }
                return retVal;
            }
        }

        public void Publish<T>(T args)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("Publish"))
            {
                List<List<Delegate>> lists;
                // The callbacks run on copies taken under the lock, so a callback or another thread
                // may subscribe or unsubscribe meanwhile.
                rwLock.EnterReadLock();
                try
                {
                    if (subscriptions == null)
                        return;
                    // Each inner list is copied as well, so a Subscribe that adds to a list during
                    // the loop below cannot disturb the enumeration.
                    lists = subscriptions.Values.Select(list => list.ToList()).ToList();
                }
                finally
                {
                    rwLock.ExitReadLock();
                }

                foreach (List<Delegate> list in lists)
                {
                    // Because Action<T> is contravariant, the type test also matches callbacks
                    // declared for a base type of a reference type T. The query is lazy and runs
                    // again for Any, Count and the foreach, but only over the copied list.
                    var actions = list.OfType<Action<T>>();

                    if (actions.Any())
                    {
                        var msg = String.Format("Signalisation of type: '{0}' published to {1} recipients",
                            typeof(T).ToString().Split('.').Last(), actions.Count());
                        log.Debug(msg);

                        // Compares only the short type name, so any argument type named
                        // AlarmChangedArg is also logged as a warning, whatever its namespace.
                        if (typeof(T).ToString().Split('.').Last() == "AlarmChangedArg")
                            log.Warn("Changed or new Alarms: " + args);

                        // Callbacks run in order on the caller's thread; an exception from one
                        // ends the publish for the rest.
                        foreach (var action in actions)
                        {
                            action.Invoke(args);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clear all subscribers.
        /// </summary>
        /// <returns></returns>
        public bool Clear()
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("Clear"))
            {
                // Drops every subscriber of every instance, because the table is static.
                rwLock.EnterWriteLock();
                try
                {
                    // After this, Publish returns at once and UnSubscribe returns false until the
                    // next Subscribe recreates the table.
                    subscriptions = null;
                }
                finally
                {
                    rwLock.ExitWriteLock();
                }

                var msg = "All subscribers cleared.";
                log.Debug(msg);

                // Read after the lock is released, so a Subscribe on another thread in between
                // makes this return false.
                return subscriptions == null;
            }
        }
    }
}
