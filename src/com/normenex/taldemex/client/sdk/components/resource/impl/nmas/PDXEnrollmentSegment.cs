/*
 * Builds an enrollment segment message carrying the text and buffer id, both stored as UTF-8
 * strings.
 */
namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
	public class PDXEnrollmentSegment:PDXMessage
	{
        public PDXEnrollmentSegment(System.String text, System.String bufferID) : base(PDXMessage.EnrollmentSegment)
		{
			put("text", text, UTF8); // text
            put("buffer_id", bufferID, UTF8); // bufferID
		}
	}
}
