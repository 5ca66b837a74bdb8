/*
 * Checks that building a TransactionResult from a gateway sale result turns each field into the
 * string form of the POS reply. The status becomes its enum name, the amount gets two decimals,
 * and the timestamp is re-rendered as a local date string.
 */
using FirstFloor.ModernUI.App.TransactionsWebService;
using Obdator.Genius.Winform.Models;
using Xunit;

namespace FirstFloor.ModernUI.App.Tests
{
    public class GatewayResultTests
    {
        [Fact]
        public void SaleResultIsMappedForThePos()
        {
            var sale = new CreditCardSaleResult
            {
                Status = StatusType.APPROVED,
                AmountApproved = 12.5m,
                AuthorizationCode = "OK1234",
                AccountNumber = "************1111",
                Token = "T1",
                TransactionDate = "2024-01-02T15:07:09.123"
            };
            // With null and false as the other arguments, AdditionalParameters is still created
            // rather than left null.
            var result = new TransactionResult(sale, null, false);
            Assert.Equal("APPROVED", result.Status);
            Assert.Equal("12.50", result.AmountApproved);
            Assert.Equal("OK1234", result.AuthorizationCode);
            Assert.Equal("************1111", result.AccountNumber);
            Assert.Equal("T1", result.Token);
            // The expected text uses the same format string in the current culture, so the test
            // holds on any machine culture. The format also drops the milliseconds of the input.
            Assert.Equal(new System.DateTime(2024, 1, 2, 15, 7, 9).ToString("M/d/yyyy h:mm:ss tt"), result.TransactionDate);
            Assert.NotNull(result.AdditionalParameters);
        }
    }
}
