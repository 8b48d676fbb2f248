using System.Collections.Generic;

using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.resource.common;
using com.normenex.taldemex.client.sdk.components.resource.impl.common;
using com.normenex.taldemex.client.sdk.components.resource.impl.nmas;
using com.normenex.taldemex.client.sdk.components.resource.nmas;

namespace com.normenex.taldemex.client.sdk.components.resource.nmas
{
	
	
	/// <summary>     The <code>NMASResourceFactory</code> is the factory class to get an
	/// instance from <seealso cref="NMASResource"/>.
	/// </summary>
	
	public class NMASResourceFactory
	{
		
		
		/// <summary>  This constructor will reject any instantiation attempts.
		/// 
		/// </summary>
		private NMASResourceFactory()
		{
		}
		
		
		/// <summary>    Creates an instance of the interface NMASResource. Check
		/// <code>NMASResource</code> for more information about the methods
		/// to execute voice applications.
		/// 
		/// </summary>
		/// <param name="manager">             Check <seealso cref="Manager"/> for allowed types of
		/// managers that can be passed to this method. Can not be null.
		/// </param>
		/// <param name="nmasListener">        A generic listener to retrieve all commands from the
		/// server in realtime. Can not be null.
		/// </param>
		/// <param name="parameters">          Optional parameters of the resource.
		/// </param>
		/// <param name="application">         The application string.
		/// 
		/// </param>
		/// <returns>  An instance of the type NMASResource.
		/// 
		/// </returns>
		/// <seealso cref="NMASResource"/>
		public static NMASResource createNMASResource(Manager manager, NMASResourceListener nmasListener, List<Parameter> parameters, string application)
		{
			// A null manager or listener stops creation here with NullReferenceException rather
			// than ArgumentNullException, before any resource exists.
			if (manager == null)
			{
                throw new System.NullReferenceException("manager can not be null!");
			}
			if (nmasListener == null)
			{
                throw new System.NullReferenceException("nmasListener can not be null!");
			}
			// A null list is allowed and passed on as it is. Otherwise every entry is checked, and
			// the first one of a refused type throws ArgumentException, so no resource is built.
			if (parameters != null)
			{
				for (int i = 0; i < parameters.Count;i++)
				{
					Parameter parameter = parameters[i];
					// Audio sink, TTS audio and all PDX_ types are refused here; any other type
					// reaches the resource unchanged. A null entry in the list fails on reading
					// its Type.
					if (parameter.Type == Parameter.TYPE.TALDEMEX_AUDIO_SINK || parameter.Type == Parameter.TYPE.TALDEMEX_TTS_AUDIO || parameter.Type == Parameter.TYPE.PDX_AUDIO || parameter.Type == Parameter.TYPE.PDX_SEQUENCE || parameter.Type == Parameter.TYPE.PDX_BYTE_STRING || parameter.Type == Parameter.TYPE.PDX_INTEGER || parameter.Type == Parameter.TYPE.PDX_NULL || parameter.Type == Parameter.TYPE.PDX_UTF8_STRING)
					{
                        throw new System.ArgumentException("Parameter type: " + parameter.Type + " not allowed. ");
					}
				}
			}
			// The cast only accepts a ManagerImpl; any other Manager implementation fails here
			// with InvalidCastException.
			return new NMASResourceImpl((ManagerImpl) manager, nmasListener, parameters, application);
		}
	}
}
