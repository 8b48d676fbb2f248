using System;
namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
	
	
	/// <summary>     Creates a new PDXByteString
	/// 
	/// 
	/// </summary>
	public class PDXByteString:PDXClass
	{
		virtual public byte[] Value
		{
			
			get
			{
				return value_Renamed;
			}
			
		}
		// variables
		private byte[] value_Renamed;
		
		/// <summary>     Creates a new PDXByteString
		/// 
		/// </summary>
		/// <param name="string_Renamed">    The byte string
		/// 
		/// </param>
		public PDXByteString(byte[] string_Renamed):base(BYTES)
		{
			value_Renamed = string_Renamed;
		}
		
		/// <summary>     Gets the byte string data of the PDXByteString
		/// 
		/// </summary>
		/// <returns>    The byte string data
		/// 
		/// </returns>
		public virtual byte[] toByteArray()
		{
			return base.toByteArray(value_Renamed);
		}
	}
}
