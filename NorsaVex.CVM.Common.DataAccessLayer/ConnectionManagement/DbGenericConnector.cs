/*
 * Gives a small unit of work over one table. GetSingle loads every row through the load delegate,
 * picks the one match and remembers it. SaveChanges then writes each remembered entity back
 * through the save delegate. Callers change the returned objects in place before calling
 * SaveChanges.
 */
namespace NorsaVex.CVM.Common.DataAccessLayer.ConnectionManagement
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using NorsaVex.CVM.Common.DataAccessLayer.Interfaces;

    /// <summary>
    /// Reads the rows of one table through <c>load</c> and writes the handed-out entities back through <c>save</c>.
    /// </summary>
    public class DbGenericConnector<T> : IDbGenericConnector<T> where T : class
    {
        private readonly Func<IEnumerable<T>> load;

        private readonly Action<T> save;

        private readonly List<T> handedOut = new List<T>();

        public DbGenericConnector(Func<IEnumerable<T>> load, Action<T> save)
        {
            this.load = load;
            this.save = save;
        }

        public T GetSingle(Func<T, bool> predicate)
        {
            // SingleOrDefault throws InvalidOperationException when more than one row matches, and
            // the whole table is read on each call.
            T item = this.load().SingleOrDefault(predicate);
            if (item != null)
            {
                this.handedOut.Add(item);
            }

            return item;
        }

        public void SaveChanges()
        {
            // The list is never cleared, so an entity fetched twice is saved twice, and later
            // calls write earlier items again.
            this.handedOut.ForEach(this.save);
        }
    }
}
