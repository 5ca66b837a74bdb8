/*
 * Answers HTTP requests from a point-of-sale client and drives the terminal UI and card device
 * from them. OnRequest first stores each request's query and client context in shared fields by
 * Action. It then routes on HTTP method, Action value, TransportKey presence and URL version
 * prefix, checking IsTrading and the current screen or module for each case. Some branches answer
 * at once. Others keep the context so a later request, a static event subscriber or the payment
 * flow can answer it. Screen changes go through the WPF dispatcher, and the file ends with hex
 * helpers and APDU sending, either plain or encrypted with a DUKPT-derived key.
 */
namespace FirstFloor.ModernUI.App
{
    using System;

    
    
    using System.Windows;
    using HttpServer;
    using System.Net;
    using System.Threading;
    using Obdator.Genius.Winform.Models;
    using FirstFloor.ModernUI.Windows.Controls;
    using System.Collections.Generic;
    using System.Reflection;
    using FirstFloor.ModernUI.App.Models;
    using FirstFloor.ModernUI.App.Models.AddItem;
    using TripleDES_SC = FirstFloor.ModernUI.App.Tools.SecurityManager.TripleDES;
    using FirstFloor.ModernUI.App.ViewModels;
    using FirstFloor.ModernUI.App.Tools.WindowsManager;

