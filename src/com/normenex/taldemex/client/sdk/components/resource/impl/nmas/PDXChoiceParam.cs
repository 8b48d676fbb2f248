using System;

/// <summary> Defines a class for a PDX choice parameter
/// 
/// </summary>
namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
	
	/// <summary>
	/// The type code is fixed to CHOICE_PARAMETER at construction. The choice value is stored as
	/// given, so null or empty values pass through unchanged.
	/// </summary>
	public class PDXChoiceParam:PDXParam, com.normenex.taldemex.client.sdk.components.resource.nmas.NMASParameter
	{
		private System.String choiceName;
		
		protected internal virtual System.String Choicename
		{
			get
			{
				return choiceName;
			}
			
		}
		
		/// <summary> Create a PDX choice parameter
		/// 
		/// </summary>
		/// <param name="name">the name of the parameter
		/// </param>
		/// <param name="choicename">the value of the Choice
		/// 
		/// </param>
		public PDXChoiceParam(System.String name, System.String choicename):base(name, PDXParam.CHOICE_PARAMETER)
		{
			choiceName = choicename;
		}
	}
}
