namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
	/// <summary>
	/// Carries no fields; the message type alone marks the end of the query.
	/// </summary>
	public class PDXQueryEnd:PDXMessage
	{
		/// <summary>     Creates a new PDXQueryEnd
		/// 
		/// </summary>
		public PDXQueryEnd():base(PDXMessage.QueryEnd)
		{
		}
	}
}
