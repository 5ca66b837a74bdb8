namespace Obdator.Genius.Winform.Models
{
    /// <summary>
    /// Replies to the POS requests other than the sale. The property names are the element names.
    /// </summary>
    public class GetSignatureResult
    {
        public string Status { get; set; }
        public string SignatureData { get; set; }
        public string RequestID { get; set; }
    }

    /// <summary>
    /// Action=Status. CurrentScreen is the CurrentScreenEnum value as two digits.
    /// </summary>
    public class StatusResult
    {
        public string Status { get; set; }
        public string CurrentScreen { get; set; }
        public string ResponseMessage { get; set; }
        public string SerialNumber { get; set; }
        public string ApplicationVersion { get; set; }
        public string OSVersion { get; set; }
        public Status.AdditionalParameters AdditionalParameters { get; set; }
    }

    public class CancelResult
    {
        public string Status { get; set; }
        public string ResponseMessage { get; set; }
        public string AdditionalParameters { get; set; }
    }

    public class InitiateKeyedEntryResult
    {
        public string Status { get; set; }
    }

    public class AgreementTextResponse
    {
        public string RequestID { get; set; }
        public string AgreementResultCode { get; set; }
        public string Status { get; set; }
        public string StatusCode { get; set; }
        public string Message { get; set; }
    }
}
