using FirstFloor.ModernUI.App.TransactionsWebService;

namespace Obdator.Genius.Winform.Models
{
    public partial class TransactionResult
    {
        /// <summary>
        /// The gateway's answer to a swiped (saleResult) or keyed (keyedResult) sale; the other one
        /// is null. The caller sets ValidationKey and TransactionType afterwards. The gateway
        /// results name no health-care amounts, so includeHealthCare adds nothing here.
        /// </summary>
        public TransactionResult(CreditCardSaleResult saleResult, KeyedCreditCardSaleResult keyedResult, bool includeHealthCare)
        {
            CreditCardSaleResult result = saleResult ?? keyedResult;
            if (result != null)
            {
                Status = result.Status.ToString();
                AmountApproved = string.Format("{0:0.00}", result.AmountApproved);
                AuthorizationCode = result.AuthorizationCode;
                AccountNumber = result.AccountNumber;
                PaymentType = result.PaymentType.ToString();
                ErrorMessage = result.ErrorMessage;
                Token = result.Token;
                TransactionDate = PosDate(result.TransactionDate);
            }
        }

        /// <summary>
        /// The gateway's "2024-03-05T15:07:09.123" in the form the chip path gives the POS:
        /// "3/5/2024 3:07:09 PM".
        /// </summary>
        private static string PosDate(string date)
        {
            if (date == null)
            {
                return null;
            }
            int dot = date.IndexOf('.');
            return string.Format("{0:M/d/yyyy h:mm:ss tt}", System.Convert.ToDateTime(dot < 0 ? date : date.Remove(dot))).Replace("上午", "AM").Replace("下午", "PM");
        }
    }
}
