using System;
using System.Collections.Generic;
using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.resource.impl.common;
using com.normenex.taldemex.client.sdk.common.defines;



// ManagerFactory creates a new instance of Manager.
namespace com.normenex.taldemex.client.sdk.components.resource.common
{
	public class ManagerFactory
	{
		/// <summary>
		/// Private so that managers are built only through createManager.
		/// </summary>
		private ManagerFactory()
		{
		}
		
		/// <summary> Creates the manager instance.<br/>
		/// To create a manager, you must provide a value
		/// for the gateway IP address and a positive gateway port.<br/>
		/// You must also provide an application id, an application key
		/// and a manager listener.<br/>
		/// Finally, you may pass a list of parameters to include
		/// for the manager creation.
		/// </summary>
		/// <param name="gatewayIP">IP address for gateway.
		/// </param>
		/// <param name="gatewayPort">Port value for gateway.
		/// </param>
		/// <param name="applicationId">Application ID
		/// </param>
		/// <param name="appKey">Application's licence key
		/// </param>
		/// <param name="parameters">Parameters to apply at manager creation.</param>
		public static Manager createManager(string gatewayIP, short gatewayPort, string applicationId, byte[] appKey, TALDEMEXDefines.Codec codec, List<Parameter> parameters, ManagerListener managerListener)
		{
			// An empty address is rejected like a null one, and both raise NullReferenceException
			// rather than ArgumentException.
			if (gatewayIP == null || gatewayIP.Length == 0)
			{
				throw new System.NullReferenceException("gatewayIP must be provided!");
			}
			// The port is a short, so only 1 to 32767 passes; zero and negative values are
			// rejected.
			if (gatewayPort <= 0)
			{
				throw new System.ArgumentException("gatewayPort invalid value!");
			}
			// Only null is checked here, so an empty application id is accepted.
			if (applicationId == null)
			{
				throw new System.NullReferenceException("Application id can not be null!");
			}
			if (appKey == null)
			{
				throw new System.NullReferenceException("Application key can not be null!");
			}
			if (managerListener == null)
			{
				throw new System.NullReferenceException("managerListener can not be null!");
			}

			// Codec and parameters are not checked; a null parameter list is allowed and becomes
			// an empty list in ManagerImpl.
			return new ManagerImpl(gatewayIP, gatewayPort, applicationId, appKey, codec, parameters, managerListener);
		}
	}
}
