/*
 * Models an order snapshot: status and totals as strings, with line items nested as Items.Item, an
 * array of LID Item objects.
 */
namespace FirstFloor.ModernUI.App.Models.LID
{
    /// <summary>
    /// 来自POS的xml或json属性第一个大写，所以改
    /// </summary>
    public class OrderSnapshot
    {
        /// <summary>
        /// APPROVED
        /// </summary>
        public string Status { get; set; }
        public string ResponseMessage { get; set; }
        public string OrderNumber { get; set; }
        public string NumberOfItems { get; set; }
        public string OrderTax { get; set; }
        public string OrderTotal { get; set; }

        public Items Items { get; set; }
        /// <summary>
        /// This resolves to the empty LID AdditionalParameters, not the one with TlvData.
        /// </summary>
        public AdditionalParameters AdditionalParameters { get; set; }
    }

    public class Items
    {
        public Item[] Item { get; set; }
    }
}
