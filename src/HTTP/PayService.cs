using FirstFloor.ModernUI.App.TransportWebService;

namespace FirstFloor.ModernUI.App
{
    /// <summary>
    /// Client of the gateway's transport-key service; its address comes from the
    /// "TransportServiceSoap" endpoint of the program's config file.
    /// </summary>
    public static class PayService
    {
        public static TransportServiceSoapClient TransportServiceSoapClient { get; } = new TransportServiceSoapClient("TransportServiceSoap");

        /// <summary>
        /// Asks the gateway for a new transport key for a sale of the given amount.
        /// </summary>
        public static TransportResponse CreateTransaction(string merchantName, string siteId, string merchantKey, decimal amount)
        {
            return TransportServiceSoapClient.CreateTransaction(merchantName, siteId, merchantKey, amount);
        }
    }
}
