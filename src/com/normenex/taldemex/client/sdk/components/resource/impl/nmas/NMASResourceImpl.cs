using System;
using System.Collections;
using System.Collections.Generic;
using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.core;
using com.normenex.taldemex.client.sdk.components.resource;
using com.normenex.taldemex.client.sdk.components.resource.common;
using com.normenex.taldemex.client.sdk.components.resource.impl.common;
using com.normenex.taldemex.client.sdk.components.resource.nmas;
using com.normenex.taldemex.client.sdk.common.defines;
using com.normenex.taldemex.client.sdk.common.oem.api;

namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
	/// <summary>NMASResourceImpl defines an NMAS Resource object.  This class provides a 
	/// means to instantiate a Command object as well as data types that are compatible
	/// with the PDX Dictionary Client API.
	/// A NMASResourceImpl object represents an NMAS resource that has been loaded via the session, 
	/// and applications use it to create an NMAS command.
	/// Applications MUST NOT call any methods of a NMASResourceImpl object until 
	/// the NMASResourceListener.resourceLoaded(Command) method has been called 
	/// by the NMAS system. If the resource could not be loaded, 
	/// NMASResourceListener.resourceError(Command, int, String) will be called.
	/// 
	/// </summary>
	/// <seealso cref="PDX.Client.API.NMASManager">
	/// </seealso>
	/// <seealso cref="PDX.Client.API.NMASResourceListener">
	/// 
	/// </seealso>
	public class NMASResourceImpl:ResourceImpl, NMASResource
	{
		/// <summary>
		/// Always 0; createCommand also resets session.DefaultReqId to 0.
		/// </summary>
		public virtual long DefaultRequestId
		{
			get
			{
				return 0;
			}
			
		}
		private TALDEMEXSession session;
		private MessageSystem messageSystem;
		private NMASResourceListener nmasListener;
		private PDXTransactionImpl pdxTransaction;
		
		/// <summary>
		/// Queues its own load like the dictation resource, but handleLoadResource passes no
		/// parameters.
		/// </summary>
		public NMASResourceImpl(ManagerImpl manager, NMASResourceListener nmasListener, List<Parameter> parameters, System.String application)
			: base(manager, application, nmasListener, parameters, RESOURCE_TYPE.NMAS)
		{
			this.nmasListener = nmasListener;
			this.messageSystem = manager.MsgSys;
			this.session = manager.Session;
			// Stays null until createCommand, so every callback below checks it before forwarding.
			this.pdxTransaction = null;
			
			messageSystem.send(new MessageData((byte)CMD.LOAD_RESOURCE, null), this, System.Threading.Thread.CurrentThread, messageSystem.VRAddr[0]);
		}
		
		/// <summary> Create a command object
		/// 
		/// </summary>
		/// <param name="commandListener">the object that will receive callbacks from the command
		/// 
		/// </param>
		/// <param name="cmd">the string command (recognize, dictate, tts)
		/// 
		/// </param>
		/// <param name="appVersion">the application version
		/// 
		/// </param>
		/// <param name="appLanguage">the application language
		/// 
		/// </param>
		/// <param name="carrier">the is the phone carrier
		/// 
		/// </param>
		/// <param name="phoneModel">the phone module
		/// 
		/// </param>
		/// <param name="uniqueId">this is the UID of the device the application is running on
		/// 
		/// </param>
		/// <param name="optionalKeys">this is a dictionary of optional keys that will be passed to the recognizer
		/// 
		/// </param>
		/// <param name="commandTimeout">the amount of time before the command times out
		/// 
		/// </param>
		public virtual Command createCommand(PDXCommandListener commandListener, System.String cmd, System.String appVersion, System.String appLanguage, System.String carrier, System.String phoneModel, System.String uniqueId, Dictionary optionalKeys, long commandTimeout)
		{
			//if the dictionary is not null, we need to verify it doesn't have a dictionary or sequence
			//since it has to be PDX Ascii -> PDX Ascii parameters of a specific length
			
			System.String message = "";
			
			// Every failed check is collected, and a single ArgumentException lists them all.
			if (commandListener == null)
				message += "commandListener is invalid; ";
			if (cmd == null || cmd.Equals(""))
				message += "cmd should be non-null; ";
			if (uniqueId == null || uniqueId.Equals(""))
				message += "uid should be non-null; ";
			if (appVersion == null || appVersion.Equals(""))
				message += "scriptVersion should be non-null; ";
			if (appLanguage == null || appLanguage.Equals(""))
				message += "dictationLanguage should be non-null; ";
			if (carrier == null || carrier.Equals(""))
				message += "carrier should be non-null; ";
			if (phoneModel == null || phoneModel.Equals(""))
				message += "phoneModel should be non-null; ";
			
			
			// The timeout must be strictly positive; 0 is rejected.
			if (commandTimeout <= 0)
				message += "commandTimeout is invalid; ";
			
			// optionalKeys is cast to PDXDictionary. A Dictionary from any other implementation
			// fails with InvalidCastException, so pass one from createPDXDictionary.
			if (optionalKeys != null)
			{
				System.Collections.IEnumerator keys = optionalKeys.keys();
				while (keys.MoveNext())
				{
					System.String s = (System.String) keys.Current;
					if (((PDXDictionary) optionalKeys).getType(s) == PDXClass.DICT)
						message += ("optional key " + s + " cannot contain a Dictionary; ");
					else if (((PDXDictionary) optionalKeys).getType(s) == PDXClass.SEQ)
						message += ("optional key " + s + " cannot contain a Sequence; ");
				}
			}
			if (!message.Equals(""))
				throw new System.ArgumentException(message);
			
			lock (syncObject)
			{
				if (pdxTransaction != null)
				{
					// This will terminate all current transactions
					pdxTransaction.transactionOver();
				}
				
				// The default request id is reset before the new transaction is built.
				session.DefaultReqId = 0;



                // Only one transaction is held; data and session callbacks go to the most recent
                // one. It is built with the current tranId, and tranId is refreshed from
                // TransactionId only afterwards.
                pdxTransaction = new PDXTransactionImpl(messageSystem, commandListener, cmd, ((ManagerImpl)manager).applicationId, session,
					                                        uniqueId, "1", "" + 20100312, appVersion, "enus", "ne", ((TALDEMEXManager)manager).Codec, appLanguage, 1, 1, carrier, phoneModel, uniqueId, "", session.SessionId, commandTimeout,
				                                        optionalKeys, this, nmasListener, tranId); 
                tranId = TransactionId;
					                                        
                // The connect is queued, so the command is returned before the session starts
                // connecting.
                messageSystem.send(new MessageData((byte)CMD.CONNECT, ((TALDEMEXManager)manager).Codec), this, System.Threading.Thread.CurrentThread, messageSystem.VRAddr[0]);
                
                return pdxTransaction;
            }
		}
		
		private void  handleConnect(TALDEMEXDefines.Codec deviceCodec)
		{
			// The listener is set before connect so that onSessionConnected reaches this resource.
			session.SessionListener = (this);
			session.connect(deviceCodec);
		}
		
		private void  handleLoadResource()
		{
			base.loadResource(this, null);
		}
		
		public override long getRequestId()
		{
			return base.getRequestId(); 
		}
		
		
		/// <summary> Create an audio parameter for dictionary transactions such as recognition
		/// 
		/// </summary>
		/// <param name="name">the name of the audio parameter
		/// 
		/// </param>
		/// <returns> NMASParameter an audio type parameter
		/// 
		/// </returns>
		public virtual AudioParam createPDXAudioParam(System.String name)
		{
			if (name == null) 
				throw new System.NullReferenceException("name can not be null");
			return new PDXAudioParam(name, session, messageSystem);
		}
		
		/// <summary> Create a choice parameter for dictionary transactions such as recognition.
		/// 
		/// </summary>
		/// <param name="name">the name of the parameter
		/// 
		/// </param>
		/// <param name="choicename">the value of the parameter.  This is usually an enumerated type value.
		/// </param>
		public virtual NMASParameter createPDXChoiceParam(System.String name, System.String choicename)
		{
			if (name == null) 
				throw new System.NullReferenceException("name can not be null");
			if (choicename == null)
                throw new System.NullReferenceException("choicename can not be null");

            return new PDXChoiceParam(name, choicename);
		}
		
		/// <summary> Creates a PDX data parameter
		/// 
		/// </summary>
		/// <param name="name">the name of the parameter
		/// 
		/// </param>
		/// <param name="data">the byte array of data
		/// 
		/// </param>
		/// <returns> NMASParameter a data parameter
		/// 
		/// </returns>
		public virtual NMASParameter createPDXDataParam(System.String name, byte[] data)
		{
			if (name == null)
                throw new System.NullReferenceException("name can not be null");

            if (data == null)
                throw new System.NullReferenceException("data can not be null");

            return new PDXDataParam(name, data);
		}
		
		/// <summary> Creates a PDX dictionary parameter
		/// 
		/// </summary>
		/// <param name="name">the name of the parameter
		/// 
		/// </param>
		/// <param name="dict">the dictionary to be added to the parameter
		/// 
		/// </param>
		/// <returns> NMASParameter a dictionary type parameter
		/// 
		/// </returns>
		public virtual NMASParameter createPDXDictParam(System.String name, Dictionary dict)
		{
			if (name == null)
                throw new System.NullReferenceException("name can not be null");

            if (dict == null)
                throw new System.NullReferenceException ("dict can not be null");

            // dict is cast to PDXDictionary. Only dictionaries from createPDXDictionary are
            // accepted; others throw InvalidCastException. The same holds for the sequence and TTS
            // factories below.
            return new PDXDictParam(name, (PDXDictionary) dict);
		}
		
		/// <summary> Creates a PDX dictionary
		/// 
		/// </summary>
		/// <returns> Dictionary a dictionary object
		/// 
		/// </returns>
		public virtual Dictionary createPDXDictionary()
		{
			return new PDXDictionary();
		}
		
		/// <summary> Creates a parameter holding a chunk of a PDXDictionary sequence
		/// 
		/// </summary>
		public virtual NMASParameter createPDXSeqChunkParam(System.String name, Dictionary dict)
		{
			if (name == null)
                throw new System.NullReferenceException("name can not be null");
			if (dict == null)
                throw new System.NullReferenceException("dict can not be null");

            return new PDXSeqParam(name, (PDXDictionary) dict, PDXSeqParam.SEQ_CHUNK);
		}
		
		/// <summary> Creates a parameter indicating the end of the PDXDictionary sequence
		/// 
		/// </summary>
		/// <param name="name">the name of the parameter
		/// 
		/// </param>
		/// <param name="dict">the dictionary to be used by the parameter
		/// 
		/// </param>
		/// <returns> NMASParameter a sequence end parameter
		/// 
		/// </returns>
		public virtual NMASParameter createPDXSeqEndParam(System.String name, Dictionary dict)
		{
			if (name == null)
                throw new System.NullReferenceException("name can not be null");
			
			if (dict == null)
                throw new System.NullReferenceException("dict can not be null");

            return new PDXSeqParam(name, (PDXDictionary) dict, PDXSeqParam.SEQ_END);
		}
		
		/// <summary> This method is used to indicate the start of the PDXDictionary sequence
		/// 
		/// </summary>
		public virtual NMASParameter createPDXSeqStartParam(System.String name, Dictionary dict)
		{
			if (name == null)
                throw new System.NullReferenceException("name can not be null");
            if (dict == null)
                throw new System.NullReferenceException("dict can not be null");

            return new PDXSeqParam(name, (PDXDictionary) dict, PDXSeqParam.SEQ_START);
		}
		
		/// <summary> Create a PDX sequence
		/// 
		/// </summary>
		/// <returns> Sequence a sequence object of type PDXSequence
		/// 
		/// </returns>
		public virtual Sequence createPDXSequence()
		{
			return new PDXSequence();
		}
		
		/// <summary> Create a PDX TTS parameter
		/// 
		/// </summary>
		/// <param name="name">the name of the parameter
		/// 
		/// </param>
		/// <param name="tts_dict">the TTS dictionary
		/// 
		/// </param>
		/// <param name="audioSink">the audio sink that will handle the TTS audio
		/// 
		/// </param>
		/// <returns> NMASParameter a tts parameter
		/// 
		/// </returns>
		public virtual NMASParameter createPDXTTSParam(System.String name, Dictionary tts_dict, TALDEMEXAudioSink audioSink)
		{
			if (name == null)
                throw new System.NullReferenceException("name can not be null");
			if (tts_dict == null)
                throw new System.NullReferenceException("tts_dict can not be null");
			if (audioSink == null)
                throw new System.NullReferenceException("audioSink can not be null");

            return new PDXTTSParam(name, session, (PDXDictionary) tts_dict, audioSink);
		}
		
		/// <summary> Create a text parameter
		/// 
		/// </summary>
		/// <param name="name">the name of the parameter
		/// 
		/// </param>
		/// <param name="text">the actual text
		/// 
		/// </param>
		/// <returns> NMASParameter a text parameter
		/// 
		/// </returns>
		public virtual NMASParameter createPDXTextParam(System.String name, System.String text)
		{
			if (name == null)
                throw new System.NullReferenceException("name can not be null");
			if (text == null) 
				throw new System.NullReferenceException("text can not be null");

            return new PDXTextParam(name, text);
		}
		
		public override void  freeResource(int disconnectTimeout)
		{
			// The transaction is ended before the loaded check, so this runs even when the call
			// then throws ResourceException. pdxTransaction keeps its reference afterwards.
			if (pdxTransaction != null)
			{
				pdxTransaction.transactionOver();
			}
			
			lock (syncObject)
			{
				if (resourceLoaded)
				{
					// The flag is cleared under the lock, so a second call throws. The actual
					// unload happens when FREE_RESOURCE is handled.
					resourceLoaded = false;
					
					messageSystem.send(new MessageData((byte)CMD.FREE_RESOURCE, disconnectTimeout), this, System.Threading.Thread.CurrentThread, messageSystem.VRAddr[0]);
				}
				else
					throw new ResourceException("the resource was unloaded. ");
			}
		}
		
		public override void  onSessionConnected(byte[] sessionId)
		{
			// The base class handles the connect before the transaction is told.
			base.onSessionConnected(sessionId);
			if (pdxTransaction != null)
				pdxTransaction.onSessionConnected(sessionId);
		}
		
		public override void  onSessionDisconnected(XMode.XMODE_SOCKET_CLOSED reasonCode)
		{
			// The order is the reverse of onSessionConnected: the transaction is told before the
			// base class.
			if (pdxTransaction != null)
				pdxTransaction.onSessionDisconnected(reasonCode);
			
			base.onSessionDisconnected(reasonCode);
		}
		
		public override void  onBcpData(byte transactionId, long requestId, byte[] data)
		{
			// Payloads that are too short or carry an unknown command code yield null and are
			// dropped silently.
			PDXMessage resultMessage = PDXMessageFactory.createMessage(data);
			if (resultMessage == null)
				return;
			switch (resultMessage.CommandCode)
			{
				case PDXMessage.QueryResult: 
					if (pdxTransaction != null)
						pdxTransaction.onQueryResults((PDXQueryResult) resultMessage, transactionId);
					break;
				
				case PDXMessage.QueryError: 
					if (pdxTransaction != null)
						pdxTransaction.onQueryError((PDXQueryError) resultMessage, transactionId);
					break;
				
				case PDXMessage.QueryRetry: 
					if (pdxTransaction != null)
						pdxTransaction.onQueryRetry((PDXQueryRetry) resultMessage, transactionId);
					break;
				
				default: 
					break;
			}
		}
		
		public override void  handleMessage(MessageData messageData, System.Object msgSender)
		{
			switch ((CMD) messageData.command)
			{
				case CMD.CONNECT: 
					handleConnect((TALDEMEXDefines.Codec) messageData.data);
					break;
				
				case CMD.LOAD_RESOURCE: 
					handleLoadResource();
					break;
				
				case CMD.FREE_RESOURCE: 
					// Session callbacks stop before the listener hears the resource is unloaded;
					// the listener always receives 0.
					session.removeListener(this);
					nmasListener.resourceUnloaded(0);
					break;
				
				default: 
					base.handleMessage(messageData, msgSender);
					break;
			}
		}
	}
	
	public class PDXMessageFactory
	{
		public static PDXMessage createMessage(byte[] input)
		{
			PDXMessage message = null;
			// At least 2 bytes are needed for the command code. Exactly 2 bytes gives an empty
			// payload.
			if (input == null || input.Length < 2)
				return null;
			// Little-endian: byte 0 is the low byte. For example, {0x02, 0x01, ...} gives 0x0102 =
			// 258.
			short commandCode = (short) (((input[1] & 0xFF) << 8) + (input[0] & 0xFF));
			byte[] pdxDictionary = new byte[input.Length - 2];
			Array.Copy(input, 2, pdxDictionary, 0, pdxDictionary.Length);
			switch (commandCode)
			{
				
				case PDXMessage.QueryResult: 
					message = new PDXQueryResult(pdxDictionary);
					break;
				
				case PDXMessage.QueryError: 
					message = new PDXQueryError(pdxDictionary);
					break;
				
				case PDXMessage.QueryRetry: 
					message = new PDXQueryRetry(pdxDictionary);
					break;
				
				// An unknown code returns null.
				default: 
					break;
			}
			
			return message;
		}
	}
}
