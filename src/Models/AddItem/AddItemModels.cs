/*
 * Defines an add-item result (status, message, item id) and the Product that describes one line
 * item, every value kept as a string.
 */
using System;

namespace FirstFloor.ModernUI.App.Models.AddItem
{
    public  class OrderResult
    {
        public string Status { get; set; }
        public string ResponseMessage { get; set; }
        public string ItemID { get; set; }
        public AdditionalParameters AdditionalParameters { get; set; }
    }
    
    // Product class used at the time of adding item
    public class Product
    {
        /// <summary>
        /// ProductItemCell shows the amount as a negative "(-$x)" when Action is "DiscountItem".
        /// </summary>
        public string Action { get; set; }
        public string Order { get; set; }
        public string TargetItemID { get; set; }

        public string ItemID { get; set; }

        public string Type { get; set; }

        public string TypeValue { get; set; }
        public string UPC { get; set; }
        public string Quantity { get; set; }
        public string Description { get; set; }
        public string Amount { get; set; }
        public string TaxAmount { get; set; }
        public string OrderTotal { get; set; }
        public string OrderTax { get; set; }
        public string Category { get; set; }
        /// <summary>
        /// When non-blank, ProductItemCell shows this text instead of the description, quantity and
        /// amount.
        /// </summary>
        public string DisplayOverride { get; set; }
        public string DisplayCustomSubTotal { get; set; }
    }
}
