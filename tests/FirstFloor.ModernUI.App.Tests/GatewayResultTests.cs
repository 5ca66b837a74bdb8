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
                TransactionDate = "1/2/2024 10:00:00 AM"
            };
            var result = new TransactionResult(sale, null, false);
            Assert.Equal("APPROVED", result.Status);
            Assert.Equal("12.50", result.AmountApproved);
            Assert.Equal("OK1234", result.AuthorizationCode);
            Assert.Equal("************1111", result.AccountNumber);
            Assert.Equal("T1", result.Token);
            Assert.NotNull(result.AdditionalParameters);
        }
    }
}
