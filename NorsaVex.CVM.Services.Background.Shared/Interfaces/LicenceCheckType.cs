/*
 * Kinds of licence check; only Yes is defined, so it is zero.
 */
namespace NorsaVex.CVM.Services.Background.Shared.Interfaces
{
    public enum LicenceCheckType
    {
        Yes,
    }
}
