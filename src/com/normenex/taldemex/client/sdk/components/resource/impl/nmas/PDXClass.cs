/*
 * Gives every typed value its byte form: one type byte, a length prefix, then the content.
 * toByteArray writes that form for the type code passed to the constructor, while getLength and
 * getLengthSize read and size the prefix for parsers such as PDXDictionary.
 */
using System;
using System.IO;

namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
	/// <summary> PDXClass is the base class of every PDX class
	/// We provide some helper methods so that each PDX class extending this can be able
	/// to work with PDX byte[]
	/// 
	/// </summary>
	public class PDXClass
	{
		protected internal const short INT = 0x00C0;
		protected internal const short BYTES = 0x0004;
		protected internal const short UTF8 = 0x00C1;
		protected internal const short ASCII = 0x0016;
		protected internal const short NULL = 0x0005;
		protected internal const short DICT = 0x00E0;
		protected internal const short SEQ = 0x0010;

		/// <summary> </summary>
		/// <returns> the type of PDXClass this is
		/// 
		/// </returns>
		public virtual short Type
		{
			get
			{
				return typeCode;
			}
			
		}
		
		private short typeCode;
		
		public PDXClass(short typeCode)
		{
			this.typeCode = typeCode;
		}
		
		/// <summary>
		/// Reads the prefix at offset: markers 0x81, 0x82 and 0x84 take the next one, two or four
		/// bytes big-endian, and any other first byte is itself the length. Example: 0x82 0x01 0x2C
		/// gives 300.
		/// </summary>
		public virtual int getLength(byte[] byteClass, int offset)
		{
			int length = (byteClass[offset]) & 0xff;
			if (length == 0x81)
				return ((byteClass[offset + 1]) & 0xff);
			if (length == 0x82)
				return (((byteClass[offset + 1]) & 0xff) << 8) + ((byteClass[offset + 2]) & 0xff);
			if (length == 0x84)
				return (((byteClass[offset + 1]) & 0xff) << 24) + (((byteClass[offset + 2]) & 0xff) << 16) + (((byteClass[offset + 3]) & 0xff) << 8) + ((byteClass[offset + 4]) & 0xff);
			return length;
		}
		
		/// <summary>
		/// Returns the prefix size toByteArray writes for a length, marker byte included: 100 gives
		/// 1, 200 gives 2, 300 gives 3, 70000 gives 5.
		/// </summary>
		public virtual int getLengthSize(int length)
		{
			if (length <= 127)
				return 1;
			if (length <= 255)
				return 2;
			if (length <= 65535)
				return 3;
			return 5;
		}
		
		/// <summary>
		/// Only the low byte of typeCode is written. A 300-byte content gets the type byte, then
		/// 0x82 0x01 0x2C, then the content, 304 bytes in all.
		/// </summary>
		public virtual byte[] toByteArray(byte[] content)
		{
			MemoryStream stream = new MemoryStream();
			stream.WriteByte((byte) (typeCode & 0xFF));
			if (content.Length > 65535)
			{
				stream.WriteByte((byte) 0x84);
				stream.WriteByte((byte) ((content.Length >> 24) & 0xFF));
				stream.WriteByte((byte) ((content.Length >> 16) & 0xFF));
				stream.WriteByte((byte) ((content.Length >> 8) & 0xFF));
				stream.WriteByte((byte) ((content.Length) & 0xFF));
			}
			else if (content.Length > 255)
			{
				stream.WriteByte((byte) 0x82);
				stream.WriteByte((byte) ((content.Length >> 8) & 0xFF));
				stream.WriteByte((byte) ((content.Length) & 0xFF));
			}
			else if (content.Length > 127)
			{
				stream.WriteByte((byte) 0x81);
				stream.WriteByte((byte) content.Length);
			}
			else if (content.Length >= 0)
			{
				stream.WriteByte((byte) content.Length);
			}
			
			stream.Write(content, 0, content.Length);
			
			return stream.ToArray();
		}
	}
}
