/*
 * Derives DUKPT session keys on the host from a hex KSN and BDK. GetIpek builds the initial key
 * from the KSN's first 8 bytes with the counter bits cleared. GetCurrentKey then walks the KSN's
 * counter, calling GenerateKey (and EncryptRegister under it) once per set bit. The public methods
 * XOR that key with a variant mask and hex-encode it. Xor, Sub and Concat always return new
 * arrays, so no input is changed; the only shared state is the three readonly masks.
 */
using System;
using FirstFloor.ModernUI.App.Tools.SecurityManager;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace FirstFloor.ModernUI.App.Tools.WindowsManager
{
    /// <summary>
    /// ANSI X9.24-1 DUKPT on the host side: the session keys of a reader's KSN (20 hex digits) under a
    /// BDK (32 hex digits). All keys are returned as uppercase hex.
    /// </summary>
    public static class DUKPTServer
    {
        private static readonly byte[] KEY_MASK = TripleDES.HexToBytes("C0C0C0C000000000C0C0C0C000000000");
        private static readonly byte[] PIN_VARIANT = TripleDES.HexToBytes("00000000000000FF00000000000000FF");
        private static readonly byte[] DATA_VARIANT = TripleDES.HexToBytes("0000000000FF00000000000000FF0000");

        /// <summary>
        /// Data encryption key: each half of the data variant key encrypted under that variant key.
        /// </summary>
        public static string GetDataKey(string ksn, string bdk)
        {
            byte[] key = Xor(GetCurrentKey(ksn, bdk), DATA_VARIANT);
            byte[] left = TripleDES.encrypt(Sub(key, 0, 8), key);
            byte[] right = TripleDES.encrypt(Sub(key, 8, 8), key);
            return TripleDES.BytesToHex(Concat(left, right)).ToUpper();
        }

        public static string GetDataKeyVar(string ksn, string bdk)
        {
            // Unlike GetDataKey, this returns the variant key itself, without the extra encryption
            // of its halves.
            return TripleDES.BytesToHex(Xor(GetCurrentKey(ksn, bdk), DATA_VARIANT)).ToUpper();
        }

        public static string GetPinKeyVar(string ksn, string bdk)
        {
            return TripleDES.BytesToHex(Xor(GetCurrentKey(ksn, bdk), PIN_VARIANT)).ToUpper();
        }

        private static byte[] GetIpek(byte[] ksn, byte[] bdk)
        {
            byte[] reg = Sub(ksn, 0, 8);
            // Keeps the top 3 bits of byte 7 and clears its low 5, which are the top of the 21-bit
            // counter, so every KSN of one device gives the same initial key.
            reg[7] &= 0xE0;
            return Concat(TripleDES.encrypt(reg, bdk), TripleDES.encrypt(reg, Xor(bdk, KEY_MASK)));
        }

        /// <summary>
        /// The key of the KSN's 21-bit counter: one non-reversible key generation for each set bit,
        /// from the highest to the lowest.
        /// </summary>
        private static byte[] GetCurrentKey(string ksnHex, string bdkHex)
        {
            byte[] ksn = TripleDES.HexToBytes(ksnHex);
            byte[] key = GetIpek(ksn, TripleDES.HexToBytes(bdkHex));
            // Takes KSN bytes 2 to 9, so the KSN must be at least 10 bytes; reg[5..7] hold the
            // counter's 21 bits.
            byte[] reg = Sub(ksn, 2, 8);
            int counter = ((reg[5] & 0x1F) << 16) | (reg[6] << 8) | reg[7];
            reg[5] &= 0xE0;
            reg[6] = 0;
            reg[7] = 0;
            // Example: a counter of 5 (binary 101) first sets bit 4 in reg and generates a key. It
            // then sets bit 1, so reg holds 5, and generates again. A counter of 0 returns the
            // initial key unchanged.
            for (int bit = 0x100000; bit > 0; bit >>= 1)
            {
                if ((counter & bit) != 0)
                {
                    reg[5] |= (byte)(bit >> 16);
                    reg[6] |= (byte)(bit >> 8);
                    reg[7] |= (byte)bit;
                    key = GenerateKey(key, reg);
                }
            }
            return key;
        }

        private static byte[] GenerateKey(byte[] key, byte[] reg)
        {
            byte[] masked = Xor(key, KEY_MASK);
            // The left half comes from the masked key and the right half from the unmasked key.
            return Concat(EncryptRegister(masked, reg), EncryptRegister(key, reg));
        }

        private static byte[] EncryptRegister(byte[] key, byte[] reg)
        {
            byte[] right = Sub(key, 8, 8);
            // Single DES keyed by the left half, with the right half XORed in before and after.
            byte[] block = Xor(reg, right);
            DesEngine des = new DesEngine();
            des.Init(true, new KeyParameter(Sub(key, 0, 8)));
            des.ProcessBlock(block, 0, block, 0);
            return Xor(block, right);
        }

        private static byte[] Xor(byte[] a, byte[] b)
        {
            // The result has a's length, so b must be at least as long as a.
            byte[] r = new byte[a.Length];
            for (int i = 0; i < a.Length; i++)
            {
                r[i] = (byte)(a[i] ^ b[i]);
            }
            return r;
        }

        private static byte[] Sub(byte[] a, int start, int length)
        {
            byte[] r = new byte[length];
            Array.Copy(a, start, r, 0, length);
            return r;
        }

        private static byte[] Concat(byte[] a, byte[] b)
        {
            byte[] r = new byte[a.Length + b.Length];
            a.CopyTo(r, 0);
            b.CopyTo(r, a.Length);
            return r;
        }
    }
}
