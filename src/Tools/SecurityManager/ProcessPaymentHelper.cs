using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using FirstFloor.ModernUI.App.Tools.WindowsManager;

namespace FirstFloor.ModernUI.App.Tools.SecurityManager
{
    /// <summary>
    /// Decrypts what the card reader returns. Contract with the reader (and its stand-in):
    /// - every encrypted field is TripleDES.encrypt_CBC (zero IV) of the plaintext with PKCS#7 padding
    ///   to a multiple of 8 bytes, under DUKPTServer.GetDataKey(ksn, BDK) with the BDK of User.config;
    /// - swipe: "ksn", "encTrack1", "encTrack2" (the ASCII tracks, sentinels included);
    /// - tap: "track2EqKsn", "encTrack2Eq" (the bytes of the track-2 equivalent data);
    /// - EMV TLV (decoded): "C0" KSN, "C2" the encrypted TLV bytes, and with a PIN "C1" PIN KSN and
    ///   "99" the PIN block, which stays encrypted under the PIN key for the gateway.
    /// All hex is uppercase.
    /// </summary>
    public static class ProcessPaymentHelper
    {
        public static readonly string BDK = ConfigHelperUser.GetNodeValue("BDK");

        /// <summary>
        /// { raw track data, masked track data }: track 1 and track 2 as read, one after the other.
        /// </summary>
        public static string[] DecryptSwipeEncData(Dictionary<string, string> decodeData)
        {
            string track = "";
            foreach (string key in new string[] { "encTrack1", "encTrack2" })
            {
                if (decodeData.ContainsKey(key) && decodeData[key] != "")
                {
                    string hex = Decrypt(decodeData[key], decodeData["ksn"]);
                    track += Encoding.ASCII.GetString(TripleDES.HexToBytes(hex));
                }
            }
            return new string[] { track, MaskTrack(track) };
        }

        public static string[] DecryptTappedEncData(Dictionary<string, string> decodeData)
        {
            return EmvSwipeDecrypt.eqTrack2ToTrackData(Decrypt(decodeData["encTrack2Eq"], decodeData["track2EqKsn"]));
        }

        /// <summary>
        /// { TLV hex, PIN block, PIN KSN }; the last two are "" without a PIN.
        /// </summary>
        public static string[] DecryptTLVData(Dictionary<string, string> decodeData)
        {
            string pinBlock = decodeData.ContainsKey("99") ? decodeData["99"] : "";
            string pinKsn = decodeData.ContainsKey("C1") ? decodeData["C1"] : "";
            return new string[] { DecryptTLV(decodeData), pinBlock, pinKsn };
        }

        public static string DecryptBatchData(Dictionary<string, string> dic)
        {
            return DecryptTLV(dic);
        }

        public static string DecryptReversalData(Dictionary<string, string> dic)
        {
            return DecryptTLV(dic);
        }

        private static string DecryptTLV(Dictionary<string, string> dic)
        {
            return Decrypt(dic["C2"], dic["C0"]);
        }

        private static string Decrypt(string data, string ksn)
        {
            return CardUtils.removePKCS7(TripleDES.decrypt_CBC(data, DUKPTServer.GetDataKey(ksn, BDK)).ToUpper());
        }

        /// <summary>
        /// Masks the PAN in each track: the first 6 and last 4 digits stay.
        /// </summary>
        internal static string MaskTrack(string track)
        {
            return Regex.Replace(track, @"(?<=[%;]B?\d{6})\d+(?=\d{4}[\^=])", m => new string('*', m.Length));
        }
    }
}
