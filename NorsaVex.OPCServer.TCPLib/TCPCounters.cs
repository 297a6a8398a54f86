/*
 * A fixed-size set of long counters, addressed by a zero-based index. Every read and write takes
 * one lock, so increments from different threads are not lost. Writers ignore any index at or
 * beyond the size given to the constructor, and get returns -1 for such an index.
 */
using System;
using System.Net.Sockets;

namespace NorsaVex.OPCServer.TCPLib {
    public sealed class TCPCounters {

        #region fields

        private long[] counters;
        private uint numCounters;
        private readonly Object counterLock = new Object();
        #endregion

        #region constructor

        /// <summary>
        /// Example: new TCPCounters(3) gives indexes 0 to 2; increment(3) changes nothing and
        /// get(3) returns -1.
        /// </summary>
        public TCPCounters(uint numCounters) {
            this.numCounters = numCounters;
            counters = new long[numCounters];
            clearAll();
        }
        #endregion

        #region methods

        public void clearAll() {
            lock (counterLock) {
                for (uint i = 0; i < numCounters; i++) {
                    counters[i] = 0;
                }
            }
        }

        public long[] getAll() {
            long[] currentCounters;
            lock (counterLock) {
                currentCounters = counters;
            }
            return currentCounters;
        }

        public void clear(uint counterNo) {
            lock (counterLock) {
                if (counterNo < numCounters) {
                    counters[counterNo] = 0;
                }
            }
        }

        public void increment(uint counterNo) {
            lock (counterLock) {
                if (counterNo < numCounters) {
                    counters[counterNo]++;
                }
            }
        }

        /// <summary>
        /// The int argument widens to long before the addition, so a sum may pass int.MaxValue
        /// without wrapping.
        /// </summary>
        public void add(uint counterNo, int valueToAdd) {
            lock (counterLock) {
                if (counterNo < numCounters) {
                    counters[counterNo] += valueToAdd;
                }
            }
        }

        public void set(uint counterNo, int valueToSet) {
            lock (counterLock) {
                if (counterNo < numCounters) {
                    counters[counterNo] = valueToSet;
                }
            }
        }

        public long get(uint counterNo) {
            lock (counterLock) {
                if (counterNo < numCounters) {
                    return counters[counterNo];
                }
                else {
                    return -1;
                }
            }
        }
        #endregion
    }
}