    public partial class MainWindow : ModernWindow
    {
        /// <summary>
        /// Runs once for each incoming request. Every path should write at most one answer to its
        /// own context, or leave the context stored in a field for a later answer. Anything not
        /// matched below ends in the generic "LID not yet supported" error.
        /// </summary>
        private void OnRequest(object sender, RequestEventArgs e)
        {
           
         

            // Brings the running instance and its window to the foreground so the operator sees
            // the screen the request is about to change.
            SoftHelper.HandleRunningInstance();
            SwitchToThisWindow(App.AppHwnd, true);
            HttpClientContext context = sender as HttpClientContext;
            IHttpRequest request = e.Request;
            IHttpInput query = request.QueryString;
            IHttpResponse response = request.CreateResponse(context);

            // The CORS origin comes from UpdateSettingsResult.CorsURL once settings are loaded.
            // Until then it is "*", so browser-based clients on any origin can read the answers.
            context.Headers = "Access-Control-Allow-Origin:" + (UpdateSettingsResult == null ? "*" : UpdateSettingsResult.CorsURL);
            var absolutePath = request.Uri.AbsolutePath;

            // The lowercase match means "/POS/Test" and "/v1/pos/test" also end here without any
            // body being written.
            if (absolutePath.ToLower().Contains("pos/test"))
            {
                return;
            }

            // This first pass runs for GET and POST alike. It records the query and context of
            // Cancel, Status and keyed-entry requests in shared fields, and the second pass reads
            // them back. For example, Cancel answers through
            // CancelResponse/CancelRequestParameter.
            if (query.Contains("Action"))
            {
                if (query["Action"].Value == "Cancel")
                {
                    // Storing the cancel pair here means every reply in the Cancel branch below
                    // goes through these fields, not through the local context.
                    CancelRequestParameter = query;
                    CancelResponse = context;
                }
                else if (query["Action"].Value == "Status")
                {
                    StatusRequestParameter = query;
                    StatusResponse = context;
                }
                else if (query["Action"].Value == "InitiateKeyedEntry" || query["Action"].Value == "InitiateKeyedSale")
                {
                    // InitiateKeyedEntry is accepted only on paths outside /v1 and /pos, and
                    // InitiateKeyedSale only outside /v2. For example, GET
                    // /v2/...?Action=InitiateKeyedEntry passes this check and /v1/... gets 405.
                    InitiateKeyedEntryRequestParameter = query;
                    InitiateKeyedEntryResponse = context;

                    // The fields above are already set before the version check, so a rejected
                    // request still replaces the previously stored keyed-entry pair.
                    if (query["Action"].Value == "InitiateKeyedEntry")
                    {
                        if (absolutePath.StartsWith("/v1") || absolutePath.StartsWith("/pos"))
                        { 
                            context.Respond(HttpStatusCode.MethodNotAllowed, "");
                            return; 
                        }
                    }
                    else if (query["Action"].Value == "InitiateKeyedSale")
                    {
                        // InitiateKeyedSale belongs to the newer API, so a /v2 path answers 405
                        // Method Not Allowed with an empty body.
                        if (absolutePath.StartsWith("/v2"))
                        {
                            context.Respond(HttpStatusCode.MethodNotAllowed, "");
                            return;
                        }
                    }

                }
                else if (query["Action"].Value == "GetSignature")
                {
                }
            }
            else if (query.Contains("TransportKey"))
            {
                // Transactions started by TransportKey are refused on /v1 and /pos paths with a
                // FAILED result, before any method-specific handling.
                if (absolutePath.StartsWith("/v1") || absolutePath.StartsWith("/pos"))
                {
                    ResponseWriteFailureJSONOrXMLToPos("FAILED", "function not support", context, query);
                    return;
                }
            }
            // POST is handled only for Action=GetAgreement. Any other POST falls through to the
            // generic error at the end of the method.
            if (request.Method == "POST")
            {
                if (query.Contains("Action"))
                {
                    if (query["Action"].Value == "GetAgreement")
                    {
                        // IsTrading is set when a TransportKey transaction starts, so an agreement
                        // cannot be shown over a running payment.
                        if (IsTrading)
                        {
                            BusyResponse(context, query);
                            return;
                        }
                        // An agreement or signature screen already open, or an operator module
                        // such as device selection, settings, info, user guide or firmware update,
                        // counts as busy. That case answers error code 20001, not the
                        // TransactionResult busy form.
                        if (ObdatorStatus.RunCurrentScreenEnum == CurrentScreenEnum.AgreementScreen || ObdatorStatus.RunCurrentScreenEnum == CurrentScreenEnum.AgreementSignatureScreen || UserStatus.CurrentModuleEnum == ModuleEnum.SelectDevice || UserStatus.CurrentModuleEnum == ModuleEnum.Info || UserStatus.CurrentModuleEnum == ModuleEnum.Settings || UserStatus.CurrentModuleEnum == ModuleEnum.UserGuide || UserStatus.CurrentModuleEnum == ModuleEnum.FirmWareUpdate)
                        {
                            errorResult errorResult = new errorResult();
                            errorResult.ErrorCode = "20001";
                            errorResult.Message = "Terminal Busy";
                            ResponseWriteJSONOrXMLToPos(errorResult, context, query);
                            return;
                        }
                        // Kept so the pending agreement request can be identified while the screen
                        // is up.
                        GetAgreementRequestParameter = query;
                        GetAgreementResponse = context;
                        // Captured before the screen is switched to AgreementScreen below, so
                        // returnToIdleScreen sees the screen that was active when the request
                        // arrived.
                        var currentScreenEnum = ObdatorStatus.RunCurrentScreenEnum;
                        // Cleanup run after the agreement finishes, or after a 404 for a missing
                        // RequestID. It clears the keyed-sale flag and marks the screen idle. If
                        // the request interrupted PAN entry, it goes Home with the keyed sale
                        // shown.
                        System.Action returnToIdleScreen = () =>
                        {
                            CurrentModuleConfig.KeyedSaleFlag = null;
                            ObdatorStatus.RunCurrentScreenEnum = CurrentScreenEnum.IdleSreen;
                            var currentKeyedSaleHomeFragementOtherFlag = CurrentModuleConfig.KeyedSaleHomeFragementOtherFlag;
                            // Only a PAN entry interruption needs the Home page reloaded with
                            // ShowKeyedSale set. Other screens are only marked idle.
                            if (currentScreenEnum == CurrentScreenEnum.PANEntryScreen)
                            {
                                CurrentModuleConfig.KeyedSaleHomeFragementOtherFlag = false;
                                CurrentModuleConfig.ShowKeyedSale = true;
                                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    if (Application.Current.MainWindow is MainWindow)
                                    {
                                        MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

                                        mainWindow.ModernFrame.Source = new Uri("/PagesFlow/Home.xaml", UriKind.Relative);

                                    }

                                }));
                            }

                            // Dispatcher.Invoke blocks until the Source assignment has run, so the
                            // saved flag is put back only after Home was requested with the flag
                            // cleared.
                            CurrentModuleConfig.KeyedSaleHomeFragementOtherFlag = currentKeyedSaleHomeFragementOtherFlag;
                        };
                        // Without RequestID no agreement is shown and the request gets 404.
                        // Cleanup still runs at the end.
                        if (query.Contains("RequestID"))
                        {

                            ObdatorStatus.RunTransactionStatus = TransactionStatus.TransactionStatusGetAgreement;
                            ObdatorStatus.RunCurrentScreenEnum = CurrentScreenEnum.AgreementScreen;
                            string requestID = query["RequestID"].Value;
                            string title = query.Contains("Title") ? query["Title"].Value : "Agreement";
                            string acceptLabel = "";
                            // The first query item whose name ends in "AcceptLabel" gives the
                            // initial label. An exact "AcceptLabel" item overrides it below, and a
                            // blank result becomes "Accept".
                            foreach (HttpInputItem queryItem in query)
                            {
                                if (queryItem.Name.EndsWith("AcceptLabel"))
                                {
                                    acceptLabel = queryItem.Value;
                                    break;
                                }
                            }
                            // Picks the key that ends the agreement text in the raw parameter
                            // string. AcceptLabel wins over DeclineLabel, and "Format" is used
                            // when neither is present.
                            string agreementStringSubEnd = null;
                            if (query.Contains("AcceptLabel"))
                            {
                                agreementStringSubEnd = "AcceptLabel";
                            }
                            else if (query.Contains("DeclineLabel"))
                            {
                                agreementStringSubEnd = "DeclineLabel";
                            }
                            else
                            {
                                agreementStringSubEnd = "Format";
                            }

                            // The text is sliced from the raw parameter string between two markers
                            // rather than read as a query item.
                            var paramString = request.ParamString;

                            // Start is just past "AgreementText=", and end points at the separator
                            // before the terminator key. For
                            // "RequestID=5&AgreementText=Hello&AcceptLabel=OK", start is
                            // 12+13+1=26 (the H) and end is 32−1=31 (the '&'), which leaves
                            // "Hello".
                            var agreementText = paramString.JavaSubString(paramString.IndexOf("AgreementText") + "AgreementText".Length + 1, paramString.LastIndexOf(agreementStringSubEnd) - 1);

                            if (query.Contains("AcceptLabel"))
                            {
                                acceptLabel = query["AcceptLabel"].Value;
                            }
                            // For example, "?AcceptLabel=%20" is whitespace after decoding, so the
                            // button shows "Accept".
                            acceptLabel = !string.IsNullOrWhiteSpace(acceptLabel) ? acceptLabel : "Accept";
                            string declineLabel = query.Contains("DeclineLabel") ? query["DeclineLabel"].Value : "Decline";
                            // The response carries the caller's RequestID back so the client can
                            // match it to its request.
                            AgreementTextResponse agreementTextResponse = new AgreementTextResponse();
                            agreementTextResponse.RequestID = requestID;
                            // Invoked directly below, so the whole exchange, including the polling
                            // wait, blocks the thread handling this HTTP request until the user
                            // answers.
                            Action askAgreement = delegate
                            {
                                ObdatorStatus.RunCurrentScreenEnum = CurrentScreenEnum.AgreementScreen;
                                var currentGlobalAgreementFlag = CurrentModuleConfig.GlobalAgreementFlag;
                                // GlobalAgreementFlag is forced on while the agreement page is up
                                // and restored to its saved value afterwards.
                                CurrentModuleConfig.GlobalAgreementFlag = true;
                                AgreementPageViewModel viewModelAgreementPage = new AgreementPageViewModel();
                                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    if (Application.Current.MainWindow is MainWindow)
                                    {
                                        MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
                                        {
                                            viewModelAgreementPage.AgreementResponse = null;
                                            viewModelAgreementPage.LabelText = title;
                                            viewModelAgreementPage.AcceptText = acceptLabel;
                                            viewModelAgreementPage.DeclineText = declineLabel;
                                            viewModelAgreementPage.AgreementText = agreementText;
                                        }
                                        // A fresh GUID query string makes each URI unique, so the
                                        // frame navigates again even when the agreement page is
                                        // already shown.
                                        mainWindow.ModernFrame.Source = new Uri("/AgreementPage.xaml?var=" + System.Guid.NewGuid().ToString(), UriKind.Relative);

                                    }

                                }));
                                // Polls once a second on the UI thread. AgreementResultCode stays
                                // null until the agreement page's view model holds a non-null
                                // AgreementResponse. A frame showing another page, or content
                                // without that view model, just keeps the loop waiting.
                                while (agreementTextResponse.AgreementResultCode == null)
                                {
                                    Thread.Sleep(1000);
                                    Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                    {
                                        if (Application.Current.MainWindow is MainWindow)
                                        {
                                            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

                                            var viewModel = (FrameDataViewModel)mainWindow.ModernFrame.DataContext;
                                            if (viewModel.Source.OriginalString.Contains("AgreementPage.xaml"))
                                            {
                                                var page = mainWindow.ModernFrame.Content as FrameworkElement;
                                                if (page != null && page.DataContext is AgreementPageViewModel)
                                                {
                                                    AgreementPageViewModel agreementPageViewModel = (AgreementPageViewModel)page.DataContext;
                                                    agreementTextResponse.AgreementResultCode = agreementPageViewModel.AgreementResponse;
                                                }
                                            }

                                        }

                                    }));
                                };

                                // Resumes a card payment that was paused for the agreement, if one
                                // registered its continuation.
                                MainWindow.ContinuePayByCardAction?.Invoke();

                                // An empty or whitespace answer code adds a 3.5 second pause
                                // before the page is left.
                                if (string.IsNullOrWhiteSpace(agreementTextResponse.AgreementResultCode))
                                {
                                    Thread.Sleep(3500);
                                }

                                // This navigation does not check the window type, unlike the other
                                // dispatcher calls here.
                                Application.Current.Dispatcher.Invoke(delegate
                                {
                                    MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
                                    mainWindow.ModernFrame.Source = new Uri("/PagesFlow/Home.xaml", UriKind.Relative);
                                });
                                // Restores the flag captured before the page opened.
                                CurrentModuleConfig.GlobalAgreementFlag = currentGlobalAgreementFlag;

                                agreementTextResponse.Status = "SUCCESS";
                                // StatusCode is the AgreementScreen enum value formatted to two
                                // digits. A value of 7 would give "07".
                                agreementTextResponse.StatusCode = $"{Convert.ToInt32(CurrentScreenEnum.AgreementScreen):D2}";

                                agreementTextResponse.Message = "";



                                // The answer goes out only after the user responded and the UI
                                // returned Home. Afterwards the transaction and screen states
                                // record the agreement as finished and idle.
                                ResponseWriteJSONOrXMLToPos(agreementTextResponse, context, query);
                                ObdatorStatus.RunTransactionStatus = TransactionStatus.TransactionStatusAgreementFinished;
                                ObdatorStatus.RunCurrentScreenEnum = CurrentScreenEnum.IdleSreen;

                            };
                            askAgreement();
                        }
                        else
                        {

                            // A missing RequestID leaves every field untouched except the stored
                            // agreement pair and gives an empty 404.
                            context.Respond(HttpStatusCode.NotFound, "");
                        }
                        // Runs after askAgreement has returned, or right after the 404, and resets
                        // the screen state a second time with the PAN entry handling.
                        returnToIdleScreen?.Invoke();
                        return;
                    }
                }

            }
            else if (request.Method == "GET")
            {
                // GET carries the status, cancel, keyed entry, order and TransportKey requests.
                // Each matched Action returns, and an unmatched one falls to the TransportKey
                // check and then the generic error.
                if (query.Contains("Action"))
                {
                    if (query["Action"].Value == "GetSignature")
                    {
                        if (IsTrading)
                        {
                            BusyResponse(context, query);
                            return;
                        }

                        // Same busy rules and 20001 error as GetAgreement.
                        if (ObdatorStatus.RunCurrentScreenEnum == CurrentScreenEnum.AgreementScreen || ObdatorStatus.RunCurrentScreenEnum == CurrentScreenEnum.AgreementSignatureScreen || UserStatus.CurrentModuleEnum == ModuleEnum.SelectDevice || UserStatus.CurrentModuleEnum == ModuleEnum.Info || UserStatus.CurrentModuleEnum == ModuleEnum.Settings || UserStatus.CurrentModuleEnum == ModuleEnum.UserGuide || UserStatus.CurrentModuleEnum == ModuleEnum.FirmWareUpdate)
                        {
                            errorResult errorResult = new errorResult();
                            errorResult.ErrorCode = "20001";
                            errorResult.Message = "Terminal Busy";
                            ResponseWriteJSONOrXMLToPos(errorResult, context, query);
                            return;
                        }
                        // The signature request stays open. Its answer is written later through
                        // GetSignatureResponse, for example by the Cancel branch, which replies
                        // POSCancelled.
                        GetSignatureRequestParameter = query;
                        GetSignatureResponse = context;
                        // Only navigates. No body is written to this context here.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            if (Application.Current.MainWindow is MainWindow)
                            {
                                MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

                                mainWindow.ModernFrame.Source = new Uri("/PagesFlow/GetSignature.xaml", UriKind.Relative);

                            }

                        });
                        // Returning without a response is what keeps this request pending.
                        return;
                    }

                    else if (query["Action"].Value == "Status")
                    {
                        StatusResult statusResult = new StatusResult();
                        statusResult.Status = "Online";
                        // CurrentScreen is the current screen enum as two digits, so a value of 3
                        // reports "03".
                        statusResult.CurrentScreen = $"{Convert.ToInt32(ObdatorStatus.RunCurrentScreenEnum):D2}";
                        statusResult.ResponseMessage = "";

                        statusResult.SerialNumber = UserConfig.SerialNumber;
                        statusResult.ApplicationVersion =FirstFloor.ModernUI.App.UserConfig.FileVersion;
                        statusResult.OSVersion = new OsHelper().OSystem;
                        // /v1 clients get an empty AdditionalParameters object. Any path
                        // containing lowercase "v2" gets the shared AdditionalParameters field
                        // instead.
                        statusResult.AdditionalParameters = new Obdator.Genius.Winform.Models.Status.AdditionalParameters();
                        if (absolutePath.ToLower().Contains("v2"))
                        {
                            statusResult.AdditionalParameters = AdditionalParameters;
                        }
                        // The output format is chosen from StatusRequestParameter, which the first
                        // pass set to this same query for Status requests.
                        ResponseWriteJSONOrXMLToPos(statusResult, context, StatusRequestParameter);

                        return;
                    }
                    else if (query["Action"].Value == "Cancel")
                    {
                        // The cancel request is always answered through CancelResponse. The chosen
                        // outcome depends only on the current screen.
                        CancelResponse = context;
                        CancelResult cancelResult = new CancelResult();
                        // During an item order, cancel returns to Home and reports Cancelled with
                        // empty message and parameters.
                        if (ObdatorStatus.RunCurrentScreenEnum == CurrentScreenEnum.SKUDisplay)
                        {

                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                if (Application.Current.MainWindow is MainWindow)
                                {
                                    MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

                                    mainWindow.ModernFrame.Source = new Uri("/PagesFlow/Home.xaml", UriKind.Relative);

                                }
                            });
                            cancelResult.Status = "Cancelled";
                            cancelResult.ResponseMessage = "";
                            cancelResult.AdditionalParameters = "";
                            ResponseWriteJSONOrXMLToPos(cancelResult, CancelResponse, CancelRequestParameter);
                            return;
                        }
                        else if (ObdatorStatus.RunCurrentScreenEnum == CurrentScreenEnum.AgreementSignatureScreen)
                        {
                            cancelResult.Status = "Cancelled";
                            cancelResult.ResponseMessage = "Cancelled floating screen signature";
                            cancelResult.AdditionalParameters = "";
                            ResponseWriteJSONOrXMLToPos(cancelResult, CancelResponse, CancelRequestParameter);

                            // On the floating signature screen the pending GetSignature request is
                            // answered too, with POSCancelled and its stored RequestID, so neither
                            // client is left waiting.
                            GetSignatureResult getSignatureResult = new GetSignatureResult();
                            getSignatureResult.Status = "POSCancelled";
                            getSignatureResult.SignatureData = "";
                            getSignatureResult.RequestID = GetSignatureRequestParameter["RequestID"].Value;
                            ResponseWriteJSONOrXMLToPos(getSignatureResult, GetSignatureResponse, GetSignatureRequestParameter);
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                if (Application.Current.MainWindow is MainWindow)
                                {
                                    MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

                                    mainWindow.ModernFrame.Source = new Uri("/PagesFlow/Home.xaml", UriKind.Relative);

                                }
                            });
                            return;
                        }
                        else if (ObdatorStatus.RunCurrentScreenEnum == CurrentScreenEnum.WaitingForSignature)
                        {
                            // While waiting for a signature the payment is already approved. The
                            // cancel is Denied, and the pending transaction request completes with
                            // APPROVED_No_Signature.
                            cancelResult.Status = "Denied";
                            cancelResult.ResponseMessage = "TransactionApproved_NoSignatureCollected";
                            cancelResult.AdditionalParameters = "";
                            ResponseWriteJSONOrXMLToPos(cancelResult, CancelResponse, CancelRequestParameter);
                            // FlowResponse is the context kept when the TransportKey request
                            // started, so this reaches the original sale request, not the cancel
                            // caller.
                            CurTransactionResultToPos.ErrorMessage = "APPROVED_No_Signature";
                            ResponseWriteJSONOrXMLToPos(CurTransactionResultToPos, FlowResponse, null);
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                if (Application.Current.MainWindow is MainWindow)
                                {
                                    MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

                                    mainWindow.ModernFrame.Source = new Uri("/PagesFlow/Home.xaml", UriKind.Relative);

                                }
                            });

                            return;
                        }
                        else if (ObdatorStatus.RunCurrentScreenEnum == CurrentScreenEnum.PANEntryScreen ||
                            ObdatorStatus.RunCurrentScreenEnum == CurrentScreenEnum.MainPaymentCollection ||
                            ObdatorStatus.RunCurrentScreenEnum == CurrentScreenEnum.TipSelectionScreen ||
                            ObdatorStatus.RunCurrentScreenEnum == CurrentScreenEnum.ConfirmationScreen)
                        {
                            // Once a card payment is paused in main collection with a continuation
                            // registered, cancel is always Denied. The message depends on whether
                            // a host request is in flight.
                            if (ObdatorStatus.RunCurrentScreenEnum == CurrentScreenEnum.MainPaymentCollection && ContinuePayByCardAction != null)
                            {

                                // Any of these four flow states means an authorize, complete or
                                // sale HTTP request to the processor is in flight.
                                if (ObdatorStatus.CurrenTransactionFlowState == TransactionFlowState.EmvAuthorizeHttpRequest ||
                                    ObdatorStatus.CurrenTransactionFlowState == TransactionFlowState.EmvCompleteHttpRequest ||
                                    ObdatorStatus.CurrenTransactionFlowState == TransactionFlowState.CreditCardSaleHttpRequest ||
                                    ObdatorStatus.CurrenTransactionFlowState == TransactionFlowState.KeyedCreditCardSaleHttpRequest)
                                {
                                    cancelResult.Status = "Denied";
                                    cancelResult.ResponseMessage = "Cannot cancel during Payment processing.";
                                    cancelResult.AdditionalParameters = "";
                                    ResponseWriteJSONOrXMLToPos(cancelResult, CancelResponse, CancelRequestParameter);
                                    return;
                                }
                                else 
                                {
                                    
                                    // Same Denied status, but the message names the processing
                                    // screen rather than payment processing.
                                    cancelResult.Status = "Denied";
                                    cancelResult.ResponseMessage = "Cannot Cancel In Processing Screen";
                                    cancelResult.AdditionalParameters = "";
                                    ResponseWriteJSONOrXMLToPos(cancelResult, CancelResponse, CancelRequestParameter);
                                    return;
                                }
                            }
                            // On PAN entry, tip, confirmation, or main collection with no
                            // continuation, the cancel succeeds and the pending transaction
                            // request is closed as POSCancelled.
                            cancelResult.Status = "Cancelled";
                            ResponseWriteJSONOrXMLToPos(cancelResult, CancelResponse, CancelRequestParameter);
                            CurTransactionResultToPos.Status = "POSCancelled";
                            // The validation key from the transaction details goes back with the
                            // cancelled result.
                            curTransactionResultToPos.ValidationKey = TransactionDetails.ValidationKey;
                            ResponseWriteJSONOrXMLToPos(CurTransactionResultToPos, FlowResponse, null);
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                if (Application.Current.MainWindow is MainWindow)
                                {
                                    MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

                                    mainWindow.ModernFrame.Source = new Uri("/PagesFlow/Home.xaml", UriKind.Relative);

                                }
                            });
                            return;
                        }
                        else if (ObdatorStatus.RunCurrentScreenEnum == CurrentScreenEnum.IdleSreen)
                        {
                            // On the idle screen there is nothing to cancel, so the status is
                            // FAILED rather than Denied.
                            cancelResult.Status = "FAILED";
                            cancelResult.ResponseMessage = "Cannot Cancel In Idle Screen";
                            cancelResult.AdditionalParameters = "";
                            ResponseWriteJSONOrXMLToPos(cancelResult, CancelResponse, CancelRequestParameter);
                            return;
                        }
                        else if (ObdatorStatus.RunCurrentScreenEnum == CurrentScreenEnum.NetworkDetailsScreen)
                        {
                            // The network details screen answers a bare 400 with no result object.
                            context.Respond(HttpStatusCode.BadRequest, "");
                            return;
                        }
                        else if (ObdatorStatus.RunCurrentScreenEnum == CurrentScreenEnum.ValidatingTransportKey)
                        {
                            cancelResult.Status = "Denied";
                            cancelResult.ResponseMessage = "Cannot Cancel In Processing Screen";
                            cancelResult.AdditionalParameters = "";
                            ResponseWriteJSONOrXMLToPos(cancelResult, CancelResponse, CancelRequestParameter);
                            return;
                        }
                        else if (ObdatorStatus.RunCurrentScreenEnum == CurrentScreenEnum.AgreementScreen)
                        {
                            // On the agreement page, cancel sets the page view model's
                            // AgreementResult to Cancel. The cancel reply itself is sent right
                            // after, without waiting for the page.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                if (Application.Current.MainWindow is MainWindow)
                                {
                                    MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

                                    var viewModel = (FrameDataViewModel)mainWindow.ModernFrame.DataContext;
                                    if (viewModel.Source.OriginalString.Contains("AgreementPage.xaml"))
                                    {
                                        var page = mainWindow.ModernFrame.Content as FrameworkElement;
                                        if (page != null && page.DataContext is AgreementPageViewModel)
                                        {
                                            AgreementPageViewModel viewModelAgreementPage = (AgreementPageViewModel)page.DataContext;
                                            viewModelAgreementPage.AgreementResult = AgreementPageViewModel.AgreementPageResult.Cancel;
                                        }
                                    }

                                }

                            });
                            cancelResult.Status = "Cancelled";
                            cancelResult.ResponseMessage = "Cancelled";
                            cancelResult.AdditionalParameters = "";
                            ResponseWriteJSONOrXMLToPos(cancelResult, CancelResponse, CancelRequestParameter);
                        }
                        // For a screen not named above, no body is written for the cancel request.
                        return;
                    }

                    else if (query["Action"].Value == "InitiateKeyedEntry" || query["Action"].Value == "InitiateKeyedSale")
                    {

                        InitiateKeyedEntryResult initiateKeyedEntryResult = new InitiateKeyedEntryResult();
                        // Keyed entry is allowed only when a handler is registered to reveal it
                        // and no card is being read. It is also refused after approval while a
                        // signature is still outstanding. Otherwise the answer is 405.
                        if (ActionPaymentVisibleKeyedEntry != null
                            && ObdatorStatus.RunTransactionStatus != TransactionStatus.TransactionStatusReadCard
                            && ObdatorStatus.RunTransactionStatus != TransactionStatus.TransactionStatusStartApprovedButNotSignuare)
                        {
                            // Refunds cannot be keyed here. They get 405 before the keyed entry is
                            // shown.
                            if (curTransactionType.Equals("REFUND"))
                            {
                                context.Respond(HttpStatusCode.MethodNotAllowed, "");
                                return;
                            }
                            // The registered handler reveals keyed entry before Success is
                            // reported.
                            ActionPaymentVisibleKeyedEntry.Invoke();
                            initiateKeyedEntryResult.Status = "Success";

                            ResponseWriteJSONOrXMLToPos(initiateKeyedEntryResult, context, query);

                        }
                        else
                        {
                            context.Respond(HttpStatusCode.MethodNotAllowed, "");
                        }
                        return;
                    }
                    else if (query["Action"].Value == "StartOrder")
                    {
                        // A new order is refused while one is on screen, while the transaction
                        // flow has not reached End, or during an agreement.
                        if (ObdatorStatus.RunCurrentScreenEnum == CurrentScreenEnum.SKUDisplay || ObdatorStatus.CurrenTransactionFlowState != TransactionFlowState.End || ObdatorStatus.RunCurrentScreenEnum == CurrentScreenEnum.AgreementScreen || ObdatorStatus.RunCurrentScreenEnum == CurrentScreenEnum.AgreementSignatureScreen)
                        {
                            BusyResponse(context, query);
                            return;
                        }
                        // The LID module value routes a later TransportKey request to
                        // ItemsSaleEvent instead of RetrieveTransactionDetailsEvent.
                        UserStatus.CurrentModuleEnum = ModuleEnum.LID;
                        OrderResult orderResult = new OrderResult();
                        orderResult.Status = "Success";
                        orderResult.ResponseMessage = "";
#pragma warning disable CS0618 // Type or member is obsolete
                        // The Success answer is written after the dispatcher has set the LID page
                        // as the frame source.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            if (Application.Current.MainWindow is MainWindow)
                            {
                                MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

                                mainWindow.ModernFrame.Source = new Uri("/PagesFlow/LIDMain.xaml", UriKind.Relative);
                            }

                        });
