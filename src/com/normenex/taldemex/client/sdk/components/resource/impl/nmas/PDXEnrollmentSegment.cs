namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
	public class PDXEnrollmentSegment:PDXMessage
	{
        public PDXEnrollmentSegment(System.String text, System.String bufferID) : base((System.Int16)0x0400)
		{
			put("text", text, (System.Int16) 0XC1); // text
            put("buffer_id", bufferID, (System.Int16)0XC1); // bufferID
		}
	}
}
