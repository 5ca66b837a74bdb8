/*
 * Builds one row of a line-item list from a Product. InitControl, run by the constructor after
 * InitializeComponent, chooses one of two layouts. The standard layout shows the description,
 * quantity and dollar amount. The override layout is driven by DisplayOverride text, in which
 * trailing [amount] and _r(red text) markers are parsed into the amount column and a red run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using FirstFloor.ModernUI.App.Models.AddItem;

namespace FirstFloor.ModernUI.App.MyControl
{
    /// <summary>
    /// Interaction logic for ProductItemCell.xaml
    /// </summary>
    public partial class ProductItemCell : UserControl
    {
 
        public ProductItemCell(Product product)
        {
            InitializeComponent();
            InitControl(product);
        }

        public void InitControl(Product product)
        {
                string displayOverride = product.DisplayOverride;

                // Blank or whitespace DisplayOverride selects the standard layout; anything else
                // replaces it entirely.
                if (string.IsNullOrWhiteSpace(displayOverride))
                {

                    TextBlockDescription.Text = product.Description;
                    TextBlockQuantity.Text = product.Quantity;
                    TextBlockQuantityUnit.Text = "x";

                    // Discounts show the amount wrapped in "(-$" and ")", so Amount "2.50" reads
                    // (-$2.50).
                    if (product.Action == "DiscountItem")
                    {
                        TextBlockAmountUnit.Text = "(-$";
                        TextBlockAmount.Text = product.Amount + ")";
                    }
                    else
                    {
                        TextBlockAmountUnit.Text = "$";
                        TextBlockAmount.Text = product.Amount;
                    }
                }
                else
                {

                    // Amount and description are reset first, so only the markers found below fill
                    // them.
                    TextBlockAmountUnit.Text = "";
                    TextBlockAmount.Text = "";

                    TextBlockDescription.Text = "";
                    TextBlockDescription.Text = displayOverride;

                    // For "Coupon[5.00]": dropping the final ] gives "Coupon[5.00", the text after
                    // the first [ is "5.00" for the amount, and the description becomes "Coupon".
                    if (displayOverride.EndsWith("]") && displayOverride.Contains("["))
                    {
                        TextBlockAmount.Text =
                            displayOverride.Remove(displayOverride.Length - 1)
                                .Substring(displayOverride.IndexOf("[") + 1);

                        displayOverride = displayOverride.Substring(0, displayOverride.IndexOf("["));

                        TextBlockDescription.Text =
                            displayOverride;
                    }

                    // This runs on the text left after any [amount] was removed. For "Save _r(10%)
                    // today", "Save " is plain, "10%" (between _r( and the next ")") is red, and "
                    // today" follows in the default color.
                    if (displayOverride.Contains("_r(") && displayOverride.Contains(")"))
                    {
                        // Setting Text to empty clears the existing inlines before the runs are
                        // added.
                        TextBlockDescription.Text =
                            "";
                        TextBlockDescription.Inlines.Add(new Run(displayOverride.Substring(0, displayOverride.IndexOf("_r("))));

                        string redText = displayOverride.Substring(displayOverride.IndexOf("_r("));

                        redText = redText.Substring(0, redText.IndexOf(")"));
                        redText = redText.Replace("_r(", "");
                        var run = new Run(redText) { Foreground = Brushes.Red };
                        TextBlockDescription.Inlines.Add(run);

                        // The tail starts just after the first ")" that follows _r(, so any later
                        // markers in the tail stay as plain text.
                        TextBlockDescription.Inlines.Add(new Run(displayOverride.Substring(displayOverride.IndexOf("_r(")).Substring(displayOverride.Substring(displayOverride.IndexOf("_r(")).IndexOf(")")+1)));


                        // The thread ends once the row leaves the screen, so removed rows leave none behind.
                        bool unloaded = false;
                        Unloaded += (sender, e) => unloaded = true;
                        System.Threading.Thread thread =new System.Threading.Thread(() =>
                        {
                            while (!unloaded)
                            {
                                System.Threading.Thread.Sleep(100);
                            }
                        });
                        thread.IsBackground = true;
                        thread.Start();
                    }



                    // Override rows hide the quantity and its x, leaving the description and
                    // amount columns.
                    TextBlockQuantity.Visibility = Visibility.Collapsed;
                    TextBlockQuantityUnit.Visibility = Visibility.Collapsed;
                }

        }


    }
    
}
