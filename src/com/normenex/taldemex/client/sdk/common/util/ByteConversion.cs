using System;
using System.Diagnostics;
using System.Text;
namespace com.normenex.taldemex.client.sdk.common.util
{
	
	
	public class ByteConversion
	{
		public static void  shortToBytes(short s, byte[] to, int pos)
		{
			byte a = (byte) ((s & 0x000000FF));
			byte b = (byte) ((s >> 8 & 0x000000FF) );
			to[pos] = a;
			to[pos + 1] = b;
		}
		public static short bytesToShort(byte[] from, int pos)
		{
			int a = from[pos] & 0x000000FF;
			int b = from[pos + 1] & 0x000000FF;
			
			short val = (short) (b << 8 | a);
			return val;
		}
		public static void  intToBytes(int i, byte[] to, int pos)
		{
			short a = (short) (i & 0x0000FFFF);
			short b = (short) (i >> 16 & 0x0000FFFF);
			ByteConversion.shortToBytes(a, to, pos);
			ByteConversion.shortToBytes(b, to, pos + 2);
		}
		
		public static int bytesToInt(byte[] from, int pos)
		{
			int a = ByteConversion.bytesToShort(from, pos) & 0x0000FFFF;
			int b = ByteConversion.bytesToShort(from, pos + 2) & 0x0000FFFF;
			
			int val = b << 16 | a;
			return val;
		}
	}
}
