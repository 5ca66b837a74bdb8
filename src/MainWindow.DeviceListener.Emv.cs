/*
 * Handles the card reader SDK's callbacks for a chip-card payment. Most of them only write the
 * event to the status log through setStatus. The ones that carry a payment also update shared
 * state on mainForm: onRequestSetAmount, onRequestSelectApplication, onRequestOnlineProcess,
 * onRequestFinalConfirm, onReturnBatchData and onReturnReversalData. onRequestOnlineProcess
 * decrypts the card data, authorizes it with the server and sets mainForm.isOnLineApproved and
 * fields of mainForm.CurTransactionResultToPos. onReturnBatchData and onReturnReversalData later
 * pass those values into a new TransactionResult. Wallet payment methods and refunds leave the
 * authorization path early, and onRequestDisplayText sets the fallback flags used when a chip read
 * fails.
 */
using FirstFloor.ModernUI.App.Models;
using FirstFloor.ModernUI.App.Tools.SecurityManager;
using FirstFloor.ModernUI.App.TransactionsWebService;
using FirstFloor.ModernUI.Windows.Controls;
using Org.BouncyCastle.Utilities.Encoders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using FirstFloor.ModernUI.App.Tools;
using Bbpos.BBDevice.ClassicDesktop;
using System.Text;

