/*
 * Reads a chip card's application data through a chain of APDU commands, builds receipt byte
 * streams for the device printer, and holds the window's page navigation, Bluetooth COM port
 * discovery and card-check setup. handleApduResult is a state machine. Each device response may
 * first be decrypted with a key that DUKPTServer derives from ksn and bdk. The shared state field
 * then decides which command sendApdu issues next, so responses must come back in the order their
 * commands were sent. ShowPayment, ChangePaymentMethod, applePay, androidPay and handleFallBack
 * set the shared checkCardMode and curPaymentMethod fields, which CheckCard passes to
 * bbDeviceController. printReceipt rebuilds the receipts field, and injectNextSessionKeyByAPI
 * sends one session key per call.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Bbpos.BBDevice.ClassicDesktop;
using FirstFloor.ModernUI.Windows.Controls;
using InTheHand.Net.Sockets;
using FirstFloor.ModernUI.App.Tools.WindowsManager;
using FirstFloor.ModernUI.App.Tools;
using TripleDES_SC = FirstFloor.ModernUI.App.Tools.SecurityManager.TripleDES;

namespace FirstFloor.ModernUI.App
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ModernWindow, FirstFloor.ModernUI.Windows.IContent
    {
        /// <summary>
        /// Receives each APDU response and moves the card-reading flow on. On success it may
        /// decrypt and trim the response, then branches on state to send the next command. The
        /// usual path is GETTING_PSE, then READING_RECORD or the aids list (READING_AID), then
        /// GETTING_PROCESS_OPTION, then READING_DATA. When isSuccess is false nothing is sent, so
        /// the flow simply stops where it was.
        /// </summary>
        private void handleApduResult(bool isSuccess, String apdu, int apduLength)
        {
            try
            {
                if (isSuccess)
                {
                    // For encrypted responses the key is chosen by keyMode and derived from the
                    // current ksn and bdk. Any keyMode other than DATA_KEY or DATA_KEY_VAR falls
                    // through to the PIN key variant.
                    if (isApduEncrypted)
                    {
                        String key;
                        if (keyMode.Equals(DATA_KEY))
                        {
                            key = DUKPTServer.GetDataKey(ksn, bdk);
                        }
                        else if (keyMode.Equals(DATA_KEY_VAR))
                        {
                            key = DUKPTServer.GetDataKeyVar(ksn, bdk);
                        }
                        else
                        {
                            key = DUKPTServer.GetPinKeyVar(ksn, bdk);
                        }
                        // encryptionMode equal to CBC selects decrypt_CBC; every other value uses
                        // decrypt.
                        if (encryptionMode.Equals(CBC))
                        {
                            apdu = TripleDES_SC.decrypt_CBC(apdu, key);
                        }
                        else
                        {
                            apdu = TripleDES_SC.decrypt(apdu, key);
                        }
                        // An apduLength of zero means the length must be read from the plaintext
                        // itself. The final two characters are parsed as a decimal count of pad
                        // bytes, and twice that many hex characters are cut off the end. For
                        // example, a plaintext ending in 04 loses its last 8 characters, including
                        // those two.
                        if (apduLength == 0)
                        {
                            int padLength = Convert.ToInt32(apdu.Substring(apdu.Length - 2));
                            apdu = apdu.Substring(0, apdu.Length - padLength * 2);
                        }
                        else
                        {
                            // Otherwise apduLength is a byte count, so the plaintext is cut to
                            // apduLength * 2 hex characters; 7 bytes keeps 14 characters.
                            apdu = apdu.Substring(0, apduLength * 2);
                        }
                    }
                    // The response is logged in its final form, decrypted and trimmed, before any
                    // branching.
                    appendStatus("APDU Result:" + apdu);

                    // A four-character response starting with 61 means more bytes are waiting. GET
                    // RESPONSE is sent with the second byte as its length, so 6110 sends
                    // 00C0000010. state is left unchanged, so the full response is handled by the
                    // same branch when it returns.
                    if (apdu.StartsWith("61") && apdu.Length == 4)
                    {
                        sendApdu("00C00000" + apdu.Substring(2));
                    }
                    else if (state == State.GETTING_PSE)
                    {
                        // Every success response ends in the status word 9000. This branch and the
                        // later ones strip those four characters before TLV parsing.
                        if (apdu.EndsWith("9000"))
                        {
                            // Only an SFI of 01 in tag 88 is followed. The fixed read asks for
                            // record 1 with P2 0C, which is 1 shifted left three bits with 0x04
                            // added, the same formula used for the AFL below. Any other SFI, or a
                            // missing tag 88, leaves the flow stopped in GETTING_PSE.
                            TLV sfiTlv = TLVParser.searchTLV(TLVParser.parse(apdu.Substring(0, apdu.Length - 4)), "88");
                            if (sfiTlv != null && sfiTlv.value.Equals("01"))
                            {
                                state = State.READING_RECORD;
                                sendApdu("00B2010C00");
                            }
                        }
                        else if (apdu.Equals("6A82", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // 6A82, compared ignoring case, means the PSE was not found, so the
                            // fixed aids list is tried from its first entry. The length byte is
                            // the AID's hex length halved, so a 14-character AID gives 07. aids
                            // must hold at least one entry here.
                            aidCounter = 0;
                            state = State.READING_AID;
                            sendApdu("00A40400" + toHexString((Byte)(aids[aidCounter].Length / 2)) + aids[aidCounter]);
                        }
                    }
                    else if (state == State.READING_RECORD)
                    {
                        if (apdu.EndsWith("9000"))
                        {
                            // The first tag 4F in the PSE record is selected directly, and the
                            // TLV's length text is used as the length field. If the record has no
                            // 4F, nothing more is sent.
                            TLV aidTlv = TLVParser.searchTLV(TLVParser.parse(apdu.Substring(0, apdu.Length - 4)), "4F");
                            if (aidTlv != null)
                            {
                                state = State.READING_AID;
                                sendApdu("00A40400" + aidTlv.length + aidTlv.value);
                            }
                        }
                    }
                    else if (state == State.READING_AID)
                    {
                        if (apdu.EndsWith("9000"))
                        {
                            // A successful select moves the flow to GET PROCESSING OPTIONS. With a
                            // PDOL (tag 9F38), the command data is tag 83 followed by zero bytes
                            // filling every requested length. Without a PDOL, the data is tag 83
                            // with length 00.
                            TLV pdolTlv = TLVParser.searchTLV(TLVParser.parse(apdu.Substring(0, apdu.Length - 4)), "9F38");
                            state = State.GETTING_PROCESS_OPTION;
                            String gpoCommand = "80A800000283";
                            if (pdolTlv != null)
                            {
                                int pdolLength = 0;
                                // The PDOL is parsed as tags and lengths with no values, and the
                                // lengths are added up to size the data.
                                List<TLV> pdolTags = TLVParser.parseWithoutValue(pdolTlv.value);
                                for (int i = 0; i < pdolTags.Count; i++)
                                {
                                    pdolLength += Convert.ToInt32(pdolTags[i].length);
                                }
                                // The length byte is the data length plus 2, covering tag 83 and
                                // its own length byte. Example: PDOL lengths summing to 6 give
                                // 80A80000 08 83 06, followed by six 00 bytes (12 zero
                                // characters).
                                gpoCommand = "80A80000" + toHexString((Byte)(pdolLength + 2)) + "83" + toHexString((Byte)pdolLength);
                                for (int i = 0; i < pdolLength; i++)
                                {
                                    gpoCommand += "00";
                                }
                            }
                            else
                            {
                                // The fixed prefix already carries length 02 and tag 83, so this
                                // adds only tag 83's zero length.
                                gpoCommand += "00";
                            }
                            sendApdu(gpoCommand);
                        }
                        else if (apdu.Equals("6A82", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // 6A82 on an AID select moves to the next entry in aids. Once every
                            // entry has been refused, the flow ends with a status message and no
                            // further command.
                            aidCounter++;
                            if (aidCounter < aids.Length)
                            {
                                sendApdu("00A40400" + toHexString((Byte)(aids[aidCounter].Length / 2)) + aids[aidCounter]);
                            }
                            else
                            {
                                appendStatus("No AID matched");
                            }
                        }
                    }
                    else if (state == State.GETTING_PROCESS_OPTION)
                    {
                        if (apdu.EndsWith("9000"))
                        {
                            // The AFL comes in one of two forms: as tag 94 inside a TLV structure,
                            // or, when no tag 94 is found, as a raw response starting with 80.
                            // Each AFL entry is 4 bytes (8 hex characters): an SFI byte, the first
                            // record, the last record, and a fourth byte not read here.
                            TLV aflTlv = TLVParser.searchTLV(TLVParser.parse(apdu.Substring(0, apdu.Length - 4)), "94");
                            if (aflTlv != null)
                            {
                                aflCounter = 0;
                                // Entries are cut from the tag 94 value in 8-character steps.
                                // Integer division drops any trailing partial entry.
                                afls = new String[aflTlv.value.Length / 8];
                                for (int i = 0; i < afls.Length; i++)
                                {
                                    afls[i] = aflTlv.value.Substring(i * 8, 8);
                                }
                                // Reading starts at the first record of the first entry and runs
                                // up to total, that entry's last record. P2 keeps the top five
                                // bits of the entry's first byte and sets the 0x04 bit. Example:
                                // entry 08010300 gives sfi 0C, readingFileIndex 1 and total 3, so
                                // 00B2010C00 is sent first.
                                readingFileIndex = Convert.ToInt32(afls[aflCounter].Substring(2, 2), 16);
                                total = Convert.ToInt32(afls[aflCounter].Substring(4, 2), 16);
                                sfi = toHexString((Byte)((Convert.ToInt32(afls[aflCounter].Substring(0, 2), 16) & 0xF8) | 0x04));
                                state = State.READING_DATA;
                                sendApdu("00B2" + toHexString((Byte)readingFileIndex) + sfi + "00");
                            }
                            else if (apdu.StartsWith("80"))
                            {
                                // In the raw 80 form, 12 characters are not AFL: 8 at the front
                                // (tag, length byte and the two bytes after it) and the
                                // 4-character status word at the end. Entries therefore start at
                                // offset 8. Example: a 28-character response gives (28 - 12) / 8 =
                                // 2 entries, at offsets 8 and 16.
                                afls = new String[(apdu.Length - 12) / 8];
                                for (int i = 0; i < afls.Length; i++)
                                {
                                    afls[i] = apdu.Substring(i * 8 + 8, 8);
                                }
                                // From here the raw form is read exactly like the tag 94 form
                                // above.
                                aflCounter = 0;
                                readingFileIndex = Convert.ToInt32(afls[aflCounter].Substring(2, 2), 16);
                                total = Convert.ToInt32(afls[aflCounter].Substring(4, 2), 16);
                                sfi = toHexString((Byte)((Convert.ToInt32(afls[aflCounter].Substring(0, 2), 16) & 0xF8) | 0x04));
                                state = State.READING_DATA;
                                sendApdu("00B2" + toHexString((Byte)readingFileIndex) + sfi + "00");
                            }
                        }
                    }
                    else if (state == State.READING_DATA && apdu.EndsWith("9000"))
                    {
                        // Each record is searched for the name, expiry, track 2 and PAN. Found
                        // values go into fields that persist across records, so the four can come
                        // from different records, and a missing tag keeps whatever the field
                        // already held. These fields are never reset here and must be non-null
                        // strings before the first record arrives.
                        List<TLV> tlvs = TLVParser.parse(apdu.Substring(0, apdu.Length - 4));
                        TLV tlv;

                        tlv = TLVParser.searchTLV(tlvs, "5F20");
                        if (tlv != null)
                        {
                            // The name tag's value is hex text, so it is turned into bytes and
                            // read as ASCII.
                            cardholderName = Encoding.ASCII.GetString(hexToByteArray(tlv.value));
                        }
                        tlv = TLVParser.searchTLV(tlvs, "5F24");
                        if (tlv != null)
                        {
                            expiryDate = tlv.value;
                        }
                        tlv = TLVParser.searchTLV(tlvs, "57");
                        if (tlv != null)
                        {
                            track2 = tlv.value;
                        }
                        tlv = TLVParser.searchTLV(tlvs, "5A");
                        if (tlv != null)
                        {
                            pan = tlv.value;
                        }
                        // The four values are reported only when all are non-empty, and reading
                        // then stops. Otherwise the next record is requested.
                        if (!cardholderName.Equals("") && !expiryDate.Equals("") &&
                            !track2.Equals("") && !pan.Equals(""))
                        {
                            appendStatus("");
                            appendStatus("Cardholder Name: " + cardholderName);
                            appendStatus("Expire Date: " + expiryDate);
                            appendStatus("Track 2: " + track2);
                            appendStatus("PAN: " + pan);
                        }
                        else
                        {
                            // The next record of the current AFL entry is read while it stays
                            // within total. After the entry's last record, the next entry is set
                            // up the same way as the first. If the last entry is done and a field
                            // is still empty, nothing more is sent and the flow ends without a
                            // message.
                            readingFileIndex++;
                            if (readingFileIndex <= total)
                            {
                                sendApdu("00B2" + toHexString((Byte)readingFileIndex) + sfi + "00");
                            }
                            else if (aflCounter < afls.Length - 1)
                            {
                                // Moving to the next entry resets readingFileIndex, total and sfi
                                // from that entry. Example: entry 10020200 gives sfi 14 and reads
                                // only record 2.
                                aflCounter++;
                                readingFileIndex = Convert.ToInt32(afls[aflCounter].Substring(2, 2), 16);
                                total = Convert.ToInt32(afls[aflCounter].Substring(4, 2), 16);
                                sfi = toHexString((Byte)((Convert.ToInt32(afls[aflCounter].Substring(0, 2), 16) & 0xF8) | 0x04));
                                state = State.READING_DATA;
                                sendApdu("00B2" + toHexString((Byte)readingFileIndex) + sfi + "00");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a parse error or an index past the end of a string or
                // array, is logged under this method's name. The flow then ends without sending
                // another command.
                Log.Log4netHelper.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().Name, "", ex);
            }
        }

        /// <summary>
        /// Builds the receipt byte streams and starts printing. A merchant copy with a signature
        /// area comes first, and only when signatureRequired is true; a cardholder copy is built in
        /// every case. Each text line is converted by GetBytes and ended with a 0A line feed, and
        /// fixed control sequences are written as hex between lines. If any exception occurs, it is
        /// logged and startPrint is not reached.
        /// </summary>
        public void printReceipt(String cardholderName, String cardNumber, String expiryDate,
                                 String amount, bool signatureRequired, String aid, String appLabel, String tc,
                                 String batchNum, String tid, String mid, String transactionDateTime, TransactionResult result)
        {
            try
            {

                // A leading $ is dropped, and .00 is added only when the amount has no decimal
                // point. So $12 becomes 12.00, while 12.5 stays 12.5.
                if (amount.StartsWith("$"))
                {
                    amount = amount.Substring(1);
                }
                if (!amount.Contains("."))
                {
                    amount += ".00";
                }

                // The card label comes from the leading digits of cardNumber, and the first match
                // wins, so order matters. The four-digit MAESTRO prefixes are tested before the
                // two-digit 50 to 55 MASTERCARD ones, since 5018 would otherwise match 50.
                // Likewise the VISA ELECTRON prefixes are tested before plain 4. A number matching
                // nothing leaves the label empty.
                String cardTypeLabel = "";
                if (cardNumber.StartsWith("34") || cardNumber.StartsWith("37"))
                {
                    cardTypeLabel = "AMEX";
                }
                else if (cardNumber.StartsWith("62") || cardNumber.StartsWith("88"))
                {
                    cardTypeLabel = "UNIONPAY";
                }
                else if (cardNumber.StartsWith("5018") ||
                         cardNumber.StartsWith("5020") ||
                         cardNumber.StartsWith("5038") ||
                         cardNumber.StartsWith("5612") ||
                         cardNumber.StartsWith("5893") ||
                         cardNumber.StartsWith("6304") ||
                         cardNumber.StartsWith("6759") ||
                         cardNumber.StartsWith("6761") ||
                         cardNumber.StartsWith("6762") ||
                         cardNumber.StartsWith("6763") ||
                         cardNumber.StartsWith("0604") ||
                         cardNumber.StartsWith("6390")
                )
                {
                    cardTypeLabel = "MAESTRO";
                }
                else if (cardNumber.StartsWith("50") || cardNumber.StartsWith("51") ||
                         cardNumber.StartsWith("52") || cardNumber.StartsWith("53") ||
                         cardNumber.StartsWith("54") || cardNumber.StartsWith("55"))
                {
                    cardTypeLabel = "MASTERCARD";
                }
                else if (cardNumber.StartsWith("4026") ||
                        cardNumber.StartsWith("4405") ||
                        cardNumber.StartsWith("4508") ||
                        cardNumber.StartsWith("4844") ||
                        cardNumber.StartsWith("4913") ||
                        cardNumber.StartsWith("4917")
                        )
                {
                    cardTypeLabel = "VISA ELECTRON";
                }
                else if (cardNumber.StartsWith("4"))
                {
                    cardTypeLabel = "VISA";
                }

                // Two-part lines are right-aligned by adding spaces until the left text plus the
                // right-hand value reaches lineWidth, or boldLineWidth for the card-label/expiry
                // line and the TOTAL line. If the two parts are already at least that long, no
                // space is added between them and the line prints wider.
                int lineWidth = 34;
                int boldLineWidth = 29;
                String text = "";

                MemoryStream ms;
                // receipts is replaced, not appended to, so receipts from an earlier call are
                // dropped.
                receipts = new List<Byte[]>();
                // The merchant copy repeats the cardholder copy's header, card and total lines and
                // adds a signature area. Unlike the cardholder copy, it never prints a result line
                // and always ends with THANK YOU, whatever the result.
                if (signatureRequired)
                {
                    ms = new MemoryStream();
                    writeStream(ms, hexToByteArray("1B40"));
                    writeStream(ms, hexToByteArray("1B3D01"));
                    writeStream(ms, hexToByteArray("0A"));
                    writeStream(ms, hexToByteArray("1D2111"));
                    writeStream(ms, hexToByteArray("1B6102"));
                    writeStream(ms, GetBytes("MERCHANT COPY"));
                    writeStream(ms, hexToByteArray("0A"));
                    writeStream(ms, hexToByteArray("0A"));
                    writeStream(ms, hexToByteArray("1B6101"));
                    writeStream(ms, hexToByteArray("1D2155"));
                    writeStream(ms, hexToByteArray("1B4501"));
                    writeStream(ms, GetBytes("STAR CAFE"));
                    writeStream(ms, hexToByteArray("0A"));
                    writeStream(ms, hexToByteArray("1D2111"));
                    writeStream(ms, hexToByteArray("1B4500"));
                    writeStream(ms, hexToByteArray("1B6100"));
                    // The MID and TID lines are skipped when the value is empty. Example: a
                    // 10-character mid gets 20 spaces after MID:, making 34 characters.
                    if (mid != "")
                    {
                        text = "MID:";
                        while (text.Length + mid.Length < lineWidth)
                        {
                            text += " ";
                        }
                        text += mid;
                        writeStream(ms, GetBytes(text));
                        writeStream(ms, hexToByteArray("0A"));
                    }
                    if (tid != "")
                    {
                        text = "TID:";
                        while (text.Length + tid.Length < lineWidth)
                        {
                            text += " ";
                        }
                        text += tid;
                        writeStream(ms, GetBytes(text));
                        writeStream(ms, hexToByteArray("0A"));
                    }

                    // A rule of lineWidth dashes (34) separates the sections.
                    text = "";
                    for (int i = 0; i < lineWidth; i++)
                    {
                        text += "-";
                    }
                    writeStream(ms, GetBytes(text));
                    writeStream(ms, hexToByteArray("0A"));

                    writeStream(ms, hexToByteArray("1B4501"));
                    writeStream(ms, GetBytes(cardNumber));
                    writeStream(ms, hexToByteArray("0A"));

                    writeStream(ms, GetBytes(cardholderName));
                    writeStream(ms, hexToByteArray("0A"));

                    // Example: label VISA (4 characters) and EXPIRY: with a four-character
                    // expiryDate (11 characters) get 14 spaces, making 29.
                    text = cardTypeLabel;
                    while (text.Length + ("EXPIRY:" + expiryDate).Length < boldLineWidth)
                    {
                        text += " ";
                    }
                    text += "EXPIRY:" + expiryDate;
                    writeStream(ms, GetBytes(text));
                    writeStream(ms, hexToByteArray("0A"));
                    writeStream(ms, hexToByteArray("1B4500"));

                    writeStream(ms, hexToByteArray("1D2122"));
                    writeStream(ms, GetBytes("SALE"));
                    writeStream(ms, hexToByteArray("0A"));
                    writeStream(ms, hexToByteArray("1D2111"));

                    // Puts the date-time on the left and BATCH: plus batchNum on the right, padded
                    // to lineWidth.
                    text = transactionDateTime;
                    while (text.Length + ("BATCH:" + batchNum).Length < lineWidth)
                    {
                        text += " ";
                    }
                    text += "BATCH:" + batchNum;
                    writeStream(ms, GetBytes(text));
                    writeStream(ms, hexToByteArray("0A"));

                    writeStream(ms, hexToByteArray("1B4501"));
                    // TOTAL: goes on the left and USD plus the normalised amount on the right,
                    // padded to boldLineWidth. The currency text is fixed.
                    text = "TOTAL:";
                    while (text.Length + ("USD" + amount).Length < boldLineWidth)
                    {
                        text += " ";
                    }
                    text += "USD" + amount;
                    writeStream(ms, GetBytes(text));
                    writeStream(ms, hexToByteArray("0A"));
                    writeStream(ms, hexToByteArray("1B4500"));

                    text = "";
                    for (int i = 0; i < lineWidth; i++)
                    {
                        text += "-";
                    }
                    writeStream(ms, GetBytes(text));
                    writeStream(ms, hexToByteArray("0A"));

                    // The signature area is a heading, then a line of X followed by spaces up to
                    // lineWidth, then a dashed rule. Control sequences are written before and
                    // after the X line.
                    if (signatureRequired)
                    {
                        writeStream(ms, hexToByteArray("1D2122"));
                        writeStream(ms, GetBytes("SIGNATURE"));
                        writeStream(ms, hexToByteArray("0A"));
                        writeStream(ms, hexToByteArray("0A"));
                        writeStream(ms, hexToByteArray("1D2111"));

                        writeStream(ms, hexToByteArray("1B2180"));
                        text = "X";
                        while (text.Length < lineWidth)
                        {
                            text += " ";
                        }
                        writeStream(ms, GetBytes(text));
                        writeStream(ms, hexToByteArray("0A"));

                        writeStream(ms, hexToByteArray("1B2100"));
                        text = "";
                        for (int i = 0; i < lineWidth; i++)
                        {
                            text += "-";
                        }
                        writeStream(ms, GetBytes(text));
                        writeStream(ms, hexToByteArray("0A"));
                    }

                    // The AID, TC and application label lines are each printed only when
                    // non-empty, with no padding.
                    if (aid != "")
                    {
                        writeStream(ms, GetBytes("AID:" + aid));
                        writeStream(ms, hexToByteArray("0A"));
                    }

                    if (tc != "")
                    {
                        writeStream(ms, GetBytes("TC:" + tc));
                        writeStream(ms, hexToByteArray("0A"));
                    }

                    if (appLabel != "")
                    {
                        writeStream(ms, GetBytes("APP:" + appLabel));
                        writeStream(ms, hexToByteArray("0A"));
                    }

                    writeStream(ms, hexToByteArray("0A"));

                    writeStream(ms, hexToByteArray("1B6101"));
                    writeStream(ms, hexToByteArray("1D2122"));
                    writeStream(ms, hexToByteArray("1B4501"));
                    writeStream(ms, GetBytes("THANK YOU!"));
                    writeStream(ms, hexToByteArray("0A"));
                    writeStream(ms, hexToByteArray("0A"));
                    writeStream(ms, hexToByteArray("0A"));
                    // The merchant copy closes with the same control sequence that ends the
                    // cardholder copy.
                    writeStream(ms, hexToByteArray("1B3D02"));

                    // When present, the merchant copy is added first, so it sits at index 0.
                    receipts.Add(ms.ToArray());
                }

                // The cardholder copy is always built and is always the last entry in receipts.
                // Its top half repeats the merchant copy line for line, so a layout change has to
                // be made in both places.
                ms = new MemoryStream();
                writeStream(ms, hexToByteArray("1B40"));
                writeStream(ms, hexToByteArray("1B3D01"));
                writeStream(ms, hexToByteArray("0A"));
                writeStream(ms, hexToByteArray("1D2111"));
                writeStream(ms, hexToByteArray("1B6102"));
                writeStream(ms, GetBytes("CARDHOLDER COPY"));
                writeStream(ms, hexToByteArray("0A"));
                writeStream(ms, hexToByteArray("0A"));
                writeStream(ms, hexToByteArray("1B6101"));
                writeStream(ms, hexToByteArray("1D2155"));
                writeStream(ms, hexToByteArray("1B4501"));
                writeStream(ms, GetBytes("STAR CAFE"));
                writeStream(ms, hexToByteArray("0A"));
                writeStream(ms, hexToByteArray("1D2111"));
                writeStream(ms, hexToByteArray("1B4500"));
                writeStream(ms, hexToByteArray("1B6100"));
                if (mid != "")
                {
                    text = "MID:";
                    while (text.Length + mid.Length < lineWidth)
                    {
                        text += " ";
                    }
                    text += mid;
                    writeStream(ms, GetBytes(text));
                    writeStream(ms, hexToByteArray("0A"));
                }
                if (tid != "")
                {
                    text = "TID:";
                    while (text.Length + tid.Length < lineWidth)
                    {
                        text += " ";
                    }
                    text += tid;
                    writeStream(ms, GetBytes(text));
                    writeStream(ms, hexToByteArray("0A"));
                }

                text = "";
                for (int i = 0; i < lineWidth; i++)
                {
                    text += "-";
                }
                writeStream(ms, GetBytes(text));
                writeStream(ms, hexToByteArray("0A"));

                writeStream(ms, hexToByteArray("1B4501"));
                writeStream(ms, GetBytes(cardNumber));
                writeStream(ms, hexToByteArray("0A"));

                writeStream(ms, GetBytes(cardholderName));
                writeStream(ms, hexToByteArray("0A"));

                text = cardTypeLabel;
                while (text.Length + ("EXPIRY:" + expiryDate).Length < boldLineWidth)
                {
                    text += " ";
                }
                text += "EXPIRY:" + expiryDate;
                writeStream(ms, GetBytes(text));
                writeStream(ms, hexToByteArray("0A"));
                writeStream(ms, hexToByteArray("1B4500"));

                writeStream(ms, hexToByteArray("1D2122"));
                writeStream(ms, GetBytes("SALE"));
                writeStream(ms, hexToByteArray("0A"));
                writeStream(ms, hexToByteArray("1D2111"));

                text = transactionDateTime;
                while (text.Length + ("BATCH:" + batchNum).Length < lineWidth)
                {
                    text += " ";
                }
                text += "BATCH:" + batchNum;
                writeStream(ms, GetBytes(text));
                writeStream(ms, hexToByteArray("0A"));

                writeStream(ms, hexToByteArray("1B4501"));
                text = "TOTAL:";
                while (text.Length + ("USD" + amount).Length < boldLineWidth)
                {
                    text += " ";
                }
                text += "USD" + amount;
                writeStream(ms, GetBytes(text));
                writeStream(ms, hexToByteArray("0A"));
                writeStream(ms, hexToByteArray("1B4500"));

                text = "";
                for (int i = 0; i < lineWidth; i++)
                {
                    text += "-";
                }
                writeStream(ms, GetBytes(text));
                writeStream(ms, hexToByteArray("0A"));

                // For CANCEL, DECLINED or TERMINATED, a result line (CANCELED OR TIMEOUT, DECLINED
                // or TERMINATED) is added between control sequences, followed by a dashed rule.
                // APPROVED and any other result add nothing here.
                if (result == TransactionResult.CANCEL ||
                     result == TransactionResult.DECLINED ||
                     result == TransactionResult.TERMINATED)
                {

                    if (result == TransactionResult.CANCEL)
                    {
                        text = "CANCELED OR TIMEOUT";
                    }
                    else if (result == TransactionResult.DECLINED)
                    {
                        text = "DECLINED";
                    }
                    else if (result == TransactionResult.TERMINATED)
                    {
                        text = "TERMINATED";
                    }

                    writeStream(ms, hexToByteArray("1D2155"));
                    writeStream(ms, hexToByteArray("1B6101"));
                    writeStream(ms, hexToByteArray("0A"));
                    writeStream(ms, GetBytes(text));
                    writeStream(ms, hexToByteArray("0A"));
                    writeStream(ms, hexToByteArray("1D2111"));

                    text = "";
                    for (int i = 0; i < lineWidth; i++)
                    {
                        text += "-";
                    }
                    writeStream(ms, GetBytes(text));
                    writeStream(ms, hexToByteArray("0A"));
                    writeStream(ms, hexToByteArray("1B6101"));
                }

                if (aid != "")
                {
                    writeStream(ms, GetBytes("AID:" + aid));
                    writeStream(ms, hexToByteArray("0A"));
                }

                if (tc != "")
                {
                    writeStream(ms, GetBytes("TC:" + tc));
                    writeStream(ms, hexToByteArray("0A"));
                }

                if (appLabel != "")
                {
                    writeStream(ms, GetBytes("APP:" + appLabel));
                    writeStream(ms, hexToByteArray("0A"));
                }

                writeStream(ms, hexToByteArray("0A"));
                // THANK YOU appears on the cardholder copy only when the result is APPROVED.
                if (result == TransactionResult.APPROVED)
                {
                    writeStream(ms, hexToByteArray("1B6101"));
                    writeStream(ms, hexToByteArray("1D2122"));
                    writeStream(ms, hexToByteArray("1B4501"));
                    writeStream(ms, GetBytes("THANK YOU!"));
                    writeStream(ms, hexToByteArray("0A"));
                }
                writeStream(ms, hexToByteArray("0A"));
                writeStream(ms, hexToByteArray("0A"));
                writeStream(ms, hexToByteArray("1B3D02"));

                receipts.Add(ms.ToArray());

                // The controller receives the receipt count (1 or 2) and 60. The byte arrays
                // themselves stay in the receipts field.
                bbDeviceController.startPrint(receipts.Count, 60);
            }
            catch (Exception ex)
            {
                Log.Log4netHelper.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().Name, "", ex);
            }
        }

        /// <summary>
        /// Writes the whole array to the stream. Text and control bytes share the stream, so the
        /// order of calls is the order of output.
        /// </summary>
        private static void writeStream(MemoryStream stream, Byte[] data)
        {
            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Makes one byte per character by casting, which keeps the low 8 bits of each char. ASCII
        /// text is unchanged, but a character above 255 is cut to its low byte rather than encoded.
        /// An empty string gives an empty array.
        /// </summary>
        private static Byte[] GetBytes(String str)
        {
            Byte[] bytes = new Byte[str.Length];
            for (int i = 0; i < str.Length; i++)
            {
                bytes[i] = (Byte)str[i];
            }
            return bytes;
        }

        private void statusTextBox_TextChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Every status message in this file goes through here to setStatus.
        /// </summary>
        private void appendStatus(String s)
        {
            setStatus(s);
        }

        private void setStatus(String s)
        {

        }

        private void setFormatID(int index)
        {
        }

        private void clearStatus()
        {

        }

        private void dismissDialog()
        {
        }

        /// <summary>
        /// Sends at most one encrypted session key per call, taking the first non-empty one in the
        /// fixed order PIN (index 1), data (2), track (3), MAC (4). The chosen field is cleared
        /// before injectSessionKey is called, so the next call moves on to the next key. When all
        /// four are empty the call does nothing, and all four must be non-null for the Equals
        /// checks. Each dictionary carries the slot index, the encrypted key and its check value.
        /// </summary>
        internal void injectNextSessionKeyByAPI()
        {
            if (!encryptedPinSessionKey.Equals(""))
            {

                Dictionary<String, String> sessionKey = new Dictionary<string, string>();
                sessionKey.Add("index", "1");
                sessionKey.Add("encSK", encryptedPinSessionKey);
                sessionKey.Add("kcv", pinKcv);
                appendStatus("Sending encrypted PIN Session Key…");
                encryptedPinSessionKey = "";

                bbDeviceController.injectSessionKey(sessionKey);
            }
            else if (!encryptedDataSessionKey.Equals(""))
            {
                Dictionary<String, String> sessionKey = new Dictionary<String, String>();
                sessionKey.Add("index", "2");
                sessionKey.Add("encSK", encryptedDataSessionKey);
                sessionKey.Add("kcv", dataKcv);
                appendStatus("Sending encrypted Data Session Key…");
                encryptedDataSessionKey = "";

                bbDeviceController.injectSessionKey(sessionKey);
            }
            else if (!encryptedTrackSessionKey.Equals(""))
            {
                Dictionary<String, String> sessionKey = new Dictionary<String, String>();
                sessionKey.Add("index", "3");
                sessionKey.Add("encSK", encryptedTrackSessionKey);
                sessionKey.Add("kcv", trackKcv);
                appendStatus("Sending encrypted Track Session Key…");
                encryptedTrackSessionKey = "";

                bbDeviceController.injectSessionKey(sessionKey);
            }
            else if (!encryptedMacSessionKey.Equals(""))
            {
                Dictionary<String, String> sessionKey = new Dictionary<String, String>();
                sessionKey.Add("index", "4");
                sessionKey.Add("encSK", encryptedMacSessionKey);
                sessionKey.Add("kcv", macKcv);
                appendStatus("Sending encrypted MAC Session Key…");
                encryptedMacSessionKey = "";

                bbDeviceController.injectSessionKey(sessionKey);
            }
        }

        /// <summary>
        /// Accepts the text only if it is exactly 32 characters and hexToByteArray converts it
        /// without throwing. For hex text that means 16 bytes; nothing else about the value is
        /// checked.
        /// </summary>
        internal Boolean checkMKSK(String mksk)
        {
            if (mksk.Length != 32)
            {
                return false;
            }
            try
            {
                hexToByteArray(mksk);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each Show method switches the page by setting ContentSource to a relative path.
        /// </summary>
        public void ShowLIDMain()
        {
            ContentSource = new System.Uri("/PagesFlow/LIDMain.xaml", UriKind.RelativeOrAbsolute);
        }
        public void ShowPayResult()
        {
            ContentSource = new System.Uri("/PagesFlow/PayResult.xaml", UriKind.RelativeOrAbsolute);
        }
        public void ShowHome()
        {
            // ShowHome also sets the idle screen and the Home module; GoHome does not.
            ObdatorStatus.RunCurrentScreenEnum = CurrentScreenEnum.IdleSreen;
            UserStatus.CurrentModuleEnum = ModuleEnum.Home;
            ContentSource = new System.Uri("/PagesFlow/Home.xaml", UriKind.RelativeOrAbsolute);
        }
        public void ShowSettings()
        {
            ContentSource = new System.Uri("/PagesSettingsAndInfo/SettingsAndInfo.xaml", UriKind.RelativeOrAbsolute);
        }
        public void ShowPaymentSummary()
        {
            ContentSource = new System.Uri("/PagesFlow/PaymentSummary.xaml", UriKind.RelativeOrAbsolute);
        }
        /// <summary>
        /// When Paymenting is set, the payment page is shown without starting a new card check.
        /// Otherwise the entry mode is chosen from the EMV, NFC and magstripe hardware flags, the
        /// page is shown, and CheckCard starts the read. Without DeviceInfo, the device is
        /// disconnected and no page changes.
        /// </summary>
        public void ShowPayment()
        {
            if (Paymenting)
            {
                ContentSource = new System.Uri("/PagesFlow/Payment.xaml", UriKind.RelativeOrAbsolute);
                return;
            }

            int hwEMV = UpdateSettingsResult.HwEMV;
            int hwNFC = UpdateSettingsResult.HwNFC;
            int hwMagstripe = UpdateSettingsResult.HwMagstripe;
            if (DeviceInfo == null)
            {
                DisconnectDevice();
                return;
            }
            // NFC counts as off when the device reports isSupportedNfc as the text False.
            if (DeviceInfo.isSupportedNfc == "False")
            {
                hwNFC = 0;
            }
            // EMV plus magstripe gives SWIPE_OR_INSERT, magstripe alone gives SWIPE, and EMV alone
            // gives INSERT. NFC alone, no flags, or any flag value other than 0 or 1 gives SWIPE.
            // In every branch the NFC flag leaves the result unchanged. ChangePaymentMethod
            // repeats this table, so the two must be kept in step.
            if (hwEMV == 1 && hwMagstripe == 1 && hwNFC == 0)
            {
                checkCardMode = CheckCardMode.SWIPE_OR_INSERT;
            }
            else if (hwEMV == 1 && hwMagstripe == 1 && hwNFC == 1)
            {
                checkCardMode = CheckCardMode.SWIPE_OR_INSERT;
            }
            else if (hwEMV == 0 && hwMagstripe == 1 && hwNFC == 0)
            {
                checkCardMode = CheckCardMode.SWIPE;
            }
            else if (hwEMV == 0 && hwMagstripe == 1 && hwNFC == 1)
            {
                checkCardMode = CheckCardMode.SWIPE;
            }
            else if (hwEMV == 1 && hwMagstripe == 0 && hwNFC == 0)
            {
                checkCardMode = CheckCardMode.INSERT;
            }
            else if (hwEMV == 1 && hwMagstripe == 0 && hwNFC == 1)
            {
                checkCardMode = CheckCardMode.INSERT;
            }
            else if (hwEMV == 0 && hwMagstripe == 0 && hwNFC == 1)
            {
                checkCardMode = CheckCardMode.SWIPE;
            }
            else
            {
                checkCardMode = CheckCardMode.SWIPE;
            }
            ContentSource = new System.Uri("/PagesFlow/Payment.xaml", UriKind.RelativeOrAbsolute);
            CheckCard();
        }

        /// <summary>
        /// A blank or whitespace tip setting skips the tip page and invokes ContinuePayByCardAction
        /// if one is set. Otherwise the tip page is set through the application dispatcher, so this
        /// method can be called from a thread other than the UI thread.
        /// </summary>
        public void ShowTip()
        {
            if (string.IsNullOrWhiteSpace(UpdateSettingsResult.Tip))
            {
                // Skip the tip screen and go on to payment
                ContinuePayByCardAction?.Invoke();
            }
            else
            {
                App.Current.Dispatcher.Invoke(new Action(() => { ContentSource = new System.Uri("/PagesFlow/SelectTipView.xaml", UriKind.RelativeOrAbsolute); }));
            }
        }

        public void ShowSignature()
        {
            ContentSource = new System.Uri("/PagesFlow/Signature.xaml", UriKind.RelativeOrAbsolute);
        }
        /// <summary>
        /// Clears the trading flag and the tip and total amounts, then returns home through
        /// ShowHome so the screen and module status are reset as well.
        /// </summary>
        public void ShowResult()
        {
            IsTrading = false;
            TipAmount = 0;
            TotalAmount = 0;
            ShowHome();
        }

        public void ShowPartialApproved()
        {
            ContentSource = new System.Uri("/PagesFlow/PartialAmountApproved.xaml", UriKind.RelativeOrAbsolute);
        }
        /// <summary>
        /// Shows the home page without resetting the screen and module status that ShowHome sets.
        /// </summary>
        public void GoHome()
        {
            ContentSource = new System.Uri("/PagesFlow/Home.xaml", UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Rebuilds portInfos from the Plug and Play devices whose name contains (COM, using a WMI
        /// query. For each device, the port name is the text inside the parentheses. The Bluetooth
        /// address is the PNPDeviceID text between the last &amp; and the last _, and the device
        /// name is looked up from that address. The list is sorted only if the whole query
        /// completes; any outer failure is swallowed.
        /// </summary>
        public void SearchBTDevice()
        {
            try
            {
                // portInfos is cleared first, so a failed search leaves it empty or only partly
                // filled.
                portInfos.Clear();
                using (var portSearcher = new System.Management.ManagementObjectSearcher(
                        string.Format("select Name,PNPDeviceID from {0} WHERE Name LIKE '%(COM%'",
                        OsHelper.HardwareEnum.Win32_PnPEntity)))
                {

                    var ports = portSearcher.Get();

                    // Find all port
                    foreach (System.Management.ManagementBaseObject item in ports)
                    {
                        try
                        {
                            String portName = item.Properties["Name"].Value.ToString();
                            Console.WriteLine(portName);
                            if (portName.Contains("(COM"))
                            {
                                // Find port number.
                                portName = ObdatorRegex.GetMiddleText(portName, @"\(", @"\)");
                                // Get MAC address.
                                String pnpDeviceId = item["PNPDeviceID"].ToString();
                                String macAddress;
                                String bluetoothDeviceName;
                                try
                                {
                                    // If there is no _ after the last &, the computed length is
                                    // negative and Substring throws; the catch then skips this
                                    // device. An address of twelve zeros is skipped as well.
                                    int left = pnpDeviceId.LastIndexOf('&') + 1;
                                    int right = pnpDeviceId.LastIndexOf('_');
                                    macAddress = (pnpDeviceId.Substring(left, right - left));
                                }
                                catch
                                {
                                    continue;
                                }
                                if (macAddress.Equals("000000000000"))
                                {
                                    continue;
                                }
                                // Get bluetooth device name.
                                bluetoothDeviceName = new BluetoothDeviceInfo(InTheHand.Net.BluetoothAddress.Parse(macAddress)).DeviceName;

                                // A port is added only after every earlier step has succeeded. Any
                                // exception in this loop body drops just this device and moves on
                                // to the next.
                                portInfos.Add(new PortInfo(portName, bluetoothDeviceName));
                            }
                        }
                        catch (Exception) { }
                    }
                }

                // Sort the port number
                portInfos.Sort();

            }
            catch (Exception) { }
        }

        /// <summary>
        /// Passes the current checkCardMode to the controller, plus checkCardTimeout as text when
        /// it is zero or more; a negative timeout leaves the key out. The mode has to be set by one
        /// of the other methods here before this is called.
        /// </summary>
        public void CheckCard()
        {
            Dictionary<String, Object> dictionary = new Dictionary<string, object>();
            dictionary.put("checkCardMode", checkCardMode);
            if (checkCardTimeout >= 0)
            {
                dictionary.put("checkCardTimeout", checkCardTimeout + "");
            }
            bbDeviceController.checkCard(dictionary);
        }
        /// <summary>
        /// Unless the mode is INSERT, sets the fallback flag and widens the mode to
        /// SWIPE_OR_INSERT. It does not start a check itself; the next CheckCard call uses the new
        /// mode. In INSERT mode neither the flag nor the mode changes.
        /// </summary>
        public void handleFallBack()
        {
            // Added for fallback to magstripe
            if (checkCardMode != CheckCardMode.INSERT)
            {
                fallback = true;
                checkCardMode = CheckCardMode.SWIPE_OR_INSERT;
            }
        }
        /// <summary>
        /// Sets the credit payment method and starts a card check with whatever checkCardMode is
        /// already set.
        /// </summary>
        public void CreditPay()
        {
            curPaymentMethod = PaymentMethod.PaymentMethodCredit;
            CheckCard();
        }

        /// <summary>
        /// Switches to credit and recomputes checkCardMode with the same hardware table as
        /// ShowPayment, then passes the matching prompt and true to ActionDeviceRequestDisplayText.
        /// Unlike ShowPayment, it does not call CheckCard. The credit method is set even when a
        /// missing DeviceInfo causes a disconnect before any prompt.
        /// </summary>
        public void ChangePaymentMethod()
        {
            curPaymentMethod = PaymentMethod.PaymentMethodCredit;
            int hwEMV = UpdateSettingsResult.HwEMV;
            int hwNFC = UpdateSettingsResult.HwNFC;
            int hwMagstripe = UpdateSettingsResult.HwMagstripe;
            if (DeviceInfo == null)
            {
                DisconnectDevice();
                return;
            }
            if (DeviceInfo.isSupportedNfc == "False")
            {
                hwNFC = 0;
            }
            string payMsgStr = "";
            if (hwEMV == 1 && hwMagstripe == 1 && hwNFC == 0)
            {
                checkCardMode = CheckCardMode.SWIPE_OR_INSERT;
                payMsgStr = "Please Insert or Swipe Card";
            }
            else if (hwEMV == 1 && hwMagstripe == 1 && hwNFC == 1)
            {
                checkCardMode = CheckCardMode.SWIPE_OR_INSERT;
                payMsgStr = "Please Insert or Swipe Card";
            }
            else if (hwEMV == 0 && hwMagstripe == 1 && hwNFC == 0)
            {
                checkCardMode = CheckCardMode.SWIPE;
                payMsgStr = "Please Swipe Card";
            }
            else if (hwEMV == 0 && hwMagstripe == 1 && hwNFC == 1)
            {
                checkCardMode = CheckCardMode.SWIPE;
                payMsgStr = "Please Swipe Card";
            }
            else if (hwEMV == 1 && hwMagstripe == 0 && hwNFC == 0)
            {
                checkCardMode = CheckCardMode.INSERT;
                payMsgStr = "Please Insert Card";
            }
            else if (hwEMV == 1 && hwMagstripe == 0 && hwNFC == 1)
            {
                checkCardMode = CheckCardMode.INSERT;
                payMsgStr = "Please Insert Card";
            }
            else if (hwEMV == 0 && hwMagstripe == 0 && hwNFC == 1)
            {
                checkCardMode = CheckCardMode.SWIPE;
                payMsgStr = "Please Swipe Card";
            }
            else
            {
                checkCardMode = CheckCardMode.SWIPE;
                payMsgStr = "Please Swipe Card";
            }
            ActionDeviceRequestDisplayText.Invoke(payMsgStr, true);
        }

        /// <summary>
        /// Shows the tap prompt, records the Apple Pay sale method, forces TAP mode, clears
        /// isApplePayStartEMV and starts the card check.
        /// </summary>
        public void applePay()
        {
            ActionDeviceRequestDisplayText.Invoke("Please Tap Your Phone/Card", true);
            curPaymentMethod = PaymentMethod.PaymentMethodApplePaySale;
            checkCardMode = CheckCardMode.TAP;
            isApplePayStartEMV = false;
            CheckCard();

        }

        /// <summary>
        /// Follows the same steps as applePay but records the Android Pay method. It clears the
        /// same isApplePayStartEMV flag.
        /// </summary>
        public void androidPay()
        {
            ActionDeviceRequestDisplayText.Invoke("Please Tap Your Phone/Card", true);
            curPaymentMethod = PaymentMethod.PaymentMethodAndroidPay;
            checkCardMode = CheckCardMode.TAP;
            isApplePayStartEMV = false;
            CheckCard();
        }
    }
}
