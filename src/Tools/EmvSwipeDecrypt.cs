using FirstFloor.ModernUI.App.Tools.SecurityManager;

namespace FirstFloor.ModernUI.App.Tools
{
    public static class EmvSwipeDecrypt
    {
        /// <summary>
        /// Track-2 equivalent data (tag 57 or 9F6B, hex: PAN, separator D, expiry, service code,
        /// discretionary data, F padding) to track 2 as a swipe reads it: { raw track, masked track }.
        /// </summary>
        public static string[] eqTrack2ToTrackData(string eqTrack2)
        {
            string track = ";" + eqTrack2.ToUpper().TrimEnd('F').Replace('D', '=') + "?";
            return new string[] { track, ProcessPaymentHelper.MaskTrack(track) };
        }
    }
}
