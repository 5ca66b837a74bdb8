/*
 * Models an order summary whose discounts, items, tax and total are each a single string, not a
 * list.
 */
namespace FirstFloor.ModernUI.App.Models.LID
{
    public class OrderSummary
    {
        /// <summary>
        /// APPROVED
        /// </summary>
        public string Status { get; set; }
        public string ResponseMessage { get; set; }

        /// <summary>
        /// This is the empty LID AdditionalParameters type.
        /// </summary>
        public AdditionalParameters AdditionalParameters { get; set; }

        public string Discounts { get; set; }
        public string Items { get; set; }

        public string TaxAmount { get; set; }

        public string TotalAmount { get; set; }
    }
}
