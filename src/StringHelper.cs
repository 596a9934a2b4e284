/*
 * Converts between byte arrays, hex text, character strings and 16- or 32-bit integers, with
 * big-endian and little-endian variants. Every method is static and independent; the byte-order
 * helpers read from or write into a caller-supplied array at index seat.
 */
namespace BeldeRio {
    using System;
    using System.Text;

    public class StringHelper {
        public static string ByteArrayToHexString(byte[] data) {
            StringBuilder str = new StringBuilder(data.Length * 3);
            foreach (byte b in data) {
                // Each byte becomes two lowercase hex digits plus a space, e.g. 10 gives "0a ";
                // Trim removes the last space and ToUpper gives "0A".
                str.Append(Convert.ToString(b, 16).PadLeft(2, '0').PadRight(3, ' '));
            }
            return str.ToString().Trim().ToUpper();
        }

        public static byte[] HexStringToByteArray(string data) {
            // Spaces are removed first, so "0A 1B" and "0A1B" both give {0x0A, 0x1B}.
            string str = data.Replace(" ", "");
            byte[] buffer = new byte[str.Length / 2];
            for (int i = 0; i < str.Length; i += 2) {
                buffer[i / 2] = Convert.ToByte(str.Substring(i, 2), 0x10);
            }
            return buffer;
        }

        public static string UInt16ToString(ushort data) {
            // 0x1234 gives high 0x12 and low 0x34, so the text is "12 34" in lowercase digits.
            byte high = (byte)(data / 0x100);
            byte low = (byte)(data % 0x100);
            return (Convert.ToString(high, 0x10).PadLeft(2, '0') + " " + Convert.ToString(low, 0x10).PadLeft(2, '0'));
        }

        public static string StringToHexString(string strData, System.Text.Encoding encode) {
            string str = string.Empty;
            byte[] bytes = encode.GetBytes(strData);
            foreach (byte b in bytes) {
                // Bytes are not padded, so 0x05 appears as "5"; the output is space-separated and
                // uppercased.
                str = str + Convert.ToString(b, 0x10) + " ";
            }
            return str.Trim().ToUpper();
        }

        public static string HexStringToString(string strHex, System.Text.Encoding encode) {
            // Expects tokens separated by single spaces, as StringToHexString produces.
            string[] strArray = strHex.Split(new char[] { ' ' });
            byte[] bytes = new byte[strArray.Length];
            for (int i = 0; i < strArray.Length; i++) {
                bytes[i] = Convert.ToByte(strArray[i], 0x10);
            }
            return encode.GetString(bytes);
        }

        public static ushort ByteToU16Big(byte[] data, int seat) {
            // seat++ is evaluated left to right, so data[seat] is the high byte and data[seat+1]
            // the low; {0x12, 0x34} gives 0x1234.
            return (ushort)((data[seat++] << 8) | data[seat]);
        }

        public static ushort ByteToU16Small(byte[] data, int seat) {
            // Same order of evaluation with the roles swapped: {0x34, 0x12} gives 0x1234.
            return (ushort)(data[seat++] | (data[seat] << 8));
        }

        public static void U16ToByteBig(ushort val, ref byte[] data, int seat) {
            data[seat++] = (byte)(val >> 8);
            data[seat] = (byte)val;
        }

        public static void U16ToByteSmall(ushort val, ref byte[] data, int seat) {
            data[seat++] = (byte)val;
            data[seat] = (byte)(val >> 8);
        }

        public static void U32ToByteBig(uint val, ref byte[] data, int seat) {
            // Most significant byte first: 0x12345678 writes 12 34 56 78 from seat.
            data[seat++] = (byte)(val >> 0x18);
            data[seat++] = (byte)(val >> 0x10);
            data[seat++] = (byte)(val >> 8);
            data[seat] = (byte)val;
        }

        public static void U32ToByteSmall(uint val, ref byte[] data, int seat) {
            data[seat++] = (byte)val;
            data[seat++] = (byte)(val >> 8);
            data[seat++] = (byte)(val >> 0x10);
            data[seat] = (byte)(val >> 0x18);
        }

        public static string HexToString(byte[] data) {
            StringBuilder builder = new StringBuilder();
            foreach (byte b in data) {
                // Lowercase with no separators: {0x0A, 0xFF} gives "0aff".
                builder.Append(b.ToString("x2"));
            }
            return builder.ToString();
        }

        public static byte[] StringToByte(string str) {
            byte[] buffer = new byte[str.Length];
            int i = 0;
            foreach (char ch in str) {
                // Each char is truncated to its low 8 bits.
                buffer[i++] = (byte)ch;
            }
            return buffer;
        }

        public static string ByteToString(byte[] data, int seat, int lenght) {
            string str = "";
            for (int i = 0; i < lenght; i++) {
                // Reads lenght bytes starting at seat, each widened to a char.
                str = str + ((char)data[i + seat]);
            }
            return str;
        }
    }
}
