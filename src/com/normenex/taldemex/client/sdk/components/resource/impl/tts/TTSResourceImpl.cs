/*
 * Turns a caller's list of utterances into an audio-generation command on the session and reports
 * the result through a listener. Public calls do no protocol work themselves: the constructor and
 * generateAudio post commands to the message system, and handleMessage later runs them on its
 * thread. Each generation registers its request id in the inherited requestIds map and its sink
 * under a fresh audio id before posting. Completions, error responses, events and disconnects then
 * remove that id as they notify the listener.
 */
using com.normenex.taldemex.client.sdk.common.oem.api;
using com.normenex.taldemex.client.sdk.common.protocols;
using com.normenex.taldemex.client.sdk.common.util;
using com.normenex.taldemex.client.sdk.components.core;
using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.resource.common;
using com.normenex.taldemex.client.sdk.components.resource.impl.common;
using com.normenex.taldemex.client.sdk.components.resource.tts;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace com.normenex.taldemex.client.sdk.components.resource.impl.tts
{
	public class TTSResourceImpl : ResourceImpl, TTSResource
	{
		private TTSResourceListener ttsListener;

		private TALDEMEXSession session;

		private MessageSystem messageSystem;

		public TTSResourceImpl(ManagerImpl manager, TTSResourceListener ttsListener, List<Parameter> parameters, string application)
			: base(manager, application, ttsListener, parameters, ResourceImpl.RESOURCE_TYPE.NR9_TTS)
		{
			this.ttsListener = ttsListener;
			this.messageSystem = manager.MsgSys;
			this.session = manager.Session;
			// Loading is posted rather than done here, so it runs through handleMessage on the
			// message thread.
			this.loadResource();
		}

		private void loadResource()
		{
			this.messageSystem.send(new MessageData((byte)CMD.LOAD_RESOURCE, null), this, Thread.CurrentThread, this.messageSystem.VRAddr[0]);
		}

		private void handleLoadResource()
		{
			base.loadResource(this, null);
		}

		public virtual long generateAudio(List<Utterance> utterances, TALDEMEXAudioSink audioSink)
		{
			if (utterances == null)
			{
				throw new NullReferenceException("utterances can not be null!");
			}
			if (audioSink == null)
			{
				throw new NullReferenceException("audioSink can not be null!");
			}
			lock (this.syncObject)
			{
				// Requests made after the resource is unloaded fail here with ResourceException
				// instead of being posted.
				if (this.resourceLoaded)
				{
					long requestId = this.getRequestId();
					// The order must match the casts in handleMessage: utterances, sink, request
					// id.
					object[] data = new object[] { utterances, audioSink, requestId };
					this.messageSystem.send(new MessageData((byte)CMD.GENERATE_AUDIO, data), this, Thread.CurrentThread, this.messageSystem.VRAddr[0]);
					return requestId;
				}
				throw new ResourceException("the resource was unloaded. ");
			}
		}

		private void handleGenerateAudio(List<Utterance> utterances, TALDEMEXAudioSink audioSink, long reqId)
		{
			MemoryStream baos = new MemoryStream();
			byte[] buf = new byte[4];
			int index = 1;
			int audioId = this.session.NewAudioId;
			// Registered before posting so that a response or completion for this id is
			// recognised; Add throws if the same id is already pending.
			base.requestIds.Add(reqId, ResourceImpl.REQUEST.GENERATE_AUDIO_REQUEST);
			// The command is built as markup while the texts go into a separate binary body. For
			// request 7, audio id 3, a 2-byte TXT utterance and a 10-byte SSML one, the markup is
			// <asa><rid>7</rid><aid>3</aid><n>2</n><p><p0><d>1</d><t>txt</t></p0><p1><d>2</d><t>ssml</t></p1></p></asa>
			// and the body is 4+2+4+10 = 20 bytes.
			String bcp = "<asa><rid>" + reqId + "</rid>";
			bcp += "<aid>" + audioId + "</aid>";
			bcp += "<n>" + utterances.Count + "</n>";
			bcp += "<p>";
			for (int i = 0; i < utterances.Count; i++)
			{
				bcp += "<p" + i + ">";
				Utterance utterance = utterances[i];
				// d counts from one, while the tag suffix i counts from zero.
				bcp += "<d>" + (index++) + "</d>";
				bcp += "<t>" + utterance.Type.ToString().ToLower() + "</t>";
				// Each text is preceded by its byte length in four bytes, so the body can be split
				// in the same order as the p entries.
				ByteConversion.intToBytes(utterance.Text.Length, buf, 0);
				baos.Write(buf, 0, buf.Length);
				baos.Write(utterance.Text, 0, utterance.Text.Length);
				bcp += "</p" + i + ">";
			}
			bcp += "</p>";
			bcp += "</asa>";
			// The sink is registered under the audio id before posting, so audio arriving for that
			// id has a destination.
			this.session.addAudioSink(audioId, audioSink);
			session.postBcpMessage(ProtocolDefines.XMODE_BCP_COMMAND_GENERATE_AUDIO, XMode.NET_CONTEXT.SEND_BCP_GENERATE_AUDIO, Encoding.UTF8.GetBytes(bcp), baos.ToArray(), tranId, reqId, this, false);
			try
			{
				baos.Close();
			}
			catch (Exception)
			{
			}
		}

		public override void onSessionDisconnected(XMode.XMODE_SOCKET_CLOSED reasonCode)
		{
			// Every pending generation fails with cause 14. Keys are collected first and removed
			// after the loop, because removing from the map while enumerating its keys would
			// throw.
			IEnumerator enumerator = base.requestIds.Keys.GetEnumerator();
			List<long> destroyList = new List<long>();
			while (enumerator.MoveNext())
			{
				long key = (long)enumerator.Current;
				ResourceImpl.REQUEST req = base.requestIds[key];
				if (req == ResourceImpl.REQUEST.GENERATE_AUDIO_REQUEST)
				{
					destroyList.Add(key);
					ttsListener.generateAudioFailed(ProtocolDefines.XMODE_BCP_RESPONSE_STATUS_METHOD_OPS_FAIL, 14, key);
				}
			}
			foreach (long reqId in destroyList)
			{
				base.requestIds.Remove(reqId);
			}
			base.onSessionDisconnected(reasonCode);
		}

		public override void onBcpGenerateAudioComplete(byte transactionId, long requestId, long audioId, short completionCause)
		{
			// Remove returns false for unknown or already finished ids, so duplicate completions
			// are ignored. Cause 0 means success, and any other cause is reported as a failure.
			if (base.requestIds.Remove(requestId))
			{
				if (completionCause == 0)
				{
					ttsListener.generateAudioCompleted(completionCause, requestId);
				}
				else
				{
					ttsListener.generateAudioFailed(ProtocolDefines.XMODE_BCP_RESPONSE_STATUS_METHOD_OPS_FAIL, completionCause, requestId);
				}
			}
		}

		public override void onBcpEvent(byte transactionId, short eventCode)
		{
			// Events that arrive while the resource is not loaded are dropped and never reach the
			// base class. Otherwise every pending generation is failed, as on disconnect.
			if (this.resourceLoaded)
			{
				IEnumerator enumerator = base.requestIds.Keys.GetEnumerator();
				List<long> destroyList = new List<long>();
				while (enumerator.MoveNext())
				{
					long key = (long)enumerator.Current;
					ResourceImpl.REQUEST req = base.requestIds[key];
					if (req == ResourceImpl.REQUEST.GENERATE_AUDIO_REQUEST)
					{
						destroyList.Add(key);
						ttsListener.generateAudioFailed(ProtocolDefines.XMODE_BCP_RESPONSE_STATUS_METHOD_OPS_FAIL, 14, key);
					}
				}
				foreach (long reqId in destroyList)
				{
					base.requestIds.Remove(reqId);
				}
				base.onBcpEvent(transactionId, eventCode);
			}
		}

		public override void onBcpResponse(byte transactionId, long requestId, short statusCode, short requestState, short completionCause)
		{
			if (base.requestIds.ContainsKey(requestId))
			{
				ResourceImpl.REQUEST req = base.requestIds[requestId];
				// An OK status leaves the request pending until onBcpGenerateAudioComplete, and
				// any other status ends it here. Unknown ids also skip the base handler.
				if (req == ResourceImpl.REQUEST.GENERATE_AUDIO_REQUEST && statusCode != ProtocolDefines.XMODE_BCP_RESPONSE_STATUS_OK)
				{
					base.requestIds.Remove(requestId);
					ttsListener.generateAudioFailed(statusCode, completionCause, requestId);
				}
				base.onBcpResponse(transactionId, requestId, statusCode, requestState, completionCause);
			}
		}

		public override void handleMessage(MessageData messageData, object msgSender)
		{
			switch ((CMD)messageData.command)
			{
				case CMD.LOAD_RESOURCE:
					this.handleLoadResource();
					break;
				case CMD.GENERATE_AUDIO:
					// Unpacks the array built in generateAudio.
					object[] data = (object[])messageData.data;
					this.handleGenerateAudio((List<Utterance>)data[0], (TALDEMEXAudioSink)data[1], (long)data[2]);
					break;
				default:
					base.handleMessage(messageData, msgSender);
					break;
			}
		}
	}
}
