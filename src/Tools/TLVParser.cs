using System;
using System.Collections.Generic;

namespace FirstFloor.ModernUI.App.Tools
{
    public static class TLVParser
    {
        /// <summary>
        /// Parses a BER-TLV hex string. A constructed item (70, 77, 6F, A5, ...) is followed in the
        /// list by the items inside it, so searchTLV finds nested tags too.
        /// </summary>
        public static List<TLV> parse(string hex)
        {
            List<TLV> list = new List<TLV>();
            int i = 0;
            while (i < hex.Length)
            {
                string tag = readTag(hex, ref i);
                int length = readLength(hex, ref i);
                TLV tlv = new TLV();
                tlv.tag = tag;
                tlv.length = length.ToString("X2");
                tlv.value = hex.Substring(i, length * 2);
                i += length * 2;
                list.Add(tlv);
                if ((Convert.ToInt32(tag.Substring(0, 2), 16) & 0x20) != 0)
                {
                    try
                    {
                        list.AddRange(parse(tlv.value));
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        // Not TLV inside after all (some private tags set the constructed bit).
                    }
                }
            }
            return list;
        }

        public static TLV searchTLV(List<TLV> tlvs, string tag)
        {
            foreach (TLV tlv in tlvs)
            {
                if (tlv.tag.Equals(tag, StringComparison.OrdinalIgnoreCase))
                {
                    return tlv;
                }
            }
            return null;
        }

        /// <summary>
        /// Parses a data object list (PDOL, CDOL): tags and lengths without values. length is in
        /// decimal here, as the GPO command builder adds the lengths up with Convert.ToInt32.
        /// </summary>
        public static List<TLV> parseWithoutValue(string dol)
        {
            List<TLV> list = new List<TLV>();
            int i = 0;
            while (i < dol.Length)
            {
                TLV tlv = new TLV();
                tlv.tag = readTag(dol, ref i);
                tlv.length = readLength(dol, ref i).ToString();
                tlv.value = "";
                list.Add(tlv);
            }
            return list;
        }

        private static string readTag(string hex, ref int i)
        {
            int start = i;
            int b = Convert.ToInt32(hex.Substring(i, 2), 16);
            i += 2;
            if ((b & 0x1F) == 0x1F)
            {
                do
                {
                    b = Convert.ToInt32(hex.Substring(i, 2), 16);
                    i += 2;
                } while ((b & 0x80) != 0);
            }
            return hex.Substring(start, i - start);
        }

        private static int readLength(string hex, ref int i)
        {
            int b = Convert.ToInt32(hex.Substring(i, 2), 16);
            i += 2;
            if ((b & 0x80) == 0)
            {
                return b;
            }
            int length = 0;
            for (int n = b & 0x7F; n > 0; n--)
            {
                length = (length << 8) | Convert.ToInt32(hex.Substring(i, 2), 16);
                i += 2;
            }
            return length;
        }
    }
}
