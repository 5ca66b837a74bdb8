namespace FirstFloor.ModernUI.App.Models.LID
{
    /// <summary>
    /// Holds no members. It is not the same type as Models.AdditionalParameters.
    /// </summary>
    public class AdditionalParameters
    {
    }
    public class DeleteItem
    {
        public string Order { get; set; }
        public string TargetItemID { get; set; }


        public string OrderTotal { get; set; }
        public string OrderTax { get; set; }
        public string DisplayCustomSubTotal { get; set; }
    }
    /// <summary>
    /// Member names are mostly lower-case, unlike Product. Keep them exactly as they are if they
    /// are matched by name.
    /// </summary>
    public class Item
    {
        //这个属性用来控制添加或者删除 AddItem DeleteItem
        public string ItemRequestType { get; set; }

        //This item will be added below the ItemID element 
        //id is useful when you want to change a specific line item's quantity and price 
        public string itemID { get; set; }
        public string itemQuantity { get; set; }//Quantity of the item
        public string itemAmount { get; set; }//Amount of the item per unit

        /// <summary>
        /// Nothing here ties the totals to quantity times per-unit amount. Each value is an
        /// independent string.
        /// </summary>
        public string itemTotalAmount { get; set; }//Total Amount of the item
        public string itemTaxAmount { get; set; }//Tax Amount of the item per unit
        public string itemTaxTotal { get; set; }//Total Tax Amount of the item

        public string itemType { get; set; }//An item can be classified with types
        public string itemTypeValue { get; set; }//Value of the specified type
        public string itemUPC { get; set; }//UPC/EAN Code
        public string itemDescription { get; set; }//Used to describe the product.
        public string itemCategory { get; set; }//“category” parameter is free-form, use as much as you need. 
        public string DisplayCustomSubTotal { get; set; }//display the subtotal line for this item
        public string DisplayOverride { get; set; }//display a single line of text on the Line Item Display 

    }
}
