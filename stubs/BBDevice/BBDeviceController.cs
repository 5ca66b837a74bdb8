// Stand-in for the card reader and its SDK (Bbpos.BBDevice.ClassicDesktop): the reader's controller.
// There is no device. Each call is answered through the listener on the SDK's own callback thread, one
// callback after another in the order the reader would send them, so a callback may call the controller
// again without blocking. The card the customer presents is TestCard: a chip card that is inserted when
// the mode allows a chip, tapped when the mode is tap only, and swiped otherwise.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Bbpos.BBDevice.ClassicDesktop
{
    public class BBDeviceController
    {
        // Seconds the customer takes to present the card once the reader waits for it, from the
        // environment variable BBDEVICE_CARD_SECONDS (default 10); "never" presents no card at all.
        private static readonly string CardSeconds = Environment.GetEnvironmentVariable("BBDEVICE_CARD_SECONDS") ?? "10";

        private static BBDeviceController instance;
        private static bool debugLogEnabled;

        private BBDeviceControllerListener listener;
        private readonly BlockingCollection<Action> callbacks = new BlockingCollection<Action>();
        private ConnectionMode connectionMode = ConnectionMode.NONE;
        private int checkCardId;
        private bool contactless;
        private bool emvRunning;
        private int printCount;
        private int printIndex;

        private BBDeviceController()
        {
            Thread thread = new Thread(() =>
            {
                foreach (Action callback in callbacks.GetConsumingEnumerable())
                {
                    try
                    {
                        callback();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("BBDevice: listener threw " + e);
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public static BBDeviceController getInstance(BBDeviceControllerListener listener)
        {
            if (instance == null)
            {
                instance = new BBDeviceController();
            }
            instance.listener = listener;
            return instance;
        }

        public static void setDebugLogEnabled(bool enabled)
        {
            debugLogEnabled = enabled;
        }

        /// <summary>
        /// BER-TLV hex into tag -> value hex (upper case), top level only: the value of a constructed
        /// tag such as 70 is kept whole and can be decoded again. A repeated tag keeps its last value.
        /// </summary>
        public static Dictionary<string, string> decodeTlv(string tlv)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            string hex = tlv.ToUpperInvariant();
            int i = 0;
            while (i + 4 <= hex.Length)
            {
                int start = i;
                i += 2;
                if ((Convert.ToInt32(hex.Substring(start, 2), 16) & 0x1F) == 0x1F)
                {
                    while ((Convert.ToInt32(hex.Substring(i, 2), 16) & 0x80) != 0)
                    {
                        i += 2;
                    }
                    i += 2;
                }
                string tag = hex.Substring(start, i - start);
                int length = Convert.ToInt32(hex.Substring(i, 2), 16);
                i += 2;
                if (length > 0x80)
                {
                    int count = length - 0x80;
                    length = Convert.ToInt32(hex.Substring(i, count * 2), 16);
                    i += count * 2;
                }
                result[tag] = hex.Substring(i, length * 2);
                i += length * 2;
            }
            return result;
        }

        public ConnectionMode getConnectionMode()
        {
            return connectionMode;
        }

        public void startUsb()
        {
            Connect(ConnectionMode.USB, l => l.onUsbConnected());
        }

        public void stopUsb()
        {
            Disconnect(ConnectionMode.USB, l => l.onUsbDisconnected());
        }

        /// <summary>
        /// The portName argument is ignored and no port is opened, whereas the SDK's connectBT
        /// connects to the named Bluetooth port before it reports onBTConnected.
        /// </summary>
        public void connectBT(string portName)
        {
            Connect(ConnectionMode.BLUETOOTH, l => l.onBTConnected());
        }

        public void disconnectBT()
        {
            Disconnect(ConnectionMode.BLUETOOTH, l => l.onBTDisconnected());
        }

        public void getDeviceInfo()
        {
            if (!Connected())
            {
                return;
            }
            // Every value here is fixed except isUsbConnected, whereas the SDK reports the values
            // that the attached reader returns.
            Dictionary<string, string> deviceInfo = new Dictionary<string, string>
            {
                { "serialNumber", "WSC101608777777" },
                { "uid", "57534331303136303837373737373737" },
                { "modelName", "Card reader stand-in" },
                { "productId", "0001" },
                { "formatID", "60" },
                { "firmwareVersion", "1.0.0" },
                { "bootloaderVersion", "1.0.0" },
                { "hardwareVersion", "1.0" },
                { "terminalSettingVersion", "1" },
                { "deviceSettingVersion", "1" },
                { "isSupportedTrack1", "True" },
                { "isSupportedTrack2", "True" },
                { "isSupportedTrack3", "False" },
                { "isSupportedNfc", "True" },
                { "isUsbConnected", connectionMode == ConnectionMode.USB ? "True" : "False" },
                { "isCharging", "False" },
                { "batteryLevel", "4.10" },
                { "batteryPercentage", "100" },
                { "pinKsn", TestCard.KSN },
                { "emvKsn", TestCard.KSN },
                { "trackKsn", TestCard.KSN },
                { "nfcKsn", TestCard.KSN }
            };
            Post(l => l.onReturnDeviceInfo(deviceInfo));
        }

        /// <summary>
        /// Waits for the card (option "checkCardMode"), then reads it: a swipe gives MCR, an inserted
        /// chip ICC and a tap NFC_DATA. cancelCheckCard before the card comes drops the read.
        /// </summary>
        public void checkCard(Dictionary<string, object> options)
        {
            if (!Connected())
            {
                return;
            }
            CheckCardMode mode = (CheckCardMode)options["checkCardMode"];
            int id = Interlocked.Increment(ref checkCardId);
            Post(l => l.onWaitingForCard(mode));
            if (CardSeconds == "never")
            {
                return;
            }
            Task.Delay(TimeSpan.FromSeconds(double.Parse(CardSeconds, CultureInfo.InvariantCulture))).ContinueWith(t =>
            {
                if (id != checkCardId)
                {
                    return;
                }
                if (mode == CheckCardMode.TAP)
                {
                    Dictionary<string, string> tapData = new Dictionary<string, string>
                    {
                        { "formatID", "60" },
                        { "maskedPAN", TestCard.MaskedPAN },
                        { "expiryDate", TestCard.ExpiryDate },
                        { "cardholderName", TestCard.CardholderName },
                        { "track2EqKsn", TestCard.KSN },
                        { "encTrack2Eq", TestCard.ENC_TRACK2EQ }
                    };
                    Post(l => l.onReturnCheckCardResult(CheckCardResult.NFC_DATA, tapData), "checkCard");
                }
                else if (mode == CheckCardMode.SWIPE || mode == CheckCardMode.SWIPE_OR_SWIPE_MANUAL_ENTRY || mode == CheckCardMode.TAP_OR_SWIPE)
                {
                    Dictionary<string, string> swipeData = new Dictionary<string, string>
                    {
                        { "formatID", "60" },
                        { "maskedPAN", TestCard.MaskedPAN },
                        { "expiryDate", TestCard.ExpiryDate },
                        { "cardholderName", TestCard.CardholderName },
                        { "serviceCode", TestCard.ServiceCode },
                        { "ksn", TestCard.KSN },
                        { "track1Length", TestCard.Track1Length },
                        { "track2Length", TestCard.Track2Length },
                        { "track3Length", "0" },
                        { "encTrack1", TestCard.ENC_TRACK1 },
                        { "encTrack2", TestCard.ENC_TRACK2 },
                        { "encTrack3", "" },
                        { "posEntryMode", "90" }
                    };
                    Post(l => l.onReturnCheckCardResult(CheckCardResult.MCR, swipeData), "checkCard");
                }
                else
                {
                    Post(l => l.onReturnCheckCardResult(CheckCardResult.ICC, new Dictionary<string, string>()), "checkCard");
                }
            });
        }

        public void cancelCheckCard()
        {
            Interlocked.Increment(ref checkCardId);
            Post(l => l.onReturnCancelCheckCardResult(true));
        }

        /// <summary>
        /// Runs EMV on the card read: terminal time, application, amount, PIN (chip only; the customer
        /// enters 1234 on the keypad) and final confirm (chip only), each step waiting for the program's
        /// answer, then onRequestOnlineProcess with the encrypted card data.
        /// </summary>
        public void startEmv(Dictionary<string, object> options)
        {
            if (!Connected())
            {
                return;
            }
            contactless = (CheckCardMode)options["checkCardMode"] == CheckCardMode.TAP;
            emvRunning = true;
            Post(l => l.onRequestTerminalTime());
        }

        public void sendTerminalTime(string terminalTime)
        {
            if (contactless)
            {
                Post(l => l.onRequestSetAmount());
            }
            else
            {
                Post(l => l.onRequestSelectApplication(new List<string> { "VISA CREDIT" }));
            }
        }

        /// <summary>
        /// The index is ignored, whereas the SDK passes the chosen application to the reader.
        /// </summary>
        public void selectApplication(int index)
        {
            Post(l => l.onRequestSetAmount());
        }

        /// <summary>
        /// None of these arguments reaches a reader here, whereas the SDK sends the amount,
        /// currency and transaction type to the reader for the transaction.
        /// </summary>
        public void setAmount(string amount, string cashbackAmount, string currencyCode, TransactionType transactionType, CurrencyCharacter[] currencyCharacters)
        {
            if (contactless)
            {
                Post(l => l.onRequestOnlineProcess(CardTlv(TestCard.ENC_TLV_TAP, false)));
            }
            else
            {
                Post(l => l.onRequestPinEntry(PinEntrySource.KEYPAD));
                Post(l => l.onRequestFinalConfirm());
            }
        }

        public void sendFinalConfirmResult(bool isConfirmed)
        {
            if (isConfirmed)
            {
                Post(l => l.onRequestOnlineProcess(CardTlv(TestCard.ENC_TLV, true)));
            }
            else
            {
                emvRunning = false;
                Post(l => l.onReturnTransactionResult(TransactionResult.CANCEL));
            }
        }

        /// <summary>
        /// The issuer's answer: 8A = 3030 approves, any other answer declines, both after the batch data.
        /// null (no answer) ends the transaction as TERMINATED without batch data.
        /// </summary>
        public void sendOnlineProcessResult(string tlv)
        {
            if (!emvRunning)
            {
                return;
            }
            emvRunning = false;
            if (tlv == null)
            {
                Post(l => l.onReturnTransactionResult(TransactionResult.TERMINATED));
                return;
            }
            Dictionary<string, string> answer = decodeTlv(tlv);
            TransactionResult result = answer.ContainsKey("8A") && answer["8A"] == "3030" ? TransactionResult.APPROVED : TransactionResult.DECLINED;
            string batchData = CardTlv(contactless ? TestCard.ENC_TLV_TAP : TestCard.ENC_TLV, false);
            Post(l => l.onReturnBatchData(batchData));
            Post(l => l.onReturnTransactionResult(result));
        }

        /// <summary>
        /// The session key is ignored and the answer is always success with an empty map, whereas
        /// the SDK loads the key into the reader and reports whether that worked.
        /// </summary>
        public void injectSessionKey(Dictionary<string, string> sessionKey)
        {
            if (Connected())
            {
                Post(l => l.onReturnInjectSessionKeyResult(true, new Dictionary<string, string>()));
            }
        }

        /// <summary>
        /// Any APDU gets the same fixed answer 9000, whereas the SDK sends the APDU to the card and
        /// returns the card's response.
        /// </summary>
        public void sendApdu(Dictionary<string, object> apdu)
        {
            if (Connected())
            {
                Post(l => l.onReturnApduResult(true, new Dictionary<string, object> { { "apdu", "9000" }, { "apduLength", 2 } }));
            }
        }

        /// <summary>Asks for each receipt in turn through onRequestPrintData.</summary>
        public void startPrint(int numOfReceipts, int timeout)
        {
            if (!Connected())
            {
                return;
            }
            printCount = numOfReceipts;
            printIndex = 0;
            Post(l => l.onRequestPrintData(0, false));
        }

        /// <summary>
        /// The receipt bytes are discarded and nothing is printed, whereas the SDK sends them to
        /// the reader's printer.
        /// </summary>
        public void sendPrintData(byte[] data)
        {
            printIndex++;
            if (printIndex < printCount)
            {
                int index = printIndex;
                Post(l => l.onRequestPrintData(index, false));
            }
            else
            {
                Post(l => l.onPrintDataEnd());
                Post(l => l.onReturnPrintResult(PrintResult.SUCCESS));
            }
        }

        // C0 = KSN and C2 = the encrypted EMV TLV; with a PIN also C1 = PIN KSN and 99 = the encrypted PIN block.
        private static string CardTlv(string encTlv, bool withPin)
        {
            string tlv = Tlv("C0", TestCard.KSN) + Tlv("C2", encTlv);
            if (withPin)
            {
                tlv += Tlv("C1", TestCard.KSN) + Tlv("99", TestCard.ENC_PINBLOCK);
            }
            return tlv;
        }

        private static string Tlv(string tag, string value)
        {
            int length = value.Length / 2;
            return tag + (length < 0x80 ? length.ToString("X2") : length < 0x100 ? "81" + length.ToString("X2") : "82" + length.ToString("X4")) + value;
        }

        private void Connect(ConnectionMode mode, Action<BBDeviceControllerListener> connected, [CallerMemberName] string call = "")
        {
            if (connectionMode != ConnectionMode.NONE)
            {
                Invalid(call);
                return;
            }
            connectionMode = mode;
            Post(connected, call);
        }

        private void Disconnect(ConnectionMode mode, Action<BBDeviceControllerListener> disconnected, [CallerMemberName] string call = "")
        {
            if (connectionMode != mode)
            {
                Invalid(call);
                return;
            }
            connectionMode = ConnectionMode.NONE;
            Post(disconnected, call);
        }

        private bool Connected([CallerMemberName] string call = "")
        {
            if (connectionMode == ConnectionMode.NONE)
            {
                Invalid(call);
            }
            return connectionMode != ConnectionMode.NONE;
        }

        private void Invalid(string call)
        {
            string message = call + " is not valid in connection mode " + connectionMode;
            Post(l => l.onError(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, message), call);
        }

        private void Post(Action<BBDeviceControllerListener> callback, [CallerMemberName] string call = "")
        {
            if (debugLogEnabled)
            {
                Console.WriteLine("BBDevice: " + call);
            }
            callbacks.Add(() => callback(listener));
        }
    }
}
