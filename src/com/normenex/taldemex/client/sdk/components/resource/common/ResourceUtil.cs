/*
 * Exposes the device's unique ID through a static property that reads it from the DeviceInfo
 * instance taken from DeviceInfoOEM.
 */
using com.normenex.taldemex.client.sdk.oem;
using com.normenex.taldemex.client.sdk.common.oem.api;

namespace com.normenex.taldemex.client.sdk.components.resource.common
{
	public class ResourceUtil
	{
		private static DeviceInfo devinfo = DeviceInfoOEM.Instance;
		
		/// <summary>
		/// return unique id.
		/// </summary>
		public static string UniqueID
		{
			get
			{
				return devinfo.UniqueID; 
			}
		}

    }
}
