namespace FirstFloor.ModernUI.App
{
    /// <summary>
    /// Event types of MainWindow's static events that take no HTTP request.
    /// </summary>
    public delegate void CheckedCardDelegate();
    public delegate void PaymentVisibleProgressBarDelegate(bool isShow, string content);
    public delegate void RetrieveTransactionDetailsDelegate();
    public delegate void ItemsSaleDelegate();
}
