namespace NorsaVex.CVM.Common.BackgroundClients.AlarmService {
    using System.Runtime.Serialization;
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AlarmCodeType", Namespace="http://schemas.datacontract.org/2004/07/NorsaVex.CVM.Common.Core.Enumerations")]
    public enum AlarmCodeType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AllAlarmCode = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AlertHigh = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AlertLow = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AlertLead = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AlertLag = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AlertAct = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AlertDel = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AlertPas = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AlertTrend = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RelayAlert = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DangerHigh = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DangerLow = 12,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DangerLead = 13,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DangerLag = 14,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DangerAct = 15,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DangerDel = 16,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DangerPas = 17,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RelayDanger = 18,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Overload = 20,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TachoError = 21,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SetupError = 22,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RelayError = 23,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DatabaseFull = 30,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DiskFull = 35,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ServerShutdown = 44,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CompassCommunicationError = 55,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DataBufferOverflow = 57,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AlarmBufferOverflow = 58,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BadSensorFailure = 62,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OpcBad = 69,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OpcUncertain = 70,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ImexOpcConnectionLost = 75,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CmmConnectionLost = 76,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CmmSystemAlarm = 77,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CmmGeneralAlarm = 78,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CmmCrashed = 79,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CmmOutOfMemory = 80,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InputFifoWarnLevelOverflow = 81,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InputFifoMaxLevelOverflow = 82,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OutputFifoWarnLevelOverflow = 83,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OutputFifoMaxLevelOverflow = 84,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CmmSpeedRelatedError = 85,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OpcConfigError = 90,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OpcNotConnected = 91,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OpcDeviceFailure = 92,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OpcSensorFailure = 93,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OpcLastKnown = 94,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OpcCommFailure = 95,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OpcOutOfService = 96,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OpcServerConnectionFailure = 97,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CmmOpcConnectionLost = 98,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NtpSyncFailure = 99,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AddGroupFailure = 100,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AddOpcFailure = 101,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LogbookOverflow = 102,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OpcUnknownFailure = 103,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidOpcValue = 104,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ArrayDimensionMismatch = 105,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ArrayLineCountMismatch = 106,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FormulaRangeOverflow = 107,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FormulaInvalid = 108,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorFailure = 109,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorSystemException = 110,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorOutOfMemory = 111,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorSampleTimeout = 112,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorSamplePacketCorrupt = 113,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorIllegalEnumParam = 114,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorIllegalCountParam = 115,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorIllegalFloatParam = 116,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorIllegalParam = 117,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorSoftwareError = 118,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorIllegalSpeed = 119,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorExcessSpeedChange = 120,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorUnsettled = 121,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorReceiverError = 122,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorMaxIcomClients = 123,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorMaxStreams = 124,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorClientError = 125,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorConnectError = 126,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorStreamStatusNOk = 127,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorTriggerStatusNOk = 128,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorSensorStatusNok = 129,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorBufferOverflow = 130,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorDataLost = 131,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorSyncLost = 132,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorTriggerTimeout = 133,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorIllegalSensorType = 134,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorIllegalDimension = 135,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorIcomRequestError = 136,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorIcomPacketError = 137,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorIcomOverrun = 138,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorMissingSyncPulse = 139,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleProcessorSmmTransmitError = 140,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SetupInconsistentWithSmm = 141,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CmmSystemAlarm62 = 142,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DemoLicense4Weeks = 176,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DemoLicense3Days = 177,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DemoLicense1Day = 178,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InsufficientLicense = 179,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AlarmKind", Namespace="http://schemas.datacontract.org/2004/07/NorsaVex.CVM.Common.Domain.LogView")]
    public enum AlarmKind : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AllAlarmKind = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Yellow = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Red = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Blue = 3,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AlarmSetType", Namespace="http://schemas.datacontract.org/2004/07/NorsaVex.CVM.Common.Core.Enumerations")]
    public enum AlarmSetType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotUsed = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Set = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Clear = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Spike = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ClearAllAlarms = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ClearSystemAlarms = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ClearAllRecursive = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ClearSystemRecursive = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoOfAlarmSet = 8,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CVMCommandNames", Namespace="http://schemas.datacontract.org/2004/07/NorsaVex.CVM.Services.Background.Shared.Comm" +
        "and")]
    public enum CVMCommandNames : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ModifyDatabaseAccessRights = 0,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ErrorCodeType", Namespace="http://schemas.datacontract.org/2004/07/NorsaVex.CVM.Common.Core.Enumerations")]
    public enum ErrorCodeType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AllOk = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Enabled = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InternalError = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DbDemo = 14,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DbIllegalDb = 15,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DbIllegalId = 16,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DbIllegalTimeStamp = 17,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        KeyProblem = 24,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidNode = 25,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SetupWrong = 26,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WrongTimeStamp = 29,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FutureTimeStamp = 30,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LicenseMissing = 31,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LicenseInsufficient = 35,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoSuchCmm = 37,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Overload = 46,
    }
}

namespace NorsaVex.CVM.Common.BackgroundClients.AlarmService {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="AlarmService.IAlarmServer", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IAlarmServer {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAlarmServer/SaveAlarms", ReplyAction="http://tempuri.org/IAlarmServer/SaveAlarmsResponse")]
        NorsaVex.CVM.Common.Core.ReturnInfo[] SaveAlarms(string databaseName, NorsaVex.CVM.Common.Domain.Common.Alarm[] alarms);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAlarmServer/SaveAlarms", ReplyAction="http://tempuri.org/IAlarmServer/SaveAlarmsResponse")]
        System.Threading.Tasks.Task<NorsaVex.CVM.Common.Core.ReturnInfo[]> SaveAlarmsAsync(string databaseName, NorsaVex.CVM.Common.Domain.Common.Alarm[] alarms);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAlarmServer/GetAlarms", ReplyAction="http://tempuri.org/IAlarmServer/GetAlarmsResponse")]
        NorsaVex.CVM.Common.Domain.Common.Alarm[] GetAlarms(string databaseName, NorsaVex.CVM.Common.Domain.NodeKey nodeKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAlarmServer/GetAlarms", ReplyAction="http://tempuri.org/IAlarmServer/GetAlarmsResponse")]
        System.Threading.Tasks.Task<NorsaVex.CVM.Common.Domain.Common.Alarm[]> GetAlarmsAsync(string databaseName, NorsaVex.CVM.Common.Domain.NodeKey nodeKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAlarmServer/ExecuteCVMCommand", ReplyAction="http://tempuri.org/IAlarmServer/ExecuteCVMCommandResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Services.Background.Shared.Command.ModifyDatabaseAccessRightsArgs))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Services.Background.Shared.Command.ChangeDatabaseLogicalNameArgs))]
        bool ExecuteCVMCommand(NorsaVex.CVM.Services.Background.Shared.Command.CVMCommandNames commandName, NorsaVex.CVM.Services.Background.Shared.Command.CVMCommandArgs args);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAlarmServer/ExecuteCVMCommand", ReplyAction="http://tempuri.org/IAlarmServer/ExecuteCVMCommandResponse")]
        System.Threading.Tasks.Task<bool> ExecuteCVMCommandAsync(NorsaVex.CVM.Services.Background.Shared.Command.CVMCommandNames commandName, NorsaVex.CVM.Services.Background.Shared.Command.CVMCommandArgs args);
    }
}
