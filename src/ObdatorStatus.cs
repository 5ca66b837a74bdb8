/// <summary>
/// Process-wide state of the terminal, written from the UI, HTTP and reader threads. The POS
/// reads it back through the Status and Cancel requests. Global, like the enums it holds.
/// </summary>
public static class ObdatorStatus
{
    public static CurrentScreenEnum RunCurrentScreenEnum { get; set; }
    public static TransactionStatus RunTransactionStatus { get; set; }
    /// <summary>
    /// End means no transaction is running; StartOrder answers busy for any other value.
    /// </summary>
    public static TransactionFlowState CurrenTransactionFlowState { get; set; } = TransactionFlowState.End;
    public static BBDeviceControllerListenerStatus CurrentBbDeviceControllerListenerStatus { get; set; }
    public static bool IsDefaultPaymentType { get; set; } = true;
}

/// <summary>
/// The module that owns the screen. POS requests are refused while it is SelectDevice, Info,
/// Settings, UserGuide or FirmWareUpdate.
/// </summary>
public static class UserStatus
{
    public static ModuleEnum CurrentModuleEnum { get; set; }
}

/// <summary>
/// Flags of the keyed-sale and agreement screens, saved and restored around GetAgreement.
/// </summary>
public static class CurrentModuleConfig
{
    public static bool? KeyedSaleFlag { get; set; }
    public static bool KeyedSaleHomeFragementOtherFlag { get; set; }
    public static bool ShowKeyedSale { get; set; }
    public static bool GlobalAgreementFlag { get; set; }
}
