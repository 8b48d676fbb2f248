namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
	public class PDXEnrollmentAudio:PDXMessage
	{
		/// <summary>     Creates a new PDXEnrollmentAudio
		/// 
		/// </summary>
		public PDXEnrollmentAudio(byte[] audio):base(PDXMessage.EnrollmentAudio)
		{
			// The audio array is stored as a byte string without copying.
			put("data", audio, BYTES);
		}
	}
}
