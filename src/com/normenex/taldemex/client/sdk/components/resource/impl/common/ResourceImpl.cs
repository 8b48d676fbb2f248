/*
 * Represents one server resource on a shared session and turns its public calls into BCP messages.
 * Public methods such as setParams, getParams and the two free calls check resourceLoaded under
 * syncObject, take a request ID and queue a CMD message through the manager's message system.
 * handleMessage then dispatches each message to a private handler, which builds the XML body and
 * calls session.postBcpMessage. Pending set and get requests stay in requestIds, and gets also in
 * getParamsTable, until a BCP callback completes or fails them. Session events fail all pending
 * ones and report the unload once. Transaction, request and resource IDs come from static counters
 * shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using com.normenex.taldemex.client.sdk.oem;
using com.normenex.taldemex.client.sdk.common.oem.api;
using com.normenex.taldemex.client.sdk.components.core;
using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.resource.common;
using com.normenex.taldemex.client.sdk.common.defines;
using System.Text;
using com.normenex.taldemex.client.sdk.common.util;
using com.normenex.taldemex.client.sdk.common.protocols;


namespace com.normenex.taldemex.client.sdk.components.resource.impl.common
{
	public class ResourceImpl : Resource, TALDEMEXSessionListener, MessageHandler
	{
		// Client constants
		protected internal const long defaultReqId = 0;
		/// <summary>
		/// Message carried by every ResourceException thrown when a call is made after
		/// resourceLoaded has been cleared.
		/// </summary>
		protected internal const string RESOURCE_UNLOADED_EXCEPTION = "the resource was unloaded. ";

		protected internal TALDEMEXSession session;
		private string application;
		private ResourceListener resourceListener;
		private TALDEMEXSessionListener sessionListener;
		protected internal TALDEMEXDefines.Codec codec;
		protected internal List<Parameter> parameters;
		private RESOURCE_TYPE resourceType;
		private MessageSystem messageSystem;
		protected Manager manager;
		/// <summary>
		/// True from construction or after onSessionConnected; cleared by the free calls,
		/// onBcpEvent and onSessionDisconnected under syncObject, so a second free call throws and
		/// the unload is reported once.
		/// </summary>
		protected internal bool resourceLoaded;
		protected internal object syncObject;
		/// <summary>
		/// Pending set and get requests keyed by request ID; the handlers add entries, and a
		/// completion, a failure response or a session event removes them.
		/// </summary>
		protected internal Dictionary<long, REQUEST> requestIds;
		/// <summary>
		/// Taken once per instance from the shared transaction counter; sent with every message and
		/// used by onBcpEvent to ignore events carrying another transaction ID.
		/// </summary>
		protected internal byte tranId;
		protected internal long resourceId;
		/// <summary>
		/// Maps a pending get request ID to the caller's parameter list, which
		/// onBcpGetParamsComplete fills in place.
		/// </summary>
		private Dictionary<long, List<Parameter>> getParamsTable;

		/// <summary>
		/// Commands queued through the message system; handleMessage acts only on SET_PARAM,
		/// GET_PARAM, FREE_RESOURCE and FREE_RESOURCE_ID.
		/// </summary>
		protected internal enum CMD : byte
		{
			LOAD_RESOURCE = 0,
			SET_PARAM = 0x01,
			GET_PARAM = 0x02,
			FREE_RESOURCE = 0x03,
			FREE_RESOURCE_ID = 0x04,
			CONNECT = 0x05,
			LOAD_GRAMMAR = 0x06,
			RECOGNIZE = 0x07,
			DICTATE = 0x08,
			GENERATE_AUDIO = 0x09
			
		}
		
		//REQUEST constants, only for TALDEMEX2.0
		protected internal enum REQUEST : byte
		{
			/// <summary>
			/// Kinds recorded in requestIds; this class stores only SET_PARAM_REQUEST and
			/// GET_PARAM_REQUEST, and only those are acted on by the callbacks.
			/// </summary>
			LOAD_RESOURCE_REQUEST = 0,
			SET_PARAM_REQUEST = 0x01,
			GET_PARAM_REQUEST = 0x02,
			FREE_RESOURCE_REQUEST = 0x03,
			LOAD_GRAMMAR_REQUEST = 0x04,
			RECOGNIZE_REQUEST = 0x05,
			DICTATE_REQUEST = 0x06,
			GENERATE_AUDIO_REQUEST = 0x07
			
		}

        // get manager
		protected internal virtual Manager Manager
		{
			get
			{
				return manager;
			}
			
		}
        //parse parameter type string
		private static Parameter.TYPE convertToType(string type)
		{
			// Enum.IsDefined matches names exactly, so the string is upper-cased first; for
			// example "parm_model" becomes PARM_MODEL, while a name not in the enum yields UNKNOW.
			if(Enum.IsDefined(typeof(Parameter.TYPE), type.ToUpper()))
            {
                return (Parameter.TYPE)Enum.Parse(typeof(Parameter.TYPE), type.ToUpper(), true);
            }
			else
            {
                return Parameter.TYPE.UNKNOW;
            }
		}

        // generate transaction ID
		protected internal virtual byte TransactionId
		{
			get
			{
				// The counters are static and shared by every instance, so the type itself is
				// locked to serialize increments across threads.
				lock (typeof(ResourceImpl))
				{
                    //start from 1 and count up to 255, then start all over again
                    byte tid = tranIdCounter++;
					// A byte wraps from 255 to 0 on increment; resetting to 1 keeps the sequence
					// at 1..255, so after 255 is handed out the next ID is 1 and 0 is never
					// returned.
					if (tranIdCounter == 0)
						tranIdCounter = 1;
					return tid;
				}
			}
			
		}
		// generate unique resource ID
		protected internal virtual long ResourceId
		{
			get
			{
				lock (typeof(ResourceImpl))
				{
                    long id = resourceIdCounter++;
					// Incrementing past Int64.MaxValue wraps to Int64.MinValue in the default
					// unchecked context; the reset to 1 keeps IDs positive.
					if (resourceIdCounter == Int64.MinValue)
						resourceIdCounter = 1;
					return id;
				}
			}
			
		}
		
		// get resource type
		protected internal virtual RESOURCE_TYPE ResourceType
		{
			get
			{
				return resourceType;
			}
			
		}
		/// <summary>
		/// Takes the session, codec and message system from the manager, so every resource made
		/// from one manager shares them; parameters is stored as given.
		/// </summary>
		public ResourceImpl(ManagerImpl manager,  System.String application, ResourceListener resourceListener,  System.Collections.Generic.List<Parameter> parameters, RESOURCE_TYPE resourceType)
		{
            
            this.manager = manager;
			this.session = manager.Session;
			this.application = application;
			this.resourceListener = resourceListener;
			this.codec = manager.Codec;
			this.parameters = parameters;
			this.resourceType = resourceType;
			this.messageSystem = manager.MsgSys;
			
            this.syncObject = new System.Object();
			// tranId and resourceId each use up one value from their shared counter per instance.
			this.tranId = TransactionId;
			this.requestIds = new Dictionary<long, REQUEST>();
			this.getParamsTable = new Dictionary<long, List<Parameter>>();
			
            this.resourceId = ResourceId;
			this.resourceLoaded = true;
		}

        // get unique request ID
		public virtual long getRequestId()
		{
            // Uses the same type-level lock as the other counters; IDs run from 1 upward and
            // restart at 1 after Int64.MaxValue.
            lock (typeof(ResourceImpl))
            {
                    long rqid = requestIdCounter++;
						if (requestIdCounter == Int64.MinValue)
							requestIdCounter = 1;
						return rqid;
			}
		}



        // loads the current resource with the specified parameters.
		protected internal virtual void  loadResource(TALDEMEXSessionListener sessionListener, List<Parameter> parameters)
		{
            // The listener is kept for later handlers, which post every message with it, and is
            // attached to the session before connecting; until this runs sessionListener is null.
            this.sessionListener = sessionListener;
            this.session.SessionListener = sessionListener;
            // Connects with the manager's codec before any message is built, even for NMAS.
            this.session.connect(this.codec);

            long rid = getRequestId();

			//Prepare to build XML to load resource
			string load_message = "<lr>";
            load_message += "<rid>" + rid + "</rid>";
			byte[] msgBytes;
           
			// The body depends on the type; for NR9_RECO with request ID 7 the message is
			// "<lr><rid>7</rid><nr9><reco/></nr9></lr>".
			switch (this.resourceType)
			{	
				case RESOURCE_TYPE.NMAS:
					// NMAS only connects the session; no load message is posted.
					return;
				
				case RESOURCE_TYPE.NR9_RECO:
                    load_message += "<nr9><reco/></nr9>";
					break;
				
				case RESOURCE_TYPE.NR9_TTS:
                    load_message += "<nr9><tts/></nr9>";
					break;
				
				case RESOURCE_TYPE.OPER:
                    load_message += "<oper></oper>";
					break;
				
				case RESOURCE_TYPE.DICT:
                    load_message += "<dict>";
					//Add optional params
					if (parameters != null)
					{
						for (int i = 0; i < parameters.Count; i++)
						{
                            Parameter p = parameters[i];

                            // Only language, app name, app version and model parameters go into
                            // the dict element; values are UTF-8 decoded and XML-escaped, and
                            // other types are skipped.
                            if (p.Type ==  Parameter.TYPE.PARM_LANGUAGE || p.Type ==  Parameter.TYPE.PARM_APP_NAME || p.Type ==  Parameter.TYPE.PARM_APP_VERSION || p.Type ==  Parameter.TYPE.PARM_MODEL)
							{
								string strValue = new System.String(System.Text.Encoding.UTF8.GetChars(p.Value));
                                load_message += "<" + p.Type.ToString() + " p=\"" + p.Name + "\" v=\"" + Util.escapeXML(strValue) + "\"/>";
							}
						}
					}
                    load_message += "</dict>";
					break;
			}
			load_message += "</lr>";
			// ASCIIEncoding.UTF8 is the inherited static Encoding.UTF8, so the body is UTF-8
			// encoded.
			msgBytes = ASCIIEncoding.UTF8.GetBytes(load_message);
			
            // The load carries no binary data (null) and uses this resource's transaction ID plus
            // the request ID written into the body.
            session.postBcpMessage(ProtocolDefines.XMODE_BCP_COMMAND_LOAD_RESOURCE, XMode.NET_CONTEXT.SEND_BCP_LOAD_RESOURCE, msgBytes, null, this.tranId, rid, sessionListener, false);
		}
		
        // free the resource
		public virtual void  freeResource(int disconnectTimeout)
		{
			// Clearing resourceLoaded under the lock before queuing makes a second free call, or
			// any later set or get, throw ResourceException; the release itself runs later in
			// handleFreeResource.
			lock (syncObject)
			{
				if (resourceLoaded == true)
				{
					resourceLoaded = false;
					// The command goes to the first address in the message system's VRAddr array;
					// handleMessage reads the timeout back as an Int32.
					messageSystem.send(new MessageData((byte) CMD.FREE_RESOURCE, disconnectTimeout), this, Thread.CurrentThread, ((object[]) messageSystem.VRAddr)[0]);
				}
				else
				{
					throw new ResourceException(RESOURCE_UNLOADED_EXCEPTION);
				}
			}
		}
		
		private void  handleFreeResource(int disconnectTimeout)
		{
			// resourceUnloaded is reported right after asking the session to free the resource,
			// without waiting for a reply, and always with the normal-disconnect code.
			session.freeResource(this.tranId, disconnectTimeout, sessionListener);
			resourceListener.resourceUnloaded((short) EVENT_CODE.CLIENT_DISCONNECTED_NORMALLY);
		}
		
        //free resourceId
		public virtual void  freeResourceId(int disconnectTimeout)
		{
			lock (syncObject)
			{
				if (resourceLoaded == true)
				{
					resourceLoaded = false;
					// Same gating as freeResource, but queues FREE_RESOURCE_ID so the release is
					// sent as an explicit free message naming this resource.
					messageSystem.send(new MessageData((byte) CMD.FREE_RESOURCE_ID, disconnectTimeout), this, Thread.CurrentThread, ((object[]) messageSystem.VRAddr)[0]);
				}
				else
				{
					throw new ResourceException(RESOURCE_UNLOADED_EXCEPTION);
				}
			}
		}
		
		private void  handleFreeResourceId(int disconnectTimeout)
		{
            // Builds a free message for this resource's ID alone, e.g. request 12, resource 3,
            // timeout 5 gives
            // "<fr><rid>12</rid><n>1</n><resids><res1><id>3</id><timeout>5</timeout></res1></resids></fr>".
            long rid = getRequestId();
			string free_message = "<fr>";
            free_message += "<rid>" + rid + "</rid>";
            free_message += "<n>1</n>";
			free_message += "<resids>";
			free_message += "<res1><id>" + resourceId + "</id>";
			free_message += "<timeout>" + disconnectTimeout + "</timeout></res1>";
			free_message += "</resids>";
			free_message += "</fr>";
			byte[] msgBytes = ASCIIEncoding.UTF8.GetBytes(free_message);
            // Unlike handleFreeResource, this path does not report the unload itself;
            // onBcpFreeResourceId does.
            session.postBcpMessage(ProtocolDefines.XMODE_BCP_COMMAND_FREE_RESOURCE_ID, XMode.NET_CONTEXT.SEND_BCP_FREE_RESOURCE_ID, msgBytes, null, this.tranId, rid, sessionListener, true);
		}
		public virtual void  onBcpFreeResourceId()
		{	
			resourceListener.resourceUnloaded((short) EVENT_CODE.CLIENT_DISCONNECTED_NORMALLY);
		}
		
        // getParams
		public virtual long getParams(List<Parameter> parameters)
		{
			// A null list is rejected up front; an empty list is accepted and still produces a
			// request.
			if (parameters == null)
			{
				throw new System.NullReferenceException("parameters can not be null!");
			}
			for(int i=0; i < parameters.Count; i++)
			{
                Parameter parameter = parameters[i];

				// These types may not be read; if any one is present the whole call fails before
				// anything is queued.
				if (parameter.Type == Parameter.TYPE.RESULT || parameter.Type == Parameter.TYPE.PARM_SPEAKER || parameter.Type == Parameter.TYPE.PARM_APP_SERVER_MODE || parameter.Type == Parameter.TYPE.PARM_CODEC || parameter.Type == Parameter.TYPE.PARM_LANGUAGE || parameter.Type == Parameter.TYPE.PARM_APP_NAME)
				{
					throw new System.ArgumentException("Parameter type: " + parameter.Type + " not allowed. ");
				}
			}
			lock (syncObject)
			{
				if (resourceLoaded == true)
				{
                    // The ID is taken and returned before the request is sent, so callers can
                    // match it against the getParameterCompleted or getParameterFailed callbacks.
                    long id = getRequestId();
					object[] data = new object[] {parameters, id};
					messageSystem.send(new MessageData((byte) CMD.GET_PARAM, data), this, Thread.CurrentThread, ((object[]) messageSystem.VRAddr)[0]);
                    return id;
				}
				else
				{
					throw new ResourceException(RESOURCE_UNLOADED_EXCEPTION);
				}
			}
            
		}

        //handle Get params
		private void  handleGetParams(List<Parameter> parameters, long reqId)
		{
            byte[] datStrm = new byte[0];
			// Registered before posting so responses and session events can find it;
			// Dictionary.Add throws if the ID is already present.
			requestIds.Add(reqId, REQUEST.GET_PARAM_REQUEST);
            getParamsTable[reqId] = parameters;
			
            string get_message = "<gp>";
            get_message += "<rid>" + reqId + "</rid>";
            for (int i = 0; i < parameters.Count; i++)
			{
                Parameter parameter = parameters[i];

				// Only these four types are written into the <gp> body; other types in the list
				// are not named in the request.
				if (parameter.Type == Parameter.TYPE.PARM_APP_VERSION || parameter.Type == Parameter.TYPE.PARM_AA_AWARE || parameter.Type == Parameter.TYPE.PARM_MODEL || parameter.Type == Parameter.TYPE.PARM_SOURCE)
				{
					get_message += "<" + parameter.Type + " p=\"" + parameter.Name + "\"/>";
				}
			}
			get_message += "</gp>";
			byte[] msgBytes = ASCIIEncoding.UTF8.GetBytes(get_message);
            session.postBcpMessage(ProtocolDefines.XMODE_BCP_COMMAND_GET_PARAMS, XMode.NET_CONTEXT.SEND_BCP_GET_PARAMS, msgBytes, datStrm, this.tranId, reqId, sessionListener, false);
		}
		
		// setParam with multiple parameters at once
        // SetParams
		public virtual long setParams(List<Parameter> parameters)
		{
			if (parameters == null)
			{
				throw new System.NullReferenceException("parameters can not be null!");
			}
			// Only RESULT is rejected here, a narrower check than getParams.
			for (int i = 0; i < parameters.Count; i++)
			{
                Parameter parameter = parameters[i];

				if (parameter.Type == Parameter.TYPE.RESULT)
				{
					throw new System.ArgumentException("Parameter type: " + parameter.Type + " not allowed. ");
				}
			}

            lock (syncObject)
			{
				if (resourceLoaded == true)
				{
                    long id = getRequestId();
					object[] data = new object[] {parameters, id};
					messageSystem.send(new MessageData((byte) CMD.SET_PARAM, data), this, Thread.CurrentThread, ((object[]) messageSystem.VRAddr)[0]);
					return id;
				}
				else
				{
					throw new ResourceException(RESOURCE_UNLOADED_EXCEPTION);
				}
			}
		}


		private void  handleSetParams(List<Parameter> parameters, long reqId)
		{
            // Stays true only if no parameter is a text type or PARM_SOURCE; it is passed as the
            // last postBcpMessage argument.
            bool ackImmediately = true;

			System.IO.MemoryStream datStrmStream = new System.IO.MemoryStream();
			// Four-byte buffer reused for each value's length prefix.
			byte[] valLen = new byte[sizeof(System.Int32)];
            // Binary values are numbered from 1 in the order they are written to the data stream,
            // and the XML v attribute carries that number instead of the value.
            int epdIndex = 1;

			requestIds.Add(reqId, REQUEST.SET_PARAM_REQUEST);
			
            string set_message = "<sp>";
            set_message += "<rid>" + reqId + "</rid>";
			for (int i = 0; i < parameters.Count; i++)
			{
                Parameter parameter = parameters[i];

				//Sort parameters on whether they are name/value pairs or buffers
				if (parameter.Type == Parameter.TYPE.PARM_APP_VERSION || parameter.Type == Parameter.TYPE.PARM_AA_AWARE || parameter.Type == Parameter.TYPE.PARM_MODEL)
				{
					// Text-valued types are written inline as UTF-8 decoded, XML-escaped v
					// attributes and add nothing to the data stream.
					ackImmediately = false;
                    string strValue = new System.String(System.Text.Encoding.UTF8.GetChars(parameter.Value));
                    set_message += "<" + parameter.Type + " p=\"" + parameter.Name + "\" v=\"" + Util.escapeXML(strValue) + "\"/>";
				}
				else
				{
					byte[] val_bytes;
                    // PARM_SOURCE and all other types take the same binary path; PARM_SOURCE only
                    // also clears ackImmediately. Example: [APP_VERSION "1.0", SOURCE of 3 bytes,
                    // another type of 2 bytes] gives v="1.0", v="1", v="2" and a 13-byte stream:
                    // prefix, 3 bytes, prefix, 2 bytes.
                    if (parameter.Type == Parameter.TYPE.PARM_SOURCE)
					{
						ackImmediately = false;
						set_message += "<" + parameter.Type.ToString() + " p=\"" + parameter.Name + "\" v=\"" + epdIndex + "\"/>";
                        epdIndex++;
                        val_bytes = parameter.Value;
						ByteConversion.intToBytes(val_bytes.Length, valLen, 0);
                        datStrmStream.Write(valLen, 0, valLen.Length);
                        datStrmStream.Write(val_bytes, 0, val_bytes.Length);
					}
					else
					{
						set_message += "<" + parameter.Type.ToString() + " p=\"" + parameter.Name + "\" v=\"" + epdIndex++ + "\"/>";
                        val_bytes = parameter.Value;
						ByteConversion.intToBytes(val_bytes.Length, valLen, 0);
                        datStrmStream.Write(valLen, 0, valLen.Length);
                        datStrmStream.Write(val_bytes, 0, val_bytes.Length);
					}
				}
			}
            set_message += "</sp>";
			byte[] msgBytes = ASCIIEncoding.UTF8.GetBytes(set_message);
            // The stream contents are copied out with ToArray before the stream is closed.
            session.postBcpMessage(ProtocolDefines.XMODE_BCP_COMMAND_SET_PARAMS, XMode.NET_CONTEXT.SEND_BCP_SET_PARAMS, msgBytes, datStrmStream.ToArray(), this.tranId, reqId, sessionListener, ackImmediately);
			// free memory
			try
			{
                datStrmStream.Close();
			}
			catch (Exception)
			{
                // should not occur
			}
		}
		
		// TALDEMEX call back
		public virtual void  onBcpEvent(byte transactionId, short eventCode)
		{
			
			// if there is different socket
			if (transactionId != tranId)
			{
				// Events carrying another transaction ID are ignored.
				return ;
			}
			// message from current socket
			lock (syncObject)
			{
				// Acts only while loaded; the flag is cleared first, so a repeated event does
				// nothing more.
				if (resourceLoaded == true)
				{
					resourceLoaded = false;
					// IDs are collected and removed after the loop, because removing entries from
					// a Dictionary while enumerating its keys throws InvalidOperationException.
					System.Collections.IEnumerator enumr = (System.Collections.IEnumerator)this.requestIds.Keys.GetEnumerator();
					List<long> failedIds = new List<long>();
					while (enumr.MoveNext())
					{
						long reqKey = ((long) enumr.Current);
						REQUEST request = requestIds[reqKey];
						switch(request)
						{
							case REQUEST.SET_PARAM_REQUEST: 
								failedIds.Add(reqKey);
								// Pending set and get requests fail with
								// METHOD_OR_OPERATION_FAILED and RESOURCE_UNAVAILABLE.
								resourceListener.setParameterFailed((short) STATUS_CODE.METHOD_OR_OPERATION_FAILED, (short) COMPLETION_CAUSE.RESOURCE_UNAVAILABLE, reqKey);
								break;
						
							case REQUEST.GET_PARAM_REQUEST: 
								failedIds.Add(reqKey);
								resourceListener.getParameterFailed((short) STATUS_CODE.METHOD_OR_OPERATION_FAILED, (short) COMPLETION_CAUSE.RESOURCE_UNAVAILABLE, reqKey);
								break;
						
							default:
								// ignore other call back
								break;
						
						}
					}
				
					foreach (long failedId in failedIds)  
					{
						requestIds.Remove(failedId);
					}

					// The server's event code is passed to the listener unchanged.
					resourceListener.resourceUnloaded(eventCode);
				}
			}
		}

        // break of getParam command
		public virtual void  onBcpGetParamsComplete(byte transactionId, long requestId, short statusCode, byte[] result)
		{
			// A request no longer in requestIds has already been settled, so only its stored list
			// is dropped and no callback is made.
			if (requestIds.Remove(requestId) == false)
			{
				getParamsTable.Remove(requestId);
				return ;
			}
            

			// The list fetched here is the one the caller passed to getParams and is updated in
			// place.
			List<Parameter> parameters = getParamsTable[requestId];
			if (getParamsTable.Remove(requestId) == false)
			{
				return ;
			}
			
			// parse parameter
			string paramsString = result == null ? "" : new System.String(System.Text.Encoding.UTF8.GetChars(result));
			
			int fromIndex = 0;
			int searchIndex;
			int paramsIndex = 0;

			// The reply is a ';'-separated list of values by position, and a leading ';' is
			// skipped. Example: parameters [A, B, C] and reply ";x;t:y;z" set A to "x" and C to
			// "z"; B keeps its value because its entry contains ':'.
			if (paramsString.StartsWith(";"))
			{
				fromIndex = 1;
			}
			string paramValue;
			while ((searchIndex = paramsString.IndexOf(";", fromIndex)) != - 1)
			{
				paramValue = paramsString.Substring(fromIndex, (searchIndex) - (fromIndex));
				// if it doesn't contain a type notation
				if (paramValue.IndexOf(":") == - 1)
				{
                    Parameter orgParam = parameters[paramsIndex];
					// Each replacement keeps the original name and type and stores the text
					// re-encoded as UTF-8 bytes.
					parameters[paramsIndex] = new Parameter(orgParam.Name, ASCIIEncoding.UTF8.GetBytes(paramValue), orgParam.Type);
				}
				fromIndex = searchIndex + 1;
				paramsIndex ++;
			}
			// if have data left
			if (fromIndex < paramsString.Length)
			{
				// A final entry with no trailing ';' is handled the same way.
				paramValue = paramsString.Substring(fromIndex);
				if (paramValue.IndexOf(":") == - 1)
				{
                    Parameter orgParam = parameters[paramsIndex];
                    parameters[paramsIndex] = new Parameter(orgParam.Name, ASCIIEncoding.UTF8.GetBytes(paramValue), orgParam.Type);
				}
			}
			// SUCCESS and PARTIAL_SUCCESS both count as completion; any other status reports
			// failure with completion cause 0, after the list has already been updated.
			if (statusCode == (short) STATUS_CODE.SUCCESS || statusCode == (short) STATUS_CODE.PARTIAL_SUCCESS)
			{
				resourceListener.getParameterCompleted(statusCode, parameters,requestId);
			}
			else
			{
				resourceListener.getParameterFailed(statusCode, (short) 0,requestId);
			}
		}
		
        // on responses
		public virtual void onBcpResponse(byte transactionId, long requestId, short statusCode, short requestState, short completionCause)
		{
			

			// A successful response leaves the request pending in requestIds for its Complete
			// callback.
			if (statusCode == (short) STATUS_CODE.SUCCESS)
			{
				return ;
			}
			// A failure for a tracked set or get request removes it and reports the server's
			// status and completion cause; failures for unknown IDs are ignored.
			if (requestIds.ContainsKey(requestId))
			{
                REQUEST type = requestIds[requestId];
				switch (type)
				{
					
					case REQUEST.SET_PARAM_REQUEST: 
						requestIds.Remove(requestId);
						resourceListener.setParameterFailed(statusCode, completionCause,requestId);
						break;
					
					case REQUEST.GET_PARAM_REQUEST: 
						requestIds.Remove(requestId);
						resourceListener.getParameterFailed(statusCode, completionCause,requestId);
						break;

					default: 
						break;
				}
			}
		}
		
        // break of setParam command
		public virtual void  onBcpSetParamsComplete(byte transactionId, long requestId, short statusCode, byte[] result)
		{
			// Removing first means a late or repeated completion for the same ID makes no
			// callback.
			if (requestIds.Remove(requestId) == false)
			{
				return ;
			}

			// Parse result
			List<Parameter> resultParameters = new List<Parameter>();
			// The reply is a ';'-separated list of TYPE.name entries split at the first '.', and
			// entries without '.' are dropped; a null result gives an empty list. Example:
			// ";parm_model.m1;oops" yields one Parameter named "m1" with type PARM_MODEL.
			if (result != null)
			{
				string paramsString = new System.String(System.Text.Encoding.UTF8.GetChars(result));
				
				int fromIndex = 0;
				int searchIndex;
				string paramValue;
				if (paramsString.StartsWith(";"))
				{
					fromIndex = 1;
				}
				while ((searchIndex = paramsString.IndexOf(";", fromIndex)) != - 1)
				{
					paramValue = paramsString.Substring(fromIndex, (searchIndex) - (fromIndex));
					int dotIndex = paramValue.IndexOf(".");
					if (dotIndex != - 1)
					{
						resultParameters.Add(new Parameter(paramValue.Substring(dotIndex + 1), convertToType(paramValue.Substring(0, (dotIndex) - (0)))));
					}
					fromIndex = searchIndex + 1;
				}
				// if have data left
				if (fromIndex < paramsString.Length)
				{
					paramValue = paramsString.Substring(fromIndex);
					int dotIndex = paramValue.IndexOf(".");
					if (dotIndex != - 1)
					{
						resultParameters.Add(new Parameter(paramValue.Substring(dotIndex + 1), convertToType(paramValue.Substring(0, (dotIndex) - (0)))));
					}
				}
			}
			
			// The collected list goes to setParameterCompleted on SUCCESS or PARTIAL_SUCCESS;
			// otherwise it is discarded and the failure carries completion cause 0.
			if (statusCode == (short) STATUS_CODE.SUCCESS || statusCode == (short) STATUS_CODE.PARTIAL_SUCCESS)
			{
				resourceListener.setParameterCompleted(statusCode, resultParameters, requestId);
			}
			else
			{
				resourceListener.setParameterFailed(statusCode, (short) 0, requestId);
			}
		}
		
		
		#region Implementation of TALDEMEXSessionListener
		/// <summary> on session connected </summary>
		public virtual void onSessionConnected(byte[] sessionId)
		{
			lock (syncObject)
			{
				// A connected session marks the resource usable again, even after a free or
				// disconnect cleared the flag.
				resourceLoaded = true;
			}
		}
		
		/// <summary>the session disconnected, we need to clear all related message</summary>
		public virtual void onSessionDisconnected(XMode.XMODE_SOCKET_CLOSED reasonCode)
		{
            short outCode;
            // Maps the socket close reason to an EVENT_CODE: only DISCONNECT counts as normal,
            // idle timeout and remote close get their own codes, and all other reasons, including
            // unlisted ones, become CLIENT_SOCKET_SHUTDOWN_UNEXPECTEDLY.
            switch (reasonCode)
			{
                //normal disconnect
                case XMode.XMODE_SOCKET_CLOSED.DISCONNECT:
					outCode = (short) EVENT_CODE.CLIENT_DISCONNECTED_NORMALLY;
					break;
                case XMode.XMODE_SOCKET_CLOSED.SESSION_IDLE_FOR_TOO_LONG:
					outCode = (short) EVENT_CODE.CLIENT_IDLE_TIMEOUT;
					break;

                // Socket error
                case XMode.XMODE_SOCKET_CLOSED.NETWORK_ERROR:
					outCode = (short) EVENT_CODE.CLIENT_SOCKET_SHUTDOWN_UNEXPECTEDLY;
					break;
				//timeout
                case XMode.XMODE_SOCKET_CLOSED.COP_CONNECT_TIMEOUT:
					outCode = (short) EVENT_CODE.CLIENT_SOCKET_SHUTDOWN_UNEXPECTEDLY;
					break;
				//remote host closed the connection
                case XMode.XMODE_SOCKET_CLOSED.COP_DISCONNECT:
					outCode = (short) EVENT_CODE.GW_TERMINATED_SESSION_ERROR;
					break;
                //address resolution failed
                case XMode.XMODE_SOCKET_CLOSED.OPEN_SOCKET_FAILED:
					outCode = (short) EVENT_CODE.CLIENT_SOCKET_SHUTDOWN_UNEXPECTEDLY;
					break;
				
				default: 
					outCode = (short) EVENT_CODE.CLIENT_SOCKET_SHUTDOWN_UNEXPECTEDLY;
					break;
					
			}
            
            // Pending requests are failed before the loaded check and outside syncObject, so they
            // fail even when the resource was already freed.
            System.Collections.IEnumerator enumr = (System.Collections.IEnumerator)requestIds.Keys.GetEnumerator();
            List<long> failedIds = new List<long>();
			while (enumr.MoveNext())
			{
                long req = ((long) enumr.Current);
                REQUEST request = requestIds[req];
				switch(request)
				{
					case REQUEST.SET_PARAM_REQUEST: 
						failedIds.Add(req);
						resourceListener.setParameterFailed((short) STATUS_CODE.METHOD_OR_OPERATION_FAILED, (short) COMPLETION_CAUSE.RESOURCE_UNAVAILABLE, req);
						break;

					
					case REQUEST.GET_PARAM_REQUEST: 
						failedIds.Add(req);
						resourceListener.getParameterFailed((short) STATUS_CODE.METHOD_OR_OPERATION_FAILED, (short) COMPLETION_CAUSE.RESOURCE_UNAVAILABLE, req);
						break;
					
					default: 
						// ignore other call back
						break;
				}

				
			}
            foreach (long failedId in failedIds)
            {
                requestIds.Remove(failedId);
            }
			lock (syncObject)
			{
				// resourceUnloaded fires only if the resource was still loaded, so a disconnect
				// after a free or a BCP event reports nothing more.
				if (resourceLoaded == true)
				{
					resourceLoaded = false;
					resourceListener.resourceUnloaded(outCode);
				}
			}
		}
		#endregion
		#region BCP2.0 functions
		/// <summary>
		/// These BCP 2.0 callbacks are empty and do nothing for this resource.
		/// </summary>
		public virtual void onBcpGenerateAudioComplete(byte transactionId, long requestId, long audioId, short completionCause)
		{
		}
		
		public virtual void onBcpRecognitionComplete(byte transactionId, long requestId, short completionCause, byte[] recResult)
		{
		}
		
		public virtual void onBcpRecognitionIntermediateResults(byte transactionId, long requestId, short completionCause, byte[] recResult)
		{
		}
		
		public virtual void onBcpData(byte transactionId, long requestId, byte[] data)
		{
		}
		#endregion
		/// <summary> This function handles the message command sent to the resource. It is generically used
		/// between the UI thread and the network thread
		/// </summary>
		public virtual void  handleMessage(MessageData messageData, System.Object msgSender)
		{
			// The payload depends on the command: an object[] of list and request ID for SET_PARAM
			// and GET_PARAM, and an Int32 timeout for the two free commands; other commands are
			// ignored.
			switch ((CMD) messageData.command)
			{
				
				case CMD.SET_PARAM: 
					object[] param = (object[]) messageData.data;
					handleSetParams((List<Parameter>)param[(0)], (long) param[(1)]);
					break;
				
				case CMD.GET_PARAM: 
                    object[] param1 = (object[])messageData.data;
                    handleGetParams((List<Parameter>)param1[(0)], (long)param1[(1)]);
					break;
				
				case CMD.FREE_RESOURCE: 
					handleFreeResource((System.Int32) messageData.data);
					break;
				
				case CMD.FREE_RESOURCE_ID: 
					handleFreeResourceId((System.Int32) messageData.data);
					break;
				
				default: 
					break;
				
			}
		}
		
        //thread-based class attributes
		private static byte tranIdCounter = 1;
		/// <summary>
		/// These counters, like tranIdCounter above, start at 1, are shared by all instances and
		/// change only under the lock on typeof(ResourceImpl).
		/// </summary>
		private static long requestIdCounter = 1;
		private static long resourceIdCounter = 1;

        //resource types
        public enum RESOURCE_TYPE : byte
		{
			///<summary>
            ///defines a speech recognition resource type constant</summary>
            NR9_RECO = 0x01,
            
			///<summary>defines a text to speech resource type constant</summary>
			NR9_TTS = 0x02,
			
			///<summary>defines the operator resource type constant, TALDEMEX 2.0</summary>
			OPER = 0x03,
			
			///<summary>defines the dictionary (terminology and acronym resource) resource type constant, TALDEMEX 2.0</summary>
			DICT = 0x04,
			
			///<summary>defines the NMAS resource type constant</summary>
			NMAS = 0x05
            
		}
        
    }
}
