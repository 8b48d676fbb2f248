/*
 * Holds string keys mapped to typed PDXClass values and converts them to and from bytes. Values
 * come in through the add methods, the protected put overloads, or setContent, which parses a
 * buffer of alternating ASCII key elements and typed value elements and builds nested dictionaries
 * and sequences from their own content. The typed getters check presence and type before casting.
 * getContent writes the entries back in the same key-then-value layout, and toByteArray wraps that
 * with the dictionary's own type byte and length prefix.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.normenex.taldemex.client.sdk.components.resource.nmas;
using System.IO;
using System.Text;

namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
	/// <summary>Defines a PDX dictionary object
	/// 
	/// </summary>
	public class PDXDictionary:PDXClass, Dictionary
	{
		/// <summary>
		/// Storing under an existing key replaces its value, so each key appears once in the
		/// encoded form.
		/// </summary>
		private Dictionary<System.String, PDXClass> dictionary;
		
		public PDXDictionary():base(DICT)
		{
			dictionary = new Dictionary<string, PDXClass>();
		}
		
		/// <summary>
		/// The first byte must be the DICT code and a readable length must follow at offset 1, or
		/// the dictionary stays empty, as it does for an empty array. The content is the last
		/// length bytes of message, which are the bytes after the prefix when nothing trails the
		/// element.
		/// </summary>
		public PDXDictionary(byte[] message, bool isMessage):base(DICT)
		{
			dictionary = new Dictionary<string, PDXClass>();
			
			if (message.Length > 0)
			{
				int type = (message[0] & 0xFF);
				if (type != DICT)
					return ;
				
				if (!isValidLength(message, 1))
					return ;
				
				int length = getLength(message, 1);
				byte[] content = new byte[length];
				Array.Copy(message, message.Length - length, content, 0, content.Length);
				setContent(content);
			}
		}
		
		/// <summary>
		/// Parses bare content with no type byte or length prefix, the form in which nested DICT
		/// values are stored.
		/// </summary>
		public PDXDictionary(byte[] byteDictionary) : base(DICT)
		{
			dictionary = new Dictionary<string, PDXClass>();
			setContent(byteDictionary);
		}
		
		/// <summary>
		/// Stores value only when type is UTF8 or ASCII; any other code leaves the dictionary
		/// unchanged.
		/// </summary>
		protected internal virtual void put(System.String name, System.String value, short type)
		{
			switch (type)
			{
				
				case UTF8:
					dictionary[name] = new PDXUTF8String(value);
					break;
				
				case ASCII:
					dictionary[name] = new PDXAsciiString(value);
					break;
			}
		}
		
		protected internal virtual void put(System.String name, int value, short type)
		{
			switch (type)
			{
				
				case INT:
					dictionary[name] = new PDXInteger(value);
					break;
			}
		}
		
		/// <summary>
		/// Builds the value object from encoded content by type code; for NULL the bytes are
		/// ignored, and an unknown code stores nothing.
		/// </summary>
		protected internal virtual void put(System.String name, byte[] value, short type)
		{
			switch (type)
			{
				case BYTES:
					dictionary[name] = new PDXByteString(value);
					break;
				
				case NULL:
					dictionary[name] = new PDXNull();
					break;
				
				case SEQ:
					dictionary[name] = new PDXSequence(value);
					break;
				
				case INT:
					dictionary[name] = new PDXInteger(value);
					break;
				
				case UTF8:
					dictionary[name] = new PDXUTF8String(value);
					break;
				
				case ASCII:
					dictionary[name] = new PDXAsciiString(value);
					break;
				
				case DICT:
					dictionary[name] = new PDXDictionary(value);
					break;
			}
		}
		
		/// <summary>
		/// Enumerates the current keys in the underlying Dictionary's order, the same order
		/// getContent writes them in.
		/// </summary>
		public virtual IEnumerator keys()
		{
			return dictionary.Keys.GetEnumerator();
		}
		
		public virtual bool containsKey(System.String key)
		{
			if (key == null)
                throw new System.NullReferenceException("PDXDictionary.containsKey key is null");

            return dictionary.ContainsKey(key);
		}
		
		/// <summary>
		/// Unlike the typed getters, a missing key here throws the indexer's KeyNotFoundException.
		/// </summary>
		public virtual short getType(System.String key)
		{
			PDXClass entry = dictionary[key];
			return entry.Type;
		}
		
		/// <summary>
		/// Each typed getter throws a SystemException with KEY_DOES_NOT_EXIST when the key is
		/// absent and KEY_IS_OF_WRONG_TYPE when the stored type code differs, so the cast only runs
		/// on a matching entry.
		/// </summary>
		public virtual int getInteger(System.String key)
		{
			PDXClass entry = dictionary.GetValueOrDefault(key);
			if (entry == null)
                throw new System.SystemException(DictionaryKeyError.KEY_DOES_NOT_EXIST);
			if (entry.Type != INT)
                throw new System.SystemException(DictionaryKeyError.KEY_IS_OF_WRONG_TYPE);
            
			return ((PDXInteger) entry).Value;
		}
		
		public virtual byte[] getByteString(System.String key)
		{
			PDXClass entry = dictionary.GetValueOrDefault(key);
			if (entry == null)
                throw new System.SystemException(DictionaryKeyError.KEY_DOES_NOT_EXIST);
            if (entry.Type != BYTES)
                throw new System.SystemException(DictionaryKeyError.KEY_IS_OF_WRONG_TYPE);
            
			return ((PDXByteString) entry).Value;
		}
		
		public virtual System.String getUTF8String(System.String key)
		{
			PDXClass entry = dictionary.GetValueOrDefault(key);
			if (entry == null)
                throw new System.SystemException(DictionaryKeyError.KEY_DOES_NOT_EXIST);
            if (entry.Type != UTF8)
                throw new System.SystemException(DictionaryKeyError.KEY_IS_OF_WRONG_TYPE);

            return ((PDXUTF8String) entry).Value;
		}
		
		public virtual System.String getAsciiString(System.String key)
		{
			PDXClass entry = dictionary.GetValueOrDefault(key);
			if (entry == null)
                throw new System.SystemException(DictionaryKeyError.KEY_DOES_NOT_EXIST);
			if(entry.Type != ASCII)
                throw new System.SystemException(DictionaryKeyError.KEY_IS_OF_WRONG_TYPE);
            
			return ((PDXAsciiString) entry).Value;
		}
		
		public virtual Dictionary getDictionary(System.String key)
		{
			PDXClass entry = dictionary.GetValueOrDefault(key);
			if (entry == null)
                throw new System.SystemException(DictionaryKeyError.KEY_DOES_NOT_EXIST);
            if (entry.Type != DICT)
                throw new System.SystemException(DictionaryKeyError.KEY_IS_OF_WRONG_TYPE);

            return (PDXDictionary) entry;
		}
		
		public virtual Sequence getSequence(System.String key)
		{
			PDXClass entry = dictionary.GetValueOrDefault(key);
			if (entry == null)
                throw new System.SystemException(DictionaryKeyError.KEY_DOES_NOT_EXIST);
            if (entry.Type != SEQ)
                throw new System.SystemException(DictionaryKeyError.KEY_IS_OF_WRONG_TYPE);
            
			return (PDXSequence) entry;
		}
		
		public virtual void  addAsciiString(System.String key, System.String value)
		{
			PDXAsciiString entry = new PDXAsciiString(value);
			
			dictionary[key] = entry;
		}
		
		public virtual void  addByteString(System.String key, byte[] value)
		{
			PDXByteString entry = new PDXByteString(value);
			
			dictionary[key] = entry;
		}
		
		/// <summary>
		/// Only the type code is checked: value must be a PDXClass with the DICT code, or the cast
		/// throws InvalidCastException. The object itself is stored, so later changes to it show
		/// here.
		/// </summary>
		public virtual void  addDictionary(System.String key, Dictionary value)
		{
			if (((PDXClass) value).Type != DICT)
				throw new System.ArgumentException("value is not a valid dictionary. ");
			
			
			dictionary[key] = (PDXClass) value;
		}
		
		public virtual void  addInteger(System.String key, int value)
		{
			PDXInteger entry = new PDXInteger(value);
			dictionary[key] = entry;
		}
		
		public virtual void  addSequence(System.String key, Sequence value)
		{
			if (((PDXClass) value).Type != SEQ)
				throw new System.ArgumentException("value is not a valid sequence. ");
			dictionary[key] = (PDXClass) value;
		}
		
		public virtual void  addUTF8String(System.String key, System.String value)
		{
			PDXUTF8String entry = new PDXUTF8String(value);
			dictionary[key] = entry;
		}
		
		/// <summary>
		/// Reads key-value pairs until the buffer ends. Example: 0x16 0x02 'i' 'd' 0xC0 0x01 0x05
		/// yields key "id" with a PDXInteger built from the single byte 0x05. Entries read before a
		/// stop are kept.
		/// </summary>
		private void  setContent(byte[] byteDictionary)
		{
			int offset = 0;
			while (offset < byteDictionary.Length)
			{
				int type = (byteDictionary[offset++] & 0xFF);
				
				// A key element that is not ASCII ends parsing; nothing after it is read.
				if (type != ASCII)
					return ;
				
				if (!isValidLength(byteDictionary, offset))
					return ;
				
				int length = getLength(byteDictionary, offset);
				// Skips the prefix by the size getLengthSize gives for the decoded length, which
				// is the size toByteArray writes for that length.
				offset += getLengthSize(length);
				byte[] pdxValue = new byte[length];
				Array.Copy(byteDictionary, offset, pdxValue, 0, pdxValue.Length);
				offset += length;
				System.String name = new System.String(Encoding.UTF8.GetChars(pdxValue));
				
				// A key with no value element after it is dropped.
				if (offset >= byteDictionary.Length)
					return ;
				
				type = (byteDictionary[offset++] & 0xFF);
				if (!isValidLength(byteDictionary, offset))
					return ;
				length = getLength(byteDictionary, offset);
				offset += getLengthSize(length);
				pdxValue = new byte[length];
				Array.Copy(byteDictionary, offset, pdxValue, 0, pdxValue.Length);
				offset += length;
				// The value bytes are consumed before the switch, so an unknown type code skips
				// only that pair and parsing goes on with the next key.
				switch (type)
				{
					
					case BYTES:
						dictionary[name] = new PDXByteString(pdxValue);
						break;
					
					case NULL:
						dictionary[name] = new PDXNull();
						break;
					
					case SEQ: 
						dictionary[name] = new PDXSequence(pdxValue);
						break;
					
					case INT: 
						dictionary[name] = new PDXInteger(pdxValue);
						break;
					
					case UTF8: 
						dictionary[name] = new PDXUTF8String(pdxValue);
						break;
					
					case ASCII: 
						dictionary[name] = new PDXAsciiString(pdxValue);
						break;
					
					case DICT: 
						dictionary[name] = new PDXDictionary(pdxValue);
						break;
				}
			}
		}
		
		/// <summary>
		/// Fails when offset is past the end, when the marker promises more prefix bytes than
		/// remain, or when the length is negative, as a 0x84 prefix with its top bit set gives.
		/// Example: at offset 1 of a 5-byte array, prefix 0x03 passes since 3 &lt;= 5 - 1 - 1.
		/// </summary>
		private bool isValidLength(byte[] data, int offset)
		{
			if (offset >= data.Length)
				return false;
			int first = data[offset] & 0xff;
			int prefix = first == 0x81 ? 2 : (first == 0x82 ? 3 : (first == 0x84 ? 5 : 1));
			if (prefix > data.Length - offset)
				return false;
			int length = getLength(data, offset);
			return length >= 0 && length <= data.Length - offset - getLengthSize(length);
		}
		
		/// <summary>
		/// Writes each entry as an ASCII key element followed by the value's full element, type
		/// byte and prefix included; a nested dictionary recurses through its own toByteArray. The
		/// result carries no header for this dictionary.
		/// </summary>
		public virtual byte[] getContent()
		{
			MemoryStream stream = new MemoryStream();
			IEnumerator e = dictionary.Keys.GetEnumerator();
			while (e.MoveNext())
			{
				System.String key = (System.String) e.Current;
				PDXAsciiString keyObj = new PDXAsciiString(key);
				try
				{
					byte[] keyObjPDX = keyObj.toByteArray();
					stream.Write(keyObjPDX, 0, keyObjPDX.Length);
					
					PDXClass valueObj = dictionary[key];
					switch (valueObj.Type)
					{
						case BYTES: 
							byte[] valueObjPDX1 = ((PDXByteString) valueObj).toByteArray();
							stream.Write(valueObjPDX1, 0, valueObjPDX1.Length);
							break;
						
						case NULL: 
							byte[] valueObjPDX2 = ((PDXNull) valueObj).toByteArray();
							stream.Write(valueObjPDX2, 0, valueObjPDX2.Length);
							break;
						
						case SEQ: 
							byte[] valueObjPDX3 = ((PDXSequence) valueObj).toByteArray();
							stream.Write(valueObjPDX3, 0, valueObjPDX3.Length);
							break;
						
						case INT: 
							byte[] valueObjPDX4 = ((PDXInteger) valueObj).toByteArray();
							stream.Write(valueObjPDX4, 0, valueObjPDX4.Length);
							break;
						
						case UTF8: 
							byte[] valueObjPDX5 = ((PDXUTF8String) valueObj).toByteArray();
							stream.Write(valueObjPDX5, 0, valueObjPDX5.Length);
							break;
						
						case ASCII: 
							byte[] valueObjPDX6 = ((PDXAsciiString) valueObj).toByteArray();
							stream.Write(valueObjPDX6, 0, valueObjPDX6.Length);
							break;
						
						case DICT: 
							byte[] valueObjPDX7 = ((PDXDictionary) valueObj).toByteArray();
							stream.Write(valueObjPDX7, 0, valueObjPDX7.Length);
							break;
					}
				}
				catch (System.IO.IOException)                
				{
				}
			}
			return stream.ToArray();
		}
		
		/// <summary>
		/// Prefixes getContent with this dictionary's type byte and length, the element form the
		/// two-argument constructor parses.
		/// </summary>
		public virtual byte[] toByteArray()
		{
			return base.toByteArray(getContent());
		}
	}
}
