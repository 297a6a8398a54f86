namespace NorsaVex.CVM.Common.BackgroundClients.OPCExportEventServiceClient {
    using System;
    using System.Runtime.Serialization;

    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://tempuri.org/", ConfigurationName="OPCExportEventServiceClient.IOPCExportEventService")]
    public interface IOPCExportEventService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOPCExportEventService/ImportScalarValues", ReplyAction="http://tempuri.org/IOPCExportEventService/ImportScalarValuesResponse")]
        void ImportScalarValues(string plant, System.Collections.Generic.List<NorsaVex.CVM.Common.Domain.ScalarEntity> scalars);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOPCExportEventService/PingPong", ReplyAction="http://tempuri.org/IOPCExportEventService/PingPongResponse", IsOneWay=false)]
        void PingPong();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOPCExportEventService/ImportScalarValues", ReplyAction="http://tempuri.org/IOPCExportEventService/ImportScalarValuesResponse")]
        System.Threading.Tasks.Task ImportScalarValuesAsync(string plant, System.Collections.Generic.List<NorsaVex.CVM.Common.Domain.ScalarEntity> scalars);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOPCExportEventService/ChangedAlarms", ReplyAction="http://tempuri.org/IOPCExportEventService/ChangedAlarmsResponse")]
        void ChangedAlarms(string plant, System.Collections.Generic.List<int> alarmIds);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOPCExportEventService/ChangedAlarms", ReplyAction="http://tempuri.org/IOPCExportEventService/ChangedAlarmsResponse")]
        System.Threading.Tasks.Task ChangedAlarmsAsync(string plant, System.Collections.Generic.List<int> alarmIds);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOPCExportEventService/SetupChanged", ReplyAction="http://tempuri.org/IOPCExportEventService/SetupChangedResponse")]
        void SetupChanged(string plant);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOPCExportEventService/SetupChanged", ReplyAction="http://tempuri.org/IOPCExportEventService/SetupChangedResponse")]
        System.Threading.Tasks.Task SetupChangedAsync(string plant);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="MeasurementKindType", Namespace="http://schemas.datacontract.org/2004/07/NorsaVex.CVM.Common.Core.Enumerations")]
    public enum MeasurementKindType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = -1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoMon = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DC = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LP = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BP = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        XH2MA = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        X1MA = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        X1PH = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        X2MA = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        X2PH = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        X3MA = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        X3PH = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        X4MA = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        X4PH = 12,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        X5MA = 13,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        X5PH = 14,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        X6MA = 15,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        X6PH = 16,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        X7MA = 17,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        X7PH = 18,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        X8MA = 19,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        X8PH = 20,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        X9MA = 21,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        X9PH = 22,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        X10MA = 23,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        X10PH = 24,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AP = 25,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RPM = 26,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DI = 27,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RO = 28,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SP = 29,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AS = 30,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CEP = 31,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ES = 32,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OCT1 = 33,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OCT3 = 34,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OCT12 = 35,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BCU = 36,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CYDC = 37,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CS = 38,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CYBP = 39,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CYAS = 40,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RUAS = 41,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CDAS = 42,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LPT = 43,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DUT = 44,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BCS = 45,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MS = 46,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        KI = 47,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MC = 48,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SV = 49,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LV = 50,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SMAX = 51,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CV = 52,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IV = 53,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OldNoOf = 54,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AllMeasName = 55,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MaxMeas = 56,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MaxXY = 57,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RDA = 58,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MinMeas = 59,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Residual = 60,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        XXMA = 61,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        XXPH = 62,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        XYMA = 63,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        XYPH = 64,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AUX = 65,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SVS = 66,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RMSMeas = 67,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CYPP = 68,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        XPNOOFMEASENUM = 69,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RedAlarm = 70,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        YellowAlarm = 71,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BlueAlarm = 72,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        XPAG = 73,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        XPMF = 74,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        XPRT = 75,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        XPRG = 76,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        XPCM = 77,
    }
}
