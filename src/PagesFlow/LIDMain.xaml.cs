/*
 * Hosts the item list of an open order, driven by HTTP requests from a point-of-sale client that
 * arrive through static events on MainWindow. Add, discount, update and delete handlers turn
 * request fields into a Product and keep the on-screen ProductItemCell controls in step with the
 * _productItemCells list. SetAmount stores the latest tax and total strings, which the summary,
 * snapshot and end-order replies read back. Items-sale retrieves transaction details on a
 * background thread and then moves to payment or reports a failure. OnNavigatedTo must run before
 * the item handlers, because it creates the list they use.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using HttpServer;
using FirstFloor.ModernUI.App.Manager;
using FirstFloor.ModernUI.App.Models;
using FirstFloor.ModernUI.App.MyControl;
using FirstFloor.ModernUI.App.Tools;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.App.HTTP;
using FirstFloor.ModernUI.App.Models.AddItem;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using HttpServerResponse = FirstFloor.ModernUI.App.HTTP.HttpServer.HttpServerResponse;
namespace FirstFloor.ModernUI.App.PagesFlow
{
    public partial class LIDMain : UserControl, IContent
    {
        /// <summary>
        /// Counter for generated item IDs; reset to 0 when a new order screen starts.
        /// </summary>
        private int _itemId;
        /// <summary>
        /// Last tax and total text shown on screen, as cached by SetAmount; empty after a reset
        /// until the first amount arrives.
        /// </summary>
        private string _orderTax;
        private string _orderTotal;
        private List<ProductCell> _productItemCells;
        private MainWindow _mainWindow = (MainWindow)Application.Current.MainWindow;
        /// <summary>
        /// True while the list is scrolled to the bottom, so newly added items stay in view.
        /// </summary>
        private bool _autoScroll = true;
        /// <summary>
        /// Links one visible row to its lookup key and the Product it was built from; TargetItemId
        /// is the key that update, discount and delete requests match against.
        /// </summary>
        public class ProductCell
        {
            public ProductItemCell ProductItemCell { get; set; }
            public string TargetItemId { get; set; }
            public Product Product { get; set; }
        }

        /// <summary>
        /// Subscribes to the static MainWindow events, so each handler is called with the request
        /// context and the parsed request fields.
        /// </summary>
        public LIDMain()
        {
            InitializeComponent();

            MainWindow.AddItemEvent += MainWindow_AddItemEvent;
            MainWindow.DeleteItemEvent += MainWindow_DeleteItemEvent;
            MainWindow.ItemsSaleEvent += MainWindow_ItemsSaleEvent;
            MainWindow.DeleteAllItemsEvent += MainWindow_DeleteAllItemsEvent;
            MainWindow.DiscountItemEvent += MainWindow_DiscountItemEvent;
            MainWindow.UpdateItemEvent += MainWindow_UpdateItemEvent;
            MainWindow.UpdateTotalEvent += MainWindow_UpdateTotalEvent;
            MainWindow.OrderSnapshotEvent += MainWindow_OrderSnapshotEvent;
            MainWindow.OrderSummaryEvent += MainWindow_OrderSummaryEvent;
            MainWindow.EndOrderEvent += MainWindow_EndOrderEvent;
        }

        /// <summary>
        /// Copies the amounts carried by any item request into the summary area; every add, update,
        /// discount or delete request therefore also replaces the order totals.
        /// </summary>
        void SetAmount(Product product)
        {
            if (!string.IsNullOrWhiteSpace(product.DisplayCustomSubTotal))
            {
                TextBlockDisplayCustomSubTotal.Text = product.DisplayCustomSubTotal;
            }
            else TextBlockDisplayCustomSubTotal.Text = "";
            // Convert.ToDecimal only checks that the text parses; the original string is displayed
            // unformatted, so "12.5" shows as "12.5", while "abc" or "" throws and shows "0.00".
            try
            {
                var orderTax = Convert.ToDecimal(product.OrderTax);
                TextBlockTaxAmount.Text = product.OrderTax;
            }
            catch (Exception)
            {
                TextBlockTaxAmount.Text = "0.00";
            }
            try
            {
                var orderTotal = Convert.ToDecimal(product.OrderTotal);
                TextBlockTotalAmount.Text = product.OrderTotal;
            }
            catch (Exception)
            {
                TextBlockTotalAmount.Text = "0.00";
            }
            // Cached from the displayed text, so a value that failed to parse is stored as "0.00".
            _orderTax = TextBlockTaxAmount.Text;
            _orderTotal = TextBlockTotalAmount.Text;
        }

        /// <summary>
        /// Returns the screen to home and answers Success; "Zero amount" is reported only while
        /// _orderTotal is still blank since the last reset, because a total that failed to parse is
        /// cached as "0.00", which is not blank.
        /// </summary>
        void MainWindow_EndOrderEvent(HttpClientContext httpClientContext, IHttpInput requestDictionary)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                _mainWindow.ShowHome();
            });
            var result = new OrderResult()
            {
                Status = "Success",
            };
            if (string.IsNullOrWhiteSpace(_orderTotal))
            {
                result.ResponseMessage = "Zero amount";
            }
            else result.ResponseMessage = "";

            // Dispatcher.Invoke waits until the UI thread has written the reply.
            this.Dispatcher.Invoke(() => _mainWindow.ResponseWriteJSONOrXMLToPos(result, httpClientContext, requestDictionary));
        }

        /// <summary>
        /// Answers with the open order's item count and the cached total and tax, without reading
        /// the items themselves.
        /// </summary>
        void MainWindow_OrderSummaryEvent(HttpClientContext httpClientContext, IHttpInput requestDictionary)
        {
            var orderNumber = requestDictionary["Order"].Value;
            var summary = new Models.LID.OrderSummary
            {
                Status = "Open",
                ResponseMessage = "",
                AdditionalParameters = new Models.LID.AdditionalParameters(),
                Discounts = "",
                Items = _productItemCells.Count.ToString(),
                TotalAmount = _orderTotal,
                TaxAmount = _orderTax
            };
            Dispatcher.Invoke(() => Manager.UI.MainWindow.ResponseWriteJSONOrXMLToPos(summary, httpClientContext, requestDictionary));
        }

        /// <summary>
        /// Builds a full copy of the order: one Item per row, in the order the rows were added,
        /// each labelled "Add Item" and filled from the Product stored in its cell.
        /// </summary>
        void MainWindow_OrderSnapshotEvent(HttpClientContext httpClientContext, IHttpInput requestDictionary)
        {
            var orderNumber = requestDictionary["Order"].Value;
            var snapshot = new Models.LID.OrderSnapshot
            {
                Status = "Success",
                ResponseMessage = "",
                AdditionalParameters = new Models.LID.AdditionalParameters(),
                NumberOfItems = _productItemCells.Count.ToString(),
                OrderNumber = orderNumber,
                OrderTax = _orderTax,
                OrderTotal = _orderTotal
            };
            var items = new List<Models.LID.Item>();
            foreach (var cell in _productItemCells)
            {
                var product = cell.Product;
                var lidItem = new Models.LID.Item
                {
                    ItemRequestType = "Add Item",
                    itemID = product.ItemID,
                    itemQuantity = product.Quantity,
                    itemAmount = product.Amount,
                    itemTotalAmount = product.OrderTotal,
                    itemTaxAmount = product.TaxAmount,
                    itemTaxTotal = product.OrderTax,
                    itemType = product.Type,
                    itemTypeValue = product.TypeValue,
                    itemUPC = product.UPC,
                    itemDescription = product.Description,
                    itemCategory = product.Category,
                    DisplayOverride = product.DisplayOverride,
                    DisplayCustomSubTotal = product.DisplayCustomSubTotal
                };
                items.Add(lidItem);
            }
            snapshot.Items = new Models.LID.Items();
            snapshot.Items.Item = items.ToArray();
            Dispatcher.Invoke(() => Manager.UI.MainWindow.ResponseWriteJSONOrXMLToPos(snapshot, httpClientContext, requestDictionary));
        }

        /// <summary>
        /// Replaces only the order totals; both fields must be non-blank, otherwise a 400 reply is
        /// sent before anything on screen changes.
        /// </summary>
        void MainWindow_UpdateTotalEvent(HttpClientContext httpClientContext, IHttpInput requestDictionary)
        {
            var product = TypeConvert.DictionaryToObject<Product>(requestDictionary);
            if (string.IsNullOrWhiteSpace(product.OrderTotal))
            {
                httpClientContext.Respond("HTTP/1.1", HttpStatusCode.BadRequest,
                "Order Total is a required field.");
                return;
            }
            if (string.IsNullOrWhiteSpace(product.OrderTax))
            {
                httpClientContext.Respond("HTTP/1.1", HttpStatusCode.BadRequest,
                "Order Tax is a required field.");
                return;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                SetAmount(product);
            });
            HttpServerResponse.LIDOrderResultResponse(httpClientContext, requestDictionary, "Success", "");
        }
        /// <summary>
        /// Finds the row whose key equals TargetItemID and redraws it from the new request. The row
        /// keeps its key, but the stored Product becomes the request's Product, so later snapshots
        /// report the ItemID sent in the update.
        /// </summary>
        void MainWindow_UpdateItemEvent(HttpClientContext httpClientContext, IHttpInput requestDictionary)
        {
            var product = TypeConvert.DictionaryToObject<Product>(requestDictionary);
            var targetItemId = product.TargetItemID;
            var targetItemProductCell = _productItemCells.Find(p => p.TargetItemId == targetItemId);
            // Invoke blocks until the UI work is done, so the Success reply below goes out only
            // after the row and totals are redrawn.
            if (targetItemProductCell != null)
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ScrollViewerProducts.Visibility = Visibility.Visible;
                    RectangleStackPanelSummaryTop.Visibility = Visibility.Visible;
                    StackPanelSummary.Visibility = Visibility.Visible;
                    LabelWaiting.Visibility = Visibility.Collapsed;

                    targetItemProductCell.ProductItemCell.InitControl(product);
                    targetItemProductCell.Product = product;
                    SetAmount(product);
                });
            else
            {
                HttpServerResponse.LIDOrderResultResponse(httpClientContext, requestDictionary, "Error",
                    "Item ID Does not Exist");
                return;
            }
            HttpServerResponse.LIDOrderResultResponse(httpClientContext, requestDictionary, "Success", "");
        }
        /// <summary>
        /// Adds a discount as a new row that points at an existing one; the target row itself is
        /// left unchanged. TargetItemID is required, and the target must exist.
        /// </summary>
        void MainWindow_DiscountItemEvent(HttpClientContext httpClientContext, IHttpInput requestDictionary)
        {
            var product = TypeConvert.DictionaryToObject<Product>(requestDictionary);
            var targetItemId = product.TargetItemID;
            if (string.IsNullOrWhiteSpace(targetItemId))
            {
                httpClientContext.Respond("HTTP/1.1", HttpStatusCode.BadRequest,
                    "Target Item Id is a required field.");
                return;
            }
            var productCell = _productItemCells.Find(p => p.TargetItemId == targetItemId);
            if (productCell == null)
            {
                HttpServerResponse.LIDOrderResultResponse(httpClientContext, requestDictionary, "Target ItemID not Exists", "",
                    product.TargetItemID);
                return;
            }
            var oldProduct = productCell.Product;
            // Any conversion error, such as a non-numeric quantity, ends in a 400 reply with an
            // empty body.
            try
            {
                var productQty = Convert.ToInt32(oldProduct.Quantity);
                var discountQty = Convert.ToInt32(product.Quantity);
                // The discount may not cover more units than the target row: with 2 on the row, a
                // discount quantity of 3 is refused and 2 is accepted.
                if (productQty < discountQty)
                {
                    HttpServerResponse.LIDOrderResultResponse(httpClientContext, requestDictionary, "Quantity Exceeded Than Actual", "",
                        product.TargetItemID);
                    return;
                }
                // A blank or missing ItemID never matches here, so it falls through to generation
                // below.
                if (_productItemCells.Exists(p => p.TargetItemId.Equals(product.ItemID)))
                {
                    HttpServerResponse.LIDOrderResultResponse(httpClientContext, requestDictionary, "ItemID Already Exists", "",
                        product.ItemID);
                    return;
                }
                var itemId = product.ItemID;
                // Generates the next unused numeric key: with _itemId at 0 and rows "1" and "2"
                // already present, it steps to 1, then 2, then 3 and uses "3".
                if (string.IsNullOrWhiteSpace(itemId))
                {
                    _itemId++;
                    while (_productItemCells.Exists(p => p.TargetItemId.Equals(_itemId.ToString())))
                    {
                        _itemId++;
                    }
                    itemId = _itemId.ToString();
                }
                // Reveals the list and summary area in case this is the first row, then adds the
                // row control and its cell together, so the screen and the lookup list stay
                // aligned.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ScrollViewerProducts.Visibility = Visibility.Visible;
                    RectangleStackPanelSummaryTop.Visibility = Visibility.Visible;
                    StackPanelSummary.Visibility = Visibility.Visible;
                    LabelWaiting.Visibility = Visibility.Collapsed;

                    var productItemCell = new ProductItemCell(product);
                    var cell = new ProductCell
                    {
                        ProductItemCell = productItemCell,
                        TargetItemId = itemId,
                    };
                    // The generated or given ID is written back into the Product, so snapshots
                    // report the same key that requests use.
                    product.ItemID = itemId;
                    cell.Product = product;
                    _productItemCells.Add(cell);
                    StackPanelProducts.Children.Add(productItemCell);
                    SetAmount(product);
                });

                HttpServerResponse.LIDOrderResultResponse(httpClientContext, requestDictionary, "Success", "", itemId);
            }
            catch (Exception)
            {
                httpClientContext.Respond(HttpStatusCode.BadRequest, "");
            }
        }
        /// <summary>
        /// Empties the order while keeping the page; the totals come from the same request, so the
        /// caller supplies the new amounts.
        /// </summary>
        void MainWindow_DeleteAllItemsEvent(HttpClientContext httpClientContext, IHttpInput requestDictionary)
        {
            var product = TypeConvert.DictionaryToObject<Product>(requestDictionary);
            Application.Current.Dispatcher.Invoke(() =>
            {
                StackPanelProducts.Children.Clear();
                SetAmount(product);
            });
            // Cleared outside the dispatcher call, which has already finished by this point.
            _productItemCells.Clear();
            HttpServerResponse.LIDOrderResultResponse(httpClientContext, requestDictionary, "Success", "");
        }
        /// <summary>
        /// Starts checkout: the page is disabled behind a busy indicator while transaction details
        /// are retrieved off the UI thread.
        /// </summary>
        void MainWindow_ItemsSaleEvent()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                BusyIndicator.IsBusy = true;
                BusyIndicator.Visibility = Visibility.Visible;
                // UserConfig.ProductionMode selects which busy text is shown.
                BusyIndicator.Text = UserConfig.ProductionMode ? "Processing..." : "Retrieve order details...";
                IsEnabled = false;
            });
            ObdatorStatus.RunCurrentScreenEnum = CurrentScreenEnum.ValidatingTransportKey;

            // Background thread, so the process can exit without waiting for the retrieval to
            // finish.
            var retrieveThread = new Thread(() =>
            {
                // A non-blank result is an error message; the failure is sent to the POS client,
                // shown in a dialog, and the flow is reset to SKUDisplay so the order list stays
                // usable.
                var error = _mainWindow.RetrieveTransactionDetails();
                if (!string.IsNullOrWhiteSpace(error))
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        IsEnabled = true;
                        BusyIndicator.IsBusy = false;
                        _mainWindow.ResponseWriteFailureJSONOrXMLToPos("FAILED", error, _mainWindow.FlowResponse, _mainWindow.FlowRequestParameter);
                        ModernDialog.ShowMessage(error, "", MessageBoxButton.OK);
                        _mainWindow.InitTransactionFlowStatus();
                        ObdatorStatus.RunCurrentScreenEnum = CurrentScreenEnum.SKUDisplay;
                    });
                }
                else
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        // A zero total cannot go to payment, so it is answered as a FAILED
                        // transaction result and the flow returns to the item list. Otherwise the
                        // per-transaction card and refund flags are reset before the payment
                        // screen opens.
                        if (!MainWindow.TotalAmount.Equals(decimal.Zero))
                        {
                            _mainWindow.CurTransactionResultToPos = null;
                            _mainWindow.checkCardCount = 0;
                            _mainWindow.fallback = false;
                            _mainWindow.isEMVStart = false;
                            _mainWindow.isEMVTryAnotherCard = false;
                            _mainWindow.emvRefund = false;
                            MainWindow.Paymenting = false;
                            if (_mainWindow.UpdateSettingsResult.Tip == "" || _mainWindow.curTransactionType == "REFUND")
                            {
                                _mainWindow.ShowPayment();
                            }
                            else
                            {
                                _mainWindow.ShowPayment();
                            }
                        }
                        else
                        {
                            _mainWindow.IsTrading = false;
                            _mainWindow.CurTransactionResultToPos = new Obdator.Genius.Winform.Models.TransactionResult();
                            _mainWindow.CurTransactionResultToPos.Status = "FAILED";
                            _mainWindow.CurTransactionResultToPos.ErrorMessage = "Total amount can't be zero";
                            _mainWindow.ResponseWriteJSONOrXMLToPos(_mainWindow.CurTransactionResultToPos, _mainWindow.FlowResponse, null);
                            ModernDialog.ShowMessage("Total amount can't be zero", "", MessageBoxButton.OK);
                            BusyIndicator.IsBusy = false;
                            _mainWindow.InitTransactionFlowStatus();
                            ObdatorStatus.RunCurrentScreenEnum = CurrentScreenEnum.SKUDisplay;
                        }
                        // Re-enables the page on both paths once the decision has been made.
                        IsEnabled = true;
                    });
                }
            })
            {
                IsBackground = true
            };
            retrieveThread.Start();
        }
        /// <summary>
        /// Removes the row whose key equals TargetItemID from both the screen and the list, then
        /// applies the totals sent with the request; an unknown key gets an Error reply and no
        /// changes.
        /// </summary>
        void MainWindow_DeleteItemEvent(HttpClientContext httpClientContext, IHttpInput requestDictionary)
        {
            var product = TypeConvert.DictionaryToObject<Product>(requestDictionary);
            var productCell = _productItemCells.Find(p => p.TargetItemId == product.TargetItemID);
            if (productCell != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    StackPanelProducts.Children.Remove(productCell.ProductItemCell);
                    SetAmount(product);
                });
                _productItemCells.Remove(productCell);
            }
            else
            {
                HttpServerResponse.LIDOrderResultResponse(httpClientContext, requestDictionary, "Error", "Item ID Does not Exist");
                return;
            }
            HttpServerResponse.LIDOrderResultResponse(httpClientContext, requestDictionary, "Success", "");
        }
        /// <summary>
        /// Adds one row from the request. A given ItemID must not already be a key; a blank one is
        /// replaced by a generated number, and the chosen ID is returned in the Success reply.
        /// </summary>
        void MainWindow_AddItemEvent(HttpClientContext httpClientContext, IHttpInput requestDictionary)
        {
            Product product;
            product = TypeConvert.DictionaryToObject<Product>(requestDictionary);

            // The duplicate check is case-sensitive string equality against the existing keys.
            if (_productItemCells.Exists(p => p.TargetItemId.Equals(product.ItemID)))
            {
                HttpServerResponse.LIDOrderResultResponse(httpClientContext, requestDictionary, "ItemID Already Exists", "",
                    product.ItemID);
                return;
            }
            var itemId = product.ItemID;
            if (string.IsNullOrWhiteSpace(itemId))
            {
                _itemId++;
                while (_productItemCells.Exists(p => p.TargetItemId.Equals(_itemId.ToString())))
                {
                    _itemId++;
                }
                itemId = _itemId.ToString();
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                ScrollViewerProducts.Visibility = Visibility.Visible;
                RectangleStackPanelSummaryTop.Visibility = Visibility.Visible;
                StackPanelSummary.Visibility = Visibility.Visible;
                LabelWaiting.Visibility = Visibility.Collapsed;

                var productItemCell = new ProductItemCell(product);
                var cell = new ProductCell
                {
                    ProductItemCell = productItemCell,
                    TargetItemId = itemId,
                };
                product.ItemID = itemId;
                cell.Product = product;
                _productItemCells.Add(cell);
                StackPanelProducts.Children.Add(productItemCell);
                SetAmount(product);
            });

            HttpServerResponse.LIDOrderResultResponse(httpClientContext, requestDictionary, "Success", "", itemId);
        }


        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        { }

        public void OnNavigatedFrom(NavigationEventArgs e)
        { }

        /// <summary>
        /// Resets the order only when arriving from another flow state. Coming back while the state
        /// is already SKUDisplay keeps the current rows, totals and ID counter.
        /// </summary>
        public void OnNavigatedTo(NavigationEventArgs e)
        {
            if (ObdatorStatus.RunCurrentScreenEnum != CurrentScreenEnum.SKUDisplay)
            {
                _orderTotal = _orderTax = "";
                BusyIndicator.IsBusy = false;
                _itemId = 0;
                ScrollViewerProducts.Visibility = Visibility.Collapsed;
                RectangleStackPanelSummaryTop.Visibility = Visibility.Collapsed;
                StackPanelSummary.Visibility = Visibility.Collapsed;
                LabelWaiting.Visibility = Visibility.Visible;
                // A fresh list, not a Clear, so any ProductCell references still held elsewhere no
                // longer affect this order.
                _productItemCells = new List<ProductCell>();
                StackPanelProducts.Children.Clear();
                TextBlockTaxAmount.Text = "";
                TextBlockTotalAmount.Text = "";
                TextBlockDisplayCustomSubTotal.Text = "";
                // Marks the item screen as active, so the next navigation here keeps the order.
                ObdatorStatus.RunCurrentScreenEnum = CurrentScreenEnum.SKUDisplay;
            }
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        { }

        /// <summary>
        /// Keeps the newest rows visible unless the user has scrolled up.
        /// </summary>
        private void ScrollViewerProducts_OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // A zero extent change means the user scrolled; auto-scroll stays on only while the
            // view is at the very bottom.
            if (e.ExtentHeightChange == 0)
            {
                if (ScrollViewerProducts.VerticalOffset == ScrollViewerProducts.ScrollableHeight)
                {
                    _autoScroll = true;
                }
                else
                {
                    _autoScroll = false;
                }
            }
            // A non-zero change means the content grew or shrank; jump to the end only if the user
            // was already at the bottom.
            if (_autoScroll && e.ExtentHeightChange != 0)
            {
                ScrollViewerProducts.ScrollToVerticalOffset(ScrollViewerProducts.ExtentHeight);
            }
        }
    }
}
