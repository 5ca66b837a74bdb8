using FirstFloor.ModernUI.App.TransactionsWebService;

namespace Obdator.Genius.Winform.HTTP
{
    /// <summary>
    /// The one client of the gateway's transaction service. Its address and binding come from the
    /// "MustangSoap" endpoint of the program's config file.
    /// </summary>
    public static class TransactionsService
    {
        public static MustangSoapClient MustangSoapClient { get; } = new MustangSoapClient("MustangSoap");

        /// <summary>
        /// The gateway knows the terminal by the SHA-1 of its serial number, as in every other call.
        /// The result is stamped with the plain serial number, which callers compare with
        /// UserConfig.SerialNumber to tell whether the cached settings are this terminal's.
        /// </summary>
        public static UpdateSettingsResult UpdateSettings(string serialNumber, string serialNumberSha1)
        {
            UpdateSettingsResult result = MustangSoapClient.UpdateSettings(serialNumberSha1, new AdditionalResponseParametersForUpdateSettings());
            if (result != null)
            {
                result.SerialNumber = serialNumber;
            }
            return result;
        }
    }
}
