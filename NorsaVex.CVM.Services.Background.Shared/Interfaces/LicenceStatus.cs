namespace NorsaVex.CVM.Services.Background.Shared.Interfaces
{
    /// <summary>
    /// Refusal is the default, so a check that got no answer counts as no licence.
    /// </summary>
    public enum LicenceStatus
    {
        NoValidLicenceFound,
        FoundValidLicence,
    }
}
