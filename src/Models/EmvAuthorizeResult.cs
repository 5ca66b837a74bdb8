/*
 * Carries an EMV authorization reply as public fields, with TLV data nested in
 * AdditionalParameters.
 */
using System.Xml.Serialization;

namespace FirstFloor.ModernUI.App.Models
{
    public class EmvAuthorizeResult
    {
        public string Status;
        public string AmountApproved;
        public string AuthorizationCode;
        public string ErrorMessage;
        public string Token;
        public string TransactionDate;
        public string ValidationKey;

        public AdditionalParameters AdditionalParameters;

    }

    public class AdditionalParameters
    {
        /// <summary>
        /// The raw TLV string, and the only member of this type.
        /// </summary>
        public string TlvData;
    }
}
