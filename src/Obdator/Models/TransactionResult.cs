using System.Collections.Generic;
using FirstFloor.ModernUI.App;

namespace Obdator.Genius.Winform.Models
{
    /// <summary>
    /// The transaction reply to the POS, written as XML or JSON. The property names are the reply's
    /// element names. A new result leaves every value null, so JSON drops them; only
    /// AdditionalParameters is always there.
    /// </summary>
    public partial class TransactionResult
    {
        public string Status { get; set; }
        public string AmountApproved { get; set; }
        public string AuthorizationCode { get; set; }
        public string AccountNumber { get; set; }
        public string PaymentType { get; set; }
        public string ErrorMessage { get; set; }
        public string Token { get; set; }
        public string TransactionDate { get; set; }
        public string TransactionType { get; set; }
        public string ValidationKey { get; set; }
        public AdditionalParameters AdditionalParameters { get; set; } = new AdditionalParameters();

        public TransactionResult()
        {
        }

        /// <summary>
        /// The EMV batch or reversal tags (tag -> hex value) laid over the previous result: what the
        /// gateway answered stays, the card adds its account number, scheme, cryptogram type and
        /// cardholder verification. Tags are looked up in upper case. Without a previous status, it
        /// follows isOnLineApproved ("true" when the gateway approved online); a status the reader
        /// already gave, such as a termination before the reversal data, stays.
        /// </summary>
        public TransactionResult(Dictionary<string, string> tags, TransactionResult previous, string isOnLineApproved)
        {
            if (previous != null)
            {
                Status = previous.Status;
                AmountApproved = previous.AmountApproved;
                AuthorizationCode = previous.AuthorizationCode;
                AccountNumber = previous.AccountNumber;
                PaymentType = previous.PaymentType;
                ErrorMessage = previous.ErrorMessage;
                Token = previous.Token;
                TransactionDate = previous.TransactionDate;
                TransactionType = previous.TransactionType;
                ValidationKey = previous.ValidationKey;
                AdditionalParameters = previous.AdditionalParameters ?? new AdditionalParameters();
            }
            Status = Status ?? (isOnLineApproved == "true" ? "APPROVED" : "DECLINED");

            string pan = tags.get("5A");
            if (pan != null)
            {
                pan = pan.TrimEnd('F', 'f');
                AccountNumber = new string('*', pan.Length - 4) + pan.Substring(pan.Length - 4);
            }
            string aid = tags.get("4F") ?? tags.get("9F06") ?? tags.get("84");
            if (aid != null)
            {
                PaymentType = SchemeOf(aid) ?? PaymentType;
            }

            if (AdditionalParameters.EMV == null)
            {
                AdditionalParameters.EMV = new EMV();
            }
            EMV emv = AdditionalParameters.EMV;
            string cid = tags.get("9F27");
            if (cid != null)
            {
                if (emv.ApplicationCryptogram == null)
                {
                    emv.ApplicationCryptogram = new ApplicationCryptogram();
                }
                // Bits 8-7 of the cryptogram information data: 00 AAC, 01 TC, 10 ARQC. AAC is
                // written "ACC" as the reader callbacks write it.
                int type = System.Convert.ToByte(cid.Substring(0, 2), 16) & 0xC0;
                emv.ApplicationCryptogram.CryptogramType = type == 0x40 ? "TC" : type == 0x80 ? "ARQC" : "ACC";
            }
            string cvm = tags.get("9F34");
            if (cvm != null)
            {
                emv.CvmMethod = CvmMethodOf(System.Convert.ToByte(cvm.Substring(0, 2), 16) & 0x3F);
            }
            if (emv.CvmMethod == null)
            {
                emv.CvmMethod = "None";
            }
        }

        /// <summary>
        /// The card scheme from the registered application provider id, the AID's first 10 digits.
        /// </summary>
        private static string SchemeOf(string aid)
        {
            switch (aid.Length < 10 ? aid : aid.Substring(0, 10).ToUpper())
            {
                case "A000000003": return "VISA";
                case "A000000004": return "MASTERCARD";
                case "A000000025": return "AMEX";
                case "A000000152": return "DISCOVER";
                case "A000000065": return "JCB";
                default: return null;
            }
        }

        /// <summary>
        /// EMV book 3 annex C3, the method of the first CVM results byte. CompleteTransaction asks
        /// for a signature when the name contains "Signature".
        /// </summary>
        private static string CvmMethodOf(int code)
        {
            switch (code)
            {
                case 0x01:
                case 0x04: return "OfflinePin";
                case 0x02: return "OnlinePin";
                case 0x03:
                case 0x05: return "OfflinePinAndSignature";
                case 0x1E: return "Signature";
                default: return "None";
            }
        }
    }

    public class AdditionalParameters
    {
        public EMV EMV { get; set; }
        public KeyedDetails KeyedDetails { get; set; }
        public AmountDetails AmountDetails { get; set; }
        public string SignatureData { get; set; }
    }

    public class EMV
    {
        public string CvmMethod { get; set; }
        public ApplicationCryptogram ApplicationCryptogram { get; set; }
    }

    public class ApplicationCryptogram
    {
        /// <summary>
        /// "TC" when the card approved, "ACC" when it declined.
        /// </summary>
        public string CryptogramType { get; set; }
    }

    /// <summary>
    /// Amounts are text with two decimals, such as "0.00".
    /// </summary>
    public class AmountDetails
    {
        public string UserTip { get; set; }
        public string Cashback { get; set; }
        public string Donation { get; set; }
        public string Surcharge { get; set; }
        public string RemainingCardBalance { get; set; }
        public Discount Discount { get; set; }
    }

    public class Discount
    {
        public string Total { get; set; }
    }

    /// <summary>
    /// What was keyed in, echoed with the gateway's card-verification and address answers.
    /// </summary>
    public class KeyedDetails
    {
        public string ExpirationDate { get; set; }
        public string AvsStreetZipCode { get; set; }
        public string CvResponse { get; set; }
        public string AvsResponse { get; set; }
    }
}
