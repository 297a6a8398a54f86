/*
 * Declares a licence check by check type, a licence update and the licence as a string.
 */
namespace NorsaVex.CVM.Services.Background.Shared.Interfaces
{
    public interface ILicenceService
    {
        LicenceStatus CheckLicence(object checkInfo, LicenceCheckType licenceType);

        void UpdateLicence();

        string GetSerialized();
    }
}
