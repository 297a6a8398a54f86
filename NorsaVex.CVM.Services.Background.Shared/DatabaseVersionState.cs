/*
 * Enum of database version states; LatestVersionApplied is its only member.
 */
namespace NorsaVex.CVM.Services.Background.Shared
{
    public enum DatabaseVersionState
    {
        LatestVersionApplied,
    }
}
