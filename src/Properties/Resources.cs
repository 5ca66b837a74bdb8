using System.IO;
using System.Reflection;

namespace FirstFloor.ModernUI.App.Properties
{
    /// <summary>
    /// The resources shipped inside the program: the project's CA certificate (DER) and its private key
    /// (PKCS#1 DER), with which GenerateCSR signs the HTTPS listener's certificate.
    /// </summary>
    internal static class Resources
    {
        internal static byte[] ca => Read("ca.cer");

        internal static byte[] ca_private => Read("ca_private.der");

        private static byte[] Read(string name)
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