namespace FirstFloor.ModernUI.App
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ModernWindow
    {
        partial class MyBBDeviceControllerListener : BBDeviceControllerListener
        {

            /// <summary>
            /// Receives the batch TLV at the end of a chip transaction, logs its tags, and decrypts
            /// it. It then rebuilds CurTransactionResultToPos from the decrypted tags and sends the
            /// EMV completion to the server. Any exception in these steps goes to
            /// ExceptionTransaction instead of back to the SDK.
            /// </summary>
            public void onReturnBatchData(string tlv)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnBatchData]");

                // These flow-state markers are set before the wallet check below, so they are
                // recorded for every payment method, including the ones that return early.
                ObdatorStatus.CurrenTransactionFlowState = TransactionFlowState.OnReturnBatchData;
                ObdatorStatus.CurrentBbDeviceControllerListenerStatus = BBDeviceControllerListenerStatus.OnReturnBatchData;

                // For the PaymentMethodApplePaySale and PaymentMethodAndroidPay methods, the batch
                // data is not decrypted and no completion is sent.
                if (mainForm.curPaymentMethod == PaymentMethod.PaymentMethodApplePaySale || mainForm.curPaymentMethod == PaymentMethod.PaymentMethodAndroidPay)
                    return;

                try
                {
                    String batchInfo = "Batch data: " + Environment.NewLine;

                    Dictionary<String, String> tags = BBDeviceController.decodeTlv(tlv);
                    List<String> keys = tags.Keys.ToList();
                    // The keys are sorted so the logged listing comes out in a stable order.
                    keys.Sort();

                    foreach (String key in keys)
                    {
                        // A key is skipped only when it contains a lowercase letter and its
                        // uppercase form is also present. For example, with both "5a" and "5A"
                        // only "5A" is logged, while a lone "5a" is still logged.
                        if (!Regex.Match(key, ".*[a-z].*").Success || !tags.ContainsKey(key.ToUpper()))
                        {
                            String value = tags.get(key);
                            batchInfo += key + ": " + value + Environment.NewLine;
                        }

                    }
                    setStatus(batchInfo);

                    // The raw tags, not the filtered listing, go to decryption, so the
                    // duplicate-case filter above affects only the log.
                    var decryptedTlv = ProcessPaymentHelper.DecryptBatchData(tags);

                    var decryptedTags = BBDeviceController.decodeTlv(decryptedTlv);

                    // The validation key is stored on the existing result first, because that
                    // object is handed to the TransactionResult constructor as the previous result
                    // on the next line.
                    mainForm.CurTransactionResultToPos.ValidationKey = mainForm.TransactionDetails.ValidationKey;
                    // isOnLineApproved holds "true" only when onRequestOnlineProcess saw an
                    // APPROVED status; otherwise it holds the empty string set there.
                    mainForm.CurTransactionResultToPos = new Obdator.Genius.Winform.Models.TransactionResult(decryptedTags, mainForm.CurTransactionResultToPos, mainForm.isOnLineApproved);

                    // Shows the progress indicator while the completion call runs, with a generic
                    // text when UserConfig.ProductionMode is set.
                    PaymentVisibleProgressBarEvent?.Invoke(true, UserConfig.ProductionMode ? "Processing..." : "Sending Emv complete to server");

                    Console.WriteLine(mainForm.EMVComplete(mainForm.TransportKey, decryptedTlv, UserConfig.SerialNumberSha1));

                    PaymentVisibleProgressBarEvent?.Invoke(false, null);

                    // The counter is guarded by completeTransactionLock because
                    // mainForm.CompleteTransactionCount is shared state. CompleteTransaction runs
                    // only on the increment that makes it exactly 2, and the counter is reset to 0
                    // before that call. Starting from 0, this callback alone brings it only to 1.
                    lock (MainWindow.completeTransactionLock)
                    {
                        mainForm.CompleteTransactionCount = mainForm.CompleteTransactionCount + 1;
                        if (mainForm.CompleteTransactionCount == 2)
                        {
                            mainForm.CompleteTransactionCount = 0;
                            mainForm.CompleteTransaction();
                        }
                    }
                }
                catch (Exception e)
                {
                    mainForm.ExceptionTransaction(e, true, true);
                }


            }

            /// <summary>
            /// Logs and decrypts the reversal TLV and keeps the decrypted text in
            /// _decryptedReversalTlv. It rebuilds CurTransactionResultToPos from those tags. This
            /// method has no try/catch, so an exception from decoding or decryption leaves it.
            /// </summary>
            public void onReturnReversalData(string tlv)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnReversalData]");

                String reversalInfo = "Reversal data: " + Environment.NewLine;

                Dictionary<String, String> tags = BBDeviceController.decodeTlv(tlv);
                List<String> keys = tags.Keys.ToList();
                keys.Sort();

                foreach (String key in keys)
                {
                    if (!Regex.Match(key, ".*[a-z].*").Success || !tags.ContainsKey(key.ToUpper()))
                    {
                        String value = tags.get(key);
                        reversalInfo += key + ": " + value + Environment.NewLine;
                    }

                }
                setStatus(reversalInfo);

                // The decrypted reversal text is kept in a field, not a local, so it stays
                // available after this callback returns.
                _decryptedReversalTlv = ProcessPaymentHelper.DecryptReversalData(tags);

                var decryptedTags = BBDeviceController.decodeTlv(_decryptedReversalTlv);

                mainForm.CurTransactionResultToPos = new Obdator.Genius.Winform.Models.TransactionResult(decryptedTags, mainForm.CurTransactionResultToPos, mainForm.isOnLineApproved);

                // The card-removal step runs only when the stored SDK result is
                // TRANSACTION_TERMINATED and decryption produced a non-null TLV.
                if (_currentTransactionResult == Bbpos.BBDevice.ClassicDesktop.TransactionResult.TRANSACTION_TERMINATED)
                {
                    if (_decryptedReversalTlv != null)
                    {
                        IccCardRemove();
                    }
                }
            }

            public void onReturnAmountConfirmResult(Boolean isConfirmed)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnAmountConfirmResult]");

                if (isConfirmed)
                {
                    setStatus("Amount confirmed");
                }
                else
                {
                    setStatus("Amount canceled");
                }
            }

            /// <summary>
            /// Logs the PIN entry outcome. Only ENTERED with a non-null data dictionary logs the
            /// encrypted PIN block, KSN, random number and encrypted working key. The other
            /// outcomes only log a message, and an outcome not listed in the switch logs nothing
            /// beyond the callback line.
            /// </summary>
            public void onReturnPinEntryResult(PinEntryResult pinEntryResult, Dictionary<string, string> data)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnPinEntryResult]");

                switch (pinEntryResult)
                {
                    case PinEntryResult.ENTERED:
                        setStatus("PIN entered");
                        if (data != null)
                        {
                            String epb = data.get("epb");
                            String ksn = data.get("ksn");
                            String randomNumber = data.get("randomNumber");
                            String encWorkingKey = data.get("encWorkingKey");
                            setStatus("EPB: " + epb);
                            setStatus("KSN: " + ksn);
                            setStatus("Random Number : " + randomNumber);
                            setStatus("Encrypted Working Key : " + encWorkingKey);
                        }
                        break;
                    case PinEntryResult.BYPASSED:
                        setStatus("PIN bypassed");
                        break;
                    case PinEntryResult.CANCEL:
                        setStatus("PIN canceled");
                        break;
                    case PinEntryResult.TIMEOUT:
                        setStatus("PIN timeout");
                        break;
                    case PinEntryResult.INCORRECT_LENGTH:
                        setStatus("Wrong PIN length");
                        break;
                    case PinEntryResult.INCORRECT_PIN:
                        setStatus("Incorrect PIN");
                        break;
                }
            }

            public void onReturnPrintResult(PrintResult printerResult)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnPrintResult]");
                setStatus("" + printerResult);
            }

            /// <summary>
            /// Logs the amounts entered on the reader and copies the amount and cashback strings
            /// onto mainForm unchanged, without parsing them.
            /// </summary>
            public void onReturnAmount(Dictionary<string, string> data)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnAmount]");

                String amount = data.get("amount");
                String cashbackAmount = data.get("cashbackAmount");
                String currencyCode = data.get("currencyCode");
                setStatus("Amount: " + amount);
                setStatus("Cashback Amount" + cashbackAmount);
                setStatus("Currency Code: " + currencyCode);
                mainForm.amount = amount;
                mainForm.cashbackAmount = cashbackAmount;
            }

            public void onReturnUpdateTerminalSettingResult(TerminalSettingStatus terminalSettingStatus)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnUpdateTerminalSettingResult]");
                setStatus("" + terminalSettingStatus);
            }

            public void onReturnReadTerminalSettingResult(TerminalSettingStatus terminalSettingStatus, string value)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnReadTerminalSettingResult]");
                setStatus("" + terminalSettingStatus);
                if (terminalSettingStatus == TerminalSettingStatus.SUCCESS)
                {
                    setStatus("Value: " + value);
                }
            }

            public void onReturnEnableInputAmountResult(Boolean isSuccess)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnEnableInputAmountResult]");
                if (isSuccess)
                {
                    setStatus("Enable input amount success");
                }
                else
                {
                    setStatus("Enable input amount fail");
                }
            }

            public void onReturnDisableInputAmountResult(Boolean isSuccess)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnDisableInputAmountResult]");
                if (isSuccess)
                {
                    setStatus("Disable input amount success");
                }
                else
                {
                    setStatus("Disable input amount fail");
                }
            }

            public void onReturnPhoneNumber(PhoneEntryResult phoneEntryResult, string phoneNumber)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnPhoneNumber]");

                switch (phoneEntryResult)
                {
                    case PhoneEntryResult.ENTERED:
                        setStatus("Phone entered: " + phoneNumber);
                        break;
                    case PhoneEntryResult.TIMEOUT:
                        setStatus("Timeout");
                        break;
                    case PhoneEntryResult.CANCEL:
                        setStatus("Cancel");
                        break;
                    case PhoneEntryResult.INCORRECT_LENGTH:
                        setStatus("Wrong length");
                        break;
                    case PhoneEntryResult.BYPASSED:
                        setStatus("Bypass");
                        break;
                }
            }

            /// <summary>
            /// Parses the card data TLV into a list and logs each tag and value. When the tag,
            /// uppercased, is in TLVDescription.TLV_TABLE, it also logs the tag's name. A value is
            /// also decoded to ASCII when its format starts with "ans" or its tag is 84. A blank
            /// status line separates the entries.
            /// </summary>
            public void onReturnEmvCardDataResult(Boolean isSuccess, string tlv)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnEmvCardDataResult]");

                if (isSuccess)
                {
                    setStatus("EMV card data result:");

                    List<TLV> tlvList = TLVParser.parse(tlv);

                    for (int i = 0; i < tlvList.Count; i++)
                    {
                        TLV tlvEntry = tlvList[i];
                        // The tag is uppercased before the lookup, so a lowercase tag still finds
                        // its description.
                        TLVDescription description = TLVDescription.TLV_TABLE.get(tlvEntry.tag.ToUpper());
                        setStatus(tlvEntry.tag + " : " + tlvEntry.value);
                        if (description != null)
                        {
                            setStatus("Name: " + description.name);
                            if (description.format.StartsWith("ans") || description.tag.Equals("84", StringComparison.OrdinalIgnoreCase))
                            {
                                setStatus("ASCII: " + UtilsData.hexString2AsciiString(tlvEntry.value) + Environment.NewLine);
                            }
                        }
                        setStatus("");
                    }
                }
                else
                {
                    setStatus("Get EMV card data failed");
                }
            }

            public void onReturnEmvCardNumber(Boolean isSuccess, string cardNumber)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnEmvCardNumber]");

                if (isSuccess)
                {
                    setStatus("Emv card number result");
                    setStatus("PAN : " + cardNumber);
                }
                else
                {
                    setStatus("Emv card number failed");
                }
            }

            public void onReturnPowerOnIccResult(Boolean isSuccess, string ksn, string atr, int atrLength)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnPowerOnIccResult]");

                if (isSuccess)
                {
                    setStatus("Power on ICC Success");
                    setStatus("KSN: " + ksn);
                    setStatus("ATR:" + atr);
                    setStatus("ATR Length:" + atrLength);
                }
                else
                {
                    setStatus("Power on ICC Failed");
                }
            }

            public void onReturnPowerOffIccResult(Boolean isSuccess)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnPowerOffIccResult]");

                if (isSuccess)
                {
                    setStatus("Power off ICC Success");
                }
                else
                {
                    setStatus("Power off ICC Failed");
                }
            }

            /// <summary>
            /// Reads the APDU length and data from the SDK dictionary and forwards them to
            /// mainForm.handleApduResult.
            /// </summary>
            public void onReturnApduResult(Boolean isSuccess, Dictionary<String, Object> data)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnApduResult]");

                try
                {
                    string apdu = "";
                    int apduLength = 0;
                    // The length may come as a string or an int; any other type, or a missing key,
                    // leaves it at 0. A string that is not a number makes Convert.ToInt32 throw,
                    // and the catch below logs that.
                    if (data != null && data.ContainsKey("apduLength") && data.get("apduLength") is String)
                    {
                        apduLength = Convert.ToInt32((String)data.get("apduLength"));
                    }
                    else if (data != null && data.ContainsKey("apduLength") && data.get("apduLength") is int)
                    {
                        apduLength = (int)data.get("apduLength");
                    }

                    // handleApduResult is not called at all when the "apdu" key is missing, even
                    // when isSuccess is true.
                    if (data != null && data.ContainsKey("apdu"))
                    {

                        apdu = (String)data.get("apdu");
                        mainForm.handleApduResult(isSuccess, apdu, apduLength);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are only logged under this method's name and are not rethrown to
                    // the SDK.
                    FirstFloor.ModernUI.App.Log.Log4netHelper.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().Name, "", ex);
                }
            }

            /// <summary>
            /// Picks the card application without asking the user. With zero or one application it
            /// selects index 0. Otherwise it takes the first name containing "CREDIT". Failing
            /// that, it takes the first name containing "DEBIT" but neither "US DEBIT" nor "US
            /// MAESTRO", and failing both it takes index 0.
            /// </summary>
            public void onRequestSelectApplication(List<String> appList)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onRequestSelectApplication]");

                if (appList.Count == 1 || appList.Count == 0)
                {
                    mainForm.bbDeviceController.selectApplication(0);
                }
                else
                {
                    // Maps the chosen name back to its index in appList. For ["US DEBIT", "VISA
                    // DEBIT"] no name contains "CREDIT", and "US DEBIT" is excluded, so index 1 is
                    // selected.
                    Action<string> autoSelect = new Action<string>((value) =>
                    {
                        int index = appList.IndexOf(value);

                        mainForm.bbDeviceController.selectApplication(index);
                    });

                    // Contains is case-sensitive, so a name such as "Credit" does not match here.
                    var credit16BytesApp = appList.FirstOrDefault(p => p.Contains("CREDIT"));
                    if (credit16BytesApp != null)
                    {
                        autoSelect(credit16BytesApp);
                        return;
                    }


                    var debit16BytesApp = appList.FirstOrDefault(p => p.Contains("DEBIT") && (!p.Contains("US DEBIT") && !p.Contains("US MAESTRO")));

                    if (debit16BytesApp != null)
                    {
                        autoSelect(debit16BytesApp);
                        return;
                    }
                    mainForm.bbDeviceController.selectApplication(0);
                }
            }

            public void onRequestSetAmount()
            {
                try
                {
                    setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onRequestSetAmount]");

                    // Sends TotalAmount with a fixed cashback of "0.00", the fixed currency code
                    // "840" and a GOODS transaction type.
                    mainForm.bbDeviceController.setAmount(TotalAmount.ToString(), "0.00", "840",
                            Bbpos.BBDevice.ClassicDesktop.TransactionType.GOODS, new CurrencyCharacter[] { CurrencyCharacter.DOLLAR });
                }
                catch (Exception e)
                {
                    mainForm.ExceptionTransaction(e, true, true);
                }
            }

            public void onRequestPinEntry(PinEntrySource pinEntrySource)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onRequestPinEntry]");
                setStatus("PIN entry source: " + pinEntrySource);
                if (pinEntrySource == PinEntrySource.KEYPAD)
                {
                    setStatus("Enter PIN:");
                }
            }

            /// <summary>
            /// Handles the reader's request for online authorization. Wallet methods store a
            /// deferred action and show the tip prompt. Refunds record the card data and answer
            /// with a null result. Every other payment is decrypted and sent to EMVAuthor, and the
            /// server's reply is returned to the reader as a TLV string.
            /// </summary>
            public void onRequestOnlineProcess(String tlv)
            {
                ObdatorStatus.CurrenTransactionFlowState = TransactionFlowState.OnRequestOnlineProcess;
                ObdatorStatus.CurrentBbDeviceControllerListenerStatus = BBDeviceControllerListenerStatus.OnRequestOnlineProcess;

                try
                {
                    setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onRequestOnlineProcess]");

                    String tlvInfo = "Online process requested" + Environment.NewLine;
                    Dictionary<String, String> decodeData = BBDeviceController.decodeTlv(tlv);
                    // When tag 70 is present, its value is decoded and replaces the whole
                    // dictionary, so only the tags nested inside 70 are used from here on.
                    if (decodeData.Keys.Contains("70"))
                    {
                        decodeData = BBDeviceController.decodeTlv(decodeData.get("70"));
                    }
                    List<String> keys = decodeData.Keys.ToList();
                    keys.Sort();
                    foreach (String key in keys)
                    {
                        if (!Regex.Match(key, ".*[a-z].*").Success || !decodeData.ContainsKey(key.ToUpper()))
                        {
                            String value = decodeData[key];
                            tlvInfo += key + ": " + value + Environment.NewLine;
                        }
                    }
                    setStatus(tlvInfo);

                    if (mainForm.curPaymentMethod == PaymentMethod.PaymentMethodApplePaySale || mainForm.curPaymentMethod == PaymentMethod.PaymentMethodAndroidPay)
                    {
                        // For wallet payments nothing is sent to the reader now. ShowTip is shown
                        // first, and ContinuePayByCardAction later records the card data and sends
                        // a null online result.
                        ContinuePayByCardAction = () =>
                        {
                            mainForm.SwipeCard(decodeData);
                            mainForm.isApplePayStartEMV = true;
                            mainForm.bbDeviceController.sendOnlineProcessResult(null);
                        };
                        mainForm.ShowTip();
                        return;
                    }
                    else if (mainForm.curTransactionType == "REFUND")
                    {
                        // A refund runs the card-data step right away and answers the reader with
                        // a null result, so no EMVAuthor call is made.
                        ContinuePayByCardAction = () =>
                        {
                            mainForm.SwipeCard(decodeData);
                        };

                        ContinuePayByCardAction?.Invoke();
                        mainForm.bbDeviceController.sendOnlineProcessResult(null);
                        return;
                    }


                    String[] emvData = ProcessPaymentHelper.DecryptTLVData(decodeData);
                    // Resets the approval flag before authorizing, so a failed or non-approved
                    // call leaves it at the empty string that onReturnBatchData reads.
                    mainForm.isOnLineApproved = "";

                    PaymentVisibleProgressBarEvent?.Invoke(true, UserConfig.ProductionMode ? "Processing..." : "Sending Emv Request to server");
                    // The call is made with "CONTACT", the current TipAmount and "0" as arguments.
                    // IsEmvAuthorized is set only after this returns, so an exception here leaves
                    // it unchanged and goes to ExceptionTransaction.
                    EmvAuthorizeResult emvAuthorizeResult = mainForm.EMVAuthor(mainForm.TransportKey, emvData, "CONTACT", TipAmount.ToString(), "0", UserConfig.SerialNumberSha1);
                    mainForm.IsEmvAuthorized = true;
                    PaymentVisibleProgressBarEvent?.Invoke(false, null);

                    mainForm.CurTransactionResultToPos.Token = emvAuthorizeResult.Token;
                    mainForm.CurTransactionResultToPos.AuthorizationCode = emvAuthorizeResult.AuthorizationCode;
                    mainForm.CurTransactionResultToPos.ErrorMessage = emvAuthorizeResult.ErrorMessage;
                    mainForm.CurTransactionResultToPos.AmountApproved = emvAuthorizeResult.AmountApproved;
                    if (emvAuthorizeResult.TransactionDate != null)
                    {
                        // Text after the first '.' is dropped before Convert.ToDateTime parses the
                        // value. The result is formatted as month/day/year with a 12-hour time,
                        // and two culture-specific day-period markers are replaced with AM and PM.
                        mainForm.CurTransactionResultToPos.TransactionDate = (String.Format("{0:M/d/yyyy h:mm:ss tt}", Convert.ToDateTime(emvAuthorizeResult.TransactionDate.
                        Split('.')[0]))).Replace("上午", "AM").Replace("下午", "PM");
                    }
                    mainForm.CurTransactionResultToPos.ValidationKey = emvAuthorizeResult.ValidationKey;

                    // The status comparison is case-insensitive because of ToUpper, so "approved"
                    // also counts.
                    if (emvAuthorizeResult.Status.ToUpper() == "APPROVED")
                    {
                        mainForm.isOnLineApproved = "true";
                    }
                    string tlvDataBase64 = emvAuthorizeResult.AdditionalParameters.TlvData;

                    StringBuilder sb = new StringBuilder();

                    string tlvDataHex = "";
                    // The server returns its TLV data as Base64; it is converted to a hex string
                    // for the reader, and null or empty data leaves the hex string empty.
                    if (tlvDataBase64 != "" && tlvDataBase64 != null)
                    {
                        tlvDataHex = UtilsData.toHexString(Base64.Decode(tlvDataBase64));
                    }

                    // The check is a plain substring search for "8A02" anywhere in the hex string.
                    // When it matches, the server's TLV is sent unchanged; otherwise an 8A entry
                    // and, when possible, an 89 entry are appended.
                    if (tlvDataHex.Contains("8A02"))
                    {
                        mainForm.bbDeviceController.sendOnlineProcessResult(tlvDataHex);
                    }
                    else
                    {
                        // send 8a
                        sb.Append(tlvDataHex);
                        // One fixed 8A entry is appended for APPROVED and another for any other
                        // status, including an empty or unknown one.
                        if (emvAuthorizeResult.Status.ToUpper() == "APPROVED")
                        {
                            sb.Append("8a023030");
                        }
                        else
                        {
                            sb.Append("8a023035");
                        }

                        // send 89
                        if (mainForm.CurTransactionResultToPos.AuthorizationCode != null)
                        {
                            // The authorization code is hex-encoded and its byte count is written
                            // as two hex digits. For a six-character ASCII code, the hex string
                            // has 12 characters, the length is 6, and "8906" is appended before
                            // the hex. A null code leaves out the 89 entry.
                            string authCode = UtilsData.toHexString(System.Text.Encoding.Default.GetBytes(mainForm.CurTransactionResultToPos.AuthorizationCode));
                            int authCodeLength = authCode.Length / 2;
                            sb.Append("89");
                            sb.Append(authCodeLength.ToString("X2"));
                            sb.Append(authCode);
                        }

                        mainForm.bbDeviceController.sendOnlineProcessResult(sb.ToString());
                    }
                }
                catch (Exception e)
                {
                    mainForm.ExceptionTransaction(e, true, true);
                }
            }

            /// <summary>
            /// Replies with local time as twelve digits in the form yyMMddHHmmss, with the hour in
            /// 24-hour form.
            /// </summary>
            public void onRequestTerminalTime()
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onRequestTerminalTime]");

                //Format: YYMMDDhhmmss
                String terminalTime = DateTime.Now.ToString("yyMMddHHmmss");
                mainForm.bbDeviceController.sendTerminalTime(terminalTime);
                setStatus("Terminal time requested. Replied " + terminalTime);
            }

            /// <summary>
            /// Logs and shows the reader's display text, with underscores turned into spaces, for
            /// example INSERT_OR_SWIPE_CARD becomes "INSERT OR SWIPE CARD". It also sets the
            /// fallback state when a chip read fails.
            /// </summary>
            public void onRequestDisplayText(DisplayText displayText)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onRequestDisplayText]");

                setStatus("" + displayText);

                // Before EMV has started, a blocked card, a decline or no EMV apps marks the
                // fallback reason as TECHNICAL. After EMV has started, a blocked card instead gets
                // EMPTY_CANDIDATE_LIST below.
                if (!mainForm.isEMVStart)
                {
                    // Emv failed FALLBACK indicator
                    if (displayText == DisplayText.CARD_BLOCKED_PLEASE_REMOVE_CARD // 22 // E2 0B 16 Card blocked, please remove  
                    || displayText == DisplayText.DECLINED_PLEASE_REMOVE_CARD// 11 2F 06 Declined, please remove card. < --Indicator for FALLBACK
                    || displayText == DisplayText.NO_EMV_APPS// 30// E01F17 No Compatible Applications
                        )
                        mainForm.TransactionEmvFallbackReason = EmvFallbackReason.TECHNICAL;

                }

                // APPROVED and DECLINED return before any display call, so neither text reaches
                // the screen through this callback.
                if (displayText == DisplayText.APPROVED || displayText == DisplayText.DECLINED)
                {
                    return;
                }

                ActionDeviceRequestDisplayText(displayText.ToString().Replace("_", " "), true);

                if (mainForm.curPaymentMethod == PaymentMethod.PaymentMethodAndroidPay || mainForm.curPaymentMethod == PaymentMethod.PaymentMethodApplePaySale)
                {
                    // For wallet methods, these texts are passed to the display again and the
                    // method returns. Other texts have already been shown once, before this check.
                    if (displayText == DisplayText.REMOVE_CARD || displayText == DisplayText.PROCESSING_ERROR || displayText == DisplayText.AUTHORIZING || displayText == DisplayText.PLEASE_WAIT || displayText == DisplayText.PLEASE_WAIT_PROCESSING)
                    {
                        if (displayText == DisplayText.AUTHORIZING)
                            ActionDeviceRequestDisplayText("AUTHORIZING", true);
                        else
                            ActionDeviceRequestDisplayText(displayText.ToString().Replace("_", " "), true);
                        return;
                    }

                }
                else
                {

                    //after displaying 22 CARD_BLOCKED_PLEASE_REMOVE_CARD, we need to remove the card and try again to enter the card

                    if (mainForm.isEMVStart && displayText == DisplayText.CARD_BLOCKED_PLEASE_REMOVE_CARD)
                    {
                        // A blocked card after EMV start shows a retry message with false as the
                        // flag. It sets isEMVTryAnotherCard and fallback so the next card attempt
                        // is handled as a fallback.
                        ActionDeviceRequestDisplayText("Error reading chip \n Please try again", false);

                        mainForm.isEMVTryAnotherCard = true;

                        mainForm.fallback = true;
                        mainForm.TransactionEmvFallbackReason = EmvFallbackReason.EMPTY_CANDIDATE_LIST;

                    }
                    else if (mainForm.isEMVStart && displayText == DisplayText.INSERT_OR_SWIPE_CARD && mainForm.curPaymentMethod != PaymentMethod.PaymentMethodAndroidPay && mainForm.curPaymentMethod != PaymentMethod.PaymentMethodApplePaySale)
                    {
                        // When the reader asks for a card again after EMV has started, CheckCard
                        // is called instead of showing the text a second time.
                        mainForm.CheckCard();
                    }
                    else
                        ActionDeviceRequestDisplayText(displayText.ToString().Replace("_", " "), true);

                }
            }

            public void onRequestClearDisplay()
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onRequestClearDisplay]");
                setStatus("");
            }

            /// <summary>
            /// Confirms the transaction on the reader right away with true, without asking the
            /// user.
            /// </summary>
            public void onRequestFinalConfirm()
            {

                ObdatorStatus.CurrenTransactionFlowState = TransactionFlowState.OnRequestFinalConfirm;
                ObdatorStatus.CurrentBbDeviceControllerListenerStatus = BBDeviceControllerListenerStatus.OnRequestFinalConfirm;

                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onRequestFinalConfirm]");
                mainForm.bbDeviceController.sendFinalConfirmResult(true);
            }

            public void onWaitingReprintOrPrintNext()
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onWaitingReprintOrPrintNext]");

                setStatus("Please press 'Re-print' or 'Print Next'");
            }

            public void onRequestPrintData(int index, bool isReprint)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onRequestPrintData]");
                if (isReprint)
                {
                    setStatus("Reprinting... Receipt: " + index);
                }
                else
                {
                    setStatus("Printing... Receipt: " + index);
                }
                // index must be a valid position in mainForm.receipts; otherwise the list access
                // throws inside the callback.
                mainForm.bbDeviceController.sendPrintData(mainForm.receipts[index]);
            }

            public void onPrintDataCancelled()
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onPrintDataCancelled]");
                setStatus("Printer operation cancelled");
            }

            public void onPrintDataEnd()
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onPrintDataEnd]");
                setStatus("Print data end");
            }

            public void onBatteryLow(BatteryStatus batteryStatus)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onBatteryLow]");
                if (batteryStatus == BatteryStatus.CRITICALLY_LOW)
                {
                    setStatus("Battery critically low. Auto power off");
                }
                else if (batteryStatus == BatteryStatus.LOW)
                {
                    setStatus("Battery low. Please charge");
                }
            }

            /// <summary>
            /// Clears the busy indicator, reports the error through ActionDeviceState and the
            /// status log, and closes any open dialog. Dispatcher.Invoke runs the IsBusy change on
            /// the window's UI thread and waits for it to finish.
            /// </summary>
            public void onError(Bbpos.BBDevice.ClassicDesktop.Error error, String errorMessage)
            {
                if (mainForm.busyIndicator != null) mainForm.Dispatcher.Invoke(() => mainForm.busyIndicator.IsBusy = false);

                ActionDeviceState?.Invoke("Error: " + error + ", Error Message: " + errorMessage);

                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onError]");
                setStatus("Error: " + error + ", Error Message: " + errorMessage);

                dismissDialog();
            }

            public void onSessionInitialized()
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onSessionInitialized]");
            }

            /// <summary>
            /// Logs the session error and closes any open dialog, as onError does, but leaves the
            /// busy indicator and ActionDeviceState alone.
            /// </summary>
            public void onSessionError(SessionError sessionError, String errorMessage)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onSessionError]");
                setStatus("sessionError: " + sessionError + ", errorMessage: " + errorMessage);
                dismissDialog();
            }

            /// <summary>
            /// On success, logs the operator, APN, username and password read from the data
            /// dictionary. On failure, the "gprs" entry is cast to TerminalSettingStatus and
            /// appended directly after the message text with no separator.
            /// </summary>
            public void onReturnReadGprsSettingsResult(bool isSuccess, Dictionary<String, Object> data)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnReadGprsSettingsResult]");
                if (isSuccess)
                {
                    string result = "Read GPRS setting success";
                    result += Environment.NewLine + "Operator: " + (string)data.get("operator");
                    result += Environment.NewLine + "APN: " + (string)data.get("apn");
                    result += Environment.NewLine + "Username: " + (string)data.get("username");
                    result += Environment.NewLine + "Password: " + (string)data.get("password");
                    setStatus(result);
                }
                else
                {
                    string result = "Read GPRS setting fail";
                    TerminalSettingStatus terminalSettingStatus = (TerminalSettingStatus)data.get("gprs");
                    setStatus(result + terminalSettingStatus);
                }
            }

        }


    }
}
