namespace FirstFloor.ModernUI.App.TransactionsWebService {
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.2102.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.merchantwarehouse.com/genius/10/Transactions")]
    public enum DebitOrCreditIndicator {
        
        /// <remarks/>
        UNSPECIFIED,
        
        /// <remarks/>
        CREDIT,
        
        /// <remarks/>
        DEBIT,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.2102.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.merchantwarehouse.com/genius/10/Transactions")]
    public enum EmvCompleteResultStatus {
        
        /// <remarks/>
        Success,
        
        /// <remarks/>
        SuccessWithFailedSignature,
        
        /// <remarks/>
        UnknownTransportKey,
        
        /// <remarks/>
        Duplicate,
        
        /// <remarks/>
        Error,
        
        /// <remarks/>
        Failure,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.2102.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.merchantwarehouse.com/genius/10/Transactions")]
    public enum EmvFallbackReason {
        
        /// <remarks/>
        UNSPECIFIED,
        
        /// <remarks/>
        NONE,
        
        /// <remarks/>
        TECHNICAL,
        
        /// <remarks/>
        EMPTY_CANDIDATE_LIST,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.2102.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.merchantwarehouse.com/genius/10/Transactions")]
    public enum EncryptionAlgorithmType {
        
        /// <remarks/>
        FLE,
        
        /// <remarks/>
        DUKPT,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.2102.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.merchantwarehouse.com/genius/10/Transactions")]
    public enum EntryMode {
        
        /// <remarks/>
        UNKNOWN,
        
        /// <remarks/>
        MANUAL,
        
        /// <remarks/>
        SWIPE,
        
        /// <remarks/>
        AUTHORIZATION,
        
        /// <remarks/>
        PROXIMITY,
        
        /// <remarks/>
        BARCODE,
        
        /// <remarks/>
        ICC,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.2102.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.merchantwarehouse.com/reward/v1", IncludeInSchema=false)]
    public enum ItemChoiceType {
        
        /// <remarks/>
        KeyedPAN,
        
        /// <remarks/>
        Phone,
        
        /// <remarks/>
        TrackData,
    }
}
