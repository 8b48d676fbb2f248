using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.resource.nmas;

namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
    /// <summary>
    /// A class to create a data parameter.
    /// </summary>
    public class PDXDataParam : PDXParam, NMASParameter
	{
		
		//----------------------------------------------------------------------
		// Attributes
		//----------------------------------------------------------------------
		private byte[] paramData;
		
		//----------------------------------------------------------------------
		// Constructors
		//----------------------------------------------------------------------
		/// <summary>
		/// Initializes the values of the attributes.
		/// </summary>
		/// <param name="name">     param name</param>
		/// <param name="data">     param data</param>
		public PDXDataParam(string name, byte[] data)
            : base(name, PDXParam.DATA_PARAMETER)
		{
			// Copies data so later changes to the caller's array do not alter the parameter. A
			// null data throws NullReferenceException at data.Length.
			paramData = new byte[data.Length];
			System.Array.Copy(data, 0, paramData, 0, paramData.Length);
		}

		//----------------------------------------------------------------------
		// Utility-methods
		//----------------------------------------------------------------------

		/// <summary>
		/// Returns the data.
		/// </summary>
		/// <returns> data</returns>
		protected internal virtual byte[] Data
		{
			get
			{
				// Returns the internal copy itself, so changes made through it alter the
				// parameter.
				return paramData;
			}
		}
	}
}
