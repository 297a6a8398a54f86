/*
 * Alarm codes with explicit integer values that are spaced unevenly, so many integers between
 * named members have no name.
 */
namespace NorsaVex.CVM.Common.Core.Enumerations
{
	/// <summary>
	///		All types of alarm supported by the system.
	/// </summary>
	public enum AlarmCodeType:int
	{
		/// <summary>
		/// Zero is AllAlarmCode, so default(AlarmCodeType) and any unset field read as this member.
		/// </summary>
		AllAlarmCode = 0,  //All Alarm Codes 
		AlertHigh = 1,  
		AlertLow = 2, 
		AlertLead = 3, 
		AlertLag = 4, 
		AlertAct = 5, 
		AlertDel = 6, 
		AlertPas = 7, 
		AlertTrend = 8, 
		RelayAlert = 9, 
		/// <summary>
		/// Nothing is named 10, so casting 10 to this type gives an unnamed value, and
		/// Enum.IsDefined returns false for it and for every other gap.
		/// </summary>
		DangerHigh = 11,    
		DangerLow = 12,    
		DangerLead = 13,    
		DangerLag = 14,    
		DangerAct = 15,    
		DangerDel = 16,    
		DangerPas = 17,    
		RelayDanger = 18,    
		/// <summary>
		/// Values 19 and 24 to 29 are unassigned around this block.
		/// </summary>
		Overload = 20,	      
		TachoError = 21,	      
		SetupError = 22,	      
		RelayError = 23,	      
		DatabaseFull = 30,	      
		DatabaseFullDataAcquisitionStopped = 31, 
		DiskFull = 32,	    
		DiskFullDataAcquisitionStopped = 33, 
		/// <summary>
		/// No values are named between 33 and 44, or between 45 and 55.
		/// </summary>
		ServerShutdown = 44, 
		ServerUnavailable = 45, 
		CompassCommunicationError = 55, 
		DataBufferOverflow = 57, 
		AlarmBufferOverflow = 58, 
		BadSensorFailure = 62, 
		OpcBad = 69, 
		OpcUncertain = 70, 
		ImexOpcConnectionLost = 75, 
		CmmConnectionLost = 76, 
		CmmSystemAlarm = 77, 
		CmmGeneralAlarm = 78, 
		CmmCrashed = 79, 
		CmmOutOfMemory = 80, 
		InputFifoWarnLevelOverflow = 81, 
		InputFifoMaxLevelOverflow = 82, 
		OutputFifoWarnLevelOverflow = 83, 
		OutputFifoMaxLevelOverflow = 84, 
		CmmSpeedRelatedError = 85, 
		OpcConfigError = 90, 
		OpcNotConnected = 91, 
		OpcDeviceFailure = 92, 
		OpcSensorFailure = 93, 
		OpcLastKnown = 94, 
		OpcCommFailure = 95, 
		OpcOutOfService = 96, 
		OpcServerConnectionFailure = 97, 
		CmmOpcConnectionLost = 98, 
		NtpSyncFailure = 99, 
		AddGroupFailure = 100, 
		AddOpcFailure = 101, 
		LogbookOverflow = 102, 
		OpcUnknownFailure = 103, 
		InvalidOpcValue = 104, 
		ArrayDimensionMismatch = 105, 
		/// <summary>
		/// From 105 up to 142 the values run one by one with no gaps.
		/// </summary>
		ArrayLineCountMismatch= 106,
		FormulaRangeOverflow= 107,
		FormulaInvalid= 108, 
		SampleProcessorFailure= 109,
		SampleProcessorSystemException= 110,
		SampleProcessorOutOfMemory= 111,
		SampleProcessorSampleTimeout= 112,
		SampleProcessorSamplePacketCorrupt= 113,
		SampleProcessorIllegalEnumParam= 114,
		SampleProcessorIllegalCountParam= 115,
		SampleProcessorIllegalFloatParam= 116,
		SampleProcessorIllegalParam= 117,
		SampleProcessorSoftwareError= 118,
		SampleProcessorIllegalSpeed= 119,
		SampleProcessorExcessSpeedChange= 120,
		SampleProcessorUnsettled= 121,
		SampleProcessorReceiverError= 122,
		SampleProcessorMaxIcomClients= 123,
		SampleProcessorMaxStreams= 124,
		SampleProcessorClientError= 125,
		SampleProcessorConnectError= 126,
		SampleProcessorStreamStatusNOk= 127,
		SampleProcessorTriggerStatusNOk= 128,
		SampleProcessorSensorStatusNok= 129,
		SampleProcessorBufferOverflow= 130,
		SampleProcessorDataLost= 131,
		SampleProcessorSyncLost= 132,
		SampleProcessorTriggerTimeout= 133,
		SampleProcessorIllegalSensorType= 134,
		SampleProcessorIllegalDimension= 135,
		SampleProcessorIcomRequestError= 136,
		SampleProcessorIcomPacketError= 137,
		SampleProcessorIcomOverrun= 138,
		SampleProcessorMissingSyncPulse= 139,
		SampleProcessorSmmTransmitError= 140, 
		SetupInconsistentWithSmm= 141,
		CmmSystemAlarm62= 142,
		/// <summary>
		/// 142 is followed directly by 176; values 143 to 175 have no name.
		/// </summary>
		DemoLicense4Weeks = 176,
		DemoLicense3Days = 177,
		DemoLicense1Day = 178,
		InsufficientLicense = 179,
		/// <summary>
		/// 180 to 189 are system alarms the OPC export maps to its system alarm flags.
		/// </summary>
		HlsvDeviceFailure = 180,
		TrailyFaultyAssignment = 181,
		Disconnection = 182,
		Sql = 183,
		SqlSyncIssue = 184,
		StorageDisconnection = 185,
		InvalidSensorSignal = 186,
		SensorCableBreak = 187,
		SensorShortCircuit = 188,
		/// <summary>
		/// 189 is the highest value; any larger integer cast to this type is unnamed.
		/// </summary>
		VelocityDataQuality = 189,
	}
}
