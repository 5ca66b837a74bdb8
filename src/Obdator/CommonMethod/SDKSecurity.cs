using System.Text;

namespace Obdator.Genius.Winform.CommonMethod
{
    public static class SDKSecurity
    {
        /// <summary>
        /// SHA-1 of the UTF-8 text as 40 lower-case hex digits. The gateway knows the terminal by
        /// the hash of its serial number.
        /// </summary>
        public static string SHA1(string text)
        {
            using (System.Security.Cryptography.SHA1 sha1 = System.Security.Cryptography.SHA1.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in sha1.ComputeHash(Encoding.UTF8.GetBytes(text)))
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
