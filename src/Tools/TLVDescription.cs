/*
 * Holds a static lookup from an EMV tag, written as hex, to its name and data format. The static
 * constructor fills it once, before any static member is first used. The keys are uppercase, and
 * the dictionary compares them case-sensitively, so a lowercase tag such as "9f02" finds nothing.
 */
using System.Collections.Generic;

namespace FirstFloor.ModernUI.App.Tools
{
    /// <summary>
    /// Names and formats (EMV Book 3, Annex A) of the tags printed with the EMV card data.
    /// </summary>
    public class TLVDescription
    {
        /// <summary>
        /// The field is a plain text label, which is also the form it takes in the table.
        /// </summary>
        public string name;
        /// <summary>
        /// Gives the data type followed by the size: "b 5-16" means binary of 5 to 16 bytes, "n 6"
        /// six numeric digits, "cn" compressed numeric, and "an" and "ans" text.
        /// </summary>
        public string format;
        public string tag;

        /// <summary>
        /// Takes name, format, tag, in a different order from add, which takes tag, name, format.
        /// </summary>
        public TLVDescription(string name, string format, string tag)
        {
            this.name = name;
            this.format = format;
            this.tag = tag;
        }

        /// <summary>
        /// The table is public and can be changed; any code may add or remove entries after type
        /// initialisation.
        /// </summary>
        public static Dictionary<string, TLVDescription> TLV_TABLE = new Dictionary<string, TLVDescription>();

        /// <summary>
        /// Adding a tag twice would throw ArgumentException during type initialisation, and after
        /// that every use of the type would fail with TypeInitializationException.
        /// </summary>
        static TLVDescription()
        {
            add("4F", "Application Identifier (AID) - card", "b 5-16");
            add("50", "Application Label", "ans 1-16");
            add("56", "Track 1 Data", "ans 1-76");
            add("57", "Track 2 Equivalent Data", "b 1-19");
            add("5A", "Application Primary Account Number (PAN)", "cn 1-19");
            add("5F20", "Cardholder Name", "ans 2-26");
            add("5F24", "Application Expiration Date", "n 6");
            add("5F25", "Application Effective Date", "n 6");
            add("5F28", "Issuer Country Code", "n 3");
            add("5F2A", "Transaction Currency Code", "n 3");
            add("5F2D", "Language Preference", "an 2-8");
            add("5F30", "Service Code", "n 3");
            add("5F34", "Application PAN Sequence Number", "n 2");
            add("82", "Application Interchange Profile", "b 2");
            add("84", "Dedicated File (DF) Name", "b 5-16");
            add("87", "Application Priority Indicator", "b 1");
            add("8A", "Authorisation Response Code", "an 2");
            add("8C", "Card Risk Management Data Object List 1 (CDOL1)", "b");
            add("8D", "Card Risk Management Data Object List 2 (CDOL2)", "b");
            add("8E", "Cardholder Verification Method (CVM) List", "b");
            add("8F", "Certification Authority Public Key Index", "b 1");
            // The AFL and the data object lists (8C, 8D, 8E, 9F38) carry no length, because their
            // size depends on the card.
            add("94", "Application File Locator (AFL)", "var");
            add("95", "Terminal Verification Results", "b 5");
            add("9A", "Transaction Date", "n 6");
            add("9B", "Transaction Status Information", "b 2");
            add("9C", "Transaction Type", "n 2");
            add("9F02", "Amount, Authorised (Numeric)", "n 12");
            add("9F03", "Amount, Other (Numeric)", "n 12");
            add("9F06", "Application Identifier (AID) - terminal", "b 5-16");
            add("9F07", "Application Usage Control", "b 2");
            add("9F08", "Application Version Number - card", "b 2");
            add("9F09", "Application Version Number - terminal", "b 2");
            add("9F0D", "Issuer Action Code - Default", "b 5");
            add("9F0E", "Issuer Action Code - Denial", "b 5");
            add("9F0F", "Issuer Action Code - Online", "b 5");
            add("9F10", "Issuer Application Data", "b 1-32");
            add("9F12", "Application Preferred Name", "ans 1-16");
            add("9F1A", "Terminal Country Code", "n 3");
            add("9F1E", "Interface Device (IFD) Serial Number", "an 8");
            add("9F1F", "Track 1 Discretionary Data", "ans");
            add("9F21", "Transaction Time", "n 6");
            add("9F26", "Application Cryptogram", "b 8");
            add("9F27", "Cryptogram Information Data", "b 1");
            add("9F33", "Terminal Capabilities", "b 3");
            add("9F34", "Cardholder Verification Method (CVM) Results", "b 3");
            add("9F35", "Terminal Type", "n 2");
            add("9F36", "Application Transaction Counter (ATC)", "b 2");
            add("9F37", "Unpredictable Number", "b 4");
            add("9F38", "Processing Options Data Object List (PDOL)", "b");
            add("9F41", "Transaction Sequence Counter", "n 4-8");
            add("9F42", "Application Currency Code", "n 3");
            // The same track-2 layout as tag 57, which EmvSwipeDecrypt turns into track data.
            add("9F6B", "Track 2 Data", "b 1-19");
        }

        private static void add(string tag, string name, string format)
        {
            // Each entry is stored under the same tag it holds.
            TLV_TABLE.Add(tag, new TLVDescription(name, format, tag));
        }
    }
}
