namespace NorsaVex.CVM.Common.BackgroundClients.TokenService {
    using System;
    using System.Runtime.Serialization;
    using NorsaVex.CVM.Services.Background.Shared;   
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://tempuri.org/", ConfigurationName="TokenService.ITokenServer")]
    public interface ITokenServer {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITokenServer/RegisterToken", ReplyAction="http://tempuri.org/ITokenServer/RegisterTokenResponse")]
        NorsaVex.CVM.Services.Background.Shared.TokenErrorCode RegisterToken(NorsaVex.CVM.Services.Background.Shared.Token token);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITokenServer/RegisterToken", ReplyAction="http://tempuri.org/ITokenServer/RegisterTokenResponse")]
        System.Threading.Tasks.Task<NorsaVex.CVM.Services.Background.Shared.TokenErrorCode> RegisterTokenAsync(NorsaVex.CVM.Services.Background.Shared.Token token);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITokenServer/UnregisterToken", ReplyAction="http://tempuri.org/ITokenServer/UnregisterTokenResponse")]
        NorsaVex.CVM.Services.Background.Shared.TokenErrorCode UnregisterToken(string tokenId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITokenServer/UnregisterToken", ReplyAction="http://tempuri.org/ITokenServer/UnregisterTokenResponse")]
        System.Threading.Tasks.Task<NorsaVex.CVM.Services.Background.Shared.TokenErrorCode> UnregisterTokenAsync(string tokenId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITokenServer/KeepAlive", ReplyAction="http://tempuri.org/ITokenServer/KeepAliveResponse")]
        void KeepAlive(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITokenServer/KeepAlive", ReplyAction="http://tempuri.org/ITokenServer/KeepAliveResponse")]
        System.Threading.Tasks.Task KeepAliveAsync(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITokenServer/GetToken", ReplyAction="http://tempuri.org/ITokenServer/GetTokenResponse")]
        NorsaVex.CVM.Services.Background.Shared.Token GetToken(string tokenId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITokenServer/GetToken", ReplyAction="http://tempuri.org/ITokenServer/GetTokenResponse")]
        System.Threading.Tasks.Task<NorsaVex.CVM.Services.Background.Shared.Token> GetTokenAsync(string tokenId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITokenServer/ContainsToken", ReplyAction="http://tempuri.org/ITokenServer/ContainsTokenResponse")]
        bool ContainsToken(string tokenId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITokenServer/ContainsToken", ReplyAction="http://tempuri.org/ITokenServer/ContainsTokenResponse")]
        System.Threading.Tasks.Task<bool> ContainsTokenAsync(string tokenId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITokenServer/GetTokens", ReplyAction="http://tempuri.org/ITokenServer/GetTokensResponse")]
        NorsaVex.CVM.Services.Background.Shared.Token[] GetTokens(NorsaVex.CVM.Services.Background.Shared.TokenType tokenType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITokenServer/GetTokens", ReplyAction="http://tempuri.org/ITokenServer/GetTokensResponse")]
        System.Threading.Tasks.Task<NorsaVex.CVM.Services.Background.Shared.Token[]> GetTokensAsync(NorsaVex.CVM.Services.Background.Shared.TokenType tokenType);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TokenErrorCode", Namespace="http://schemas.datacontract.org/2004/07/NorsaVex.CVM.Services.Background.Shared")]
    public enum TokenErrorCode : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Ok = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Duplicate = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotExist = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = 3,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TokenType", Namespace="http://schemas.datacontract.org/2004/07/NorsaVex.CVM.Services.Background.Shared")]
    public enum TokenType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Mws = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Cmm = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Imex = 2,
    }
}
