namespace FirstFloor.ModernUI.App
{
    /// <summary>
    /// Conversions the reader callbacks print and send with.
    /// </summary>
    public static class UtilsData
    {
        public static long CurrentTimeMillis()
        {
            return System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// "574953" gives "WIS": each pair of hex digits is one character.
        /// </summary>
        public static string hexString2AsciiString(string hex)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i + 1 < hex.Length; i += 2)
            {
                sb.Append((char)System.Convert.ToByte(hex.Substring(i, 2), 16));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Upper-case hex, as the reader's TLV is searched for tags such as "8A02".
        /// </summary>
        public static string toHexString(byte[] b)
        {
            return System.BitConverter.ToString(b).Replace("-", "");
        }
    }
}
