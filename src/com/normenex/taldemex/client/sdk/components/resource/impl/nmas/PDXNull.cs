namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
	/// <summary>
	/// It is used to create a null value tag.
	/// </summary>
	public class PDXNull : PDXClass
	{
    		
		//----------------------------------------------------------------------
		// Constructors
		//----------------------------------------------------------------------
		
		/// <summary>
		/// Initializes the values of the attributes.
		/// </summary>
		public PDXNull()
			: base(PDXClass.NULL)
		{
		}
	
		//----------------------------------------------------------------------
		// Overwritten methods
		//----------------------------------------------------------------------
		/// <summary>
		/// Creates data in PDX format.
		/// </summary>
		/// <returns>byte array with PDX data</returns>
		public virtual byte[] toByteArray()
		{
			// The null tag has no payload, so an empty array is encoded; the PDXSequence parser
			// likewise ignores the value bytes of a NULL entry.
			return base.toByteArray(new byte[0]);
		}

		//----------------------------------------------------------------------
		// Utility-methods
		//----------------------------------------------------------------------
		/// <summary>
		/// Returns the value.
		/// </summary>
		/// <returns>value</returns>
		public virtual object Value
		{
			get
			{
				// Always null; the type tag alone carries the meaning.
				return null;
			}
		}
	}
}
