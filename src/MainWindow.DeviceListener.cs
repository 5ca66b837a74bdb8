/*
 * Receives callbacks from the BBDevice SDK controller, moves the main window through device
 * connection and the card-read and EMV steps, and holds the static device and timeout settings
 * plus the startup reconnect routine. The connect and disconnect callbacks set mainForm.Connected
 * and report through ActionDeviceState and ActionConnected. onReturnCheckCardResult branches on
 * the kind of read. It either re-arms reading with CheckCard, runs the next step at once for
 * refunds, or stores that step in ContinuePayByCardAction and shows the tip screen. Each callback
 * advances the shared ObdatorStatus flow fields, and StartEmv builds the SDK options from the
 * static timeouts, isDisplayText and the window's checkCardMode and amount.
 */
using Obdator.Genius.Winform.CommonMethod;
using FirstFloor.ModernUI.App.TransactionsWebService;
using FirstFloor.ModernUI.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Button = System.Windows.Controls.Button;
using FirstFloor.ModernUI.App.Manager;
using Bbpos.BBDevice.ClassicDesktop;

namespace FirstFloor.ModernUI.App
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ModernWindow
    {
        private partial class MyBBDeviceControllerListener : BBDeviceControllerListener
        {
            /// <summary>
            /// Receives BBDevice SDK callbacks and moves mainForm and ObdatorStatus through the
            /// card-read and EMV flow. The callbacks write to mainForm state directly and reach the
            /// UI only through the Dispatcher or the Action delegates.
            /// </summary>
            private MainWindow mainForm;
            /// <summary>
            /// Lock object taken by startDelay; it is per listener instance, so it does not
            /// serialize callbacks across listeners.
            /// </summary>
            private readonly Object sharedMonitor = new Object();
            private readonly int DELAY_CONSTANT = 2000;

            private string _decryptedReversalTlv;
            private TransactionResult _currentTransactionResult;

            /// <summary>
            /// Every callback dereferences mainForm without a null check, so the listener must be
            /// built with a live window.
            /// </summary>
            public MyBBDeviceControllerListener(MainWindow mainForm)
            {
                this.mainForm = mainForm;
            }

            public void startDelay(int delayInMs)
            {
                lock (sharedMonitor)
                {
                }
            }

            /// <summary>
            /// Starts an EMV run and has two callers: the ICC and NFC branches store it in
            /// ContinuePayByCardAction, and NFC_DATA_CAPK_FAIL calls it directly. The flow state
            /// and status are set before the SDK call, so callbacks that arrive during startEmv
            /// already see StartEmv and ReadCard. isEMVStart set here is what later lets
            /// onWaitingForCard show its insert-card prompt.
            /// </summary>
            private void StartEmv()
            {
                ObdatorStatus.CurrenTransactionFlowState = TransactionFlowState.StartEmv;
                // The flag is the string "true", not a bool, because
                // AdditionalParameters.PaymentDataCaptured is compared and sent as text elsewhere.
                mainForm.AdditionalParameters.PaymentDataCaptured = "true";

                ObdatorStatus.RunTransactionStatus = TransactionStatus.TransactionStatusReadCard;

                ActionPaymentVisibleBack(false);
                mainForm.isEMVStart = true;
                // Records when EMV began, in milliseconds, in a static field shared by every
                // MainWindow, so a second run overwrites the first run's start time.
                MainWindow.startTime = UtilsData.CurrentTimeMillis();

                // Local clock time as 12 digits: two-digit year, month, day, hour in 24-hour form,
                // minute and second. It is taken on each call, so a retried StartEmv sends a fresh
                // time.
                string terminalTime = DateTime.Now.ToString("yyMMddHHmmss");

                Dictionary<string, Object> optionsDictionary = new Dictionary<string, object>();
                optionsDictionary.put("emvOption", EmvOption.START);
                optionsDictionary.put("terminalTime", terminalTime);
                // isDisplayText is a static field that defaults to true, so the device shows its
                // own prompts unless something clears the flag before this call.
                optionsDictionary.put("enableDisplayText", isDisplayText);
                // The window's current mode is sent as is; the NFC_DATA_CAPK_FAIL branch sets it
                // to INSERT_TAP_SWIPE just before calling here.
                optionsDictionary.put("checkCardMode", mainForm.checkCardMode);
                optionsDictionary.put("amount", TotalAmount.ToString());
                // Cashback is always sent as "0.00"; this flow has no path that passes any other
                // cashback value.
                optionsDictionary.put("cashbackAmount", "0.00");

                optionsDictionary.put("currencyCode", "840");
                optionsDictionary.put("transactionType", Bbpos.BBDevice.ClassicDesktop.TransactionType.GOODS);
                // Each timeout is added only when it is zero or more, and a negative value leaves
                // its key out of the dictionary. With the static defaults of 120, all six keys are
                // sent, each as the text "120" built by string concatenation.
                if (MainWindow.checkCardTimeout >= 0)
                {
                    optionsDictionary.put("checkCardTimeout", MainWindow.checkCardTimeout + "");
                }
                if (MainWindow.setAmountTimeout >= 0)
                {
                    optionsDictionary.put("setAmountTimeout", MainWindow.setAmountTimeout + "");
                }
                if (MainWindow.selectAppTimeout >= 0)
                {
                    optionsDictionary.put("selectApplicationTimeout", MainWindow.selectAppTimeout + "");
                }
                if (MainWindow.finalConfirmTimeout >= 0)
                {
                    optionsDictionary.put("finalConfirmTimeout", MainWindow.finalConfirmTimeout + "");
                }
                if (MainWindow.onlineProcessTimeout >= 0)
                {
                    optionsDictionary.put("onlineProcessTimeout", MainWindow.onlineProcessTimeout + "");
                }
                if (MainWindow.pinEntryTimeout >= 0)
                {
                    optionsDictionary.put("pinEntryTimeout", MainWindow.pinEntryTimeout + "");
                }
                // The SDK call is made only after every option is in place; the results come back
                // later through other listener callbacks, not as a return value.
                mainForm.bbDeviceController.startEmv(optionsDictionary);
            }

            /// <summary>
            /// The en-US culture fixes the output to a 12-hour clock with AM/PM and millisecond
            /// precision, whatever locale the machine uses. It is used only to stamp the SDK
            /// CALLBACK log lines.
            /// </summary>
            internal string getCurrentTime()
            {
                return DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt", new CultureInfo("en-US"));
            }

            internal void dismissDialog()
            {
            }

            /// <summary>
            /// Every message goes to the console, and the file log through log4net receives it only
            /// when UserConfig.ProductionMode is false. A production build therefore keeps the
            /// card-data dumps below out of the file log.
            /// </summary>
            internal void setStatus(string s)
            {
                Console.WriteLine("BBPOS LOG ==========" + s + "=====================");
                if (!UserConfig.ProductionMode)
                {
                    Log.Log4netHelper.WriteLog(s);
                }
            }

            /// <summary>
            /// Device info is requested before the connection is reported, so the info callback can
            /// arrive around the time the UI learns of the connection. ActionDeviceState is
            /// null-checked, but ActionConnected is invoked directly, so it must be assigned before
            /// any connect callback fires.
            /// </summary>
            public void onBTConnected()
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onBTConnected]");
                setStatus("Bluetooth connected.");

                mainForm.bbDeviceController.getDeviceInfo();
                mainForm.BBDeviceConnectedType = ConnectType.Bluetooth;
                ActionDeviceState?.Invoke("Bluetooth connected.");

                mainForm.Connected = true;
                mainForm.ActionConnected.Invoke(true);
            }

            void BBDeviceControllerListener.onBTDisconnected()
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onBTDisconnected]");
                setStatus("Bluetooth disconnected");
                // When the form asked for a disconnect before closing, the process exits here.
                // Connected and ActionConnected are then never updated.
                if (mainForm.IsDisconnectBtBeforeCloseForm)
                {
                    Environment.Exit(0);
                }

                ActionDeviceState?.Invoke("Bluetooth disconnected.");

                mainForm.Connected = false;
                mainForm.ActionConnected.Invoke(false);
            }

            /// <summary>
            /// Mirrors onBTConnected except for the recorded connection type, which later decides
            /// how LoadSettingsAndLastDevice reconnects if that type is persisted.
            /// </summary>
            void BBDeviceControllerListener.onUsbConnected()
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onUsbConnected]");
                setStatus("USB connected.");

                mainForm.bbDeviceController.getDeviceInfo();
                mainForm.BBDeviceConnectedType = ConnectType.USB;
                ActionDeviceState?.Invoke("USB connected.");

                mainForm.Connected = true;
                mainForm.ActionConnected.Invoke(true);
            }

            /// <summary>
            /// Same exit rule as the Bluetooth case: IsDisconnectBtBeforeCloseForm also ends the
            /// process on a USB disconnect, and Connected stays untouched in that case.
            /// </summary>
            void BBDeviceControllerListener.onUsbDisconnected()
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onUsbDisconnected]");
                setStatus("USB disconnected");
                if (mainForm.IsDisconnectBtBeforeCloseForm)
                {
                    Environment.Exit(0);
                }
                ActionDeviceState?.Invoke("USB disconnected.");

                mainForm.Connected = false;
                mainForm.ActionConnected.Invoke(false);
            }

            /// <summary>
            /// Called when the device starts waiting for a card, and the mode it reports is logged
            /// as text.
            /// </summary>
            void BBDeviceControllerListener.onWaitingForCard(CheckCardMode checkCardMode)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onWaitingForCard]");
                setStatus(checkCardMode + "");

                ObdatorStatus.CurrenTransactionFlowState = TransactionFlowState.OnWaitingForCard;
                if (checkCardMode == CheckCardMode.INSERT_TAP_SWIPE)
                {
                    // IsTapCard is only ever set to true here and is not cleared when a later wait
                    // uses another mode.
                    mainForm.IsTapCard = true;
                }
                ObdatorStatus.RunTransactionStatus = TransactionStatus.TransactionStatusWaitReadCard;

                // The insert prompt appears only after StartEmv has set isEMVStart, and not for
                // the Android Pay or Apple Pay sale methods, which do not take an inserted card.
                // It also stays hidden while a try-another-card retry is running, so the device's
                // own message is not overwritten.
                if (mainForm.isEMVStart && mainForm.curPaymentMethod != PaymentMethod.PaymentMethodAndroidPay && mainForm.curPaymentMethod != PaymentMethod.PaymentMethodApplePaySale && !mainForm.isEMVTryAnotherCard)
                {
                    ActionDeviceRequestDisplayText("Insert your card", true);
                }
            }

            /// <summary>
            /// Central branch point of the card flow. Each CheckCardResult either re-arms reading
            /// with CheckCard, runs the next step now, or stores that step in
            /// ContinuePayByCardAction and shows the tip screen. Any exception thrown inside the
            /// branches is passed to ExceptionTransaction with both flags true.
            /// </summary>
            void BBDeviceControllerListener.onReturnCheckCardResult(CheckCardResult checkCardResult, Dictionary<string, string> decodeData)
            {
                // Reading is cancelled before the result is handled, so the device stops polling
                // while a prompt or dialog is up. Each path that needs another read calls
                // CheckCard again, and the cancel outcome is logged only by
                // onReturnCancelCheckCardResult.
                mainForm.bbDeviceController.cancelCheckCard();
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnCheckCardResult]");
                dismissDialog();
                setStatus(checkCardResult + "" + Environment.NewLine);
                // A new card read starts a new transaction: no earlier reversal data is carried into it.
                _decryptedReversalTlv = null;

                ObdatorStatus.CurrenTransactionFlowState = TransactionFlowState.OnReturnCheckCardResult;
                ObdatorStatus.RunTransactionStatus = TransactionStatus.TransactionStatusWaitReadCard;

                ObdatorStatus.CurrentBbDeviceControllerListenerStatus = BBDeviceControllerListenerStatus.OnReturnCheckCardResult;

                try
                {
                    // An inserted card without readable data only re-arms reading; nothing else
                    // changes.
                    if (checkCardResult == CheckCardResult.INSERTED_CARD)
                    {

                        mainForm.CheckCard();
                    }
                    else if (checkCardResult == CheckCardResult.ICC)
                    {
                        // A good chip read clears the fallback flag, so a later swipe of this card
                        // is again checked against its service code.
                        mainForm.fallback = false;
                        // A refund skips the tip step and starts EMV at once through the same
                        // stored action. A sale only stores the action, and EMV begins when
                        // something later invokes ContinuePayByCardAction after ShowTip.
                        if (mainForm.curTransactionType == "REFUND")
                        {
                            mainForm.curPaymentMethod = PaymentMethod.PaymentMethodCredit;
                            mainForm.emvRefund = true;
                            ContinuePayByCardAction = () =>
                              {
                                  StartEmv();
                              };

                            ContinuePayByCardAction?.Invoke();
                        }
                        else
                        {
                            mainForm.curPaymentMethod = PaymentMethod.PaymentMethodCredit;
                            ContinuePayByCardAction = () =>
                            {
                                StartEmv();
                            };
                            mainForm.ShowTip();
                        }
                    }
                    else if (checkCardResult == CheckCardResult.BAD_ICC)
                    {
                        // Each bad chip read increments checkCardCount, which this branch never
                        // resets. With a count starting at 0, reads 1 to 3 ask for another insert,
                        // and the fourth and every later one switch to the swipe fallback.
                        mainForm.TransactionEmvFallbackReason = EmvFallbackReason.TECHNICAL;
                        mainForm.checkCardCount++;
                        if (mainForm.checkCardCount >= 4)
                        {
                            ActionDeviceRequestDisplayText("Error reading chip \n Please swipe card", false);
                            // The sleep blocks the SDK callback thread for three seconds so the
                            // error message stays on the device before reading is re-armed.
                            Thread.Sleep(3 * 1000);
                            // Fallback is taken only for no method, credit or debit; for any other
                            // payment method the branch ends without re-arming reading.
                            if (mainForm.curPaymentMethod == PaymentMethod.PaymentMethodNone || mainForm.curPaymentMethod == PaymentMethod.PaymentMethodCredit || mainForm.curPaymentMethod == PaymentMethod.PaymentMethodDebit)
                            {
                                mainForm.TransactionEmvFallbackReason = EmvFallbackReason.TECHNICAL;
                                // handleFallBack runs before CheckCard so the next read starts in
                                // fallback state. That state makes the MCR branch accept the swipe
                                // even when the service code points to a chip.
                                mainForm.handleFallBack();
                                mainForm.CheckCard();
                            }
                        }
                        else
                        {
                            mainForm.TransactionEmvFallbackReason = EmvFallbackReason.TECHNICAL;
                            ActionDeviceRequestDisplayText("Error reading chip \n Please insert again", false);
                            Thread.Sleep(3 * 1000);
                            if (mainForm.curPaymentMethod == PaymentMethod.PaymentMethodNone || mainForm.curPaymentMethod == PaymentMethod.PaymentMethodCredit || mainForm.curPaymentMethod == PaymentMethod.PaymentMethodDebit)
                            {
                                mainForm.CheckCard();
                                // The prompt is sent after reading is re-armed, so it appears
                                // while the device is already waiting.
                                ActionDeviceRequestDisplayText("Insert or Swipe Card", true);
                            }
                        }

                    }
                    else if (checkCardResult == CheckCardResult.USE_ICC_CARD)
                    {
                        // The device saw a chip card on a path that needs insertion, so it asks
                        // for an insert and reads again.
                        ActionDeviceRequestDisplayText("Chip card detected  \n  Please insert", false);
                        mainForm.CheckCard();
                    }
                    else if (checkCardResult == CheckCardResult.MCR)
                    {
                        // Every field comes from decodeData; keys the device did not send give
                        // null values, which print as empty text in the log below.
                        string formatId = decodeData.get("formatID");
                        string maskedPAN = decodeData.get("maskedPAN");
                        string pan = decodeData.get("PAN");
                        string expiryDate = decodeData.get("expiryDate");
                        string cardholderName = decodeData.get("cardholderName");
                        string ksn = decodeData.get("ksn");
                        string serviceCode = decodeData.get("serviceCode");
                        string track1Length = decodeData.get("track1Length");
                        string track2Length = decodeData.get("track2Length");
                        string track3Length = decodeData.get("track3Length");

                        string encTracks = decodeData.get("encTracks");
                        string encTrack1 = decodeData.get("encTrack1");
                        string encTrack2 = decodeData.get("encTrack2");
                        string encTrack3 = decodeData.get("encTrack3");

                        string track1Status = decodeData.get("track1Status");
                        string track2Status = decodeData.get("track2Status");
                        string track3Status = decodeData.get("track3Status");

                        string partialTrack = decodeData.get("partialTrack");

                        string productType = decodeData.get("productType");
                        string trackEncoding = decodeData.get("trackEncoding");

                        string randomNumber = decodeData.get("randomNumber");
                        string finalMessage = decodeData.get("finalMessage");
                        string encWorkingKey = decodeData.get("encWorkingKey");
                        string mac = decodeData.get("mac");

                        string serialNumber = decodeData.get("serialNumber");
                        string bID = decodeData.get("bID");
                        string posEntryMode = decodeData.get("posEntryMode");

                        // The log text carries the masked PAN only; the value read under the PAN
                        // key is not added to it.
                        string mcr = "Card Swiped:" + Environment.NewLine;

                        mcr += ("Format ID: " + formatId + Environment.NewLine);
                        mcr += ("Masked PAN: " + maskedPAN + Environment.NewLine);
                        mcr += ("Expiry Date: " + expiryDate + Environment.NewLine);
                        mcr += ("Cardholder Name: " + cardholderName + Environment.NewLine);
                        mcr += ("KSN: " + ksn + Environment.NewLine);
                        mcr += ("Service Code: " + serviceCode + Environment.NewLine);
                        mcr += ("Track 1 Length: " + track1Length + Environment.NewLine);
                        mcr += ("Track 2 Length: " + track2Length + Environment.NewLine);
                        mcr += ("Track 3 Length: " + track3Length + Environment.NewLine);
                        mcr += ("Encrypted Tracks: " + encTracks + Environment.NewLine);
                        mcr += ("Encrypted Track 1: " + encTrack1 + Environment.NewLine);
                        mcr += ("Encrypted Track 2: " + encTrack2 + Environment.NewLine);
                        mcr += ("Encrypted Track 3: " + encTrack3 + Environment.NewLine);
                        mcr += ("Track 1 Status: " + track1Status + Environment.NewLine);
                        mcr += ("Track 2 Status: " + track2Status + Environment.NewLine);
                        mcr += ("Track 3 Status: " + track3Status + Environment.NewLine);
                        mcr += ("Partial Track: " + partialTrack + Environment.NewLine);
                        mcr += ("Product Type: " + productType + Environment.NewLine);
                        mcr += ("Track Encoding: " + trackEncoding + Environment.NewLine);
                        mcr += ("Random Number: " + randomNumber + Environment.NewLine);
                        mcr += ("Final Message: " + finalMessage + Environment.NewLine);
                        mcr += ("Encrypted Working Key: " + encWorkingKey + Environment.NewLine);
                        mcr += ("MAC: " + mac + Environment.NewLine);

                        if (decodeData != null && decodeData.ContainsKey("data"))
                        {
                            string data = decodeData.get("data");
                            mcr += ("Data: " + data + "\n");
                        }
                        // Serial number, bID and POS entry mode are logged only when they have
                        // content, unlike the fields above, which are always written.
                        if ((serialNumber != null) && !(serialNumber == ("")))
                        {
                            mcr += ("Serial Number: " + serialNumber + Environment.NewLine);
                        }
                        if ((bID != null) && !(bID == "") && !bID.Equals("", StringComparison.OrdinalIgnoreCase))
                        {
                            mcr += ("B ID: " + bID + Environment.NewLine);
                        }
                        if ((posEntryMode != null) && !(posEntryMode == ("")) && !posEntryMode.Equals("", StringComparison.OrdinalIgnoreCase))
                        {
                            mcr += ("POS entry mode: " + posEntryMode + Environment.NewLine);
                        }
                        setStatus(mcr);

                        // Tracks that come back empty or null trigger a re-read here.
                        if (string.IsNullOrEmpty(encTrack1) && string.IsNullOrEmpty(encTrack2) && string.IsNullOrEmpty(encTrack3))
                        {
                            mainForm.CheckCard();
                            return;
                        }

                        // A three-character service code whose first digit is 2 or 6 marks a chip
                        // card, which the card-track service code uses for chip-capable cards. For
                        // example, "201" gives 2, so the card is sent to insert, while "101" is
                        // accepted as a swipe.
                        bool isContactChip = false;

                        // add a check to check if the card is a contact chip
                        if (serviceCode.Length == 3)
                        {
                            // A null serviceCode fails at the Length check above, and a non-digit
                            // first character makes Convert.ToInt16 throw. Either way control
                            // moves to the catch block and ExceptionTransaction.
                            int firstServiceCodeDigit = Convert.ToInt16(serviceCode.Substring(0, 1));
                            if (firstServiceCodeDigit == 2 || firstServiceCodeDigit == 6)
                            {
                                isContactChip = true;
                            }
                        }
                        // While fallback is active, a chip card may be swiped. Outside fallback, a
                        // swipe that reaches here clears any earlier fallback reason.
                        if (mainForm.fallback)
                        {
                            isContactChip = false;
                        }
                        else
                        {
                            mainForm.TransactionEmvFallbackReason = EmvFallbackReason.NONE;
                        }

                        // Swipe-only reading modes never redirect the user to the chip.
                        if (mainForm.checkCardMode == CheckCardMode.SWIPE ||
                            mainForm.checkCardMode == CheckCardMode.SWIPE_OR_SWIPE_MANUAL_ENTRY)
                        {
                            isContactChip = false;
                        }

                        // A masked PAN beginning with "7" is accepted as a swipe whatever its
                        // service code says.
                        if ((maskedPAN != null) && (maskedPAN != ("")) && maskedPAN.StartsWith("7"))
                        {
                            isContactChip = false;
                        }

                        // Only a chip card that is not cleared by the fallback, mode or PAN checks
                        // above is sent back to insert.
                        if (isContactChip)
                        {
                            ActionDeviceRequestDisplayText("Chip card detected  \n  Please insert", false);
                            mainForm.CheckCard();
                        }
                        else
                        {
                            // Refunds use credit and pass the swipe data to SwipeCard at once. A
                            // sale stores the same call and waits for the tip step, while debit is
                            // refused by the dialog below.
                            if (mainForm.curTransactionType == "REFUND")
                            {
                                mainForm.curPaymentMethod = PaymentMethod.PaymentMethodCredit;
                                ContinuePayByCardAction = () =>
                                {
                                    mainForm.SwipeCard(decodeData);
                                };

                                ContinuePayByCardAction?.Invoke();
                            }
                            else if (mainForm.curPaymentMethod == PaymentMethod.PaymentMethodDebit)
                            {
                                // Callbacks run off the UI thread, so the dialog is shown through
                                // the Dispatcher. Invoke blocks this callback until the dialog
                                // closes. The button pressed is not read, so OK and Cancel both
                                // lead to a new CheckCard.
                                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    ModernDialog debitNotSupportedDialog = new ModernDialog
                                    {
                                        Title = "Tips",
                                        Content = "Debit Card Not Support!"
                                    };
                                    debitNotSupportedDialog.Buttons = new Button[] { debitNotSupportedDialog.OkButton, debitNotSupportedDialog.CancelButton };
                                    debitNotSupportedDialog.ShowDialog();

                                    mainForm.CheckCard();
                                }));
                            }
                            else
                            {
                                ContinuePayByCardAction = () =>
                                {
                                    mainForm.SwipeCard(decodeData);
                                };
                                mainForm.ShowTip();
                            }
                        }
                    }
                    else if (checkCardResult == CheckCardResult.NFC_DATA)
                    {
                        // A null decodeData is tolerated here: the log line is then empty and EMV
                        // is still staged. Unlike the swipe branch, no fields decide anything on
                        // this path.
                        string NFCTransData = "";
                        if (decodeData != null)
                        {
                            string formatId = decodeData.get("formatID");
                            string maskedPAN = decodeData.get("maskedPAN");
                            string pan = decodeData.get("PAN");
                            string expiryDate = decodeData.get("expiryDate");
                            string cardholderName = decodeData.get("cardholderName");
                            string ksn = decodeData.get("ksn");
                            string serviceCode = decodeData.get("serviceCode");
                            string track1Length = decodeData.get("track1Length");
                            string track2Length = decodeData.get("track2Length");
                            string track3Length = decodeData.get("track3Length");

                            string encTracks = decodeData.get("encTracks");
                            string encTrack1 = decodeData.get("encTrack1");
                            string encTrack2 = decodeData.get("encTrack2");
                            string encTrack3 = decodeData.get("encTrack3");

                            string track1Status = decodeData.get("track1Status");
                            string track2Status = decodeData.get("track2Status");
                            string track3Status = decodeData.get("track3Status");

                            string partialTrack = decodeData.get("partialTrack");

                            string productType = decodeData.get("productType");
                            string trackEncoding = decodeData.get("trackEncoding");

                            string randomNumber = decodeData.get("randomNumber");
                            string encWorkingKey = decodeData.get("encWorkingKey");
                            string mac = decodeData.get("mac");

                            NFCTransData += ("Format ID: " + formatId + Environment.NewLine);
                            NFCTransData += ("Masked PAN: " + maskedPAN + Environment.NewLine);
                            NFCTransData += ("Expiry Date: " + expiryDate + Environment.NewLine);
                            NFCTransData += ("Cardholder Name: " + cardholderName + Environment.NewLine);
                            NFCTransData += ("KSN: " + ksn + Environment.NewLine);
                            NFCTransData += ("Service Code: " + serviceCode + Environment.NewLine);
                            NFCTransData += ("Track 1 Length: " + track1Length + Environment.NewLine);
                            NFCTransData += ("Track 2 Length: " + track2Length + Environment.NewLine);
                            NFCTransData += ("Track 3 Length: " + track3Length + Environment.NewLine);
                            NFCTransData += ("Encrypted Tracks: " + encTracks + Environment.NewLine);
                            NFCTransData += ("Encrypted Track 1: " + encTrack1 + Environment.NewLine);
                            NFCTransData += ("Encrypted Track 2: " + encTrack2 + Environment.NewLine);
                            NFCTransData += ("Encrypted Track 3: " + encTrack3 + Environment.NewLine);
                            NFCTransData += ("Track 1 Status: " + track1Status + Environment.NewLine);
                            NFCTransData += ("Track 2 Status: " + track2Status + Environment.NewLine);
                            NFCTransData += ("Track 3 Status: " + track3Status + Environment.NewLine);
                            NFCTransData += ("Partial Track: " + partialTrack + Environment.NewLine);
                            NFCTransData += ("Product Type: " + productType + Environment.NewLine);
                            NFCTransData += ("Track Encoding: " + trackEncoding + Environment.NewLine);
                            NFCTransData += ("Random Number: " + randomNumber + Environment.NewLine);
                            NFCTransData += ("Encrypted Working Key: " + encWorkingKey + Environment.NewLine);
                            NFCTransData += ("MAC: " + mac + Environment.NewLine);
                        }
                        setStatus(NFCTransData);

                        // Contactless data goes on to a full EMV run, deferred behind the tip
                        // screen like a chip sale, and no refund shortcut exists on this path.
                        ContinuePayByCardAction = () =>
                        {
                            StartEmv();
                        };
                        mainForm.ShowTip();
                    }
                    else if (checkCardResult == CheckCardResult.NFC_DATA_CAPK_FAIL)
                    {
                        // On this result the flow switches to the Apple Pay sale method with all
                        // reading modes and starts EMV at once without the tip step. Because of
                        // that method, onWaitingForCard will not show its insert-card prompt
                        // during the run.
                        mainForm.TransactionEmvFallbackReason = EmvFallbackReason.NONE;
                        mainForm.checkCardMode = CheckCardMode.INSERT_TAP_SWIPE;
                        mainForm.curPaymentMethod = PaymentMethod.PaymentMethodApplePaySale;
                        StartEmv();
                    }
                    else if (checkCardResult == CheckCardResult.NOT_ICC)
                    {
                        // Any other card type is only logged. The keys are sorted so the dump has
                        // a stable order, and no re-read or EMV step follows from this branch.
                        string result = "";
                        if (decodeData != null)
                        {
                            List<string> keys = decodeData.Keys.ToList();
                            keys.Sort();
                            foreach (string key in keys)
                            {
                                string value = decodeData.get(key);
                                result += key + ": " + value + Environment.NewLine;
                            }
                        }
                        setStatus(result);
                    }
                }
                catch (Exception exception)
                {
                    mainForm.ExceptionTransaction(exception, true, true);
                }
            }

            /// <summary>
            /// The result of the cancelCheckCard call made at the top of onReturnCheckCardResult is
            /// only logged; neither outcome changes flow state.
            /// </summary>
            void BBDeviceControllerListener.onReturnCancelCheckCardResult(bool isSuccess)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnCancelCheckCardResult]");
                if (isSuccess)
                {
                    setStatus("Cancel check card success");
                }
                else
                {
                    setStatus("Cancel check card fail");
                }
            }
        }

        public static string DeviceState = "2344234";


        private static object completeTransactionLock = new object();

        public static bool Paymenting = false;

        #region BBDevice Information

        internal static string masterKey = "11223344556677889900AABBCCDDEEFF";

        internal static string mkskKsn = "1023456789ABCDEFFEDC";

        internal static string pinSessionKey = "A1112233445566778899AABBCCDDEEFF";

        internal static string encryptedPinSessionKey = "";

        internal static string pinKcv = "";

        internal static string dataSessionKey = "A2112233445566778899AABBCCDDEEFF";

        internal static string encryptedDataSessionKey = "";

        internal static string dataKcv = "";

        internal static string trackSessionKey = "A4112233445566778899AABBCCDDEEFF";

        internal static string encryptedTrackSessionKey = "";

        internal static string trackKcv = "";

        internal static string macSessionKey = "A6112233445566778899AABBCCDDEEFF";

        internal static string encryptedMacSessionKey = "";

        internal static string macKcv = "";

        private static String data = "0123456789ABCDEF1122334455667788";

        private static EncryptionMethod encryptionMethod = EncryptionMethod.TDES;

        private static EncryptionKeySource encryptionKeySource = EncryptionKeySource.MKSK;

        private static EncryptionPaddingMethod encryptionPaddingMethod = EncryptionPaddingMethod.NONE;

        private static string macLength = "8";

        private static string randomNumber = "0123456789ABCDEF";

        private static EncryptionKeyUsage encryptionKeyUsage = EncryptionKeyUsage.GENERAL;

        private static String initialVector = "0000000000000000";

        private static string[] afls = null;

        private static int aflCounter = 0;

        private static string sfi = "";

        private static int readingFileIndex = 0;

        private static int total = 0;

        internal static int aidCounter = 0;

        private static string[] aids = { "A0000000031010", "A0000000041010", "A00000002501" };

        /// <summary>
        /// Read by StartEmv as enableDisplayText; static, so it is shared by every window.
        /// </summary>
        internal static bool isDisplayText = true;

        /// <summary>
        /// The six timeouts are all 120 and are passed to the SDK as text by StartEmv. Any of them
        /// set below zero is left out of the options.
        /// </summary>
        private static int checkCardTimeout = 120;

        private static int setAmountTimeout = 120;

        private static int selectAppTimeout = 120;

        private static int finalConfirmTimeout = 120;

        private static int onlineProcessTimeout = 120;

        private static int pinEntryTimeout = 120;

        private static string fid65MasterKey = "0123456789ABCDEFFEDCBA9876543210";

        private static string fid65WorkingKey = "A1223344556677889900AABBCCDDEEFF";
        #endregion

        /// <summary>
        /// Startup routine: it loads persisted settings, hooks network changes and reconnects to
        /// the last device. Connection results come back through the listener callbacks. The busy
        /// indicator is cleared here only when the saved-device file is absent or the saved
        /// Bluetooth device is not found.
        /// </summary>
        private void LoadSettingsAndLastDevice()
        {
            // Creates Log and Log/Exception under the current working directory; the call does
            // nothing when they already exist.
            Directory.CreateDirectory("Log/Exception");
            DataPersistence dataPersistence = new DataPersistence();
            // Settings are deserialized only from a file that exists and is not empty, so an empty
            // file leaves UpdateSettingsResult unchanged.
            if (File.Exists(UserConfig.UpdateSettingsResultFileName) && new FileInfo(UserConfig.UpdateSettingsResultFileName).Length > 0L)
            {
                UpdateSettingsResult = (TransactionsWebService.UpdateSettingsResult)dataPersistence.ReadSerializeObject("UpdateSettingsResult.dat");
            }
            // Runs whether or not settings were loaded, so any timeouts it applies come from
            // whatever UpdateSettingsResult currently holds.
            UpdateSettingsTimeOut();
            // Each call adds one more handler, so calling this method twice would handle each
            // network change twice.
            Tools.WindowsManager.NetworkAdapter.NetworkAdapterChangedEvent += NetworkAdapter_NetworkAdapterChangedEvent;

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // The HTTP server is already started by OnContentRendered, which calls this method.

            if (File.Exists("LastConnectedDevice.dat"))
            {
                UserConfig.LastConnectedDevice = (LastConnectedDevice)dataPersistence.ReadSerializeObject("LastConnectedDevice.dat");
                if (UserConfig.LastConnectedDevice.ConnectType == ConnectType.USB)
                {
                    // startUsb only starts the connection; success is reported later through
                    // onUsbConnected, which sets Connected.
                    bbDeviceController.startUsb();
                }
                else if (UserConfig.LastConnectedDevice.ConnectType == ConnectType.Bluetooth)
                {
                    // The saved device is matched by exact, case-sensitive device name among the
                    // ports held in portInfos after the search, and the first match wins.
                    SearchBTDevice();
                    PortInfo portInfo = portInfos.Find(p => p.deviceName.Equals(UserConfig.LastConnectedDevice.PortInfo.deviceName));
                    if (portInfo != null)
                    {
                        // The port being connected is recorded before connectBT, so code that runs
                        // on the connect callback can see which port it is.
                        ConnectingPortInfo = portInfo;
                        bbDeviceController.connectBT(portInfo.portName);
                    }
                    else
                    {
                        // No connection attempt follows, so the busy indicator is cleared through
                        // the Dispatcher, because this method may run off the UI thread.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            busyIndicator.IsBusy = false;
                        }));
                    }
                }
            }
            else
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    busyIndicator.IsBusy = false;
                }));
            }
            // The elapsed time covers the start of reconnection to the last device.
            stopwatch.Stop();
            // The time is only written to the console and does not reach the log4net file.
            Console.WriteLine("Elapsed(TotalMilliseconds):" + stopwatch.Elapsed.TotalMilliseconds);
        }
    }
}
