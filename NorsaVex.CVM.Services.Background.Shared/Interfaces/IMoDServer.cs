/*
 * Declares calls keyed by a CMM identifier: Push takes node key strings, Pull returns MoDRequest
 * items, and Clear takes the identifier.
 */
namespace NorsaVex.CVM.Services.Background.Shared.Interfaces
{
    using System.Collections.Generic;

    public interface IMoDServer
    {
        void Push(string cmmIdentifier, List<string> nodekeys);

        List<MoDRequest> Pull(string cmmIdentifier);

        void Clear(string cmmIdentifier);
    }
}
