namespace Obdator.Genius.Winform.Models.Status
{
    /// <summary>
    /// Extra data of the v2 Status reply: "true" or "false" as text.
    /// </summary>
    public class AdditionalParameters
    {
        public string PaymentDataCaptured { get; set; }
        public string RemoveEMVCard { get; set; }
    }
}
