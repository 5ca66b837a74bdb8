/*
 * Tests the card-reader data path: DUKPT key derivation, EMV TLV parsing, decryption and masking
 * of swiped tracks and EMV TLV blocks, track 2 equivalent conversion, and RSA encryption under the
 * gateway key. The Encrypt helper acts as the reader, encrypting test data under the data key
 * derived from the class's BDK and KSN. The decryption helpers can then be fed the same kind of
 * input. Those decryption tests therefore depend on DUKPTServer.GetDataKey as well as on the
 * helper under test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using FirstFloor.ModernUI.App.Tools;
using FirstFloor.ModernUI.App.Tools.SecurityManager;
using FirstFloor.ModernUI.App.Tools.WindowsManager;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.OpenSsl;
using Xunit;

namespace FirstFloor.ModernUI.App.Tests
{
    public class CardDataTests
    {
        const string Bdk = "0123456789ABCDEFFEDCBA9876543210";
        /// <summary>
        /// The counter part of this KSN is 1, one past the initial-key KSN ending in E00000 used in
        /// CardAndSecurityTests.
        /// </summary>
        const string Ksn = "FFFF9876543210E00001";

        static string Hex(byte[] data) => TripleDES.BytesToHex(data).ToUpper();

        // What the reader does: PKCS#7 padding, then 3DES-CBC under the DUKPT data key.
        static string Encrypt(byte[] plain)
        {
            // PKCS#7 always pads. For example, a 37-byte input gets 3 bytes of value 3, and a
            // length already a multiple of 8 gets a full block of eight 8s.
            int pad = 8 - plain.Length % 8;
            var padded = plain.Concat(Enumerable.Repeat((byte)pad, pad)).ToArray();
            // encrypt_CBC is called without an IV, the same form the decryption helpers tested
            // below are expected to undo.
            return Hex(TripleDES.encrypt_CBC(padded, TripleDES.HexToBytes(DUKPTServer.GetDataKey(Ksn, Bdk))));
        }

        [Fact]
        public void DukptKeysMatchAnsiX924Vectors()
        {
            // ANSI X9.24-1 Annex A: PIN encryption keys, and PIN 1234 / PAN 4012345678909 at counter 1.
            Assert.Equal("042666B49184CF5C68DE9628D0397B36", DUKPTServer.GetPinKeyVar(Ksn, Bdk));
            // Counter 3 must yield a different PIN key from counter 1.
            Assert.Equal("0DF3D9422ACA561A47676D07AD6BAD05", DUKPTServer.GetPinKeyVar("FFFF9876543210E00003", Bdk));
            Assert.Equal("1B9C1845EB993A7A", Hex(TripleDES.encrypt(TripleDES.HexToBytes("041274EDCBA9876F"), TripleDES.HexToBytes(DUKPTServer.GetPinKeyVar(Ksn, Bdk)))));

            // The data keys come from the same current key: only the variant differs, and the data
            // encryption key is each half of the variant key encrypted under itself.
            var pin = TripleDES.HexToBytes(DUKPTServer.GetPinKeyVar(Ksn, Bdk));
            var data = TripleDES.HexToBytes(DUKPTServer.GetDataKeyVar(Ksn, Bdk));
            // The xor of the two variant keys is the difference of their masks. Only the sixth and
            // eighth bytes of each half differ, which ties GetDataKeyVar to the same current key
            // as GetPinKeyVar.
            Assert.Equal("0000000000FF00FF0000000000FF00FF", Hex(pin.Select((b, i) => (byte)(b ^ data[i])).ToArray()));
            Assert.Equal(Hex(TripleDES.encrypt(data, data)), DUKPTServer.GetDataKey(Ksn, Bdk));
        }

        [Fact]
        public void TlvParsesNestedTemplatesAndDataObjectLists()
        {
            // A READ RECORD answer: 70 holds 61, which holds 4F and 50; 5F20 follows inside 70.
            var tlvs = TLVParser.parse("7019" + "610F" + "4F07A0000000031010" + "500456495341" + "5F2005544553542F");
            // The result is one flat list in document order, with each template listed before the
            // tags inside it.
            Assert.Equal(new[] { "70", "61", "4F", "50", "5F20" }, tlvs.Select(t => t.tag));
            // The lower-case query still finds 4F. The length is kept as the hex text read, not as
            // a number.
            var aid = TLVParser.searchTLV(tlvs, "4f");
            Assert.Equal("07", aid.length);
            Assert.Equal("A0000000031010", aid.value);
            Assert.Equal("544553542F", TLVParser.searchTLV(tlvs, "5F20").value);
            Assert.Null(TLVParser.searchTLV(tlvs, "9F38"));

            // A PDOL: tags and lengths only, lengths in decimal.
            var dol = TLVParser.parseWithoutValue("9F66049F02069F1A029C019F4E14");
            Assert.Equal(new[] { "9F66", "9F02", "9F1A", "9C", "9F4E" }, dol.Select(t => t.tag));
            Assert.Equal(new[] { "4", "6", "2", "1", "20" }, dol.Select(t => t.length));
        }

        [Fact]
        public void SwipeTracksAreDecryptedAndMasked()
        {
            const string track1 = "%B4761739001010010^TEST/CARD^2912101000000000000000000?";
            const string track2 = ";4761739001010010=29121010000000000000?";
            var decodeData = new Dictionary<string, string>
            {
                { "ksn", Ksn },
                { "encTrack1", Encrypt(Encoding.ASCII.GetBytes(track1)) },
                { "encTrack2", Encrypt(Encoding.ASCII.GetBytes(track2)) },
            };
            // Element 0 must equal the bare tracks joined, so the padding Encrypt added is
            // stripped. Element 1 masks each PAN, keeping the first six and last four digits.
            var track = ProcessPaymentHelper.DecryptSwipeEncData(decodeData);
            Assert.Equal(track1 + track2, track[0]);
            Assert.Equal("%B476173******0010^TEST/CARD^2912101000000000000000000?;476173******0010=29121010000000000000?", track[1]);
        }

        [Fact]
        public void EmvTlvIsDecryptedAndThePinBlockPassedOn()
        {
            const string tlv = "5A08476173900101001057134761739001010010D29121010000000000000F9F2701809F3704123456788407A0000000031010";
            var decodeData = new Dictionary<string, string>
            {
                { "C0", Ksn }, { "C2", Encrypt(TripleDES.HexToBytes(tlv)) }, { "C1", Ksn }, { "99", "950A4B38E1A9B36F" },
            };
            // The expected order is clear TLV, then the value from 99, then the KSN from C1.
            Assert.Equal(new[] { tlv, "950A4B38E1A9B36F", Ksn }, ProcessPaymentHelper.DecryptTLVData(decodeData));

            decodeData.Remove("C1");
            decodeData.Remove("99");
            // Without C1 and 99 the last two entries are empty strings, not null.
            Assert.Equal(new[] { tlv, "", "" }, ProcessPaymentHelper.DecryptTLVData(decodeData));
        }

        [Fact]
        public void Track2EquivalentBecomesTrack2()
        {
            // The D separator becomes "=", the trailing F filler is dropped, and ";" and "?" are
            // added. The second entry is masked like a swiped track.
            var track = EmvSwipeDecrypt.eqTrack2ToTrackData("4761739001010010D29121010000000000000F");
            Assert.Equal(new[] { ";4761739001010010=29121010000000000000?", ";476173******0010=29121010000000000000?" }, track);
        }

        [Fact]
        public void RsaEncryptionIsReadByTheGatewayPrivateKey()
        {
            // Climbs from the test output folder to the first ancestor that holds a stubs folder,
            // which also holds src.
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root);
            var secret = Enumerable.Range(0, 48).Select(i => (byte)i).ToArray();

            // Encrypts with the public key file under src, then decrypts with the matching private
            // key kept for the gateway project, using PKCS#1 v1.5 padding on both sides.
            var cipher = RSAOperation.Encrypt(secret, Path.Combine(root, "src", "key_0900.pem"));

            AsymmetricCipherKeyPair pair;
            using (var reader = File.OpenText(Path.Combine(root, "stubs", "Gateway", "key_0900_private.pem")))
                pair = (AsymmetricCipherKeyPair)new PemReader(reader).ReadObject();
            var rsa = new Pkcs1Encoding(new RsaEngine());
            rsa.Init(false, pair.Private);
            // A 256-byte result means a 2048-bit key: 256 × 8.
            Assert.Equal(256, cipher.Length);
            Assert.Equal(secret, rsa.ProcessBlock(cipher, 0, cipher.Length));
        }
    }
}
