/*
 * Tests card number checking and typing, the DES, 3DES and AES-256 CBC helpers against published
 * vectors, and generation of a PKCS#12 listener certificate. Each test calls the helpers directly
 * and compares their hex output, upper-casing it where the helper's case is not the one expected.
 * The certificate test writes a temporary file, and its finally block deletes it whether or not an
 * assertion fails.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using FirstFloor.ModernUI.App.Tools.CardManager;
using FirstFloor.ModernUI.App.Tools.SecurityManager;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using Xunit;

namespace FirstFloor.ModernUI.App.Tests
{
    public class CardAndSecurityTests
    {
        /// <summary>
        /// Internal and static, so other classes in the test assembly can share it; all parsing is
        /// left to TripleDES.HexToBytes.
        /// </summary>
        internal static byte[] Hex(string hex) => TripleDES.HexToBytes(hex);

        /// <summary>
        /// Each row is normalized first, so the spaces and dash in the first row must be stripped
        /// before it counts as a valid VISA. The 4111…1112 row fails validation but is still
        /// expected to type as VISA, so typing does not depend on the check digit.
        /// </summary>
        [Theory]
        [InlineData("4111 1111-1111 1111", true, CreditCard.CardType.VISA)]
        [InlineData("5500005555555559", true, CreditCard.CardType.MasterCard)]
        [InlineData("378282246310005", true, CreditCard.CardType.Amex)]
        [InlineData("6011111111111117", true, CreditCard.CardType.Discover)]
        [InlineData("4111111111111112", false, CreditCard.CardType.VISA)]
        [InlineData("123456", false, CreditCard.CardType.Unknown)]
        public void CardNumberIsCheckedAndTyped(string entered, bool valid, CreditCard.CardType type)
        {
            var number = CreditCard.NormalizeCardNumber(entered);
            Assert.Equal(valid, CreditCard.IsCardNumberValid(number));
            Assert.Equal(type, CreditCard.GetCardType(number));
        }

        [Fact]
        public void Aes256CbcMatchesNistVector()
        {
            // NIST SP 800-38A, F.2.5 CBC-AES256.Encrypt, first block.
            var key = Hex("603DEB1015CA71BE2B73AEF0857D77811F352C073B6108D72D9810A30914DFF4");
            var iv = Hex("000102030405060708090A0B0C0D0E0F");
            var plain = Hex("6BC1BEE22E409F96E93D7E117393172A");
            // Only the first 32 hex digits, the first 16-byte block, are compared, so the check
            // holds whether or not the encryptor appends a padding block. The decrypt call must
            // still return exactly the 16 plaintext bytes.
            var cipher = AESServer.aes256cbcEncrypt(plain, key, iv);
            Assert.Equal("F58C4C04D6E5F1BA779EABFB5F7BFBD6", TripleDES.BytesToHex(cipher).Substring(0, 32).ToUpperInvariant());
            Assert.Equal(plain, AESServer.aes256cbcDecrypt(cipher, key, iv));
        }

        [Fact]
        public void TripleDesMatchesAnsiDukptInitialKeyVector()
        {
            // ANSI X9.24-1: BDK 0123456789ABCDEFFEDCBA9876543210, KSN FFFF9876543210E00000 gives the
            // initial key 6AC292FAA1315B4D 858AB3A3D7D5933A, each half one 3DES encryption.
            var bdk = Hex("0123456789ABCDEFFEDCBA9876543210");
            var block = Hex("FFFF9876543210E0");
            // The second key is the BDK with each half xored with C0C0C0C000000000, for example 01
            // ^ C0 = C1 in the first byte. Encrypting the same KSN block under it gives the other
            // half of the initial key.
            Assert.Equal("6AC292FAA1315B4D", TripleDES.BytesToHex(TripleDES.encrypt(block, bdk)).ToUpperInvariant());
            Assert.Equal("858AB3A3D7D5933A", TripleDES.BytesToHex(TripleDES.encrypt(block, Hex("C1E385A789ABCDEF3E1C7A5876543210"))).ToUpperInvariant());
            Assert.Equal(block, TripleDES.decrypt(Hex("6AC292FAA1315B4D"), bdk));

            // CBC chains: the second block is encrypted after xor with the first cipher block.
            var second = new byte[8];
            // The second block is chosen as block xor the first cipher block. After CBC xors it
            // with that cipher block, the cipher input is block again, so both cipher blocks must
            // come out equal.
            for (int i = 0; i < 8; i++) second[i] = (byte)(block[i] ^ Hex("6AC292FAA1315B4D")[i]);
            var plain = new byte[16];
            block.CopyTo(plain, 0);
            second.CopyTo(plain, 8);
            // With an all-zero IV the first CBC block is the same as the ECB result asserted
            // above.
            var cipher = TripleDES.encrypt_CBC(plain, bdk, new byte[8]);
            Assert.Equal("6AC292FAA1315B4D6AC292FAA1315B4D", TripleDES.BytesToHex(cipher).ToUpperInvariant());
            // No IV is passed, so this round trip expects decrypt_CBC to start from the same zero
            // IV used for encryption.
            Assert.Equal(plain, TripleDES.decrypt_CBC(cipher, bdk));
        }

        [Fact]
        public void EightByteKeyIsSingleDes()
        {
            // An 8-byte key K is the 3DES key K|K|K, which is single DES: FIPS 81's ECB example.
            Assert.Equal("3fa40e8a984d4815", TripleDES.encrypt("4E6F772069732074", "0123456789ABCDEF"));
            Assert.Equal("4e6f772069732074", TripleDES.decrypt("3FA40E8A984D4815", "0123456789ABCDEF"));
            Assert.Equal("3fa40e8a984d4815", TripleDES.encrypt_CBC("4E6F772069732074", "0123456789ABCDEF"));
            Assert.Equal("4e6f772069732074", TripleDES.decrypt_CBC("3FA40E8A984D4815", "0123456789ABCDEF"));
        }

        [Fact]
        public void ListenerCertificateIsSignedByTheProjectCaAndLoadsWithItsPassword()
        {
            // A GUID file name keeps parallel or repeated runs from sharing a keystore.
            var pfx = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pfx");
            GenerateCSR.AddCertToKeyStore("secret".ToCharArray(), "CN=127.0.0.1", pfx);
            try
            {
                var store = new Pkcs12StoreBuilder().Build();
                using (var stream = File.OpenRead(pfx)) store.Load(stream, "secret".ToCharArray());
                // The leaf is stored under this fixed alias, while its subject is the requested
                // CN.
                var leaf = store.GetCertificate("CA's Primary Certificate").Certificate;
                Assert.Equal("CN=127.0.0.1", leaf.SubjectDN.ToString());

                byte[] ca;
                using (var resource = typeof(GenerateCSR).Assembly.GetManifestResourceStream("ca.cer"))
                using (var memory = new MemoryStream()) { resource.CopyTo(memory); ca = memory.ToArray(); }
                // Verify throws if the leaf was not signed by the key in the ca.cer resource
                // embedded in the app assembly. There is no Assert here, because that exception
                // alone fails the test.
                leaf.Verify(new X509CertificateParser().ReadCertificate(ca).GetPublicKey());

                // The keystore must also open through the .NET certificate API with its private
                // key. A wrong password must throw CryptographicException.
                var loaded = new X509Certificate2(pfx, "secret");
                Assert.True(loaded.HasPrivateKey);
                Assert.Throws<System.Security.Cryptography.CryptographicException>(() => new X509Certificate2(pfx, "wrong"));
            }
            finally { File.Delete(pfx); }
        }
    }
}
