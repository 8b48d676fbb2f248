using System;
using System.Collections.Generic;
using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.resource.common;
using com.normenex.taldemex.client.sdk.common.defines;

namespace com.normenex.taldemex.client.sdk.components.resource.impl.common
{
	public class ManagerImpl : TALDEMEXManager, Manager
	{
		public string applicationId;
		private TALDEMEXSession session;
		
		public virtual TALDEMEXSession Session
		{
			get
			{
				return session;
			}
			
		}
		
		/// <summary> ManagerImpl constructor. </summary>
		/// <ul>
		/// <li> Check if applicationId is null, ArgumentException is thrown.</li>
		/// <li> Check if appKey is null, ArgumentException is thrown.</li>
		/// <li> Create a new TALDEMEXSession client using information
		/// passed in.</li>
		/// </ul>
		public ManagerImpl(string gatewayIP, short gatewayPort, string applicationId, byte[] appKey, TALDEMEXDefines.Codec codec, List<Parameter> parameters, ManagerListener managerListener):base(gatewayIP, gatewayPort, codec)
		{
			
			// The base constructor has already run when these checks throw, and they raise
			// ArgumentException where the factory raises NullReferenceException.
			if (applicationId == null)
			{
				throw new System.ArgumentException(" application id is null.");
			}
			this.applicationId = applicationId;
			if (appKey == null)
			{
				throw new System.ArgumentException(" application key is null");
			}
            // The session gets its own list, so later adds or removes on the caller's list do not
            // reach it; the Parameter objects themselves are shared.
            List<Parameter> list;
            // Null and empty input both become an empty list, never null.
            if (null == parameters || (0 == parameters.Count))
            {
                list = new List<Parameter>();
            }
			else
			{
                list = new List<Parameter>(parameters.Count);

                foreach (Parameter obj in parameters)
                {
                    list.Add(obj);
                }
			}
			
			session = new TALDEMEXSession(GatewayIP, GatewayPort, this.applicationId, appKey, list, MsgSys, managerListener);
		}
        
		/// <summary> Disconnects the session. </summary>
		/// <seealso cref="TALDEMEXSession#disconnect()"/>
		public override void  shutdown()
		{
			// Only the session is disconnected here.
			session.disconnect();
		}
	}
}
