/*
 * Computes HMAC-SHA1 with the framework's HMACSHA1 class for MiscSystem, returning an empty array
 * instead of throwing when key or data is null or hashing fails; a successful digest is 20 bytes,
 * so a zero-length result marks failure.
 */
using System;
using com.normenex.taldemex.client.sdk.common.oem.api;
using System.Security.Cryptography;

namespace com.normenex.taldemex.client.sdk.oem
{

	public class MiscSystemOEM : MiscSystem
	{

		protected internal override byte[] HMAC_SHA1_impl(byte[] key, byte[] data)
		{
			if(key == null || data == null)
			{
				return new byte[0];
			}
			try
			{
                System.Security.Cryptography.HMACSHA1 sha1HMAC = new System.Security.Cryptography.HMACSHA1(key);

				byte[] result = sha1HMAC.ComputeHash(data);

				return result;

			}
			catch(Exception)
			{

				return new byte[0];
			}
			

		}
		
		public MiscSystemOEM()
		{
		}
	}

}
