/// <summary>
/// Enumerations shared across the program: application modules, the steps of a card transaction
/// flow, device-listener callback states, transaction status, payment method, request format,
/// device type, screen states, card entry type and transaction type. They hold only named
/// constants, with no behavior. Members without an explicit value are numbered from zero in
/// declaration order, so inserting or reordering one shifts the numbers of the members after it.
/// DeviceTypeEnum and EntryType set their values explicitly and keep them whatever the order.
/// </summary>
public enum ModuleEnum
{
    Home,
    SelectDevice,
    Info,
    Settings,
    UserGuide,
    LID,
    FirmWareUpdate
}

/// <summary>
/// Six members share names with BBDeviceControllerListenerStatus, but the numbers differ:
/// OnWaitingForCard is 1 here and 0 there. Converting between the two enums must therefore go by
/// name; casting the listener value 0 to this type yields Start.
/// </summary>
public enum TransactionFlowState
{
    Start, 
    OnWaitingForCard, 
    OnReturnCheckCardResult, 
    StartEmv, 
    SwipeCard, 
    OnRequestFinalConfirm, 
    OnRequestOnlineProcess, 
    OnReturnBatchData, 
    OnReturnTransactionResult,
    EmvCompleteHttpRequest,
    SignatureCaptureHttpRequest,
    EmvAuthorizeHttpRequest,
    CreditCardSaleHttpRequest,
    RetrieveTransactionDetailsHttpRequest,
    UpdateSettingsHttpRequest,
    TerminalHeartbeatHttpRequest,
    KeyedCreditCardSaleHttpRequest,
    BinLookupHttpRequest,
    End
}

public enum BBDeviceControllerListenerStatus
{
    OnWaitingForCard, 
    OnReturnCheckCardResult, 
    OnRequestFinalConfirm, 
    OnRequestOnlineProcess, 
    OnReturnBatchData, 
    OnReturnTransactionResult
}

public enum TransactionStatus
{
    TransactionStatusNotStart,
    TransactionStatusWaitReadCard,
    TransactionStatusReadCard,
    TransactionStatusStartButNotApproved,
    TransactionStatusStartEMVOrMagistripe,
    TransactionStatusStartApprovedButNotSignuare,
    TransactionStatusGetSignature,
    TransactionStatusGetAgreement,
    TransactionStatusAgreementFinished
}

public enum PaymentMethod
{
    PaymentMethodNone,
    PaymentMethodDebit,
    PaymentMethodCredit,
    PaymentMethodGift,
    PaymentMethodApplePaySale,
    PaymentMethodKeyedEntry,
    PaymentMethodAndroidPay
}

public enum RequestFormat
{
    RequestFormatXML,
    RequestFormatJson
}

public enum DeviceTypeEnum
{
    /// <summary>
    /// None is 0, which is also the default value of an unassigned field of this type.
    /// </summary>
    DeviceTypeEnumNone = 0,
    DeviceTypeEnumChipp2x = 1,
    DeviceTypeEnumChipp2xBT = 2,
    DeviceTypeEnumWisePad2 = 3
}

public enum CurrentScreenEnum
{
    IdleSreen,
    ValidatingTransportKey,
    MainPaymentCollection,
    CustomPaymentCollection,
    LookingUpCardBIN,
    WaitingForAmountConfirmation,
    WaitingForPINEntry,
    ProcessingPayment,
    WaitingForSignature,
    ProcessingSignatureCapture,
    TransactionResult,
    CancelConfirmation,
    RunAsCreditConfirmation,
    SKUDisplay,
    CashbackSelectionScreen,
    CashbackCustomScreen,
    TipSelectionScreen,
    TipCustomScreen,
    DonationSelectionScreen,
    DonationCustomScreen,
    ConfirmationScreen,
    ZipSelectionScreen,
    ZipCustomScreen,
    FeesSelectionScreen,
    ErrorScreen,
    SKUSelectionScreen,
    SKUAmountConfirmationScreen,
    PANEntryScreen,
    ExpirationEntryScreen,
    CVVEntryScreen,
    ZipEntryScreen,
    AgreementScreen,
    AgreementSignatureScreen,
    EMVApplicationSelectionScreen,
    EmvWaitingOrSwiping,
    GetCustomerInputScreen,
    GiftCardCaptureScreen,
    SwitchMessage,
    NetworkDetailsScreen,
    NetworkConfigurationScreen
}

public enum EntryType
{
    /// <summary>
    /// Magstripe is 0, so a default EntryType reads as magstripe.
    /// </summary>
    EntryTypeMagstripe = 0,
    EntryTypeEMV = 1
}

public enum GeniusTransactionType
{
    GeniusTransactionTypeSale,
    GeniusTransactionTypeLevel2Sale,
    GeniusTransactionTypePreAuth,
    GeniusTransactionTypeRefund,
    GeniusTransactionTypeForceSale,
    GeniusTransactionTypeOther
}
