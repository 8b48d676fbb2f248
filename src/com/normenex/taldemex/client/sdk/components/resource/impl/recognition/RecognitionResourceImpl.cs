/*
 * Implements the recognition resource by turning each public request into a message that is posted
 * to the message system's first VR address and handled later in handleMessage. The public methods
 * check their arguments, take syncObject, check resourceLoaded, allocate a request id and return
 * it at once. The matching handler then records that id in requestIds with its request kind and
 * forwards the work to the base class. Protocol callbacks look the id up in requestIds to choose
 * which listener method to call, and they remove the id whenever they report a final outcome.
 */
using System;
using com.normenex.taldemex.client.sdk.components.resource.impl.common;
using com.normenex.taldemex.client.sdk.common.oem.api;
using com.normenex.taldemex.client.sdk.components.general;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using com.normenex.taldemex.client.sdk.components.resource.common;
using Grammar = com.normenex.taldemex.client.sdk.components.resource.common.recognition.Grammar;
using com.normenex.taldemex.client.sdk.components.resource.common.recognition;
using com.normenex.taldemex.client.sdk.components.resource.recognition;
using com.normenex.taldemex.client.sdk.components.resource.common.impl.recognition;
using com.normenex.taldemex.client.sdk.components.core;
using com.normenex.taldemex.client.sdk.common.protocols;

namespace com.normenex.taldemex.client.sdk.components.resource.impl.recognition
{
    public class RecognitionResourceImpl : RecDicCommonResource, RecognitionResource
    {
        /// <summary>
        /// Kept with its recognition-specific type so the callbacks below can call the grammar and
        /// recognition listener methods; the same object is also passed to the base constructor.
        /// </summary>
        private RecognitionResourceListener recognitionListener = null;



        /// <summary>
        /// Taken from the manager in the constructor; every request in this class is posted through
        /// it to VRAddr[0].
        /// </summary>
        MessageSystem messageSystem;
        public RecognitionResourceImpl(ManagerImpl manager, RecognitionResourceListener recognitionListener, List<Parameter> parameters, String application) :
            base(manager, application, recognitionListener, parameters, RESOURCE_TYPE.NR9_RECO)
        {
            this.recognitionListener = recognitionListener;
            messageSystem = manager.MsgSys;
            // The resource load is posted as a message rather than called directly, so it runs
            // when handleMessage receives LOAD_RESOURCE, not inside the constructor.
            messageSystem.send(new MessageData((byte)ResourceImpl.CMD.LOAD_RESOURCE, null), this, Thread.CurrentThread, messageSystem.VRAddr[0]);

        }
        private void handleLoadResource()
        {
            base.loadResource(this,null);
        }

