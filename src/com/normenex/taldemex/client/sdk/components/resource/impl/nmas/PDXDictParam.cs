using System;

namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
	
	/// <summary> Defines a class for a PDX dictionary parameter
	/// 
	/// </summary>
	public class PDXDictParam:PDXParam, com.normenex.taldemex.client.sdk.components.resource.nmas.NMASParameter
	{
		private PDXDictionary dict;
		
		protected internal virtual byte[] Content
		{
			get
			{
				// Calls the dictionary on every access with no caching. The constructor accepts a
				// null dictionary, but then this throws a NullReferenceException.
				return dict.getContent();
			}
			
		}
		
		/// <summary> Create a PDX dictionary parameter
		/// 
		/// </summary>
		/// <param name="name">the name of the parameter
		/// </param>
		/// <param name="dict">the dictionary to be used by the parameter
		/// 
		/// </param>
		public PDXDictParam(System.String name, PDXDictionary dict):base(name, PDXParam.DICT_PARAMETER)
		{
			this.dict = dict;
		}
	}
}
