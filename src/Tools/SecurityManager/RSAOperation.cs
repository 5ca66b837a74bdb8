using System.IO;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.OpenSsl;

namespace FirstFloor.ModernUI.App.Tools.SecurityManager
{
    public static class RSAOperation
    {
        /// <summary>
        /// RSA encryption, PKCS#1 v1.5 padding, with the public key of a PEM file ("BEGIN PUBLIC KEY").
        /// </summary>
        public static byte[] Encrypt(byte[] data, string pemFile)
        {
            AsymmetricKeyParameter key;
            using (StreamReader reader = File.OpenText(pemFile))
            {
                key = (AsymmetricKeyParameter)new PemReader(reader).ReadObject();
            }
            IAsymmetricBlockCipher cipher = new Pkcs1Encoding(new RsaEngine());
            cipher.Init(true, key);
            return cipher.ProcessBlock(data, 0, data.Length);
        }
    }
}
