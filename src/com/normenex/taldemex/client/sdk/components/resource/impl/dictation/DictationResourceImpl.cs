/*
 * Builds a dictation resource on top of the shared recognition base class. Loading and dictating
 * are not done on the caller's thread: each is posted as a CMD message to the message system, and
 * handleMessage later dispatches it to handleLoadResource or handleDictate. Each accepted
 * dictation is recorded in requestIds as DICTATE_REQUEST. Server callbacks then end it exactly
 * once through dictationCompleted or dictationFailed, and remove it. A session disconnect or a
 * server event while the resource is loaded fails every dictation still pending with
 * RESOURCE_UNAVAILABLE.
 */
using System;
using System.Text;
using com.normenex.taldemex.client.sdk.components.core;
using com.normenex.taldemex.client.sdk.components.resource.common;
using com.normenex.taldemex.client.sdk.components.resource.common.impl.recognition;
using com.normenex.taldemex.client.sdk.components.resource.dictation;
using com.normenex.taldemex.client.sdk.components.resource.impl.common;
using com.normenex.taldemex.client.sdk.components.resource.common.recognition;

using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.common.oem.api;
using com.normenex.taldemex.client.sdk.common.defines;
using com.normenex.taldemex.client.sdk.common.protocols;

namespace com.normenex.taldemex.client.sdk.components.resource.impl.dictation
{
    public class DictationResourceImpl : RecDicCommonResource, DictationResource
    {
        private DictationResourceListener dictationListener;
        private MessageSystem messageSystem;
        /// <summary>
        /// Both the listener and the message system must be set before loadResource runs, because
        /// the posted load uses messageSystem.
        /// </summary>
        public DictationResourceImpl(ManagerImpl manager, DictationResourceListener dictationListener, System.Collections.Generic.List<Parameter> parameters, String application)
            : base(manager, application, dictationListener, parameters, RESOURCE_TYPE.DICT)
        {
            this.dictationListener = dictationListener;
            // Replacing a null list with an empty one lets handleLoadResource add the codec
            // parameter without a null check.
            if (parameters != null)
            {
                this.parameters = parameters;
            }
            else
            {
                this.parameters = new System.Collections.Generic.List<Parameter>();
            }
            this.messageSystem = manager.MsgSys;
            loadResource();
        }

        private void loadResource()
        {
            // Only the command is posted, with no data; handleMessage turns it into
            // handleLoadResource.
            messageSystem.send(new MessageData((byte)CMD.LOAD_RESOURCE, null), this, System.Threading.Thread.CurrentThread, messageSystem.VRAddr[0]);
        }

        private void handleLoadResource()
        {
            // The configured codec is mapped to a name for the codec parameter. For example, ULAW
            // gives "E_ENC_ULAW". Any codec not listed, including one that matches none of the
            // three branches, falls through to "E_ENC_AMR_07".
            String codecString = "";
            if (codec == TALDEMEXDefines.Codec.PCM16Bit8K)
            {
                codecString = "E_ENC_PCM_16_8K";
            }
            else if (codec == TALDEMEXDefines.Codec.PCM16Bit11K)
            {
                codecString = "E_ENC_PCM_16_11K";
            }
            else if (codec == TALDEMEXDefines.Codec.ULAW)
            {
                codecString = "E_ENC_ULAW";
            }
            
            codecString = codecString.Equals("") ? "E_ENC_AMR_07" : codecString;

            parameters.Add(new Parameter("codec", UTF8Encoding.UTF8.GetBytes(codecString), Parameter.TYPE.STRING));

            // The codec parameter is appended last, after all caller-supplied parameters.
            base.loadResource(this, parameters);
        }

        public virtual long dictate(AudioStreamer audioStreamer, Grammar context, System.Collections.Generic.List<Parameter> parameters)
        {
            if (audioStreamer == null)
            {
                throw new System.NullReferenceException("audioStreamer can not be null!");
            }

            long reqId;

            //sync requestId
            lock (syncObject)
            {
                if (resourceLoaded)
                {
                    reqId = getRequestId();
                    // The slot order (streamer, grammar list, parameter list, request id) must
                    // match the casts in handleMessage. A mismatch there throws
                    // InvalidCastException.
                    object[] data = new object[4];
                    data[0] = audioStreamer;
                    data[1] = new System.Collections.Generic.List<Grammar>();
                    // A null context becomes an empty grammar list, and null parameters become an
                    // empty list.
                    if (context != null)
                    {
                        ((System.Collections.Generic.List<Grammar>)data[1]).Add(context);
                    }

                    if (parameters != null)
                    {
                        data[2] = parameters;
                    }
                    else
                    {
                        data[2] = new System.Collections.Generic.List<Parameter>();
                    }
                    data[3] = reqId;

                    messageSystem.send(new MessageData((byte)CMD.DICTATE, data), this, System.Threading.Thread.CurrentThread, messageSystem.VRAddr[0]);
                }
                else
                {
                    throw new ResourceException("the resource was unloaded. ");
                }
            }

            return reqId;
        }

        private void handleDictate(AudioStreamer audioStreamer, System.Collections.Generic.List<Grammar> context, System.Collections.Generic.List<Parameter> parameters, long reqId)
        {
            // The request is registered before recognition starts, so callbacks for this id can
            // find it. Adding an id already present would make the dictionary throw.
            requestIds.Add(reqId, REQUEST.DICTATE_REQUEST);

            // An empty grammar list is passed ahead of the context list, and the base class
            // carries out the request with the current tranId.
            base.recognize(audioStreamer, new System.Collections.Generic.List<Grammar>(), context, parameters, reqId, tranId, this);
        }

