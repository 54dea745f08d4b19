using System;

namespace tutilities
{
    /// <summary>
    /// Byte array and integer conversions, little-endian: byte 0 is the lowest byte.
    /// </summary>
    public class Converter
    {
        #region To Integer

        /// <summary>
        /// An array shorter than 4 bytes fills the low bytes and leaves the rest zero.
        /// </summary>
        public static UInt32 ByteArrayToUInt32(byte[] data, int startIndex)
        {
            UInt32 value = 0;
            for (int i = 0; i < 4 && startIndex + i < data.Length; i++)
            {
                value |= (UInt32)data[startIndex + i] << (8 * i);
            }
            return value;
        }

        public static UInt32 ByteArrayToUInt32(byte[] data)
        {
            return ByteArrayToUInt32(data, 0);
        }

        public static Int32 ByteArrayToInt32(byte[] data)
        {
            return (Int32)ByteArrayToUInt32(data, 0);
        }

        /// <summary>
        /// Packs 4 bytes a word; the last word is padded with zeros.
        /// </summary>
        public static UInt32[] ByteArrayToUin32Array(byte[] data)
        {
            UInt32[] words = new UInt32[(data.Length + 3) / 4];
            for (int i = 0; i < words.Length; i++)
            {
                words[i] = ByteArrayToUInt32(data, i * 4);
            }
            return words;
        }

        #endregion

        #region To Byte Array

        public static byte[] UInt32ToByteArray(UInt32 data)
        {
            byte[] bytes = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                bytes[i] = (byte)(data >> (8 * i));
            }
            return bytes;
        }

        /// <summary>
        /// littleEndian true puts the lowest byte first; false puts the highest byte first.
        /// </summary>
        public static byte[] Int32ToByteArray(Int32 data, bool littleEndian)
        {
            byte[] bytes = UInt32ToByteArray((UInt32)data);
            if (!littleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }

        #endregion
    }

    /// <summary>
    /// Bit tests and fields in register values.
    /// </summary>
    public class BitsOperations
    {
        public static bool IsBitInHightLevel(UInt32 value, int bit)
        {
            return (value & (1u << bit)) != 0;
        }

        /// <summary>
        /// Places value from startBit up; the other bits of register are kept.
        /// </summary>
        public static UInt32 SetRegisterSubValue(UInt32 register, UInt32 value, int startBit)
        {
            return register | (value << startBit);
        }
    }
}
