using System;

namespace com.normenex.taldemex.client.sdk.common.oem.api
{
    /// <summary>
    /// Interface describing how to retrieve deviceinformation from the OEM
    /// to use for identifying the device or user.
    /// </summary>
    public interface DeviceInfo
    {
        /// <summary>
        /// Gets a Unique identification for the device or application
        /// These values MUST be unique, persistent, and reliable.
        /// </summary>
        /// <returns></returns>
        String UniqueID
        {
            // Read-only in the contract, so an implementation needs only a getter. The value must
            // stay the same across reads and across restarts.
            get;
        }

        /// <summary>
        /// Gets the phone number of the device.
        /// </summary>
        /// <returns></returns>
        String PhoneNumber
        {
            get;
        }

        /// <summary>
        /// Gets the operator name of the device.
        /// </summary>
        /// <returns></returns>
        String OperatorName
        {
            get;
        }

		/// <summary>
		/// Gets the device model of the device.
		/// </summary>
		String DeviceModel
		{
			// DeviceModel has no uniqueness rule, unlike UniqueID.
			get;
		}

    }
}