        public override void onSessionDisconnected(XMode.XMODE_SOCKET_CLOSED reasonCode)
        {
            System.Collections.IEnumerator enumerator = requestIds.Keys.GetEnumerator();

            System.Collections.Generic.List<long> tempRequestIds = new System.Collections.Generic.List<long>();

            // Ids are only collected during enumeration and removed afterwards, because removing
            // from a dictionary while enumerating its keys throws InvalidOperationException.
            while (enumerator.MoveNext())
            {
                long requestId = (long) enumerator.Current;
                REQUEST req = requestIds[requestId];

                switch (req)
                {
                    case REQUEST.DICTATE_REQUEST:
                        tempRequestIds.Add(requestId);

                        // Each pending dictation is reported as failed with the method-failure
                        // status and RESOURCE_UNAVAILABLE; other request kinds are left to the
                        // base class.
                        dictationListener.dictationFailed(ProtocolDefines.XMODE_BCP_RESPONSE_STATUS_METHOD_OPS_FAIL, (short)resource.common.COMPLETION_CAUSE.RESOURCE_UNAVAILABLE, requestId);

                        break;
                }
            }

            foreach (long reqId in tempRequestIds)
            {
                requestIds.Remove(reqId);
            }


            base.onSessionDisconnected(reasonCode);
        }

        public override void onBcpRecognitionIntermediateResults(byte transactionId, long requestId, short completionCause, byte[] recognitionResult)
        {
            dictationListener.dictationIntermediateResults(new RecResults(recognitionResult),
                completionCause, requestId);
        }

        public override void onBcpRecognitionComplete(byte transactionId, long requestId, short completionCause, byte[] recResult)
        {
            // Remove returns false when the id is no longer pending, for example after a failure
            // was already reported, so the listener never hears about one request twice.
            if (!requestIds.Remove(requestId)) // The request already responded.
            {
                return;
            }

            // Only SUCCESS counts as completion; any other cause is passed to dictationFailed
            // together with the method-failure status.
            if (completionCause == (short)resource.dictation.COMPLETION_CAUSE.SUCCESS)
            {
                dictationListener.dictationCompleted(new RecResults(recResult), completionCause, requestId);
            }
            else
            {
                dictationListener.dictationFailed(ProtocolDefines.XMODE_BCP_RESPONSE_STATUS_METHOD_OPS_FAIL, completionCause, requestId);
            }
        }

        public override void onBcpEvent(byte transactionId, short eventCode)
        {
            // Events that arrive while the resource is not loaded are dropped entirely, including
            // the base handling.
            if (resourceLoaded)
            {
                System.Collections.IEnumerator enumerator = requestIds.Keys.GetEnumerator();

                System.Collections.Generic.List<long> tempRequestIds = new System.Collections.Generic.List<long>();

                while (enumerator.MoveNext())
                {
                    long requestId = (long)enumerator.Current;
                    REQUEST req = requestIds[requestId];

                    switch (req)
                    {
                        case REQUEST.DICTATE_REQUEST:
                            tempRequestIds.Add(requestId);

                            dictationListener.dictationFailed(ProtocolDefines.XMODE_BCP_RESPONSE_STATUS_METHOD_OPS_FAIL, (short)resource.common.COMPLETION_CAUSE.RESOURCE_UNAVAILABLE, requestId);

                            break;
                    }
                }

                foreach (long reqId in tempRequestIds)
                {
                    requestIds.Remove(reqId);
                }

                base.onBcpEvent(transactionId, eventCode);
            }
        }

        /// <summary>
        /// Responses for unknown ids are ignored. For a known dictation, an OK status leaves it
        /// pending until onBcpRecognitionComplete, while any other status ends it at once with the
        /// server's status and cause.
        /// </summary>
        public override void onBcpResponse(byte transactionId, long requestId, short statusCode, short requestState, short completionCause)
        {
            if (requestIds.ContainsKey(requestId))
            {
                REQUEST req = requestIds[requestId];

                switch (req)
                {
                    case REQUEST.DICTATE_REQUEST:
                        if (statusCode != ProtocolDefines.XMODE_BCP_RESPONSE_STATUS_OK)
                        {
                            requestIds.Remove(requestId);
                            dictationListener.dictationFailed(statusCode, completionCause, requestId);
                        }

                        break;
                }

                // The base class sees every response whose id is known, even after a failed
                // dictation was removed above.
                base.onBcpResponse(transactionId, requestId, statusCode, requestState, completionCause);
            }
        }

        public override void handleMessage(MessageData messageData, Object msgSender)
        {
            switch ((CMD)messageData.command)
            {
                case CMD.LOAD_RESOURCE:
                    handleLoadResource();
                    break;
                case CMD.DICTATE:
                    // The array built in dictate is unpacked here; its casts rely on the slot
                    // order set there.
                    object[] data = (Object[])messageData.data;
                    handleDictate((AudioStreamer)data[0], (System.Collections.Generic.List<Grammar>)data[1], (System.Collections.Generic.List<Parameter>)data[2], (long)data[3]);
                    break;
                // Commands not handled here, such as those of the base resource, go to the base
                // class.
                default:
                    base.handleMessage(messageData, msgSender);
                    break;
            }
        }
    }
}
