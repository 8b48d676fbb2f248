using System;
namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
	
	
	/// <summary>     Creates a new PDXByteString
	/// 
	/// 
	/// </summary>
	public class PDXByteString:PDXClass
	{
		/// <summary>
		/// Returns the stored array itself, not a copy.
		/// </summary>
		virtual public byte[] Value
		{
			
			get
			{
				return val;
			}
			
		}
		// variables
		private byte[] val;
		
		/// <summary>     Creates a new PDXByteString
		/// 
		/// </summary>
		/// <param name="byteString">    The byte string
		/// 
		/// </param>
		public PDXByteString(byte[] byteString):base(BYTES)
		{
			// The array is kept without copying, so later changes by the caller show up in Value
			// and toByteArray.
			val = byteString;
		}
		
		/// <summary>     Gets the byte string data of the PDXByteString
		/// 
		/// </summary>
		/// <returns>    The byte string data
		/// 
		/// </returns>
		public virtual byte[] toByteArray()
		{
			return base.toByteArray(val);
		}
	}
}
