namespace FirstFloor.ModernUI.App.TransportWebService {
    using System.ServiceModel;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://com.obdator.ws/", ConfigurationName="FirstFloor.ModernUI.App.TransportWebService.TransportServiceSoap")]
    public interface TransportServiceSoap {
        
        [OperationContractAttribute(Action="http://com.obdator.ws/TransportServiceSoap/CreateTransaction", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        TransportResponse CreateTransaction(string MerchantName, string MerchantSiteId, string MerchantKey, decimal Amount);
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.2102.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://com.obdator.ws/")]
    public partial class TransportResponse : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string transportKeyField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string TransportKey {
            get {
                return this.transportKeyField;
            }
            set {
                this.transportKeyField = value;
                this.RaisePropertyChanged("TransportKey");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface TransportServiceSoapChannel : TransportServiceSoap, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class TransportServiceSoapClient : System.ServiceModel.ClientBase<TransportServiceSoap>, TransportServiceSoap {
        
        public TransportServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public TransportResponse CreateTransaction(string MerchantName, string MerchantSiteId, string MerchantKey, decimal Amount) {
            return base.Channel.CreateTransaction(MerchantName, MerchantSiteId, MerchantKey, Amount);
        }
    }
}
