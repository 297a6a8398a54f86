// A stand-in for the CVM licence service (ILicenceService): it holds no licence, so it refuses every check; it writes
// each check it answers.
namespace NorsaVex.CVM.Stubs.CvmServices
{
    using System.ServiceModel;
    using NorsaVex.CVM.Services.Background.Shared.Interfaces;

    [ServiceContract(Name = "ILicenceService", Namespace = "http://tempuri.org/", SessionMode = SessionMode.Required)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class LicenceService
    {
        [OperationContract]
        public LicenceStatus CheckLicence(object checkInfo, LicenceCheckType licenceType)
        {
            Program.Write("Licence: check {0} {1} refused", checkInfo, licenceType);
            return LicenceStatus.NoValidLicenceFound;
        }

        [OperationContract]
        public void UpdateLicence()
        {
        }

        [OperationContract]
        public string GetSerialized()
        {
            return string.Empty;
        }
    }
}
