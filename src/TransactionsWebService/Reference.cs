namespace FirstFloor.ModernUI.App.TransactionsWebService {
    using System.Xml.Serialization;
    using System;
    using System.Diagnostics;
    using System.ComponentModel;
    using System.ServiceModel;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://com.obdator.ws/", ConfigurationName="FirstFloor.ModernUI.App.TransactionsWebService.MustangSoap")]
    public interface MustangSoap {
        
        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/RetrieveTransactionDetails", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        TransactionToken RetrieveTransactionDetails(string SerialNumber, string TransportKey, AdditionalRequestParametersForRetrivel AdditionalParameters);

        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/RetrieveTransactionDetails", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<TransactionToken> RetrieveTransactionDetailsAsync(string SerialNumber, string TransportKey, AdditionalRequestParametersForRetrivel AdditionalParameters);
        
        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/BinLookup", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        BinLookupResult BinLookup(string SerialNumber, string TransportKey, BinLookupRequest BinLookupData, AdditionalRequestParametersForBinLookup AdditionalParameters);

        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/BinLookup", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<BinLookupResult> BinLookupAsync(string SerialNumber, string TransportKey, BinLookupRequest BinLookupData, AdditionalRequestParametersForBinLookup AdditionalParameters);
        
        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/CreditCardSale", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        CreditCardSaleResult CreditCardSale(string SerialNumber, string TransportKey, CreditRequest CreditCardData, AdditionalRequestParametersWithExtraData AdditionalParameters);

        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/CreditCardSale", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<CreditCardSaleResult> CreditCardSaleAsync(string SerialNumber, string TransportKey, CreditRequest CreditCardData, AdditionalRequestParametersWithExtraData AdditionalParameters);
        
        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/KeyedCreditCardSale", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        KeyedCreditCardSaleResult KeyedCreditCardSale(string SerialNumber, string TransportKey, KeyedCreditRequest KeyedData, AdditionalRequestParametersWithExtraData AdditionalParameters);

        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/KeyedCreditCardSale", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<KeyedCreditCardSaleResult> KeyedCreditCardSaleAsync(string SerialNumber, string TransportKey, KeyedCreditRequest KeyedData, AdditionalRequestParametersWithExtraData AdditionalParameters);
        
        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/SwipeSale", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        CreditCardSaleResult SwipeSale(string SerialNumber, string TransportKey, CreditRequest CreditCardData, AdditionalRequestParameters AdditionalParameters);

        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/SwipeSale", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<CreditCardSaleResult> SwipeSaleAsync(string SerialNumber, string TransportKey, CreditRequest CreditCardData, AdditionalRequestParameters AdditionalParameters);
        
        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/PinSale", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        DebitCardSaleResult PinSale(string SerialNumber, string TransportKey, DebitRequest DebitCardData, AdditionalRequestParametersForDebit AdditionalParameters);

        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/PinSale", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<DebitCardSaleResult> PinSaleAsync(string SerialNumber, string TransportKey, DebitRequest DebitCardData, AdditionalRequestParametersForDebit AdditionalParameters);
        
        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/QRSale", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        QRSaleResult QRSale(string SerialNumber, string TransportKey, QRRequest QRCodeData, AdditionalRequestParameters AdditionalParameters);

        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/QRSale", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<QRSaleResult> QRSaleAsync(string SerialNumber, string TransportKey, QRRequest QRCodeData, AdditionalRequestParameters AdditionalParameters);
        
        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/GiftRefund", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        CreditCardSaleResult GiftRefund(string SerialNumber, string TransportKey, CreditRequest GiftCardData, AdditionalRequestParameters AdditionalParameters);

        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/GiftRefund", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<CreditCardSaleResult> GiftRefundAsync(string SerialNumber, string TransportKey, CreditRequest GiftCardData, AdditionalRequestParameters AdditionalParameters);
        
        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/QRGiftRefund", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        QRSaleResult QRGiftRefund(string SerialNumber, string TransportKey, QRRequest GiftCardData, AdditionalRequestParameters AdditionalParameters);

        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/QRGiftRefund", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<QRSaleResult> QRGiftRefundAsync(string SerialNumber, string TransportKey, QRRequest GiftCardData, AdditionalRequestParameters AdditionalParameters);
        
        // CODEGEN: Generating message contract since the wrapper name (DoRewardRequest) of message DoRewardRequest does not match the default value (DoReward)
        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/DoReward", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        DoRewardResponse DoReward(DoRewardRequest request);
        
        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/DoReward", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<DoRewardResponse> DoRewardAsync(DoRewardRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (EmvAuthorizeRequest) of message EmvAuthorizeRequest does not match the default value (EmvAuthorize)
        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/EmvAuthorize", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        EmvAuthorizeResponse EmvAuthorize(EmvAuthorizeRequest request);
        
        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/EmvAuthorize", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<EmvAuthorizeResponse> EmvAuthorizeAsync(EmvAuthorizeRequest request);
        
        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/EmvComplete", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        EmvCompleteResult EmvComplete(int KeyIdentifier, string EncryptionKey, string EncryptionValidation, string SerialNumber, string TransportKey, string EmvCompleteRequest, string EncryptedTlvData, EncryptionAlgorithmType EncryptionAlgorithm);

        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/EmvComplete", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<EmvCompleteResult> EmvCompleteAsync(int KeyIdentifier, string EncryptionKey, string EncryptionValidation, string SerialNumber, string TransportKey, string EmvCompleteRequest, string EncryptedTlvData, EncryptionAlgorithmType EncryptionAlgorithm);
        
        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/DebitCardSale", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        DebitCardSaleResult DebitCardSale(string SerialNumber, string TransportKey, DebitRequest DebitCardData, AdditionalRequestParametersForDebitWithExtraData AdditionalParameters);

        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/DebitCardSale", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<DebitCardSaleResult> DebitCardSaleAsync(string SerialNumber, string TransportKey, DebitRequest DebitCardData, AdditionalRequestParametersForDebitWithExtraData AdditionalParameters);
        
        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/QRCodeSale", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        QRSaleResult QRCodeSale(string SerialNumber, string TransportKey, QRRequest QRCodeData, AdditionalRequestParameters AdditionalParameters);

        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/QRCodeSale", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<QRSaleResult> QRCodeSaleAsync(string SerialNumber, string TransportKey, QRRequest QRCodeData, AdditionalRequestParameters AdditionalParameters);
        
        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/SignatureCapture", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        SignatureCaptureResult SignatureCapture(string SerialNumber, string TransportKey, SignatureRequest SignatureData, AdditionalRequestParametersForSignCapt AdditionalParameters);

        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/SignatureCapture", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<SignatureCaptureResult> SignatureCaptureAsync(string SerialNumber, string TransportKey, SignatureRequest SignatureData, AdditionalRequestParametersForSignCapt AdditionalParameters);
        
        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/TerminalHeartbeat", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        HeartbeatResult TerminalHeartbeat(string SerialNumber, AdditionalRequestParametersForHeartBeat AdditionalParameters);

        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/TerminalHeartbeat", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<HeartbeatResult> TerminalHeartbeatAsync(string SerialNumber, AdditionalRequestParametersForHeartBeat AdditionalParameters);
        
        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/UpdateSettings", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        UpdateSettingsResult UpdateSettings(string SerialNumber, AdditionalResponseParametersForUpdateSettings AdditionalParameters);

        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/UpdateSettings", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<UpdateSettingsResult> UpdateSettingsAsync(string SerialNumber, AdditionalResponseParametersForUpdateSettings AdditionalParameters);

        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/GetFTPDetails", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        FTPDetailsResponse GetFTPDetails(string SerialNumber, AdditionalRequestParametersForHeartBeat AdditionalParameters);

        [OperationContractAttribute(Action="http://com.obdator.ws/MustangSoap/GetFTPDetails", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<FTPDetailsResponse> GetFTPDetailsAsync(string SerialNumber, AdditionalRequestParametersForHeartBeat AdditionalParameters);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="DoRewardRequest", WrapperNamespace="http://com.obdator.ws/", IsWrapped=true)]
    public partial class DoRewardRequest {
        
        [MessageBodyMemberAttribute(Namespace="http://com.obdator.ws/", Order=0)]
        public int KeyIdentifier;
        
        [MessageBodyMemberAttribute(Namespace="http://com.obdator.ws/", Order=1)]
        public string EncryptionKey;
        
        [MessageBodyMemberAttribute(Namespace="http://com.obdator.ws/", Order=2)]
        public string EncryptionValidation;
        
        [MessageBodyMemberAttribute(Namespace="http://com.obdator.ws/", Order=3)]
        public string SerialNumber;
        
        [MessageBodyMemberAttribute(Namespace="http://com.obdator.ws/", Order=4)]
        public string TransportKey;
        
        [MessageBodyMemberAttribute(Namespace="http://com.obdator.ws/", Order=5)]
        public string RewardRequest;
        
        [MessageBodyMemberAttribute(Namespace="http://com.obdator.ws/", Order=6)]
        public string EncryptedAccountData;
        
        [MessageBodyMemberAttribute(Namespace="http://com.obdator.ws/", Order=7)]
        public EncryptionAlgorithmType EncryptionAlgorithm;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="DoRewardResponse", WrapperNamespace="http://com.obdator.ws/", IsWrapped=true)]
    public partial class DoRewardResponse {
        
        [MessageBodyMemberAttribute(Namespace="http://com.obdator.ws/", Order=0)]
        public byte[] DoRewardResult;
        
        public DoRewardResponse() {
        }
        
        public DoRewardResponse(byte[] DoRewardResult) {
            this.DoRewardResult = DoRewardResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="EmvAuthorizeRequest", WrapperNamespace="http://com.obdator.ws/", IsWrapped=true)]
    public partial class EmvAuthorizeRequest {
        
        [MessageBodyMemberAttribute(Namespace="http://com.obdator.ws/", Order=0)]
        public int KeyIdentifier;
        
        [MessageBodyMemberAttribute(Namespace="http://com.obdator.ws/", Order=1)]
        public string EncryptionKey;
        
        [MessageBodyMemberAttribute(Namespace="http://com.obdator.ws/", Order=2)]
        public string EncryptionValidation;
        
        [MessageBodyMemberAttribute(Namespace="http://com.obdator.ws/", Order=3)]
        public string SerialNumber;
        
        [MessageBodyMemberAttribute(Namespace="http://com.obdator.ws/", Order=4)]
        public string TransportKey;
        
        [MessageBodyMemberAttribute(Namespace="http://com.obdator.ws/", Order=5)]
        public string EmvAuthorizeRequest1;
        
        [MessageBodyMemberAttribute(Namespace="http://com.obdator.ws/", Order=6)]
        public string EncryptedTlvData;
        
        [MessageBodyMemberAttribute(Namespace="http://com.obdator.ws/", Order=7)]
        public EncryptionAlgorithmType EncryptionAlgorithm;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="EmvAuthorizeResponse", WrapperNamespace="http://com.obdator.ws/", IsWrapped=true)]
    public partial class EmvAuthorizeResponse {
        
        [MessageBodyMemberAttribute(Namespace="http://com.obdator.ws/", Order=0)]
        public byte[] EmvAuthorizeResult;
        
        public EmvAuthorizeResponse() {
        }
        
        public EmvAuthorizeResponse(byte[] EmvAuthorizeResult) {
            this.EmvAuthorizeResult = EmvAuthorizeResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface MustangSoapChannel : MustangSoap, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class MustangSoapClient : System.ServiceModel.ClientBase<MustangSoap>, MustangSoap {
        
        public MustangSoapClient() {
        }
        
        public MustangSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public MustangSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public MustangSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public MustangSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public TransactionToken RetrieveTransactionDetails(string SerialNumber, string TransportKey, AdditionalRequestParametersForRetrivel AdditionalParameters) {
            return base.Channel.RetrieveTransactionDetails(SerialNumber, TransportKey, AdditionalParameters);
        }
        
        public System.Threading.Tasks.Task<TransactionToken> RetrieveTransactionDetailsAsync(string SerialNumber, string TransportKey, AdditionalRequestParametersForRetrivel AdditionalParameters) {
            return base.Channel.RetrieveTransactionDetailsAsync(SerialNumber, TransportKey, AdditionalParameters);
        }
        
        public BinLookupResult BinLookup(string SerialNumber, string TransportKey, BinLookupRequest BinLookupData, AdditionalRequestParametersForBinLookup AdditionalParameters) {
            return base.Channel.BinLookup(SerialNumber, TransportKey, BinLookupData, AdditionalParameters);
        }
        
        public System.Threading.Tasks.Task<BinLookupResult> BinLookupAsync(string SerialNumber, string TransportKey, BinLookupRequest BinLookupData, AdditionalRequestParametersForBinLookup AdditionalParameters) {
            return base.Channel.BinLookupAsync(SerialNumber, TransportKey, BinLookupData, AdditionalParameters);
        }
        
        public CreditCardSaleResult CreditCardSale(string SerialNumber, string TransportKey, CreditRequest CreditCardData, AdditionalRequestParametersWithExtraData AdditionalParameters) {
            return base.Channel.CreditCardSale(SerialNumber, TransportKey, CreditCardData, AdditionalParameters);
        }
        
        public System.Threading.Tasks.Task<CreditCardSaleResult> CreditCardSaleAsync(string SerialNumber, string TransportKey, CreditRequest CreditCardData, AdditionalRequestParametersWithExtraData AdditionalParameters) {
            return base.Channel.CreditCardSaleAsync(SerialNumber, TransportKey, CreditCardData, AdditionalParameters);
        }
        
        public KeyedCreditCardSaleResult KeyedCreditCardSale(string SerialNumber, string TransportKey, KeyedCreditRequest KeyedData, AdditionalRequestParametersWithExtraData AdditionalParameters) {
            return base.Channel.KeyedCreditCardSale(SerialNumber, TransportKey, KeyedData, AdditionalParameters);
        }
        
        public System.Threading.Tasks.Task<KeyedCreditCardSaleResult> KeyedCreditCardSaleAsync(string SerialNumber, string TransportKey, KeyedCreditRequest KeyedData, AdditionalRequestParametersWithExtraData AdditionalParameters) {
            return base.Channel.KeyedCreditCardSaleAsync(SerialNumber, TransportKey, KeyedData, AdditionalParameters);
        }
        
        public CreditCardSaleResult SwipeSale(string SerialNumber, string TransportKey, CreditRequest CreditCardData, AdditionalRequestParameters AdditionalParameters) {
            return base.Channel.SwipeSale(SerialNumber, TransportKey, CreditCardData, AdditionalParameters);
        }
        
        public System.Threading.Tasks.Task<CreditCardSaleResult> SwipeSaleAsync(string SerialNumber, string TransportKey, CreditRequest CreditCardData, AdditionalRequestParameters AdditionalParameters) {
            return base.Channel.SwipeSaleAsync(SerialNumber, TransportKey, CreditCardData, AdditionalParameters);
        }
        
        public DebitCardSaleResult PinSale(string SerialNumber, string TransportKey, DebitRequest DebitCardData, AdditionalRequestParametersForDebit AdditionalParameters) {
            return base.Channel.PinSale(SerialNumber, TransportKey, DebitCardData, AdditionalParameters);
        }
        
        public System.Threading.Tasks.Task<DebitCardSaleResult> PinSaleAsync(string SerialNumber, string TransportKey, DebitRequest DebitCardData, AdditionalRequestParametersForDebit AdditionalParameters) {
            return base.Channel.PinSaleAsync(SerialNumber, TransportKey, DebitCardData, AdditionalParameters);
        }
        
        public QRSaleResult QRSale(string SerialNumber, string TransportKey, QRRequest QRCodeData, AdditionalRequestParameters AdditionalParameters) {
            return base.Channel.QRSale(SerialNumber, TransportKey, QRCodeData, AdditionalParameters);
        }
        
        public System.Threading.Tasks.Task<QRSaleResult> QRSaleAsync(string SerialNumber, string TransportKey, QRRequest QRCodeData, AdditionalRequestParameters AdditionalParameters) {
            return base.Channel.QRSaleAsync(SerialNumber, TransportKey, QRCodeData, AdditionalParameters);
        }
        
        public CreditCardSaleResult GiftRefund(string SerialNumber, string TransportKey, CreditRequest GiftCardData, AdditionalRequestParameters AdditionalParameters) {
            return base.Channel.GiftRefund(SerialNumber, TransportKey, GiftCardData, AdditionalParameters);
        }
        
        public System.Threading.Tasks.Task<CreditCardSaleResult> GiftRefundAsync(string SerialNumber, string TransportKey, CreditRequest GiftCardData, AdditionalRequestParameters AdditionalParameters) {
            return base.Channel.GiftRefundAsync(SerialNumber, TransportKey, GiftCardData, AdditionalParameters);
        }
        
        public QRSaleResult QRGiftRefund(string SerialNumber, string TransportKey, QRRequest GiftCardData, AdditionalRequestParameters AdditionalParameters) {
            return base.Channel.QRGiftRefund(SerialNumber, TransportKey, GiftCardData, AdditionalParameters);
        }
        
        public System.Threading.Tasks.Task<QRSaleResult> QRGiftRefundAsync(string SerialNumber, string TransportKey, QRRequest GiftCardData, AdditionalRequestParameters AdditionalParameters) {
            return base.Channel.QRGiftRefundAsync(SerialNumber, TransportKey, GiftCardData, AdditionalParameters);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DoRewardResponse MustangSoap.DoReward(DoRewardRequest request) {
            return base.Channel.DoReward(request);
        }
        
        public byte[] DoReward(int KeyIdentifier, string EncryptionKey, string EncryptionValidation, string SerialNumber, string TransportKey, string RewardRequest, string EncryptedAccountData, EncryptionAlgorithmType EncryptionAlgorithm) {
            DoRewardRequest inValue = new DoRewardRequest();
            inValue.KeyIdentifier = KeyIdentifier;
            inValue.EncryptionKey = EncryptionKey;
            inValue.EncryptionValidation = EncryptionValidation;
            inValue.SerialNumber = SerialNumber;
            inValue.TransportKey = TransportKey;
            inValue.RewardRequest = RewardRequest;
            inValue.EncryptedAccountData = EncryptedAccountData;
            inValue.EncryptionAlgorithm = EncryptionAlgorithm;
            DoRewardResponse retVal = ((MustangSoap)(this)).DoReward(inValue);
            return retVal.DoRewardResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DoRewardResponse> MustangSoap.DoRewardAsync(DoRewardRequest request) {
            return base.Channel.DoRewardAsync(request);
        }
        
        public System.Threading.Tasks.Task<DoRewardResponse> DoRewardAsync(int KeyIdentifier, string EncryptionKey, string EncryptionValidation, string SerialNumber, string TransportKey, string RewardRequest, string EncryptedAccountData, EncryptionAlgorithmType EncryptionAlgorithm) {
            DoRewardRequest inValue = new DoRewardRequest();
            inValue.KeyIdentifier = KeyIdentifier;
            inValue.EncryptionKey = EncryptionKey;
            inValue.EncryptionValidation = EncryptionValidation;
            inValue.SerialNumber = SerialNumber;
            inValue.TransportKey = TransportKey;
            inValue.RewardRequest = RewardRequest;
            inValue.EncryptedAccountData = EncryptedAccountData;
            inValue.EncryptionAlgorithm = EncryptionAlgorithm;
            return ((MustangSoap)(this)).DoRewardAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EmvAuthorizeResponse MustangSoap.EmvAuthorize(EmvAuthorizeRequest request) {
            return base.Channel.EmvAuthorize(request);
        }
        
        public byte[] EmvAuthorize(int KeyIdentifier, string EncryptionKey, string EncryptionValidation, string SerialNumber, string TransportKey, string EmvAuthorizeRequest1, string EncryptedTlvData, EncryptionAlgorithmType EncryptionAlgorithm) {
            EmvAuthorizeRequest inValue = new EmvAuthorizeRequest();
            inValue.KeyIdentifier = KeyIdentifier;
            inValue.EncryptionKey = EncryptionKey;
            inValue.EncryptionValidation = EncryptionValidation;
            inValue.SerialNumber = SerialNumber;
            inValue.TransportKey = TransportKey;
            inValue.EmvAuthorizeRequest1 = EmvAuthorizeRequest1;
            inValue.EncryptedTlvData = EncryptedTlvData;
            inValue.EncryptionAlgorithm = EncryptionAlgorithm;
            EmvAuthorizeResponse retVal = ((MustangSoap)(this)).EmvAuthorize(inValue);
            return retVal.EmvAuthorizeResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<EmvAuthorizeResponse> MustangSoap.EmvAuthorizeAsync(EmvAuthorizeRequest request) {
            return base.Channel.EmvAuthorizeAsync(request);
        }
        
        public System.Threading.Tasks.Task<EmvAuthorizeResponse> EmvAuthorizeAsync(int KeyIdentifier, string EncryptionKey, string EncryptionValidation, string SerialNumber, string TransportKey, string EmvAuthorizeRequest1, string EncryptedTlvData, EncryptionAlgorithmType EncryptionAlgorithm) {
            EmvAuthorizeRequest inValue = new EmvAuthorizeRequest();
            inValue.KeyIdentifier = KeyIdentifier;
            inValue.EncryptionKey = EncryptionKey;
            inValue.EncryptionValidation = EncryptionValidation;
            inValue.SerialNumber = SerialNumber;
            inValue.TransportKey = TransportKey;
            inValue.EmvAuthorizeRequest1 = EmvAuthorizeRequest1;
            inValue.EncryptedTlvData = EncryptedTlvData;
            inValue.EncryptionAlgorithm = EncryptionAlgorithm;
            return ((MustangSoap)(this)).EmvAuthorizeAsync(inValue);
        }
        
        public EmvCompleteResult EmvComplete(int KeyIdentifier, string EncryptionKey, string EncryptionValidation, string SerialNumber, string TransportKey, string EmvCompleteRequest, string EncryptedTlvData, EncryptionAlgorithmType EncryptionAlgorithm) {
            return base.Channel.EmvComplete(KeyIdentifier, EncryptionKey, EncryptionValidation, SerialNumber, TransportKey, EmvCompleteRequest, EncryptedTlvData, EncryptionAlgorithm);
        }
        
        public System.Threading.Tasks.Task<EmvCompleteResult> EmvCompleteAsync(int KeyIdentifier, string EncryptionKey, string EncryptionValidation, string SerialNumber, string TransportKey, string EmvCompleteRequest, string EncryptedTlvData, EncryptionAlgorithmType EncryptionAlgorithm) {
            return base.Channel.EmvCompleteAsync(KeyIdentifier, EncryptionKey, EncryptionValidation, SerialNumber, TransportKey, EmvCompleteRequest, EncryptedTlvData, EncryptionAlgorithm);
        }
        
        public DebitCardSaleResult DebitCardSale(string SerialNumber, string TransportKey, DebitRequest DebitCardData, AdditionalRequestParametersForDebitWithExtraData AdditionalParameters) {
            return base.Channel.DebitCardSale(SerialNumber, TransportKey, DebitCardData, AdditionalParameters);
        }
        
        public System.Threading.Tasks.Task<DebitCardSaleResult> DebitCardSaleAsync(string SerialNumber, string TransportKey, DebitRequest DebitCardData, AdditionalRequestParametersForDebitWithExtraData AdditionalParameters) {
            return base.Channel.DebitCardSaleAsync(SerialNumber, TransportKey, DebitCardData, AdditionalParameters);
        }
        
        public QRSaleResult QRCodeSale(string SerialNumber, string TransportKey, QRRequest QRCodeData, AdditionalRequestParameters AdditionalParameters) {
            return base.Channel.QRCodeSale(SerialNumber, TransportKey, QRCodeData, AdditionalParameters);
        }
        
        public System.Threading.Tasks.Task<QRSaleResult> QRCodeSaleAsync(string SerialNumber, string TransportKey, QRRequest QRCodeData, AdditionalRequestParameters AdditionalParameters) {
            return base.Channel.QRCodeSaleAsync(SerialNumber, TransportKey, QRCodeData, AdditionalParameters);
        }
        
        public SignatureCaptureResult SignatureCapture(string SerialNumber, string TransportKey, SignatureRequest SignatureData, AdditionalRequestParametersForSignCapt AdditionalParameters) {
            return base.Channel.SignatureCapture(SerialNumber, TransportKey, SignatureData, AdditionalParameters);
        }
        
        public System.Threading.Tasks.Task<SignatureCaptureResult> SignatureCaptureAsync(string SerialNumber, string TransportKey, SignatureRequest SignatureData, AdditionalRequestParametersForSignCapt AdditionalParameters) {
            return base.Channel.SignatureCaptureAsync(SerialNumber, TransportKey, SignatureData, AdditionalParameters);
        }
        
        public HeartbeatResult TerminalHeartbeat(string SerialNumber, AdditionalRequestParametersForHeartBeat AdditionalParameters) {
            return base.Channel.TerminalHeartbeat(SerialNumber, AdditionalParameters);
        }
        
        public System.Threading.Tasks.Task<HeartbeatResult> TerminalHeartbeatAsync(string SerialNumber, AdditionalRequestParametersForHeartBeat AdditionalParameters) {
            return base.Channel.TerminalHeartbeatAsync(SerialNumber, AdditionalParameters);
        }
        
        public UpdateSettingsResult UpdateSettings(string SerialNumber, AdditionalResponseParametersForUpdateSettings AdditionalParameters) {
            return base.Channel.UpdateSettings(SerialNumber, AdditionalParameters);
        }
        
        public System.Threading.Tasks.Task<UpdateSettingsResult> UpdateSettingsAsync(string SerialNumber, AdditionalResponseParametersForUpdateSettings AdditionalParameters) {
            return base.Channel.UpdateSettingsAsync(SerialNumber, AdditionalParameters);
        }

        public FTPDetailsResponse GetFTPDetails(string SerialNumber, AdditionalRequestParametersForHeartBeat AdditionalParameters) {
            return base.Channel.GetFTPDetails(SerialNumber, AdditionalParameters);
        }

        public System.Threading.Tasks.Task<FTPDetailsResponse> GetFTPDetailsAsync(string SerialNumber, AdditionalRequestParametersForHeartBeat AdditionalParameters) {
            return base.Channel.GetFTPDetailsAsync(SerialNumber, AdditionalParameters);
        }
    }
}
