/*
 * Handles the terminal's web-service work. It fetches and caches the device settings, retrieves
 * the pending transaction, turns swiped, tapped or keyed card data into sale requests, and routes
 * the outcome to the POS and the screens. Settings live in the shared UpdateSettingsResult field
 * and are saved to UpdateSettingsResult.dat; every loader except GetUpdateSettingsResult then
 * calls UpdateSettingsTimeOut to fill defaults and set the SOAP operation timeout.
 * RetrieveTransactionDetails fills TransactionDetails, TotalAmount and curTransactionType, which
 * SwipeCard and KeyedEntry read later, and InitTransactionFlowStatus clears that state between
 * transactions. Keyed card fields are encrypted under a fresh AES key that is wrapped with RSA
 * before sending.
 */
namespace FirstFloor.ModernUI.App
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using Bbpos.BBDevice.ClassicDesktop;
    using FirstFloor.ModernUI.App.Log;
    using FirstFloor.ModernUI.App.PagesFlow;
    using FirstFloor.ModernUI.App.Tools;
    using FirstFloor.ModernUI.App.Tools.JSONAndXMLManager;
    using FirstFloor.ModernUI.App.Tools.SecurityManager;
    using FirstFloor.ModernUI.App.TransactionsWebService;
    using FirstFloor.ModernUI.Windows.Controls;
    using Obdator.Genius.Winform.CommonMethod;
    using Obdator.Genius.Winform.HTTP;
    using Obdator.Genius.Winform.Models;
    using Org.BouncyCastle.Security;

    /// <summary>
    /// Interaction logic for MainWindow.xaml_WebService
    /// </summary>
    public partial class MainWindow : ModernWindow
    {
        /// <summary>
        /// Sets the payment method to gift and the card mode to swipe only before CheckCard is
        /// called, so both are already in place when it runs; the swipe prompt goes to the device
        /// first.
        /// </summary>
        public void useGift()
        {
            ActionDeviceRequestDisplayText("Please Swipe Gift Card", true);
            this.curPaymentMethod = PaymentMethod.PaymentMethodGift;
            this.checkCardMode = CheckCardMode.SWIPE;
            this.CheckCard();
        }

        /// <summary>
        /// Does nothing while closeButton is null, so callers need no guard of their own.
        /// </summary>
        public void SetCloseButtonIsEnabled(bool isEnabled)
        {
            if (this.closeButton != null)
            {
                closeButton.IsEnabled = isEnabled;
            }
        }

        /// <summary>
        /// Returns every per-transaction flag, amount, counter and reference to its idle value so
        /// the next transaction starts from a blank state.
        /// </summary>
        public void InitTransactionFlowStatus()
        {
            Payment.StopScreenTimeout();
            IsTapCard = false;
            IsEmvAuthorized = false;
            // The device's card check is cancelled only while the flow is still waiting for a
            // card. This test must run before the state is set to End below, or the cancel would
            // never be sent.
            if (bbDeviceController != null && ObdatorStatus.CurrenTransactionFlowState == TransactionFlowState.OnWaitingForCard)
            {
                bbDeviceController.cancelCheckCard();
            }
            ObdatorStatus.IsDefaultPaymentType = true;
            TransactionEmvFallbackReason = EmvFallbackReason.NONE;
            this.SetCloseButtonIsEnabled(true);
            ObdatorStatus.CurrenTransactionFlowState = TransactionFlowState.End;
            if (DispatcherTimerScreenTimeOut != null) DispatcherTimerScreenTimeOut.Stop();
            IsTrading = false;
            IsCompleteTransaction = false;
            IsCreditCardSale = false;
            // These flags are kept as the text "false" rather than as booleans, because they are
            // sent as string parameters.
            AdditionalParameters.PaymentDataCaptured = "false";
            AdditionalParameters.RemoveEMVCard = "false";
            CurTransactionResultToPos = null;
            TransactionDetails = null;
            ContinuePayByCardAction = null;
            // All three amounts are cleared together; RetrieveTransactionDetails sets them again
            // for the next transaction.
            TipAmount = 0.00M;
            TotalAmount = 0.00M;
            SubAmount = 0.00M;
            CompleteTransactionCount = 0;
            ObdatorStatus.RunTransactionStatus = TransactionStatus.TransactionStatusNotStart;
            PartialAmountApproved.IsPayResultPage = false;
        }

        /// <summary>
        /// Always asks the server for fresh settings, logs the request and the response, and saves
        /// the result to the cache file. Any exception is logged and swallowed. Unlike the other
        /// loaders, it does not call UpdateSettingsTimeOut afterwards.
        /// </summary>
        public void GetUpdateSettingsResult()
        {
            try
            {
                // Only the hashed serial number is written to the log, although the call below
                // also sends the raw serial.
                Log4netHelper.WriteLog("ObdatorWebService", "UpdateSettings request:", "UpdateSettings", "<SerialNumber>" + UserConfig.SerialNumberSha1 + "</SerialNumber>", null, null);
                UpdateSettingsResult = Obdator.Genius.Winform.HTTP.TransactionsService.UpdateSettings(UserConfig.SerialNumber, UserConfig.SerialNumberSha1);
                Log4netHelper.WriteLog("ObdatorWebService", "server response: ", "UpdateSettingsResponse", null, typeof(UpdateSettingsResult), UpdateSettingsResult);
                DataPersistence dataPersistence = new DataPersistence();
                dataPersistence.SaveSerializeObject("UpdateSettingsResult.dat", UpdateSettingsResult);
            }
            catch (Exception exception)
            {
                var methodName = MethodBase.GetCurrentMethod().Name;
                Log4netHelper.WriteLog(methodName, "", exception);
                return;
            }
        }
        /// <summary>
        /// Returns "" on success, or the first error message from the settings or the transaction
        /// lookup. Any exception, including one from a null reference inside, is turned into the
        /// text "Network failure".
        /// </summary>
        public string RetrieveTransactionDetails()
        {
            try
            {
                ObdatorStatus.CurrenTransactionFlowState = TransactionFlowState.Start;
                // Creating an empty file here makes a missing cache take the same path as an empty
                // one in the length check below.
                if (!File.Exists(UserConfig.UpdateSettingsResultFileName))
                {
                    File.Create(UserConfig.UpdateSettingsResultFileName).Close();
                }
                DataPersistence dataPersistence = new DataPersistence();
                var fileInfo = new System.IO.FileInfo(UserConfig.UpdateSettingsResultFileName);
                // An empty cache forces a fresh settings fetch. Otherwise the settings already in
                // memory are reused unless they belong to a different serial number.
                if (fileInfo.Length <= 0)
                {
                    UpdateSettingsResult = Obdator.Genius.Winform.HTTP.TransactionsService.UpdateSettings(UserConfig.SerialNumber, UserConfig.SerialNumberSha1);
                    dataPersistence.SaveSerializeObject("UpdateSettingsResult.dat", UpdateSettingsResult);
                }
                else
                {
                    // This compares the in-memory settings, not the file contents, against the
                    // configured serial number.
                    if (UpdateSettingsResult.SerialNumber != UserConfig.SerialNumber)
                    {
                        ObdatorStatus.CurrenTransactionFlowState = TransactionFlowState.UpdateSettingsHttpRequest;
                        UpdateSettingsResult = Obdator.Genius.Winform.HTTP.TransactionsService.UpdateSettings(UserConfig.SerialNumber, UserConfig.SerialNumberSha1);
                        dataPersistence.SaveSerializeObject("UpdateSettingsResult.dat", UpdateSettingsResult);
                    }
                }
                // The timeout is applied before the retrieve call, so the host response timeout
                // from these settings already governs that request.
                UpdateSettingsTimeOut();

                // A settings error stops the flow before any transaction is requested.
                if (!string.IsNullOrWhiteSpace(UpdateSettingsResult.ErrorMessage))
                {
                    return UpdateSettingsResult.ErrorMessage;
                }

                ObdatorStatus.CurrenTransactionFlowState = TransactionFlowState.RetrieveTransactionDetailsHttpRequest;
                Log4netHelper.WriteLog("ObdatorWebService", "RetrieveTransactionDetails request:", "RetrieveTransactionDetails", "<SerialNumber>" + UserConfig.SerialNumberSha1 + "</SerialNumber>\r\n      <TransportKey>" + TransportKey + "</TransportKey>\r\n      <AdditionalParameters />", null, null);
                TransactionDetails = Obdator.Genius.Winform.HTTP.TransactionsService.MustangSoapClient.RetrieveTransactionDetails(UserConfig.SerialNumberSha1, TransportKey, new AdditionalRequestParametersForRetrivel());
                Log4netHelper.WriteLog("ObdatorWebService", "server response: ", "RetrieveTransactionDetailsResponse", null, typeof(TransactionToken), TransactionDetails);

                if (!string.IsNullOrWhiteSpace(TransactionDetails.ErrorMessage))
                {
                    return TransactionDetails.ErrorMessage;
                }
                // CurTransactionResultToPos must already exist; if it is null, the exception is
                // caught below and reported as "Network failure".
                CurTransactionResultToPos.ValidationKey = TransactionDetails.ValidationKey;

                // The subtotal starts equal to the total; any tip is kept in TipAmount.
                TotalAmount = TypeConvert.MoneyKeepTwoDecimalsToDecimal(TransactionDetails.Amount);
                SubAmount = TotalAmount;
                // Type names are compared in upper case, so "preauth" maps to "AUTHORIZATION" and
                // "_refund" maps to "REFUND". Any other type passes through exactly as the server
                // sent it.
                curTransactionType = TransactionDetails.TransactionType;
                if (TransactionDetails.TransactionType.ToUpper() == "_REFUND")
                {
                    curTransactionType = "REFUND";
                }
                else if (TransactionDetails.TransactionType.ToUpper() == "PREAUTH")
                {
                    curTransactionType = "AUTHORIZATION";
                }
                // Unlike the type check, this match is case-sensitive: only "Keyed" turns on
                // automatic keyed entry.
                if (TransactionDetails.EntryMode != null && TransactionDetails.EntryMode == "Keyed")
                {
                    isAutoKeyedEntry = true;
                }
                else
                {
                    isAutoKeyedEntry = false;
                }
                if (TransactionDetails != null && !string.IsNullOrWhiteSpace(TransactionDetails.ErrorMessage))
                {
                    return TransactionDetails.ErrorMessage;
                }
                return "";
            }
            catch (Exception)
            {
                return "Network failure";
            }
        }

        /// <summary>
        /// Fills a blank host or screen timeout with "90", then sets the SOAP operation timeout to
        /// the host value in seconds. For example, "" becomes 90 s and "45" stays 45 s. A
        /// non-numeric value makes Convert.ToInt32 throw, and null settings leave everything
        /// unchanged.
        /// </summary>
        public void UpdateSettingsTimeOut()
        {
            if (UpdateSettingsResult == null)
            {
                return;
            }
            UpdateSettingsResult.hostResponseTimeOut = string.IsNullOrWhiteSpace(UpdateSettingsResult.hostResponseTimeOut) ? "90" : UpdateSettingsResult.hostResponseTimeOut;
            UpdateSettingsResult.screenTimeOut = string.IsNullOrWhiteSpace(UpdateSettingsResult.screenTimeOut) ? "90" : UpdateSettingsResult.screenTimeOut;
            Obdator.Genius.Winform.HTTP.TransactionsService.MustangSoapClient.InnerChannel.OperationTimeout = new TimeSpan(0, 0, 0, Convert.ToInt32(UpdateSettingsResult.hostResponseTimeOut));
        }

        /// <summary>
        /// DoEvents lets the busy indicator paint before the worker thread starts loading.
        /// </summary>
        public void ReadSettings()
        {
            this.ActionShowHomeIndicator?.Invoke("Getting setup information,please wait...");
            WpfApplication.DoEvents();

            // The thread is a foreground thread, so the process stays alive until the load
            // finishes or the error path exits.
            Thread thread = new Thread(() =>
            {
                if (!File.Exists(UserConfig.UpdateSettingsResultFileName))
                {
                    File.Create(UserConfig.UpdateSettingsResultFileName).Close();
                }
                DataPersistence dataPersistence = new DataPersistence();
                var fileInfo = new System.IO.FileInfo(UserConfig.UpdateSettingsResultFileName);
                // An empty cache is filled from the server; otherwise the settings are
                // deserialized from the file without any network call.
                if (fileInfo.Length <= 0)
                {
                    try
                    {
                        UpdateSettingsResult = Obdator.Genius.Winform.HTTP.TransactionsService.UpdateSettings(UserConfig.SerialNumber, UserConfig.SerialNumberSha1);
                    }
                    catch (Exception exception)
                    {
                        // On a network failure, the message is shown on the UI thread and then the
                        // whole process exits, because nothing can work without settings.
                        LogHelper.LogHelper.Instance.WriteExceptionLog(exception);
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ModernDialog.ShowMessage("Network failure!", "", MessageBoxButton.OK, false, null);
                        });

                        Environment.Exit(0);
                    }
                    dataPersistence.SaveSerializeObject("UpdateSettingsResult.dat", UpdateSettingsResult);
                }
                else
                {
                    UpdateSettingsResult = (UpdateSettingsResult)dataPersistence.ReadSerializeObject("UpdateSettingsResult.dat");
                }
                // Runs on the worker thread, so the SOAP timeout is set before the indicator is
                // hidden.
                UpdateSettingsTimeOut();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    this.ActionHideHomeIndicator?.Invoke();
                });
            });
            thread.Start();
        }

        /// <summary>
        /// Always fetches fresh settings on a background thread, which cannot keep the process
        /// alive. Both callbacks run on that worker thread, not on the UI thread.
        /// </summary>
        public void UpdateSettings(Action actionSuccess, Action actionFailure)
        {
            (new Thread(() =>
            {
                try
                {
                    if (!File.Exists(UserConfig.UpdateSettingsResultFileName))
                    {
                        File.Create(UserConfig.UpdateSettingsResultFileName).Close();
                    }
                    DataPersistence dataPersistence = new DataPersistence();
                    Log4netHelper.WriteLog("ObdatorWebService", "UpdateSettings request:", "UpdateSettings", "<SerialNumber>" + UserConfig.SerialNumberSha1 + "</SerialNumber>", null, null);
                    UpdateSettingsResult = Obdator.Genius.Winform.HTTP.TransactionsService.UpdateSettings(UserConfig.SerialNumber, UserConfig.SerialNumberSha1);
                    Log4netHelper.WriteLog("ObdatorWebService", "server response: ", "UpdateSettingsResponse", null, typeof(UpdateSettingsResult), UpdateSettingsResult);
                    // A null reply shows the network message but skips the save and the timeout
                    // update, leaving the cache file as it was.
                    if (UpdateSettingsResult == null)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ModernDialog.ShowMessage("Network failure!", "", MessageBoxButton.OK, false, null);
                        });
                    }
                    else
                    {
                        dataPersistence.SaveSerializeObject("UpdateSettingsResult.dat", UpdateSettingsResult);
                        UpdateSettingsTimeOut();
                    }
                    // actionSuccess is invoked even after a null reply; only an exception leads to
                    // actionFailure.
                    actionSuccess?.Invoke();
                }
                catch (Exception exception)
                {
                    var methodName = MethodBase.GetCurrentMethod().Name;
                    Log4netHelper.WriteLog(methodName, "", exception);
                    actionFailure?.Invoke();
                }
            })
            { IsBackground = true }).Start();
        }

        /// <summary>
        /// Chooses how to decrypt the card data from the payment source, then passes two track
        /// strings and an entry type ("proximity" or "magneticstripe") to CreditCardSale.
        /// </summary>
        private void SwipeCard(Dictionary<string, string> decodeData)
        {
            ObdatorStatus.CurrenTransactionFlowState = TransactionFlowState.SwipeCard;
            AdditionalParameters.PaymentDataCaptured = "true";
            ObdatorStatus.RunTransactionStatus = TransactionStatus.TransactionStatusReadCard;
            ActionPaymentVisibleBack.Invoke(false);
            string type = "magneticstripe";
            string[] trackData = null;
            if (curPaymentMethod == PaymentMethod.PaymentMethodAndroidPay || curPaymentMethod == PaymentMethod.PaymentMethodApplePaySale)
            {
                // Wallet taps without either track-2-equivalent key are decrypted as TLV data, and
                // the track is taken from tag 9F6B.
                if (!decodeData.Keys.Contains("track2EqKsn") && !decodeData.Keys.Contains("encTrack2Eq"))
                {
                    string decryptedTlv = ProcessPaymentHelper.DecryptTLVData(decodeData)[0];
                    var tlvList = TLVParser.parse(decryptedTlv);
                    string tagEqTrack = "";
                    // If a tag appears more than once, the last occurrence wins.
                    foreach (var item in tlvList)
                    {
                        if (item.tag == "9F6B")
                        {
                            tagEqTrack = item.value;
                        }
                    }
                    string[] eqTrackData = EmvSwipeDecrypt.eqTrack2ToTrackData(tagEqTrack);
                    // Both track slots receive the same derived first element.
                    trackData = new string[] { eqTrackData[0], eqTrackData[0] };
                }
                // When track2EqKsn is present, the tapped-data decryption result replaces anything
                // set above.
                if (decodeData.Keys.Contains("track2EqKsn"))
                {
                    trackData = ProcessPaymentHelper.DecryptTappedEncData(decodeData);
                }
                type = "proximity";
            }
            else if (emvRefund)
            {
                // EMV refunds take their track from TLV tag 57 instead of 9F6B.
                string decryptedTlv = ProcessPaymentHelper.DecryptTLVData(decodeData)[0];
                var tlvList = TLVParser.parse(decryptedTlv);
                string tagEqTrack = "";
                foreach (var item in tlvList)
                {
                    if (item.tag == "57")
                    {
                        tagEqTrack = item.value;
                    }
                }
                string[] eqTrackData = EmvSwipeDecrypt.eqTrack2ToTrackData(tagEqTrack);
                trackData = new string[] { eqTrackData[0], eqTrackData[0] };
            }
            else
            {
                type = "magneticstripe";
                trackData = ProcessPaymentHelper.DecryptSwipeEncData(decodeData);
            }

            this.CreditCardSale(trackData[0], trackData[1], type, TransportKey, false, this.curPaymentMethod, TipAmount.ToString());
        }

        /// <summary>
        /// Sends the keyed sale, builds the result for the POS, maps the transaction type, and then
        /// chooses the signature, partial-approval or result screen. It is called off the UI
        /// thread, so screens are opened through the Dispatcher.
        /// </summary>
        public void KeyedEntry(Dictionary<string, string> cardInfo)
        {
            ActionDeviceRequestDisplayText("PLEASE WAIT", true);
            var paymentMethod = "";
            // The payment method is "GIFT_SELECTED" only for an InitiateKeyedEntry action with
            // PaymentType GIFT. The empty string otherwise makes KeyedEntrySale use
            // "MANUAL_KEYED".
            if (InitiateKeyedEntryRequestParameter["Action"].Value == "InitiateKeyedEntry" && InitiateKeyedEntryRequestParameter.Contains("PaymentType") && InitiateKeyedEntryRequestParameter["PaymentType"].Value == "GIFT")
            {
                paymentMethod = "GIFT_SELECTED";
            }
            var response = this.KeyedEntrySale(paymentMethod, TransportKey, cardInfo["accountNumber"], cardInfo["expDate"], cardInfo["cvv"], cardInfo["zipCode"], TipAmount.ToString());
            bool includeHealthCare = true;
            // The health-care flag passed to TransactionResult is set only for a healthcare total
            // above zero.
            if (TransactionDetails.HealthCareAmountDetails.HealthCareTotalAmount > decimal.Zero)
            {
                includeHealthCare = true;
            }
            else
            {
                includeHealthCare = false;
            }
            Obdator.Genius.Winform.Models.TransactionResult transactionResult = new Obdator.Genius.Winform.Models.TransactionResult(null, response, includeHealthCare);
            CurTransactionResultToPos = transactionResult;
            CurTransactionResultToPos.ValidationKey = TransactionDetails.ValidationKey;
            // Server type names are translated to the names the POS expects: FORCESALE becomes
            // FORCE, LEVEL2SALE becomes SALE, and REFUND and AUTHORIZATION stay the same.
            if (curTransactionType != null && curTransactionType == "REFUND")
            {
                CurTransactionResultToPos.TransactionType = "REFUND";
            }
            else if (curTransactionType != null && curTransactionType == "AUTHORIZATION")
            {
                CurTransactionResultToPos.TransactionType = "AUTHORIZATION";
            }
            else if (curTransactionType != null && curTransactionType == "FORCESALE")
            {
                CurTransactionResultToPos.TransactionType = "FORCE";
            }
            else if (curTransactionType != null && curTransactionType == "LEVEL2SALE")
            {
                CurTransactionResultToPos.TransactionType = "SALE";
            }
            else
            {
                CurTransactionResultToPos.TransactionType = curTransactionType;
            }
            CurTransactionResultToPos.AdditionalParameters.KeyedDetails = new Obdator.Genius.Winform.Models.KeyedDetails();
            // The expiry date is stored without its slash; for example, "12/27" becomes "1227".
            CurTransactionResultToPos.AdditionalParameters.KeyedDetails.ExpirationDate = cardInfo["expDate"].Replace("/", "");
            CurTransactionResultToPos.AdditionalParameters.KeyedDetails.AvsStreetZipCode = cardInfo["zipCode"];
            // The CV and AVS results are left empty when the response carries no keyed details.
            CurTransactionResultToPos.AdditionalParameters.KeyedDetails.CvResponse = response.AdditionalParameters.KeyedDetails == null ? "" : response.AdditionalParameters.KeyedDetails.CvResponse;
            CurTransactionResultToPos.AdditionalParameters.KeyedDetails.AvsResponse = response.AdditionalParameters.KeyedDetails == null ? "" : response.AdditionalParameters.KeyedDetails.AvsResponse;
            var signatureLimit = UpdateSettingsResult.OptionalSettings.ToList().Find(p => p.Key == "signature_limit").Value;
            if (response.Status == StatusType.APPROVED)
            {
                // A signature is needed only when the server asks for one and the total is
                // strictly above the limit. With a limit of "25", a total of 30 needs a signature
                // and a total of 25 does not.
                if (response.AdditionalParameters.SignatureRequired && TotalAmount > Convert.ToDecimal(signatureLimit))
                {
                    // An approved amount below the total means a partial approval. The flag tells
                    // the partial-approval page whether a signature step follows.
                    if (Convert.ToDecimal(CurTransactionResultToPos.AmountApproved) < TotalAmount)
                    {
                        isPartialAmountApprovedNeedSignature = true;
                        base.Dispatcher.Invoke(new Action(() =>
                        {
                            this.ShowPartialApproved();
                        }));
                    }
                    else
                    {
                    ObdatorStatus.RunTransactionStatus = TransactionStatus.TransactionStatusStartApprovedButNotSignuare;
                    base.Dispatcher.Invoke(new Action(() =>
                    {
                        this.ShowSignature();
                    }));
                    }
                    // Returns before any POS response is written in this method; the signature and
                    // partial-approval paths do not call ResponseWriteJSONOrXMLToPos here.
                    return;
                }
                else
                {
                    if (Convert.ToDecimal(CurTransactionResultToPos.AmountApproved) < TotalAmount)
                    {
                        isPartialAmountApprovedNeedSignature = false;
                        base.Dispatcher.Invoke(new Action(() =>
                        {
                            this.ShowPartialApproved();
                        }));
                    }
                    else
                    {
                        // A full approval without a signature writes the response to the POS first
                        // and only then shows the result page.
                        this.ResponseWriteJSONOrXMLToPos(this.CurTransactionResultToPos, this.FlowResponse, this.FlowRequestParameter);
                        base.Dispatcher.Invoke(new Action(() =>
                        {
                            this.ShowPayResult();
                        }));
                    }
                }
            }
            else
            {
                // Any status other than APPROVED is reported to the POS straight away, with no
                // signature or partial step.
                this.ResponseWriteJSONOrXMLToPos(this.CurTransactionResultToPos, this.FlowResponse, this.FlowRequestParameter);
                base.Dispatcher.Invoke(new Action(() =>
                {
                    this.ShowPayResult();
                }));
            }
        }


        /// <summary>
        /// Builds the encrypted keyed-card request and sends it synchronously over the SOAP client.
        /// A new AES-256 key, a 16-byte IV and a 16-byte validation prefix are drawn from
        /// SecureRandom on every call, so no key material is reused across sales.
        /// </summary>
        public KeyedCreditCardSaleResult KeyedEntrySale(string paymentMethod, string transKey, string accountNumber, string expDate, string cardSecCode, string zipCode, string tip)
        {
            SecureRandom secureRandom = new SecureRandom();
            byte[] aesKey = new byte[32];
            byte[] aesIv = new byte[16];
            byte[] validationPrefix = new byte[16];
            secureRandom.NextBytes(aesKey);
            secureRandom.NextBytes(aesIv);
            secureRandom.NextBytes(validationPrefix);

            // The AES key and IV travel as one 48-byte block (32 + 16) wrapped with the RSA key
            // in key_0900.pem. KeyIdentifier below must name that same key.
            string encryptionKey = Convert.ToBase64String(RSAOperation.Encrypt(concat(aesKey, aesIv), "key_0900.pem"));

            // The validation plaintext is the 16 random prefix bytes followed by the transport key
            // bytes. Each card field after it is encrypted separately under the same key and IV.
            string encryptionValidation = Convert.ToBase64String(AESServer.aes256cbcEncrypt(concat(validationPrefix, Encoding.Default.GetBytes(transKey)), aesKey, aesIv));
            // Encoding.Default is the system's active code page, so the plaintext bytes depend on
            // the machine's settings.
            string encryptedAccountNumber = Convert.ToBase64String(AESServer.aes256cbcEncrypt(Encoding.Default.GetBytes(accountNumber), aesKey, aesIv));
            // The slash is removed before encryption, so "12/27" is encrypted as "1227".
            var expDateDigits = expDate.Replace("/", "");
            string encryptedExpirationDate = Convert.ToBase64String(AESServer.aes256cbcEncrypt(Encoding.Default.GetBytes(expDateDigits), aesKey, aesIv));
            string encryptedCardSecurityCode = Convert.ToBase64String(AESServer.aes256cbcEncrypt(Encoding.Default.GetBytes(cardSecCode), aesKey, aesIv));
            string encryptedAvsStreetZipCode = Convert.ToBase64String(AESServer.aes256cbcEncrypt(Encoding.Default.GetBytes(zipCode), aesKey, aesIv));

            var indicatorType = "";
            // An empty payment method means a plain manual entry; any other value, such as
            // "GIFT_SELECTED", is sent as the indicator type unchanged.
            if (paymentMethod == "")
            {
                indicatorType = "MANUAL_KEYED";
            }
            else
            {
                indicatorType = paymentMethod;
            }

            // For a 16-digit number, the clear number keeps digits 1 to 6, replaces digits 7 to 12
            // with six zeros, and keeps digits 13 to 16, so its length stays 16. A number shorter
            // than 12 characters makes Substring throw.
            var first6Digits = accountNumber.Substring(0, 6);
            var lastDigits = accountNumber.Substring(12);
            var maskedCardNumber = first6Digits + "000000" + lastDigits;
            KeyedCreditRequest request = new KeyedCreditRequest
            {
                AccountNumber = maskedCardNumber,
                KeyIdentifier = 900,
                EncryptionKey = encryptionKey,
                EncryptionValidation = encryptionValidation,
                EncryptedAccountNumber = encryptedAccountNumber,
                EncryptedExpirationDate = encryptedExpirationDate,
                EncryptedCardSecurityCode = encryptedCardSecurityCode,
                EncryptedAvsStreetZipCode = encryptedAvsStreetZipCode
            };

            MustangSoapClient client = TransactionsService.MustangSoapClient;
            AdditionalRequestParametersWithExtraData parameters = new AdditionalRequestParametersWithExtraData();
            parameters.TipAmount = tip;
            parameters.IndicatorType = indicatorType;
            ObdatorStatus.CurrenTransactionFlowState = TransactionFlowState.KeyedCreditCardSaleHttpRequest;
            // In production mode, the progress bar shows a generic message instead of the
            // technical one.
            PaymentVisibleProgressBarEvent?.Invoke(true, UserConfig.ProductionMode ? "Processing..." : "Sending Keyed credit sale request to server");
            // The logged request carries only the masked number and the encrypted fields, so no
            // clear card data reaches the log.
            Log4netHelper.WriteLog("ObdatorWebService", "KeyedCreditCardSale request:", "KeyedCreditCardSale", "<SerialNumber>" + UserConfig.SerialNumberSha1 + "</SerialNumber>\r\n      <TransportKey>" + transKey + "</TransportKey>\r\n      " + XmlUtil.XmlContent(XmlUtil.ObjectToXmlSerializer(request, true)) + "\r\n      " + XmlUtil.XmlContent(XmlUtil.ObjectToXmlSerializer(parameters, true)) + "", null, null);
            KeyedCreditCardSaleResult result = client.KeyedCreditCardSale(UserConfig.SerialNumberSha1, transKey, request, parameters);
            Log4netHelper.WriteLog("ObdatorWebService", "server response: ", "KeyedCreditCardSaleResponse", null, typeof(KeyedCreditCardSaleResult), result);
            PaymentVisibleProgressBarEvent?.Invoke(false, null);
            Console.WriteLine(result);
            return result;
        }

        /// <summary>
        /// Returns a new array with a's bytes followed by b's; for example, a 32-byte key and a
        /// 16-byte IV give a 48-byte block. A null argument throws.
        /// </summary>
        public static byte[] concat(byte[] a, byte[] b)
        {
            int aLen = a.Length;
            int bLen = b.Length;
            byte[] c = new byte[(aLen + bLen)];
            Array.Copy(a, 0, c, 0, aLen);
            Array.Copy(b, 0, c, aLen, bLen);
            return c;
        }

    }
}
