using System;
using System.Text;
using System.IO;
namespace com.normenex.taldemex.client.util.impl.dictationresult.util
{
    public class Util
    {
        /// <summary>
        /// An unknown encoding name makes GetEncoding throw ArgumentException, and the bytes are
        /// then decoded as UTF-8. The text is trimmed, so leading and trailing whitespace is lost.
        /// </summary>
        public static String constructByteEncodedString(byte[] buffer, int offset, int len, String encoding)
        {
            try
            {
                return System.Text.Encoding.GetEncoding(encoding).GetString(buffer, offset, len).Trim();
            }
            catch (System.IO.IOException e)
            {
                return System.Text.Encoding.UTF8.GetString(buffer, offset, len).Trim();
            }
            catch (System.ArgumentException e)
            {
                return System.Text.Encoding.UTF8.GetString(buffer, offset, len).Trim();
            }
        }

        /// <summary> Bytes-to-unsigned-short, Little Endian </summary>
        public static int bytesToUShort(byte[] from, int pos)
        {
            // Bytes 0x34 0x12 give 0x1234 (4660). The result ranges from 0 to 65535.
            int lsb = from[pos] & 0XFF;
            int msb = from[pos + 1] & 0XFF;
            return ((msb << 8) | lsb);
        }

        /// <summary> Bytes-to-signed-integer, Little Endian </summary>
        public static int bytesToInt(byte[] from, int pos)
        {
            int lsw = bytesToUShort(from, pos) & 0XFFFF;
            int msw = bytesToUShort(from, pos + 2) & 0XFFFF;

            // The high word's top bit lands in the sign bit, so FF FF FF FF gives -1.
            return ((msw << 16) | lsw);
        }

        /// <summary>
        /// Bytes-to-unsigned-integer, Little Endian
        /// </summary>
        public static long bytesToUInt(byte[] from, int pos)
        {
            int b4 = (0xFF & (from[pos + 3]));
            int b3 = (0xFF & from[pos + 2]);
            int b2 = (0xFF & from[pos + 1]);
            int b1 = (0xFF & from[pos]);

            // The shifts are done in int and may go negative. Masking with a long constant widens
            // the value and clears the sign, so FF FF FF FF gives 4294967295 and the result is
            // never negative.
            return ((b4 << 24) | (b3 << 16) | (b2 << 8) | (b1 << 0)) & 0xFFFFFFFFL;
        }

        /**
         * Computes the length of the C string held in "buffer" from "beginIndex". We stop the string
         * length when we find the first null (\0) character.
         * 
         * @param buffer
         *            bytes holding the C string
         * @param beginIndex
         *            index of the first character of the C string
         * @return the length of the underlying C string.
         */
        public static int computeStrLen(byte[] buffer, int beginIndex)
        {
            int i = beginIndex;
            // Throws IndexOutOfRangeException when no NUL follows before the buffer end. The
            // returned length excludes the terminator.
            while (buffer[i] != 0)
            { // stop when we find the first null char
                i++;
            }

            int size = i - beginIndex;
            return size;
        }

    }
}
