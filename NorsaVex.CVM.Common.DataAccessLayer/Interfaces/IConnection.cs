namespace NorsaVex.CVM.Common.DataAccessLayer.Interfaces
{
    using System;

    /// <summary>
    /// An open connection to one plant database; disposing it closes the connection.
    /// </summary>
    public interface IConnection : IDisposable
    {
        /// <summary>
        /// Creates a connector that reads entities of type <typeparamref name="T"/> through this connection and writes
        /// back the ones it handed out.
        /// </summary>
        IDbGenericConnector<T> CreateConnector<T>() where T : class;
    }
}
