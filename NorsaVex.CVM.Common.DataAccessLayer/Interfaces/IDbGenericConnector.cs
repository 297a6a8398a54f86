namespace NorsaVex.CVM.Common.DataAccessLayer.Interfaces
{
    using System;

    /// <summary>
    /// Reads entities of one type and writes back the changes made to the entities it handed out.
    /// </summary>
    public interface IDbGenericConnector<T> where T : class
    {
        /// <summary>
        /// The one stored entity that matches <paramref name="predicate"/>, or null.
        /// </summary>
        T GetSingle(Func<T, bool> predicate);

        /// <summary>
        /// Writes every entity handed out by <see cref="GetSingle"/> back to the database.
        /// </summary>
        void SaveChanges();
    }
}
