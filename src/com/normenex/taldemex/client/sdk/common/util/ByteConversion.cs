/*
 * Writes shorts and ints into a caller's byte array at an offset, and reads them back, in
 * little-endian order. The int methods split the value into two 16-bit halves and reuse the short
 * methods, low half first.
 */
using System;
using System.Diagnostics;
using System.Text;
namespace com.normenex.taldemex.client.sdk.common.util
{
	
	
	public class ByteConversion
	{
		public static void  shortToBytes(short s, byte[] to, int pos)
		{
			byte low = (byte) ((s & 0x000000FF));
			byte high = (byte) ((s >> 8 & 0x000000FF) );
			to[pos] = low;
			to[pos + 1] = high;
		}
		public static short bytesToShort(byte[] from, int pos)
		{
			int low = from[pos] & 0x000000FF;
			int high = from[pos + 1] & 0x000000FF;
			
			// The cast back to short keeps the sign: bytes 00 80 give 0x8000, which is -32768.
			return (short) (high << 8 | low);
		}
		public static void  intToBytes(int i, byte[] to, int pos)
		{
			short low = (short) (i & 0x0000FFFF);
			short high = (short) (i >> 16 & 0x0000FFFF);
			ByteConversion.shortToBytes(low, to, pos);
			ByteConversion.shortToBytes(high, to, pos + 2);
		}
		
		public static int bytesToInt(byte[] from, int pos)
		{
			int low = ByteConversion.bytesToShort(from, pos) & 0x0000FFFF;
			int high = ByteConversion.bytesToShort(from, pos + 2) & 0x0000FFFF;
			
			return high << 16 | low;
		}
	}
}
