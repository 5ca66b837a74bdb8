/*
 * Encrypts and decrypts 8-byte-block data with DES or 3DES over raw byte arrays and hex strings,
 * and carries card lookup tables plus a padding stripper. The string overloads hex-decode data and
 * key, call the byte overloads, and hex-encode the result. Each byte overload picks DES or 3DES
 * from the key length through Create and runs ECB without padding. The CBC variants chain blocks
 * by hand on top of that ECB transform. CardUtils keeps static lookup tables that getCardType
 * fills, plus hex parsing and trailing-padding removal for hex strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;

namespace FirstFloor.ModernUI.App.Tools.SecurityManager
{
    public class TripleDES
    {
        /// <summary>
        /// Widens an 8-, 16- or 24-byte key to the 24-byte K1|K2|K3 form; keys of any other length
        /// copy nothing into the result.
        /// </summary>
        private static byte[] GetKey(byte[] key)
        {//24  16  8
            byte[] fullKey = new byte[24];
            // An 8-byte key K becomes K|K|K, for example bytes 00..07 repeated three times.
            if (key.Length == 8)
            {
                for (int i = 0; i < 8; i++)
                {
                    fullKey[i] = key[i];
                    fullKey[i + 8] = key[i];
                    fullKey[i + 16] = key[i];
                }
            }
            else if (key.Length == 16)
            {
                for (int i = 0; i < 8; i++)
                {
                    fullKey[i] = key[i];
                    fullKey[i + 8] = key[i + 8];
                    fullKey[i + 16] = key[i];
                }
            }
            else if (key.Length == 24)
            {
                for (int i = 0; i < 24; i++)
                {
                    fullKey[i] = key[i];
                }
            }
            return fullKey;
        }

        // An 8-byte key K stands for the 3DES key K|K|K, which is single DES; the 3DES provider refuses it.
        private static SymmetricAlgorithm Create(byte[] key)
        {
            return key.Length == 8 ? (SymmetricAlgorithm)new DESCryptoServiceProvider() : new TripleDESCryptoServiceProvider();
        }

        public static byte[] encrypt(byte[] data, byte[] key)
        {
            SymmetricAlgorithm des = Create(key);

            // With ECB and no padding, data must be a whole number of 8-byte blocks; otherwise
            // TransformFinalBlock throws and no partial block is padded.
            des.Mode = System.Security.Cryptography.CipherMode.ECB;
            des.Padding = System.Security.Cryptography.PaddingMode.None;

            // The key goes in unchanged, so its length (8, 16 or 24) must suit the provider chosen
            // by Create.
            using (var encryptor = des.CreateEncryptor(key, null))
            {
                byte[] buff = encryptor.TransformFinalBlock(data, 0, data.Length);
                encryptor.Dispose();
                return buff;
            }
        }

        /// <summary>
        /// 基于16进制的TripleDES解密
        /// </summary>
        /// <param name="data">待解密数据</param>
        /// <param name="key">解密密钥，可能是8、16、24长度</param>
        /// <returns>解密后数据</returns>
        public static byte[] decrypt(byte[] data, byte[] key)
        {
            SymmetricAlgorithm des = Create(key);

            des.Mode = System.Security.Cryptography.CipherMode.ECB;
            des.Padding = System.Security.Cryptography.PaddingMode.None;

            // Undoes encrypt block by block with the same key, so the output length equals the
            // input length.
            using (var decryptor = des.CreateDecryptor(key, null))
            {
                byte[] buff = decryptor.TransformFinalBlock(data, 0, data.Length);
                decryptor.Dispose();
                return buff;
            }
        }

        /// <summary>
        /// 基于16进制的TripleDES-CBC加密
        /// </summary>
        /// <param name="data">待加密数据</param>
        /// <param name="key">加密密钥，可能是8、16、24长度</param>
        /// <returns>加密后数据</returns>
        public static byte[] encrypt_CBC(byte[] data, byte[] key)
        {
            SymmetricAlgorithm des = Create(key);

            des.Mode = System.Security.Cryptography.CipherMode.ECB;
            des.Padding = System.Security.Cryptography.PaddingMode.None;

            // CBC is built by hand: each 8-byte plaintext block is XORed with the previous
            // ciphertext block and then encrypted alone with the ECB transform.
            using (var encryptor = des.CreateEncryptor(key, null))
            {
                byte[] buff = new byte[data.Length];
                byte[] inputData = new byte[8];
                // Starts as zeros, so the first block is XORed with nothing, which acts as an
                // all-zero IV; decrypt_CBC assumes this.
                byte[] outputData = new byte[8];

                // Data length must be a multiple of 8, or data[i + j] runs past the end in the
                // last partial block.
                for (int i = 0; i < data.Length; i += 8)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        inputData[j] = (byte)(data[i + j] ^ outputData[j]);
                    }
                    // With blocks P1 and P2 this gives C1 = E(P1) first, then C2 = E(P2 XOR C1) on
                    // the next pass.
                    outputData = encryptor.TransformFinalBlock(inputData, 0, inputData.Length);
                    for (int j = 0; j < 8; j++)
                    {
                        buff[i + j] = outputData[j];
                    }
                }
                return buff;
            }
        }

        /// <summary>
        /// 基于16进制的TripleDES-CBC加密
        /// </summary>
        /// <param name="data">待加密数据</param>
        /// <param name="key">加密密钥，可能是8、16、24长度</param>
        /// <param name="IV">初始向量，必须是8长度</param>
        /// <returns>加密后数据</returns>
        public static byte[] encrypt_CBC(byte[] data, byte[] key, byte[] IV)
        {
            SymmetricAlgorithm des = Create(key);

            des.Mode = System.Security.Cryptography.CipherMode.ECB;
            des.Padding = System.Security.Cryptography.PaddingMode.None;

            using (var encryptor = des.CreateEncryptor(key, null))
            {
                byte[] buff = new byte[data.Length];
                byte[] inputData = new byte[8];
                byte[] outputData = new byte[8];
                // The first 8 bytes of IV seed the chain in place of zeros; an IV shorter than 8
                // bytes throws here.
                for (int k = 0; k < 8; k++)
                {
                    outputData[k] = IV[k];
                }
                for (int i = 0; i < data.Length; i += 8)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        inputData[j] = (byte)(data[i + j] ^ outputData[j]);
                    }
                    outputData = encryptor.TransformFinalBlock(inputData, 0, inputData.Length);
                    for (int j = 0; j < 8; j++)
                    {
                        buff[i + j] = outputData[j];
                    }
                }
                return buff;
            }
        }

        /// <summary>
        /// 基于16进制的TripleDES-CBC解密
        /// </summary>
        /// <param name="data">待解密数据</param>
        /// <param name="key">解密密钥，可能是8、16、24长度</param>
        /// <returns>解密后数据</returns>
        public static byte[] decrypt_CBC(byte[] data, byte[] key)
        {
            SymmetricAlgorithm des = Create(key);

            des.Mode = System.Security.Cryptography.CipherMode.ECB;
            des.Padding = System.Security.Cryptography.PaddingMode.None;

            // A 16-byte key passes through GetKey as K1|K2|K1 and a 24-byte key is copied as is,
            // so both give the same cipher key that encrypt_CBC uses.
            using (var decryptor = des.CreateDecryptor(key.Length == 8 ? key : GetKey(key), null))
            {
                // All blocks are decrypted in one ECB pass, giving D(Ck) for every block k.
                byte[] buff = decryptor.TransformFinalBlock(data, 0, data.Length);
                // Each byte from offset 8 onward is XORed with the ciphertext byte one block
                // earlier, so Pk = D(Ck) XOR C(k-1); block 0 is left as is, which matches the
                // zero-IV chain of the two-argument encrypt_CBC and not the IV overload.
                for (int i = 8; i < buff.Length; i++)
                {
                    buff[i] ^= data[i - 8];
                }
                return buff;
            }
        }

        /// <summary>
        /// 基于16进制的TripleDES加密
        /// </summary>
        /// <param name="data">待加密数据</param>
        /// <param name="key">加密密钥，可能是8、16、24长度</param>
        /// <returns>加密后数据</returns>
        public static string encrypt(string data, string key)
        {
            // Both data and key are hex text, so a 32-character key string gives 16 bytes and
            // selects 3DES, while 16 characters select DES.
            byte[] dataBytes = HexToBytes(data);
            byte[] keyBytes = HexToBytes(key);

            return BytesToHex(encrypt(dataBytes, keyBytes));
        }

        /// <summary>
        /// 基于16进制的TripleDES解密
        /// </summary>
        /// <param name="data">待解密数据</param>
        /// <param name="key">解密密钥，可能是8、16、24长度</param>
        /// <returns>解密后数据</returns>
        public static string decrypt(string data, string key)
        {
            byte[] dataBytes = HexToBytes(data);
            byte[] keyBytes = HexToBytes(key);

            return BytesToHex(decrypt(dataBytes, keyBytes));
        }

        /// <summary>
        /// 基于16进制的TripleDES-CBC加密
        /// </summary>
        /// <param name="data">待加密数据</param>
        /// <param name="key">加密密钥，可能是8、16、24长度</param>
        /// <returns>加密后数据</returns>
        public static string encrypt_CBC(string data, string key)
        {
            byte[] dataBytes = HexToBytes(data);
            byte[] keyBytes = HexToBytes(key);

            return BytesToHex(encrypt_CBC(dataBytes, keyBytes));
        }

        /// <summary>
        /// 基于16进制的TripleDES-CBC解密
        /// </summary>
        /// <param name="data">待解密数据</param>
        /// <param name="key">解密密钥，可能是8、16、24长度</param>
        /// <returns>解密后数据</returns>
        public static string decrypt_CBC(string data, string key)
        {
            byte[] dataBytes = HexToBytes(data);
            byte[] keyBytes = HexToBytes(key);

            return BytesToHex(decrypt_CBC(dataBytes, keyBytes));
        }

        /// <summary>
        /// Writes each byte as two lowercase hex digits, one nibble at a time, so leading zeros
        /// stay: 0x0F gives "0f" and 0xA5 gives "a5".
        /// </summary>
        public static string BytesToHex(byte[] data)
        {
            string buff = "";
            for (int i = 0; i < data.Length; i++)
            {
                int t = data[i] >> 4;
                // Convert.ToString with base 16 emits lowercase letters, so the output is
                // lowercase whatever case the input hex had.
                buff += Convert.ToString((t & 0xF), 16);
                t = data[i] & 0xF;
                buff += Convert.ToString((t & 0xF), 16);
            }
            return buff;
        }
        public static byte[] HexToBytes(string hex)
        {
            // An odd trailing character is dropped by the integer division; a non-hex pair makes
            // Convert.ToByte throw FormatException.
            byte[] data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }

            return data;
        }
    }
    public class CardUtils
    {
        /// <summary>
        /// Static, so every CardUtils instance shares it; it stays null until getCardType runs.
        /// </summary>
        static Dictionary<String, String> paymentTypeTable;
        /// <summary>
        /// Static like paymentTypeTable; each key maps to an array of three hex strings.
        /// </summary>
        static Dictionary<String, String[]> TACTable;
        /// <summary>
        /// Builds new dictionaries on every call instead of adding to the old ones, so repeated
        /// calls do not hit duplicate-key exceptions from Add.
        /// </summary>
        public void getCardType()
        {
            paymentTypeTable = new Dictionary<string, string>();
            paymentTypeTable.Add("A000000003", "VISA");
            paymentTypeTable.Add("A000000004", "MASTERCARD");
            paymentTypeTable.Add("A000000005", "MASTERCARD");
            paymentTypeTable.Add("A000000025", "AMEX");
            paymentTypeTable.Add("A000000029", "LINK");
            paymentTypeTable.Add("A000000042", "CB");
            paymentTypeTable.Add("A000000065", "JCB");
            paymentTypeTable.Add("A000000121", "DANKORT");
            paymentTypeTable.Add("A000000141", "COGEBAN");
            paymentTypeTable.Add("A000000152", "DINERS CLUB");
            paymentTypeTable.Add("A000000154", "BANRISUL");
            paymentTypeTable.Add("A000000228", "SPAN2");
            paymentTypeTable.Add("A000000277", "INTERAC");
            paymentTypeTable.Add("A000000324", "DISCOVER");
            paymentTypeTable.Add("A000000333", "UNIONPAY");
            paymentTypeTable.Add("A000000359", "ZKA");
            paymentTypeTable.Add("A000000371", "VERVE");
            paymentTypeTable.Add("A000000439", "THE EXCHANGE NETWORK");
            paymentTypeTable.Add("A000000524", "RUPAY");
            TACTable = new Dictionary<string, string[]>();
            TACTable.Add("A0000000031010", new String[] { "584000A800", "0010000000", "584004F800" });
            TACTable.Add("A0000000041010", new String[] { "FC5080A000", "0000000000", "FC5080F800" });
            TACTable.Add("A0000000032010", new String[] { "584000A800", "0010000000", "584004F800" });
            TACTable.Add("A0000000043060", new String[] { "FC5080A000", "0000000000", "FC5080F800" });
            TACTable.Add("A00000002501", new String[] { "CC00000000", "0000000000", "CC00000000" });
        }

        /// <summary>
        /// Turns each pair of hex characters into one byte using invariant-culture parsing; odd
        /// lengths drop the last character.
        /// </summary>
        static public byte[] hexToByteArray(String input)
        {

            byte[] output = new byte[input.Length / 2];

            for (int i = 0; i < output.Length; i++)
            {
                String charValue = input.Substring(i * 2, 2);
                output[i] = byte.Parse(charValue, System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return output;
        }

        /// <summary>
        /// Strips trailing padding from a hex string when its last n bytes all equal n, and returns
        /// the input unchanged in every other case.
        /// </summary>
        static public String removePKCS7(String tlv)
        {
            byte[] bytes = hexToByteArray(tlv);
            // The last byte gives the pad length n. This read comes before the try, so an empty
            // string throws here rather than being returned.
            int pkcs7Length = bytes[bytes.Length - 1];

            try
            {
                // If n exceeds the byte count the start index is negative, and the resulting
                // exception makes the catch return tlv; when n is 0 the loop is skipped and the
                // whole string is returned.
                for (int i = bytes.Length - pkcs7Length; i < bytes.Length; i++)
                {
                    if (bytes[i] != pkcs7Length)
                        return tlv;
                }
                // Each byte is two hex characters, so a string ending "030303" has n = 3 and loses
                // its last 6 characters.
                return tlv.Substring(0, tlv.Length - pkcs7Length * 2);
            }
            catch (Exception)
            {
                return tlv;
            }
        }
    }
}
