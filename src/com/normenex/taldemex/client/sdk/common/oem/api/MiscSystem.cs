/*
 * Exposes HMAC-SHA1 as a static call that forwards each request to one MiscSystemOEM instance
 * created when the class is first initialized.
 */
namespace com.normenex.taldemex.client.sdk.common.oem.api
{
	public abstract class MiscSystem
	{
		private static MiscSystem instance = new com.normenex.taldemex.client.sdk.oem.MiscSystemOEM();
		
		public static byte[] HMAC_SHA1(byte[] key, byte[] data)
		{
			return instance.HMAC_SHA1_impl(key, data);
		}
				
		protected internal abstract byte[] HMAC_SHA1_impl(byte[] key, byte[] data);
	}
}