        /// <summary>
        /// Returns the request id before the grammar load happens; the result is reported later
        /// through loadGrammarCompleted or loadGrammarFailed with this same id.
        /// </summary>
        public virtual long loadGrammar(List<Grammar> grammars)
        {
            if (grammars == null)
            {
                throw new NullReferenceException("grammars can not be null!");
            }
            // The resourceLoaded check and the request id allocation happen under syncObject, so
            // no request is queued once the resource is seen as unloaded.
            lock (syncObject)
            {
                if (resourceLoaded)
                {
                    long reqId = getRequestId();
                    // Slot 0 holds the grammar list and slot 1 the request id; handleMessage
                    // unpacks the array in this same order.
                    object[] data = new object[2];
                    data[0] = grammars;
                    data[1] = reqId;
                    messageSystem.send(new MessageData((byte)ResourceImpl.CMD.LOAD_GRAMMAR, data), this, Thread.CurrentThread, messageSystem.VRAddr[0]);
                    return  reqId;
                }
                throw new ResourceException("the resource was unloaded. ");
            }
        }
        /// <summary>
        /// Runs when the message is handled. The id is registered before calling the base, so a
        /// response for it can be matched in onBcpResponse.
        /// </summary>
        private void handleLoadGrammar(List<Grammar> grammars, long reqId)
        {
            requestIds.Add(reqId, ResourceImpl.REQUEST.LOAD_GRAMMAR_REQUEST);
            base.loadGrammar(grammars,  reqId, tranId, this);
        }
        public virtual long recognize(AudioStreamer audioStreamer, List<Grammar> preLoadedGrammars, List<Grammar> grammars, List<Parameter> parameters)
        {
            if (audioStreamer == null)
            {
                throw new NullReferenceException("audioStreamer can not be null!");
            }
            // One grammar list may be null but not both; a null list is replaced by an empty one
            // below.
            if (preLoadedGrammars == null && grammars == null)
            {
                throw new NullReferenceException("preLoadedGrammars and grammars can not both be null!");
            }
            lock (syncObject)
            {
                if (resourceLoaded)
                {
                    long reqId = getRequestId();
                    // Slots are audio streamer, preloaded grammars, inline grammars, parameters,
                    // then request id; handleRecognize receives them in this order.
                    object[] data = new object[5];
                    data[0] = audioStreamer;
                    if (preLoadedGrammars != null)
                    {
                        data[1] = preLoadedGrammars;
                    }
                    else
                    {
                        data[1] = new List<Grammar>();
                    }
                    if (grammars != null)
                    {
                        data[2] = grammars;
                    }
                    else
                    {
                        data[2] = new List<Grammar>();
                    }
                    if (parameters != null)
                    {
                        data[3] = (List<Parameter>)parameters;
                    }
                    else
                    {
                        data[3] = new List<Parameter>();
                    }
                    data[4] = reqId;
                    messageSystem.send(new MessageData((byte)ResourceImpl.CMD.RECOGNIZE, data), this, Thread.CurrentThread, messageSystem.VRAddr[0]);
                    return reqId;
                }
                throw new ResourceException("the resource was unloaded. ");
            }
        }
        private void handleRecognize(AudioStreamer audioStreamer, List<Grammar> preLoadedGrammars, List<Grammar> grammars, List<Parameter> parameters, long reqId)
        {
            // Registered as a recognize request, so onBcpResponse keeps the entry after an OK
            // response and onBcpRecognitionComplete can still match the final result.
            requestIds.Add(reqId, ResourceImpl.REQUEST.RECOGNIZE_REQUEST);
            base.recognize(audioStreamer, preLoadedGrammars, grammars, parameters, reqId, tranId,this);
        }
        public override void handleMessage(MessageData messageData, System.Object msgSender)
        {
            switch ((ResourceImpl.CMD)messageData.command)
            {
                case ResourceImpl.CMD.LOAD_RESOURCE:
                    handleLoadResource();
                    break;
                case ResourceImpl.CMD.LOAD_GRAMMAR:
                    object[] data = (object[])messageData.data;
                    handleLoadGrammar((List<Grammar>)data[0], (long)data[1]);
                    break;

                case ResourceImpl.CMD.RECOGNIZE:
                    data = (object[])messageData.data;
                    handleRecognize((AudioStreamer)data[0], (List<Grammar>)data[1], (List<Grammar>)data[2], (List<Parameter>)data[3], (long)data[4]);
                    break;
                default:
                    // Commands other than the three handled here are passed to the base class
                    // unchanged.
                    base.handleMessage(messageData, msgSender);
                    break;
            }
        }
        /// <summary>
        /// Fails every pending grammar load and recognition with RESOURCE_UNAVAILABLE, because no
        /// response can arrive for them after the session closes.
        /// </summary>
        public override void onSessionDisconnected(XMode.XMODE_SOCKET_CLOSED reasonCode)
        {
            IEnumerator enumerator = requestIds.Keys.GetEnumerator();
            // Ids are collected first and removed after the loop, so requestIds is not changed
            // while its keys are being enumerated.
            List<long> tempRequestIds = new List<long>();
            while (enumerator.MoveNext())
            {
                long reqId = (long)(enumerator.Current);
                ResourceImpl.REQUEST req = requestIds[reqId];
                switch (req)
                {
                    case ResourceImpl.REQUEST.LOAD_GRAMMAR_REQUEST:
                        tempRequestIds.Add(reqId);
                        recognitionListener.loadGrammarFailed(ProtocolDefines.XMODE_BCP_RESPONSE_STATUS_METHOD_OPS_FAIL, (short)resource.common.COMPLETION_CAUSE.RESOURCE_UNAVAILABLE, reqId);
                        break;
                    case ResourceImpl.REQUEST.RECOGNIZE_REQUEST:
                        tempRequestIds.Add(reqId);
                        recognitionListener.recognitionFailed(ProtocolDefines.XMODE_BCP_RESPONSE_STATUS_METHOD_OPS_FAIL, (short)resource.common.COMPLETION_CAUSE.RESOURCE_UNAVAILABLE, reqId);
                        break;
                }
            }

            foreach (long reqid in tempRequestIds)
            {
                requestIds.Remove(reqid);
            }
            // The base handler runs only after the listener has been told about every pending
            // request.
            base.onSessionDisconnected(reasonCode);
        }
        public override void onBcpRecognitionComplete(byte transactionId, long requestId, short completionCause, byte[] recognitionResult)
        {
            // An id that is not pending is ignored. This covers an id already failed by a
            // disconnect or an event, and a failed OK check in onBcpResponse.
            if (!requestIds.Remove(requestId)) return;
            // Only SUCCESS counts as success. For example, a cause of 1 (NO_MATCH) is reported
            // through recognitionFailed, with that cause and the OPS_FAIL status.
            if (completionCause == (short)resource.recognition.COMPLETION_CAUSE.SUCCESS)
            {
                recognitionListener.recognitionCompleted(new RecResults(recognitionResult), completionCause, requestId);
            }
            else
            {
                recognitionListener.recognitionFailed(ProtocolDefines.XMODE_BCP_RESPONSE_STATUS_METHOD_OPS_FAIL, completionCause, requestId);
            }
        }
        /// <summary>
        /// Once the resource is loaded, any BCP event fails every pending request the same way a
        /// disconnect does; eventCode is not checked here.
        /// </summary>
        public override void onBcpEvent(byte transactionId, short eventCode)
        {
            if (!resourceLoaded)
            {
                return;
            }
            IEnumerator enumerator = requestIds.Keys.GetEnumerator();
            List<long> tempRequestIds = new List<long>();

            while (enumerator.MoveNext())
            {
                long reqId = (long)(enumerator.Current);
                ResourceImpl.REQUEST req = requestIds[reqId];
                switch (req)
                {
                    case ResourceImpl.REQUEST.LOAD_GRAMMAR_REQUEST:
                        tempRequestIds.Add(reqId);
                        recognitionListener.loadGrammarFailed(ProtocolDefines.XMODE_BCP_RESPONSE_STATUS_METHOD_OPS_FAIL, (short)resource.common.COMPLETION_CAUSE.RESOURCE_UNAVAILABLE, reqId);
                        break;
                    case ResourceImpl.REQUEST.RECOGNIZE_REQUEST:
                        tempRequestIds.Add(reqId);
                        recognitionListener.recognitionFailed(ProtocolDefines.XMODE_BCP_RESPONSE_STATUS_METHOD_OPS_FAIL, (short)resource.common.COMPLETION_CAUSE.RESOURCE_UNAVAILABLE, reqId);
                        break;
                }
            }

            foreach (long reqid in tempRequestIds)
            {
                requestIds.Remove(reqid);
            }
            base.onBcpEvent(transactionId,eventCode);

        }
        /// <summary>
        /// Responses for ids that are not in requestIds are dropped, and the base handler is not
        /// called for them.
        /// </summary>
        public override void onBcpResponse(byte transactionId, long requestId, short statusCode, short requestState, short completionCause)
        {
            if (requestIds.ContainsKey(requestId))
            {
                ResourceImpl.REQUEST req = requestIds[requestId];
                switch (req)
                {
                    // For a grammar load the response is final, so the id is removed whatever the
                    // status.
                    case ResourceImpl.REQUEST.LOAD_GRAMMAR_REQUEST:
                        requestIds.Remove(requestId);
                        if (statusCode == ProtocolDefines.XMODE_BCP_RESPONSE_STATUS_OK)
                        {
                            recognitionListener.loadGrammarCompleted(requestId);
                        }
                        else
                        {
                            recognitionListener.loadGrammarFailed(statusCode, completionCause, requestId);
                        }
                        break;
                    case ResourceImpl.REQUEST.RECOGNIZE_REQUEST:
                        // An OK response to a recognize request is only an acknowledgement, so the
                        // id stays pending until onBcpRecognitionComplete; any other status ends
                        // the request now.
                        if (statusCode != ProtocolDefines.XMODE_BCP_RESPONSE_STATUS_OK)
                        {
                            requestIds.Remove(requestId);
                            recognitionListener.recognitionFailed(statusCode, completionCause, requestId);
                        }
                        break;
                }
                base.onBcpResponse(transactionId, requestId, statusCode, requestState, completionCause);
            }
        }
    }
}
