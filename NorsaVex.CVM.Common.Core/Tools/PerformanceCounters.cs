/*
 * Publishes throughput and timing figures to Windows performance counters in a single category.
 * PerformanceCountersDeclared checks that the category and all twelve counters exist in the OS.
 * InitializeAllPerformanceCounters runs that check, then opens a writable handle for each counter
 * into a dictionary keyed by counter name and sets a flag. IncrementCounter has to come after a
 * successful initialization, because until then it returns without doing anything. Rate counts
 * also feed the combined events counter, and each duration counter is paired with a base counter
 * that counts the calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using NorsaVex.CVM.Common.Core.Enumerations;
using NorsaVex.CVM.Common.Core.Interfaces;
using log4net;

namespace NorsaVex.CVM.Common.Core.Tools
{
    public class PerformanceCounters : IPerformanceCounter
    {
        #region private members
        private static readonly ILog log = LogManager.GetLogger(typeof (PerformanceCounters));

        /// <summary>
        /// Set by this instance's own initialization, which fills its dictionary of counters.
        /// </summary>
        private bool perfomanceCounterInitialized = false;
        #endregion

        #region Definitions of Names and Descriptions of Performance Counters

        /// <summary>
        /// The category and counter names below must match the names registered in the OS exactly,
        /// because the existence check and the counter creation both look counters up by these
        /// strings.
        /// </summary>
        private const string categoryName = "NorsaVex CVM";

        private const string scalarsPerSecond = "Scalars / sec";
        public static string CategoryName { get { return categoryName; } }

        public static string ScalarsPerSecond { get { return scalarsPerSecond; } }

        private const string arraysPerSecond = "Arrays / sec";
        public static string ArraysPerSecond { get { return arraysPerSecond; } }

        private const string alarmsPerSecond = "Alarms / sec";
        public static string AlarmsPerSecond { get { return alarmsPerSecond; } }

        //The number of Events per seconds includes Scalars per second, Arrays per second and Alarms per second
        private const string eventsPerSeconds = "Events / sec";
        public static string EventsPerSeconds { get { return eventsPerSeconds; } }

        private const string durationCmmRequestScalarImport = "Scalar Import (CMM) Time";
        // CMM Scalar Import multiplies the imported Scalars per second by the number of
        // time it took to transfer this value, so this is a weigthed average
        public static string DurationCmmRequestScalarImport { get { return durationCmmRequestScalarImport; } }

        /// <summary>
        /// IncrementCounter adds one to this counter for each recorded scalar import duration, so
        /// Time divided by Base gives the mean. Example: durations of 30 and 50 leave Time at 80
        /// and Base at 2, a mean of 40.
        /// </summary>
        private const string durationCmmRequestScalarImportBase = "Scalar Import (CMM) Base";
        public static string DurationCmmRequestScalarImportBase { get { return durationCmmRequestScalarImportBase; } }


        private const string durationCmmRequestArrayImport = "Array Import (CMM) Time";
        // CMM Array Import multiplies the imported Arrays per second by the number of
        // time it took to transfer this value, so this is a weigthed average
        public static string DurationCmmRequestArrayImport { get { return durationCmmRequestArrayImport; } }

        private const string durationCmmRequestArrayImportBase = "Array Import (CMM) Base";
        public static string DurationCmmRequestArrayImportBase { get { return durationCmmRequestArrayImportBase; } }

        private const string durationArrayDbImport = "Array DB Import Time";
        public static string DurationArrayDbImport { get { return durationArrayDbImport; } }

        private const string durationArrayDbImportBase = "Array DB Import Base";
        public static string DurationArrayDbImportBase { get { return durationArrayDbImportBase; } }

        private const string durationScalarDbImport = "Scalar DB Import Time";
        public static string DurationScalarDbImport { get { return durationScalarDbImport; } }

        private const string durationScalarDbImportBase = "Scalar DB Import Base";
        public static string DurationScalarDbImportBase { get { return durationScalarDbImportBase; } }

        #endregion Definitions of Names and Performance Counters

        #region helper functions

        // This checks if all Performance Counters independent of Instance, are declared (as part of an registered category) in Windows OS
        public static bool PerformanceCountersDeclared()
        {
            // Stays false when the check throws, so a failure to query the OS reads as not
            // declared.
            bool performanceCounterFoundInRegistry = false;
            try
            {
                // The && chain stops at the first missing item. The category is therefore checked
                // before any counter lookup, and a single missing counter is enough to return
                // false.
                performanceCounterFoundInRegistry = PerformanceCounterCategory.Exists(CategoryName)
                                                    && PerformanceCounterCategory.CounterExists(ScalarsPerSecond, CategoryName)
                                                    && PerformanceCounterCategory.CounterExists(ArraysPerSecond, CategoryName)
                                                    && PerformanceCounterCategory.CounterExists(AlarmsPerSecond, CategoryName)
                                                    && PerformanceCounterCategory.CounterExists(EventsPerSeconds, CategoryName)
                                                    && PerformanceCounterCategory.CounterExists(DurationCmmRequestScalarImport, CategoryName)
                                                    && PerformanceCounterCategory.CounterExists(DurationCmmRequestScalarImportBase, CategoryName)
                                                    && PerformanceCounterCategory.CounterExists(DurationCmmRequestArrayImport, CategoryName)
                                                    && PerformanceCounterCategory.CounterExists(DurationCmmRequestArrayImportBase, CategoryName)
                                                    && PerformanceCounterCategory.CounterExists(DurationScalarDbImport, CategoryName)
                                                    && PerformanceCounterCategory.CounterExists(DurationScalarDbImportBase, CategoryName)
                                                    && PerformanceCounterCategory.CounterExists(DurationArrayDbImport, CategoryName)
                                                    && PerformanceCounterCategory.CounterExists(DurationArrayDbImportBase, CategoryName);

            }
            catch (Exception ex)
            {
                if (log.IsErrorEnabled)
                {
                    log.Error("Failed to check Existence of Performance Counters in OS. Exception:", ex);
                }
            }

            return performanceCounterFoundInRegistry;
        }
        #endregion

        /// <summary>
        /// Only InitializeAllPerformanceCounters fills this dictionary. IncrementCounter reads it
        /// by name, so every counter it touches must have an entry before the initialized flag is
        /// set.
        /// </summary>
        private IDictionary<string, PerformanceCounter> counters = new Dictionary<string, PerformanceCounter>();

        public void InitializeAllPerformanceCounters()
        {
            // If the category is not registered, no counter is created and the flag stays false,
            // so every later IncrementCounter call does nothing instead of failing on a missing
            // key.
            if (PerformanceCountersDeclared())
            {
                // Indexer assignment overwrites existing entries, so a repeated initialization
                // replaces the handles instead of throwing on duplicate keys.
                counters[ScalarsPerSecond] = CreatePerformanceCounter(CategoryName, ScalarsPerSecond);
                counters[ArraysPerSecond] = CreatePerformanceCounter(CategoryName, ArraysPerSecond);
                counters[AlarmsPerSecond] = CreatePerformanceCounter(CategoryName, AlarmsPerSecond);
                counters[EventsPerSeconds] = CreatePerformanceCounter(CategoryName, EventsPerSeconds);
                counters[DurationCmmRequestScalarImport] = CreatePerformanceCounter(CategoryName, DurationCmmRequestScalarImport);
                counters[DurationCmmRequestScalarImportBase] = CreatePerformanceCounter(CategoryName, DurationCmmRequestScalarImportBase);
                counters[DurationCmmRequestArrayImport] = CreatePerformanceCounter(CategoryName, DurationCmmRequestArrayImport);
                counters[DurationCmmRequestArrayImportBase] = CreatePerformanceCounter(CategoryName, DurationCmmRequestArrayImportBase);
                counters[DurationArrayDbImport] = CreatePerformanceCounter(CategoryName, DurationArrayDbImport);
                counters[DurationArrayDbImportBase] = CreatePerformanceCounter(CategoryName, DurationArrayDbImportBase);
                counters[DurationScalarDbImport] = CreatePerformanceCounter(CategoryName, DurationScalarDbImport);
                counters[DurationScalarDbImportBase] = CreatePerformanceCounter(CategoryName, DurationScalarDbImportBase);

                // Set only after all twelve entries are stored, so IncrementCounter never runs
                // against a partly filled dictionary from this path.
                perfomanceCounterInitialized = true;
            }
            else
            {
                log.ErrorFormat("Initialization of Performance Counters failed. Declaration of Performace Counter Category <{0}> to OS required.", CategoryName);
            }
        }

        /// <summary>
        /// Builds a writable counter on the local machine: "." names the local computer, and
        /// ReadOnly must be false before IncrementBy or RawValue can write. Setting RawValue to 0
        /// resets the counter's system-wide value each time a handle is created.
        /// </summary>
        private static PerformanceCounter CreatePerformanceCounter(string categoryName, string counterName)
        {
            return  new PerformanceCounter
            {
                CategoryName = categoryName,
                CounterName = counterName,
                MachineName = ".",
                ReadOnly = false,
                RawValue = 0
            };
        }

        /// <summary>
        /// Maps a counter type to one or two counter updates. Scalar, array and alarm counts add
        /// value both to their own counter and to the events counter; for example, 5 scalars and
        /// then 2 alarms leave the events counter at 7. Duration types add value to the Time
        /// counter and one to its Base counter. Enum values with no case change nothing.
        /// </summary>
        public void IncrementCounter(TypeOfCounter type, long value)
        {
            // No performance counter is initialized because the counters are not declared in the OS. It does not make sense to proceed
            if (! perfomanceCounterInitialized) return;

            try
            {
                switch (type)
                {
                    case TypeOfCounter.ScalarsPerSecond:
                        counters[ScalarsPerSecond].IncrementBy(value);
                        counters[EventsPerSeconds].IncrementBy(value);
                        break;
                    case TypeOfCounter.ArraysPerSecond:
                        counters[ArraysPerSecond].IncrementBy(value);
                        counters[EventsPerSeconds].IncrementBy(value);
                        break;
                    case TypeOfCounter.AlarmsPerSeconds:
                        counters[AlarmsPerSecond].IncrementBy(value);
                        counters[EventsPerSeconds].IncrementBy(value);
                        break;
                    case TypeOfCounter.DurationCmmRequestScalarImport:
                        counters[DurationCmmRequestScalarImport].IncrementBy(value);
                        counters[DurationCmmRequestScalarImportBase].Increment();
                        break;
                    case TypeOfCounter.DurationCmmRequestArrayImport:
                        counters[DurationCmmRequestArrayImport].IncrementBy(value);
                        counters[DurationCmmRequestArrayImportBase].Increment();
                        break;
                    case TypeOfCounter.DurationScalarDbImport:
                        counters[DurationScalarDbImport].IncrementBy(value);
                        counters[DurationScalarDbImportBase].Increment();
                        break;
                    case TypeOfCounter.DurationArrayDbImport:
                        counters[DurationArrayDbImport].IncrementBy(value);
                        counters[DurationArrayDbImportBase].Increment();
                        break;
                }
            }
            catch (Exception ex)
            {
                log.Error("Increment of Performance Counter failed. ", ex);
                // For a proper and uniform handling, this exception is at first given upwards.
                throw;
            }
        }
    }
}