#pragma warning restore CS0618 // Type or member is obsolete
                        ResponseWriteJSONOrXMLToPos(orderResult, context, query);
                        return;
                    }
                    else if (query["Action"].Value == "AddItem")
                    {
                        // Each item action below needs an order on screen (SKUDisplay). Otherwise
                        // it gets a Failed result with "Order not in progress".
                        if (ObdatorStatus.RunCurrentScreenEnum != CurrentScreenEnum.SKUDisplay)
                        {
                            ResponseNotStartOrder(context, query, "Order not in progress", "");
                            return;
                        }
                        // The subscriber gets the context and query and must write the answer
                        // itself. With no subscriber, nothing is written.
                        AddItemEvent?.Invoke(context, query);
                        return;
                    }
                    else if (query["Action"].Value == "DeleteItem")
                    {
                        if (ObdatorStatus.RunCurrentScreenEnum != CurrentScreenEnum.SKUDisplay)
                        {
                            ResponseNotStartOrder(context, query, "Order not in progress", "");
                            return;
                        }
                        DeleteItemEvent?.Invoke(context, query);
                        return;
                    }
                    else if (query["Action"].Value == "DeleteAllItems")
                    {
                        if (ObdatorStatus.RunCurrentScreenEnum != CurrentScreenEnum.SKUDisplay)
                        {
                            ResponseNotStartOrder(context, query, "Order not in progress", "");
                            return;
                        }
                        DeleteAllItemsEvent?.Invoke(context, query);
                        return;
                    }
                    else if (query["Action"].Value == "EndOrder")
                    {
                        if (ObdatorStatus.RunCurrentScreenEnum != CurrentScreenEnum.SKUDisplay)
                        {
                            // Outside an order, EndOrder reports busy while trading, in an
                            // operator module or during an agreement. Only otherwise does it
                            // report that no order is in progress.
                            if (IsTrading || UserStatus.CurrentModuleEnum == ModuleEnum.SelectDevice || UserStatus.CurrentModuleEnum == ModuleEnum.Info || UserStatus.CurrentModuleEnum == ModuleEnum.Settings || UserStatus.CurrentModuleEnum == ModuleEnum.UserGuide || UserStatus.CurrentModuleEnum == ModuleEnum.FirmWareUpdate || ObdatorStatus.RunCurrentScreenEnum == CurrentScreenEnum.AgreementSignatureScreen || ObdatorStatus.RunCurrentScreenEnum == CurrentScreenEnum.AgreementScreen)
                            {
                                BusyResponse(context, query);
                                return;
                            }
                            // Reached when the terminal is free but no order was started.
                            ResponseNotStartOrder(context, query, "Order not in progress", "");
                            return;
                        }
                        EndOrderEvent?.Invoke(context, query);
                        return;
                    }
                    else if (query["Action"].Value == "DiscountItem")
                    {
                        if (ObdatorStatus.RunCurrentScreenEnum != CurrentScreenEnum.SKUDisplay)
                        {
                            ResponseNotStartOrder(context, query, "Order not in progress", "");
                            return;
                        }
                        DiscountItemEvent?.Invoke(context, query);
                        return;
                    }
                    else if (query["Action"].Value == "UpdateItem")
                    {
                        if (ObdatorStatus.RunCurrentScreenEnum != CurrentScreenEnum.SKUDisplay)
                        {
                            ResponseNotStartOrder(context, query, "Order not in progress", "");
                            return;
                        }
                        UpdateItemEvent?.Invoke(context, query);
                        return;
                    }
                    else if (query["Action"].Value == "UpdateTotal")
                    {
                        if (ObdatorStatus.RunCurrentScreenEnum != CurrentScreenEnum.SKUDisplay)
                        {
                            ResponseNotStartOrder(context, query, "Order not in progress", "");
                            return;
                        }
                        UpdateTotalEvent?.Invoke(context, query);
                        return;
                    }
                    else if (query["Action"].Value == "OrderSnapshot")
                    {
                        if (ObdatorStatus.RunCurrentScreenEnum != CurrentScreenEnum.SKUDisplay)
                        {
                            ResponseNotStartOrder(context, query, "Order not in progress", "");
                            return;
                        }
                        OrderSnapshotEvent?.Invoke(context, query);
                        return;
                    }
                    else if (query["Action"].Value == "OrderSummary")
                    {
                        if (ObdatorStatus.RunCurrentScreenEnum != CurrentScreenEnum.SKUDisplay)
                        {
                            ResponseNotStartOrder(context, query, "Order not in progress", "");
                            return;
                        }
                        OrderSummaryEvent?.Invoke(context, query);
                        return;
                    }

                }
                // Starts a payment. A sale is allowed only from the Home or LID module with no
                // agreement on screen, and anything else is reported as a communication error.
                if (query.Contains("TransportKey"))
                {
                    if ((UserStatus.CurrentModuleEnum != ModuleEnum.Home && UserStatus.CurrentModuleEnum != ModuleEnum.LID) || (ObdatorStatus.RunCurrentScreenEnum == CurrentScreenEnum.AgreementScreen || ObdatorStatus.RunCurrentScreenEnum == CurrentScreenEnum.AgreementSignatureScreen))
                    {
                        ResponseWriteFailureJSONOrXMLToPos("FAILED", "Communication Error", context, query);
                        return;
                    }

                    // need connect device first
                    if (bbDeviceController.getConnectionMode() == Bbpos.BBDevice.ClassicDesktop.ConnectionMode.NONE)
                    {
                        // A connection mode of NONE means no card device is attached. The caller
                        // gets FAILED and the UI goes back Home.
                        TransactionResult transactionResult = new TransactionResult();
                        transactionResult.Status = "FAILED";
                        transactionResult.ErrorMessage = "Please connect device!";
                        ResponseWriteJSONOrXMLToPos(transactionResult, context, query);
                        Application.Current.Dispatcher.Invoke(() =>
                        {
#pragma warning disable CS0618 // Type or member is obsolete
                            if (Application.Current.MainWindow is MainWindow)
                            {
                                MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

                                mainWindow.ModernFrame.Source = new Uri("/PagesFlow/Home.xaml", UriKind.Relative);
                            }

#pragma warning restore CS0618 // Type or member is obsolete
                        });
                        return;
                    }
                    // IsTrading is checked after the device check, so with no device attached the
                    // caller sees the device error rather than busy.
                    if (IsTrading)
                    {
                        BusyResponse(context, query);
                        return;
                    }
                    // This pair is where the payment flow writes its final result, including the
                    // cancel paths above that use FlowResponse.
                    FlowRequestParameter = query;
                    FlowResponse = context;
                    ObdatorStatus.RunTransactionStatus = TransactionStatus.TransactionStatusStartButNotApproved;
                    // From here until the flow clears it, IsTrading makes the other handlers
                    // answer busy.
                    IsTrading = true;
                    TransportKey = query["TransportKey"].Value;
                    // If both OrderTax and OrderTotal are sent, the caller's key is replaced by
                    // one from a new PayService transaction for OrderTotal, converted with
                    // Convert.ToDecimal.
                    if (query.Contains("TransportKey") && query.Contains("OrderTax") && query.Contains("OrderTotal"))
                    {
                        TransportResponse = PayService.CreateTransaction("MERCHANT_NAME", "SITE_ID", "MERCHANT_KEY", Convert.ToDecimal(query["OrderTotal"].Value));
                        TransportKey = TransportResponse.TransportKey;
                    }

                    // No response is written here. The flow started by either event answers later
                    // through FlowResponse.
                    if (UserStatus.CurrentModuleEnum == ModuleEnum.LID)
                    {
                        ItemsSaleEvent?.Invoke();
                        return;
                    }
                    else
                    {
                        RetrieveTransactionDetailsEvent?.Invoke();
                        return;
                    }

                }
            }
            // Reached by any request that matched no handled case, including POSTs other than
            // GetAgreement and GETs without a known Action or TransportKey.
            OrderResult errorOrderResult = new OrderResult();
            errorOrderResult.ResponseMessage = "LID not yet supported";
            errorOrderResult.Status = "Error";
            ResponseWriteJSONOrXMLToPos(errorOrderResult, context, query);
        }
        /// <summary>
        /// Static events that carry order item requests to their subscribers. Each handler receives
        /// the client context and query and is responsible for the reply.
        /// </summary>
        public static event AddItemDelegate AddItemEvent;
        public static event DeleteItemDelegate DeleteItemEvent;
        public static event DeleteAllItemsDelegate DeleteAllItemsEvent;

        public static event ItemsSaleDelegate ItemsSaleEvent;
        public static event DiscountItemDelegate DiscountItemEvent;
        public static event UpdateItemDelegate UpdateItemEvent;
        public static event UpdateTotalDelegate UpdateTotalEvent;
        public static event OrderSnapshotDelegate OrderSnapshotEvent;
        public static event OrderSummaryDelegate OrderSummaryEvent;
        public static event EndOrderDelegate EndOrderEvent;

        private void _HttpListener_ResponseEvent(HttpListenerContext ctx)
        {
        }

        /// <summary>
        /// Status is always "Failed", and the status argument becomes the ResponseMessage text, for
        /// example "Order not in progress".
        /// </summary>
        private void ResponseNotStartOrder(HttpClientContext httpListenerContext, IHttpInput requestParameter, string status, string responseMessage)
        {
            OrderResult orderResult = new OrderResult();
            orderResult.Status = "Failed";
            orderResult.ResponseMessage = status;
            ResponseWriteJSONOrXMLToPos(orderResult, httpListenerContext, requestParameter);
        }

        /// <summary>
        /// The standard busy answer: a TransactionResult with FAILED and "Invalid Request:Terminal
        /// Busy", written in the format the request asks for.
        /// </summary>
        private void BusyResponse(HttpClientContext ctx, IHttpInput requestParameter)
        {
            TransactionResult transactionResult = new TransactionResult();
            transactionResult.Status = "FAILED";
            transactionResult.ErrorMessage = "Invalid Request:Terminal Busy";
            ResponseWriteJSONOrXMLToPos(transactionResult, ctx, requestParameter);
        }

        /// <summary>
        /// Writes msg as UTF-8 into the response body. Exceptions are logged and swallowed, so
        /// callers get no signal of failure.
        /// </summary>
        public void ResponseWrite(String msg, IHttpResponse response, string type = "text/plain")
        {
            try
            {

                response.Encoding = System.Text.Encoding.UTF8;
                byte[] bodyBytes = System.Text.Encoding.UTF8.GetBytes(msg);
                // Sizing the stream to the encoded byte count first means a body written from the
                // start ends exactly at this message.
                response.Body.SetLength(bodyBytes.Length);
                response.Body.Write(bodyBytes, 0, bodyBytes.Length);

            }
            catch (Exception err)
            {
                FirstFloor.ModernUI.App.Log.Log4netHelper.WriteLog(MethodInfo.GetCurrentMethod().Name, "", err);
            }
        }
        /// <summary>
        /// Like ResponseWrite, but the body length is left alone, so the bytes are added to what
        /// the stream already holds.
        /// </summary>
        public void ResponseWriteAppend(String msg, IHttpResponse response, string type = "text/plain")
        {
            try
            {
                response.Encoding = System.Text.Encoding.UTF8;
                byte[] bodyBytes = System.Text.Encoding.UTF8.GetBytes(msg);
                response.Body.Write(bodyBytes, 0, bodyBytes.Length);
            }
            catch (Exception err)
            {
                FirstFloor.ModernUI.App.Log.Log4netHelper.WriteLog(MethodInfo.GetCurrentMethod().Name, "", err);
            }

        }

        /// <summary>
        /// Adding 0x100 forces three hex digits, and dropping the first keeps a zero-padded pair.
        /// For example, 0x0A becomes 10+256=266, which is "10a", then "0a", then "0A".
        /// </summary>
        internal static String toHexString(byte b)
        {
            return System.Convert.ToString((b & 0xff) + 0x100, 16).Substring(1).ToUpper();
        }

        /**
         * Convert byte[] to hex
         * string.
         * 
         * @param b
         *            byte[] to convert to hexString
         * @return hexified byte[]
         */
        internal static String toHexString(byte[] b)
        {
            // A null array gives the literal text "null" and an empty array gives "". Unlike the
            // single-byte form, the digits stay lowercase.
            if (b == null)
            {
                return "null";
            }
            String result = "";
            for (int i = 0; i < b.Length; i++)
            {
                result += System.Convert.ToString((b[i] & 0xff) + 0x100, 16).Substring(1);
            }
            return result;
        }

        /// <summary>
        /// Each pair of hex digits becomes one byte, so "0AFF" gives {0x0A, 0xFF}. An odd final
        /// character is ignored, and non-hex text throws FormatException.
        /// </summary>
        private static byte[] hexToByteArray(String hex)
        {
            // Integer division sets the byte count, for example 5 characters give 2 bytes.
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = System.Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// Sends a hex-encoded APDU command to the card device controller. Any exception is logged
        /// and not rethrown.
        /// </summary>
        internal void sendApdu(String command)
        {
            try
            {
                // The encrypted path derives a session key from ksn and bdk, pads the command to
                // 8-byte blocks, and encrypts it with Triple DES before sending.
                if (isApduEncrypted)
                {

                    String dataKey = null;
                    // The data key and its variant are chosen by keyMode. Any other mode falls
                    // back to the PIN key variant.
                    if (keyMode.Equals(DATA_KEY))
                    {
                        dataKey = DUKPTServer.GetDataKey(ksn, bdk);
                    }
                    else if (keyMode.Equals(DATA_KEY_VAR))
                    {
                        dataKey = DUKPTServer.GetDataKeyVar(ksn, bdk);
                    }
                    else
                    {
                        dataKey = DUKPTServer.GetPinKeyVar(ksn, bdk);
                    }

                    String dataHex = command;


                    // PKCS7-style padding appends pad bytes, each with the value pad. A 13-byte
                    // command has 13%8=5, so pad 3 appends "030303". An exact multiple of 8 gets a
                    // full block of "08".
                    if (isPKCS7)
                    {
                        // Hex text holds two characters per byte, so Length/2 is the byte count.
                        var lastBlockLength = command.Length / 2 % 8;
                        var pad = 8 - lastBlockLength;
                        for (int i = 0; i < pad; i++)
                        {
                            dataHex += "0" + (pad);
                        }
                    }
                    else
                    {
                        // Zero fill adds "00" bytes until the length is a multiple of 8. A command
                        // already aligned, or empty, is left as is.
                        while (dataHex.Length / 2 % 8 != 0)
                        {
                            dataHex += "00";
                        }
                    }

                    String apdu = null;
                    // CBC mode is used only when encryptionMode equals CBC. Every other value
                    // takes the plain encrypt call.
                    if (encryptionMode.Equals(CBC))
                    {
                        apdu = TripleDES_SC.encrypt_CBC(dataHex, dataKey);
                    }

                    else
                    {
                        apdu = TripleDES_SC.encrypt(dataHex, dataKey);
                    }
                    Dictionary<String, Object> values = new Dictionary<String, Object>();

                    values.put("apdu", apdu);
                    // PKCS7 padding encodes its own length, so only zero-filled data also sends
                    // apduLength, the unpadded byte count.
                    if (isPKCS7)
                    {
                        bbDeviceController.sendApdu(values);
                    }
                    else
                    {
                        // The length is that of the original command, not the padded data, so the
                        // padding can be told apart from real bytes.
                        values.put("apduLength", command.Length / 2);
                        bbDeviceController.sendApdu(values);
                    }

                    // The log shows the plaintext command, not the encrypted APDU.
                    appendStatus("Sending:" + command);
                    return;
                }

                // Without encryption, the hex command and its byte count are sent as given, with
                // no padding.
                Dictionary<String, Object> plainValues = new Dictionary<String, Object>();

                plainValues.put("apdu", command);
                plainValues.put("apduLength", command.Length / 2);
                bbDeviceController.sendApdu(plainValues);
            }
            catch (Exception err)
            {
                FirstFloor.ModernUI.App.Log.Log4netHelper.WriteLog(MethodInfo.GetCurrentMethod().Name, "", err);
            }
        }
    }
}
