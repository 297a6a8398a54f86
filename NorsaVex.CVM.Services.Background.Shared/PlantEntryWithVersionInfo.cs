namespace NorsaVex.CVM.Services.Background.Shared
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A plant as the admin service knows it: its database connection, version and data
    /// acquisition state.
    /// </summary>
    [DataContract]
    public class PlantEntryWithVersionInfo
    {
        [DataMember]
        public string ConnectionString { get; set; }

        [DataMember]
        public bool DataAcquisitionRunning { get; set; }

        [DataMember]
        public double DatabaseVersion { get; set; }

        [DataMember]
        public DatabaseVersionState DatabaseVersionState { get; set; }

        [DataMember]
        public bool LatestDatabaseVersion { get; set; }

        [DataMember]
        public string PlantName { get; set; }
    }
}
