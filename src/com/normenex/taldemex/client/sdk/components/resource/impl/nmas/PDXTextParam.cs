using System;

namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
	
	/// <summary> Defines a class for a PDX text parameter
	/// 
	/// </summary>
	public class PDXTextParam:PDXParam, com.normenex.taldemex.client.sdk.components.resource.nmas.NMASParameter
    {
        /// <summary>
        /// Readonly and set once by the constructor. The text is stored as given, so null or empty
        /// values reach Text unchanged.
        /// </summary>
        private readonly string text;

		protected internal virtual System.String Text
		{
			get
			{
				return text;
			}
			
		}
		
		/// <summary> Create a PDX text parameter
		/// 
		/// </summary>
		/// <param name="name">the name of the parameter
		/// </param>
		/// <param name="text">the value of the text
		/// 
		public PDXTextParam(System.String name, System.String text):base(name, PDXParam.TEXT_PARAMETER)
		{
			this.text = text;
		}
	}
}
