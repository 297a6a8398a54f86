/*
 * Converts the domain setup enumerations for measurement type and detector into the OPC
 * data-transfer enumerations, and reads a display text from an enum member's DescriptionAttribute.
 * ToOPCMeausrementMeasurementType and MapDetectorType map each listed member to the member of the
 * same name and throw ArgumentOutOfRangeException for any other value. ToOPCDetectorType takes the
 * OPC-side measurement type, the same type the measurement conversion returns, so a domain
 * measurement type is converted first. It passes the detector through MapDetectorType only for the
 * measurement types in its first case group and returns undef for every other type. Nothing here
 * keeps state, so the methods can be called in any order.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using NorsaVex.CVM.Services.Background.OPCExport.DataTransfer;
using Domain = NorsaVex.CVM.Common.Domain;

namespace NorsaVex.CVM.Services.Background.OPCExport
{
    /// <summary>
    /// The definition of the OpcEnumConversionExtension class.
    /// </summary>
    public static class OpcEnumConversionExtension
    {
        /// <summary>The get description.</summary>
        /// <param name="enumerationValue">The enumeration value.</param>
        /// <typeparam name="T">Generic type</typeparam>
        /// <returns>The <see cref="string" />.</returns>
        /// <exception cref="ArgumentException">
        ///     If the value is not an enumeration value
        /// </exception>
        public static string GetDescription<T>(this T enumerationValue)
            where T : struct
        {
            // GetType is needed because the constraint T : struct also admits non-enum structs
            // such as int, so the enum check can only happen at run time.
            Type type = enumerationValue.GetType();
            if (!type.IsEnum)
            {
                // For example 5.GetDescription() ends here with an ArgumentException naming the
                // enumerationValue parameter.
                throw new ArgumentException("EnumerationValue must be of Enum type", "enumerationValue");
            }

            // Tries to find a DescriptionAttribute for a potential friendly name
            // for the enum
            MemberInfo[] memberInfo = type.GetMember(enumerationValue.ToString());
            // The lookup is by member name: an enum value cast from a number with no named member
            // has a ToString such as "42", finds no member and falls through to return "42"; a
            // combined flags value like "A, B" likewise returns that text.
            if (memberInfo != null && memberInfo.Length > 0)
            {
                // Only a DescriptionAttribute placed on the enum member itself is examined; one
                // placed on the enum type has no effect.
                object[] attributes = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

                // For a member marked [Description("Overall value")] the method returns "Overall
                // value"; for an unmarked member it returns the member name itself.
                if (attributes != null && attributes.Length > 0)
                {
                    // Pull out the description value
                    return ((DescriptionAttribute)attributes[0]).Description;
                }
            }

            // If we have no description attribute, just return the ToString of the enum
            return enumerationValue.ToString();
        }

        /// <summary>The to OPC detector type.</summary>
        /// <param name="detector">The detector.</param>
        /// <param name="measurementtype">The measurement type.</param>
        /// <returns>The <see cref="DetectorType" />.</returns>
        /// <exception cref="ArgumentOutOfRangeException">If the detector value is out of range</exception>
        public static DetectorType ToOPCDetectorType(this Domain.Setup.Enums.DetectorType detector, MeasurementType measurementtype)
        {
            // The detector survives only for measurement types in the first group; for example
            // (VibrationOverall, XAxis) returns XAxis, while (Temperature, XAxis) returns undef
            // without looking at the detector.
            switch (measurementtype)
            {
                case MeasurementType.VibrationOverall:
                case MeasurementType.VibrationPeak:
                case MeasurementType.VibrationPeakPeak:
                case MeasurementType.VibrationVelocity:
                case MeasurementType.VibrationAcceleration:
                case MeasurementType.VibrationPhase:
                case MeasurementType.RPM:
                case MeasurementType.Present:
                case MeasurementType.SystemHealth:
                // The cascade phase spectrum is the one spectrum type that keeps its detector; the
                // other spectrum, waveform and plot types are in the undef group below.
                case MeasurementType.Vibration_SpectrumCascadePhase:
                // Every ShaftDisplacement type, the filtered ones included, keeps the detector.
                case MeasurementType.ShaftDisplacementOverall:
                case MeasurementType.ShaftDisplacementOneX:
                case MeasurementType.ShaftDisplacementDc:
                case MeasurementType.ShaftDisplacementGap:
                case MeasurementType.ShaftDisplacementAngularPosition:
                case MeasurementType.ShaftDisplacementLowPass:
                case MeasurementType.ShaftDisplacementHighPass:
                case MeasurementType.ShaftDisplacementBandPass:
                case MeasurementType.ShaftDisplacementNotch:
                case MeasurementType.ShaftDisplacementPhase:
                case MeasurementType.ShaftDisplacementPeak:
                case MeasurementType.ShaftDisplacementPrattAndWhitney:
                // Of the ShaftDirect types only these six keep the detector; the ShaftDirect
                // low-pass, high-pass, band-pass and notch types return undef, unlike their
                // ShaftDisplacement counterparts.
                case MeasurementType.ShaftDirectOverall:
                case MeasurementType.ShaftDirectOneX:
                case MeasurementType.ShaftDirectDc:
                case MeasurementType.ShaftDirectGap:
                case MeasurementType.ShaftDirectAngularPosition:
                case MeasurementType.ShaftDirectPrattAndWhitney:
                // These four are the Analyze types that keep the detector; the other Analyze types
                // return undef.
                case MeasurementType.Analyze_AmplitudePhase:
                case MeasurementType.Analyze_AmplitudePhaseSpeed:
                case MeasurementType.Analyze_OrbitOneX:
                case MeasurementType.Analyze_ShaftTilt:
                case MeasurementType.EnergySingleValue:
                    // Only this path can throw, and it throws solely for a detector value that has
                    // no matching case in MapDetectorType.
                    return MapDetectorType(detector);

                // This explicit list and default behave identically, so any measurement value
                // outside the first group, including a number with no named member, yields undef
                // and never reaches MapDetectorType, even when the detector itself would be out of
                // range.
                case MeasurementType.undef:
                case MeasurementType.Temperature:
                case MeasurementType.Vibration_SpectrumSpectrum:
                case MeasurementType.Vibration_SpectrumWaterfall:
                case MeasurementType.Vibration_SpectrumCascade:
                case MeasurementType.Vibration_SpectrumCascadeSynchronous:
                case MeasurementType.Vibration_SpectrumBandPass:
                case MeasurementType.Vibration_WaveformWaveform:
                case MeasurementType.Vibration_WaveformWaveformFiltered:
                case MeasurementType.Vibration_WaveformOrbit:
                case MeasurementType.Vibration_WaveformPolarPlot:
                case MeasurementType.Vibration_BodePlot:
                case MeasurementType.ModbusValue:
                case MeasurementType.ProcessValue:
                case MeasurementType.ShaftCenterline:
                case MeasurementType.ShaftRunout:
                case MeasurementType.ShaftDirectLowPass:
                case MeasurementType.ShaftDirectHighPass:
                case MeasurementType.ShaftDirectBandPass:
                case MeasurementType.ShaftDirectNotch:
                case MeasurementType.Analyze_OrbitTwoXThreeX:
                case MeasurementType.Analyze_ShaftCenterline:
                case MeasurementType.Analyze_ShaftCrownAndEccentricity:
                case MeasurementType.Analyze_BearingStability:
                case MeasurementType.Analyze_TransientTimeWaveform:
                case MeasurementType.EnergyGlobalValue:
                default:
                    // undef is a normal result here, not an error signal, so a caller cannot tell
                    // an unsupported measurement type from an explicit undef detector.
                    return DetectorType.undef;
            }
        }

        /// <summary>
        /// A one-to-one mapping by member name, not by numeric value, so the two DetectorType
        /// enumerations may use different underlying numbers.
        /// </summary>
        private static DetectorType MapDetectorType(Domain.Setup.Enums.DetectorType detector)
        {
            switch (detector)
            {
                case Domain.Setup.Enums.DetectorType.XAxis:
                    return DetectorType.XAxis;
                case Domain.Setup.Enums.DetectorType.YAxis:
                    return DetectorType.YAxis;
                case Domain.Setup.Enums.DetectorType.ZAxis:
                    return DetectorType.ZAxis;
                case Domain.Setup.Enums.DetectorType.Axis1:
                    return DetectorType.Axis1;
                case Domain.Setup.Enums.DetectorType.Axis2:
                    return DetectorType.Axis2;
                case Domain.Setup.Enums.DetectorType.Axis3:
                    return DetectorType.Axis3;
                case Domain.Setup.Enums.DetectorType.Axis4:
                    return DetectorType.Axis4;
                case Domain.Setup.Enums.DetectorType.Axis5:
                    return DetectorType.Axis5;
                case Domain.Setup.Enums.DetectorType.Axis6:
                    return DetectorType.Axis6;
                case Domain.Setup.Enums.DetectorType.AxisN:
                    return DetectorType.AxisN;
                // undef is listed explicitly, so only values outside the named members reach
                // default.
                case Domain.Setup.Enums.DetectorType.undef:
                    return DetectorType.undef;
                default:
                    // The exception carries the parameter name and the offending value; with a
                    // null message the framework's default text is used.
                    throw new ArgumentOutOfRangeException("detector", detector, null);
            }
        }

        /// <summary>The to OPC measurement type.</summary>
        /// <param name="mtype">The measurement type.</param>
        /// <returns>The <see cref="MeasurementType" />.</returns>
        /// <exception cref="ArgumentOutOfRangeException">If the enum value is out of range</exception>
        public static MeasurementType ToOPCMeausrementMeasurementType(this Domain.Setup.Enums.MeasurementType mtype)
        {
            // Each case maps the domain member to the OPC member of the same name, so a new domain
            // member needs both a case here and a matching OPC member, or conversion throws.
            switch (mtype)
            {
                case Domain.Setup.Enums.MeasurementType.VibrationOverall:
                    return MeasurementType.VibrationOverall;
                case Domain.Setup.Enums.MeasurementType.VibrationPeak:
                    return MeasurementType.VibrationPeak;
                case Domain.Setup.Enums.MeasurementType.VibrationPeakPeak:
                    return MeasurementType.VibrationPeakPeak;
                case Domain.Setup.Enums.MeasurementType.VibrationVelocity:
                    return MeasurementType.VibrationVelocity;
                case Domain.Setup.Enums.MeasurementType.VibrationAcceleration:
                    return MeasurementType.VibrationAcceleration;
                case Domain.Setup.Enums.MeasurementType.VibrationPhase:
                    return MeasurementType.VibrationPhase;
                // Temperature converts here, but ToOPCDetectorType then gives it undef as
                // detector.
                case Domain.Setup.Enums.MeasurementType.Temperature:
                    return MeasurementType.Temperature;
                case Domain.Setup.Enums.MeasurementType.RPM:
                    return MeasurementType.RPM;
                case Domain.Setup.Enums.MeasurementType.Present:
                    return MeasurementType.Present;
                case Domain.Setup.Enums.MeasurementType.SystemHealth:
                    return MeasurementType.SystemHealth;
                case Domain.Setup.Enums.MeasurementType.Vibration_SpectrumSpectrum:
                    return MeasurementType.Vibration_SpectrumSpectrum;
                case Domain.Setup.Enums.MeasurementType.Vibration_SpectrumWaterfall:
                    return MeasurementType.Vibration_SpectrumWaterfall;
                case Domain.Setup.Enums.MeasurementType.Vibration_SpectrumCascade:
                    return MeasurementType.Vibration_SpectrumCascade;
                case Domain.Setup.Enums.MeasurementType.Vibration_SpectrumCascadePhase:
                    return MeasurementType.Vibration_SpectrumCascadePhase;
                case Domain.Setup.Enums.MeasurementType.Vibration_SpectrumCascadeSynchronous:
                    return MeasurementType.Vibration_SpectrumCascadeSynchronous;
                case Domain.Setup.Enums.MeasurementType.Vibration_SpectrumBandPass:
                    return MeasurementType.Vibration_SpectrumBandPass;
                case Domain.Setup.Enums.MeasurementType.Vibration_WaveformWaveform:
                    return MeasurementType.Vibration_WaveformWaveform;
                case Domain.Setup.Enums.MeasurementType.Vibration_WaveformWaveformFiltered:
                    return MeasurementType.Vibration_WaveformWaveformFiltered;
                case Domain.Setup.Enums.MeasurementType.Vibration_WaveformOrbit:
                    return MeasurementType.Vibration_WaveformOrbit;
                case Domain.Setup.Enums.MeasurementType.Vibration_WaveformPolarPlot:
                    return MeasurementType.Vibration_WaveformPolarPlot;
                case Domain.Setup.Enums.MeasurementType.Vibration_BodePlot:
                    return MeasurementType.Vibration_BodePlot;
                // ModbusValue and ProcessValue also convert one-to-one yet fall in the undef group
                // of ToOPCDetectorType.
                case Domain.Setup.Enums.MeasurementType.ModbusValue:
                    return MeasurementType.ModbusValue;
                case Domain.Setup.Enums.MeasurementType.ProcessValue:
                    return MeasurementType.ProcessValue;
                case Domain.Setup.Enums.MeasurementType.ShaftDisplacementOverall:
                    return MeasurementType.ShaftDisplacementOverall;
                case Domain.Setup.Enums.MeasurementType.ShaftDisplacementOneX:
                    return MeasurementType.ShaftDisplacementOneX;
                case Domain.Setup.Enums.MeasurementType.ShaftDisplacementDc:
                    return MeasurementType.ShaftDisplacementDc;
                case Domain.Setup.Enums.MeasurementType.ShaftDisplacementGap:
                    return MeasurementType.ShaftDisplacementGap;
                case Domain.Setup.Enums.MeasurementType.ShaftDisplacementAngularPosition:
                    return MeasurementType.ShaftDisplacementAngularPosition;
                case Domain.Setup.Enums.MeasurementType.ShaftDisplacementLowPass:
                    return MeasurementType.ShaftDisplacementLowPass;
                case Domain.Setup.Enums.MeasurementType.ShaftDisplacementHighPass:
                    return MeasurementType.ShaftDisplacementHighPass;
                case Domain.Setup.Enums.MeasurementType.ShaftDisplacementBandPass:
                    return MeasurementType.ShaftDisplacementBandPass;
                case Domain.Setup.Enums.MeasurementType.ShaftDisplacementNotch:
                    return MeasurementType.ShaftDisplacementNotch;
                case Domain.Setup.Enums.MeasurementType.ShaftDisplacementPhase:
                    return MeasurementType.ShaftDisplacementPhase;
                case Domain.Setup.Enums.MeasurementType.ShaftDisplacementPeak:
                    return MeasurementType.ShaftDisplacementPeak;
                case Domain.Setup.Enums.MeasurementType.ShaftDisplacementPrattAndWhitney:
                    return MeasurementType.ShaftDisplacementPrattAndWhitney;
                // ShaftCenterline and ShaftRunout are likewise in the undef detector group.
                case Domain.Setup.Enums.MeasurementType.ShaftCenterline:
                    return MeasurementType.ShaftCenterline;
                case Domain.Setup.Enums.MeasurementType.ShaftRunout:
                    return MeasurementType.ShaftRunout;
                case Domain.Setup.Enums.MeasurementType.ShaftDirectOverall:
                    return MeasurementType.ShaftDirectOverall;
                case Domain.Setup.Enums.MeasurementType.ShaftDirectOneX:
                    return MeasurementType.ShaftDirectOneX;
                case Domain.Setup.Enums.MeasurementType.ShaftDirectDc:
                    return MeasurementType.ShaftDirectDc;
                case Domain.Setup.Enums.MeasurementType.ShaftDirectGap:
                    return MeasurementType.ShaftDirectGap;
                case Domain.Setup.Enums.MeasurementType.ShaftDirectAngularPosition:
                    return MeasurementType.ShaftDirectAngularPosition;
                case Domain.Setup.Enums.MeasurementType.ShaftDirectLowPass:
                    return MeasurementType.ShaftDirectLowPass;
                case Domain.Setup.Enums.MeasurementType.ShaftDirectHighPass:
                    return MeasurementType.ShaftDirectHighPass;
                case Domain.Setup.Enums.MeasurementType.ShaftDirectBandPass:
                    return MeasurementType.ShaftDirectBandPass;
                case Domain.Setup.Enums.MeasurementType.ShaftDirectNotch:
                    return MeasurementType.ShaftDirectNotch;
                case Domain.Setup.Enums.MeasurementType.ShaftDirectPrattAndWhitney:
                    return MeasurementType.ShaftDirectPrattAndWhitney;
                case Domain.Setup.Enums.MeasurementType.Analyze_AmplitudePhase:
                    return MeasurementType.Analyze_AmplitudePhase;
                case Domain.Setup.Enums.MeasurementType.Analyze_AmplitudePhaseSpeed:
                    return MeasurementType.Analyze_AmplitudePhaseSpeed;
                case Domain.Setup.Enums.MeasurementType.Analyze_OrbitOneX:
                    return MeasurementType.Analyze_OrbitOneX;
                case Domain.Setup.Enums.MeasurementType.Analyze_OrbitTwoXThreeX:
                    return MeasurementType.Analyze_OrbitTwoXThreeX;
                case Domain.Setup.Enums.MeasurementType.Analyze_ShaftCenterline:
                    return MeasurementType.Analyze_ShaftCenterline;
                case Domain.Setup.Enums.MeasurementType.Analyze_ShaftTilt:
                    return MeasurementType.Analyze_ShaftTilt;
                case Domain.Setup.Enums.MeasurementType.Analyze_ShaftCrownAndEccentricity:
                    return MeasurementType.Analyze_ShaftCrownAndEccentricity;
                case Domain.Setup.Enums.MeasurementType.Analyze_BearingStability:
                    return MeasurementType.Analyze_BearingStability;
                case Domain.Setup.Enums.MeasurementType.Analyze_TransientTimeWaveform:
                    return MeasurementType.Analyze_TransientTimeWaveform;
                // Of the two energy types only EnergySingleValue keeps its detector in
                // ToOPCDetectorType; EnergyGlobalValue gets undef.
                case Domain.Setup.Enums.MeasurementType.EnergyGlobalValue:
                    return MeasurementType.EnergyGlobalValue;
                case Domain.Setup.Enums.MeasurementType.EnergySingleValue:
                    return MeasurementType.EnergySingleValue;
                case Domain.Setup.Enums.MeasurementType.undef:
                    return MeasurementType.undef;
                default:
                    // Nothing in this file catches this exception; a caller converting an unlisted
                    // value, for example one cast from an unused number, receives it.
                    throw new ArgumentOutOfRangeException("mtype", mtype, null);
            }
        }
    }
}
