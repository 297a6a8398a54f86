/*
 * Declares how CMM data is stored in the plant databases. It covers scalars, alarms, arrays,
 * machine states, binaries and segmented measurements. Most calls take the caller's Identity,
 * while the alarm overload and the orphan call take a database name. Every call returns a sequence
 * of ReturnInfo entries.
 */
using System.Collections.Generic;
using NorsaVex.CVM.Common.Core;
using NorsaVex.CVM.Common.Domain;
using NorsaVex.CVM.Common.Domain.Cmm;
using NorsaVex.CVM.Common.Domain.Common;
using NorsaVex.CVM.Common.Domain.Compression;
using NorsaVex.CVM.Common.Domain.Import;

namespace NorsaVex.CVM.Services.Backend.Cmm.ICmmServiceBl
{
    /// <summary>
    /// Stores the measurements and alarms sent by the CMM systems in the plant databases.
    /// </summary>
    public interface ICmmBl
    {
        IEnumerable<ReturnInfo> SaveScalars(Identity identity, IEnumerable<ScalarEntity> scalarEntityList);

        /// <summary>
        /// Takes an Identity. The overload below takes a database name instead, and both hand back
        /// the ids of the changed alarms through changedAlarmIdList.
        /// </summary>
        IEnumerable<ReturnInfo> SaveAlarms(Identity identity, List<Alarm> alarmList, out List<int> changedAlarmIdList);

        IEnumerable<ReturnInfo> SaveAlarms(string databaseName, List<Alarm> alarmList, out List<int> changedAlarmIdList);

        /// <summary>
        /// Hands back the ids it changed through changedIds.
        /// </summary>
        IEnumerable<ReturnInfo> DeactivateOprhanedAlarms(string databaseName, out IEnumerable<int> changedIds);

        /// <summary>
        /// Takes both array kinds, DUT and spectrum entities, in one call.
        /// </summary>
        IEnumerable<ReturnInfo> SaveArrays(Identity identity, IEnumerable<DutEntity> listOfDut, IEnumerable<SpectrumEntity> listOfSpectrum);

        IEnumerable<ReturnInfo> SaveMachineStates(Identity identity, IEnumerable<MachineStateEntity> machineEntityList);

        IEnumerable<ReturnInfo> SaveBinaries(Identity identity, IEnumerable<BinaryEntity> binaryEntityList);

        IEnumerable<ReturnInfo> SaveSegmentedMeasurements(Identity identity, IEnumerable<SegEntity> listOfSegMeasurement);
    }
}
