/*
 * Declares a single query that returns the tokens of connected clients.
 */
namespace NorsaVex.CVM.Services.Background.Shared.Interfaces
{
    using System.Collections.Generic;

    public interface IStatusService
    {
        IEnumerable<Token> GetConnectedClients();
    }
}
