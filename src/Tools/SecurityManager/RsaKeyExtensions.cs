/*
 * Turns a DER PKCS#1 private key into .NET RSAParameters through BouncyCastle's ASN.1 types and
 * imports them into an RSACryptoServiceProvider.
 */
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace FirstFloor.ModernUI.App.Tools.SecurityManager
{
    public static class RsaKeyExtensions
    {
        /// <summary>
        /// Loads a PKCS#1 RSAPrivateKey in DER form into the provider.
        /// </summary>
        public static void LoadPrivateKeyDER(this RSACryptoServiceProvider rsa, byte[] der)
        {
            var key = RsaPrivateKeyStructure.GetInstance(Asn1Object.FromByteArray(der));
            // The eight CRT values fill RSAParameters' Modulus, Exponent, D, P, Q, DP, DQ and
            // InverseQ.
            rsa.ImportParameters(DotNetUtilities.ToRSAParameters(new RsaPrivateCrtKeyParameters(
                key.Modulus, key.PublicExponent, key.PrivateExponent, key.Prime1, key.Prime2,
                key.Exponent1, key.Exponent2, key.Coefficient)));
        }
    }
}
