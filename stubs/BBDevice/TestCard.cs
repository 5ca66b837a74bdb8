// Stand-in for the card reader and its SDK (Bbpos.BBDevice.ClassicDesktop): the one test card the stand-in reader reads.
//
// Card data contract (as ProcessPaymentHelper decrypts it):
// - BDK: the ANSI test BDK 0123456789ABCDEFFEDCBA9876543210.
// - KSN: FFFF9876543210E00001, for every encrypted field and as the PIN KSN.
// - Key: the DUKPT data key of that KSN under that BDK (DUKPTServer.GetDataKey(ksn, bdk)).
// - Cipher: TDES-CBC with a zero IV (TripleDES.encrypt_CBC), the plaintext PKCS#7-padded to 8 bytes.
// - The PIN block (ISO format 0, PIN 1234) is instead TDES-ECB-encrypted, unpadded, under the DUKPT PIN
//   key of the KSN (DUKPTServer.GetPinKeyVar); it stays encrypted for the gateway.
// - All hex is upper case. The values were made once with the project's own DUKPTServer and TripleDES
//   ("sec" helper); ENC_TLV_TAP was made the same way with the same data key.
// Clear card: PAN 4761739001010010, TEST/CARD, expiry 2912 (YYMM), service code 101, PIN 1234.
namespace Bbpos.BBDevice.ClassicDesktop
{
    internal static class TestCard
    {
        internal const string KSN = "FFFF9876543210E00001";

        internal const string MaskedPAN = "476173******0010";
        internal const string ExpiryDate = "2912";
        internal const string CardholderName = "TEST/CARD";
        internal const string ServiceCode = "101";

        // Track 1 and 2 with sentinels, as ASCII: 55 and 39 characters.
        internal const string Track1Length = "55";
        internal const string Track2Length = "39";

        internal const string ENC_TRACK1 = "C22857ED3ED2F233163214F80010F2706C388700F092C61EBFBCC5385C19D4A6468D5D7037DAC2821EADCF10BB1088318E7560799DAF9396";
        internal const string ENC_TRACK2 = "36227AC1E5487CEFC304F28B5678A37154E696DC8AB2E01D8620FC3BA8E0467A49CBB0E3E9AE07A2";
        internal const string ENC_TRACK2EQ = "9D90FCD37A1D006604FFC791008F2C5478083782884CF5B1";

        // The EMV TLV of the contract: 5A, 57, 5F20, 5F24, 5F2A, 9F02, 9F26, 9F27, 82, 95, 9A, 9C, 9F1A,
        // 9F36, 9F37, 84, 9F10.
        internal const string ENC_TLV = "F9A2A5F0D3F648B8BD6EDA136515B7A4CED003F98AB848B5978916D006E7A8650416A61BE2B7425CF093D3DF42B7B9BA9D067DFC9774717B54BAE4938E70E96569E2B1551934522A8F774D9C20C18076551F66F12A7EAF092B072E810FF3E8738DE568257A493FBB54FAF86FC7D46695F2D5DEED99A77858C2E5AD22A012649CA1EB4691742DCE2B";

        // A tap's EMV TLV: the same followed by 9F6B (track-2 equivalent), where the wallet path looks.
        internal const string ENC_TLV_TAP = "F9A2A5F0D3F648B8BD6EDA136515B7A4CED003F98AB848B5978916D006E7A8650416A61BE2B7425CF093D3DF42B7B9BA9D067DFC9774717B54BAE4938E70E96569E2B1551934522A8F774D9C20C18076551F66F12A7EAF092B072E810FF3E8738DE568257A493FBB54FAF86FC7D46695F2D5DEED99A77858C2E5AD22A012649C1EBA4B8D43DA66E1D0303A016E9CA3831B749301888AC0CDF33BF8E7E7BC1794";

        internal const string ENC_PINBLOCK = "950A4B38E1A9B36F";
    }
}
