#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace NorsaVex.CVM.Common.Core.Tools
{
    /// <summary>
    /// Generic purpose hashcode generation
    /// </summary>
    public static class HashCodeHelper
    {
        //// <summary>
        ///     Combines hash codes of all objects in provided array into one integer.
        /// </summary>
        public static int CombineHashCodes(params object[] args)
        {
            return CombineHashCodes(EqualityComparer<object>.Default, args);
        }

        private static int CombineHashCodes(IEqualityComparer comparer, params object[] args)
        {
            // Null or empty args are rejected, so a call with no arguments throws instead of
            // returning 0.
            if (args == null)
                throw new ArgumentNullException("args");
            if (args.Length == 0)
                throw new ArgumentException("args");

            int hash = 0;
            // (current << 5) - current is current * 31, and it binds before the XOR. Overflow
            // wraps in the default unchecked context. The default comparer returns 0 for null, and
            // argument order changes the result.
            hash = args.Aggregate(hash, (current, arg) => (current << 5) - current ^ comparer.GetHashCode(arg));
            return hash;
        }
    }
}
