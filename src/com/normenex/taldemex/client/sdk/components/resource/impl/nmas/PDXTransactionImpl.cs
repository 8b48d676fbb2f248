/*
 * Runs one client command transaction as a state machine guarded by syncObjState. Public calls
 * check the state on the caller's thread, then queue a MessageData addressed back to this object.
 * handleMessage dispatches it by command byte to a private handler, which builds the protocol
 * message and posts it through the session. Server replies and session events arrive through the
 * on* callbacks, which move the state and notify the listeners. State starts at BEGUN, becomes
 * ENDED after end, IDLE after an error, retry or timeout, and EXPIRED after a disconnect or
 * transactionOver.
 */
using System;
using System.Threading;
using com.normenex.taldemex.client.sdk.common.defines;
using com.normenex.taldemex.client.sdk.common.oem.api;
using com.normenex.taldemex.client.sdk.common.protocols;
using static com.normenex.taldemex.client.sdk.components.core.XMode;
using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.resource.impl.common;
using com.normenex.taldemex.client.sdk.components.resource.nmas;

namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
    public class PDXTransactionImpl : Command, MessageHandler
    {
        /// <summary>
        /// Only BEGUN accepts sends. IDLE and ENDED reject them as already finished, and EXPIRED
        /// rejects them as expired.
        /// </summary>
        public enum STATE : byte
        {
            IDLE = 0,
            BEGUN,
            ENDED,
            EXPIRED
        }

        /// <summary>
        /// Command bytes carried in MessageData from the public methods to handleMessage; each
        /// value must have a matching case in its switch.
        /// </summary>
        public enum CMD : byte
        {
            TRANS_INIT = 0,
            TRANS_SEND_PARAM,
            TRANS_SEND_ENROLLMENT_AUDIO,
            TRANS_END,
            TRANS_SEND_COMMAND_EVENT
        }

        private const string MESG_TRANSACTION_EXPIRED = "transaction already expired!";
        private const string MESG_TRANSACTION_ALREADY_FINISHED = "transaction already finished!";

        private NMASResourceImpl nmasResource; // NMAS resource
        private NMASResourceListener nmasListener; // NMAS resource listener
        private PDXCommandListener pdxCommandListener; // command listener
        private TALDEMEXSession session;
        /// <summary>
        /// Every read and write of this field, including the one in CommandTimeoutTask, happens
        /// inside a lock on syncObjState.
        /// </summary>
        private STATE state; // protocol state of this transaction

        private MessageSystem msgSys; // message system
        /// <summary>
        /// Set only by handleEnd, so it stays null until end() has been processed, and the
        /// callbacks skip cancelling until then.
        /// </summary>
        private ITimerSystemTask commandTask; // command task
        /// <summary>
        /// Delay handed to scheduleTask once the end message has been posted; it is narrowed to int
        /// at that point.
        /// </summary>
        private long commandTimeout;
        /// <summary>
        /// Compared with the transactionId of every incoming reply, and appended after ":" to the
        /// session id reported through PDXCommandCreated.
        /// </summary>
        protected internal byte tranId;

        // sync lock object
        private Object syncObjState = new Object();

        // interface Command implementation begin

        public virtual bool NetworkHealthy
        {
            // Delegates to the session, so it reflects the shared connection rather than this
            // transaction's own state.
            get { return session.NetworkHealthy; }
        }

        // protocol constructor
        protected internal PDXTransactionImpl(MessageSystem msgSys, PDXCommandListener commandListener,
            String command, String application, TALDEMEXSession session, String uid, String pdxVersion,
            String clientVersion, String scriptVersion, String language, String region, TALDEMEXDefines.Codec deviceCodec,
            String dictationLanguage, short lcdWidth, short lcdHeight, String carrier, String phoneModel, String phoneNumber, String originalSessionId, byte[] sessionId, long commandTimeout, Dictionary optional_keys, NMASResourceImpl nmasResource, NMASResourceListener nmasListener, byte tranId)
        {
            this.msgSys = msgSys;
            this.session = session;
            pdxCommandListener = commandListener;
            this.commandTimeout = commandTimeout;
            this.nmasResource = nmasResource;
            this.nmasListener = nmasListener;
            this.tranId = tranId;

            // The state is set before TRANS_INIT is queued, so sendParam calls made right after
            // construction are accepted rather than rejected.
            lock (syncObjState)
            {
                state = STATE.BEGUN;
            }

            // send a TRANS_INIT message
            Object[] data = new Object[18]; int index = 0;
            // The 18 slots are packed in a fixed order (uid at 0 through optional_keys at 17) that
            // handleInit unpacks by index. Adding or moving a field means changing both places.
            data[index++] = uid; data[index++] = pdxVersion; data[index++] = clientVersion; data[index++] = scriptVersion;
            data[index++] = language; data[index++] = region; data[index++] = deviceCodec; data[index++] = dictationLanguage;
            data[index++] = lcdWidth; data[index++] = lcdHeight; data[index++] = carrier; data[index++] = phoneModel;
            data[index++] = phoneNumber; data[index++] = originalSessionId; data[index++] = sessionId;
            data[index++] = application;
            data[index++] = command;
            data[index++] = optional_keys;

            // Addressed to the first VR address with this object as handler, so the message is
            // dispatched back through handleMessage.
            msgSys.send(new MessageData((byte) CMD.TRANS_INIT, data), this, Thread.CurrentThread, msgSys.VRAddr[0]);
        }

        // public interface methods begin

        public virtual void sendParam(NMASParameter param)
        {
            // check state
            // check if transaction is closed
            lock (syncObjState)
            {
                // IDLE means the server already answered with an error or retry, or the result
                // timer fired.
                if (state == STATE.IDLE)
                {
                    throw new TransactionAlreadyFinishedException(MESG_TRANSACTION_ALREADY_FINISHED);
                }
                // Only BEGUN queues the parameter. The lock is held while queuing, so end() cannot
                // change the state between the check and the send.
                if (state == STATE.BEGUN)
                {
                    // send param
                    msgSys.send(new MessageData((byte) CMD.TRANS_SEND_PARAM, param), this, Thread.CurrentThread, msgSys.VRAddr[0]);
                    return;
                }
                if (state == STATE.ENDED)
                {
                    throw new TransactionAlreadyFinishedException(MESG_TRANSACTION_ALREADY_FINISHED);
                }
                if (state == STATE.EXPIRED)
                {
                    throw new TransactionExpiredException(MESG_TRANSACTION_EXPIRED);
                }
            }
        }

        /// <summary>
        /// Follows the same state rules as sendParam. The audio is validated only in BEGUN, so a
        /// null array on a finished transaction reports the state exception instead.
        /// </summary>
        public virtual void sendEnrollmentAudio(byte[] audio)
        {
            // check state
            // check if transaction is closed
            lock (syncObjState)
            {
                if (state == STATE.IDLE)
                {
                    throw new TransactionAlreadyFinishedException(MESG_TRANSACTION_ALREADY_FINISHED);
                }
                if (state == STATE.BEGUN)
                {
                    if (audio == null)
                    {
                        throw new NullReferenceException("enrollment audio is null");
                    }
                    if (audio.Length == 0)
                    {
                        throw new ArgumentException("enrollment audio is empty");
                    }
                    // The copy means later changes the caller makes to its own array cannot alter
                    // the queued audio.
                    byte[] newAudio = new byte[audio.Length];
                    Array.Copy(audio, 0, newAudio, 0, newAudio.Length);
                    // send enrollment audio
                    msgSys.send(new MessageData((byte) CMD.TRANS_SEND_ENROLLMENT_AUDIO, newAudio), this, Thread.CurrentThread, msgSys.VRAddr[0]);
                    return;
                }
                if (state == STATE.ENDED)
                {
                    throw new TransactionAlreadyFinishedException(MESG_TRANSACTION_ALREADY_FINISHED);
                }
                if (state == STATE.EXPIRED)
                {
                    throw new TransactionExpiredException(MESG_TRANSACTION_EXPIRED);
                }
            }
        }

        public virtual void end()
        {
            // check state
            // check if transaction is closed
            lock (syncObjState)
            {
                if (state == STATE.IDLE)
                {
                    throw new TransactionAlreadyFinishedException(MESG_TRANSACTION_ALREADY_FINISHED);
                }
                // The state moves to ENDED before the end message is queued, so any later send is
                // rejected even if that message has not been posted yet.
                if (state == STATE.BEGUN)
                {
                    // update status
                    state = STATE.ENDED;
                    // send end message
                    msgSys.send(new MessageData((byte) CMD.TRANS_END, null), this, Thread.CurrentThread, msgSys.VRAddr[0]);
                    return;
                }
                if (state == STATE.ENDED)
                {
                    throw new TransactionAlreadyFinishedException(MESG_TRANSACTION_ALREADY_FINISHED);
                }
                if (state == STATE.EXPIRED)
                {
                    throw new TransactionExpiredException(MESG_TRANSACTION_EXPIRED);
                }
            }
        }

        // implementation for NMASResource begin

        public virtual void onQueryResults(PDXQueryResult pdxQueryResult, byte transactionId)
        {
            // Replies meant for other transactions are ignored; with tranId 2, a reply tagged 5
            // returns here.
            if (transactionId != tranId) return;

            // Nothing is delivered once the transaction is IDLE or EXPIRED. A result leaves the
            // state unchanged, so it does not by itself finish the transaction.
            lock (syncObjState)
            {
                // queue closed?
                if (state == STATE.IDLE || state == STATE.EXPIRED) return;

                // cancel command timer task
                if (commandTask != null)
                {
                    // Cancels the result timer started by handleEnd, so no timeout event follows a
                    // result that has already arrived.
                    msgSys.cancelTask(commandTask);
                }

                // post event
                if (pdxCommandListener != null)
                {
                    // Listener exceptions are swallowed so that none escapes while syncObjState is
                    // held.
                    try
                    {
                        pdxCommandListener.PDXQueryResultReturned(pdxQueryResult);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public virtual void onQueryError(PDXQueryError pdxQueryError, byte transactionId)
        {
            if (transactionId != tranId) return;

            // The state moves to IDLE before the listener is told, so a send made from inside the
            // callback already sees the transaction as finished. C# locks are re-entrant on the
            // same thread, so such a call does not deadlock.
            lock (syncObjState)
            {
                // queue closed?
                if (state == STATE.IDLE || state == STATE.EXPIRED) return;

                // update state
                state = STATE.IDLE;

                // cancel command timer task
                if (commandTask != null)
                {
                    msgSys.cancelTask(commandTask);
                }

                // post event
                if (pdxCommandListener != null)
                {
                    try
                    {
                        pdxCommandListener.PDXQueryErrorReturned(pdxQueryError);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public virtual void onQueryRetry(PDXQueryRetry pdxQueryRetry, byte transactionId)
        {
            // Handled like onQueryError: the transaction finishes as IDLE and the timer is
            // cancelled before the listener hears of the retry.
            if (transactionId != tranId) return;

            lock (syncObjState)
            {
                // queue closed?
                if (state == STATE.IDLE || state == STATE.EXPIRED) return;

                // update state
                state = STATE.IDLE;

                // cancel command timer task
                if (commandTask != null)
                {
                    msgSys.cancelTask(commandTask);
                }

                // post event
                if (pdxCommandListener != null)
                {
                    try
                    {
                        pdxCommandListener.PDXQueryRetryReturned(pdxQueryRetry);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        // for XMODE socket
        public virtual void onSessionDisconnected(XMODE_SOCKET_CLOSED reasonCode)
        {
            // The timer is cancelled only in ENDED, the state in which handleEnd's result wait is
            // still pending.
            lock (syncObjState)
            {
                // cancel command timer task
                if (state == STATE.ENDED && commandTask != null)
                {
                    msgSys.cancelTask(commandTask);
                }

                // An expired transaction has already reported its end once, so a second disconnect
                // raises no event and leaves the state as it is.
                if (state == STATE.EXPIRED)
                    return;

                // Any exception from a listener call is caught, so the EXPIRED update below still
                // runs.
                try
                {
                    // COP_DISCONNECT, OPEN_SOCKET_FAILED and COP_CONNECT_TIMEOUT raise
                    // REMOTE_DISCONNECTION. DISCONNECT raises COMMAND_ENDED, and
                    // SESSION_IDLE_FOR_TOO_LONG raises COMMAND_IDLE_FOR_TOO_LONG. NETWORK_ERROR,
                    // COP_CONNECT_FAILED and XMODE_SOCKET_CLOSED_INVALIDSTATE tell the resource
                    // listener that creating the command failed. An IDLE transaction gets no event
                    // in any of these branches, and any other code raises nothing.
                    if (reasonCode == XMODE_SOCKET_CLOSED.COP_DISCONNECT)
                    {
                        if (state != STATE.IDLE)
                        {
                            pdxCommandListener.PDXCommandEvent(PDXCommandEvent.REMOTE_DISCONNECTION);
                        }
                    }
                    else if (reasonCode == XMODE_SOCKET_CLOSED.DISCONNECT)
                    {
                        if (state != STATE.IDLE)
                        {
                            pdxCommandListener.PDXCommandEvent(PDXCommandEvent.COMMAND_ENDED);
                        }
                    }
                    else if (reasonCode == XMODE_SOCKET_CLOSED.SESSION_IDLE_FOR_TOO_LONG)
                    {
                        if (state != STATE.IDLE)
                        {
                            pdxCommandListener.PDXCommandEvent(PDXCommandEvent.COMMAND_IDLE_FOR_TOO_LONG);
                        }
                    }
                    else if (reasonCode == XMODE_SOCKET_CLOSED.NETWORK_ERROR)
                    {
                        if (state != STATE.IDLE)
                        {
                            nmasListener.PDXCreateCommandFailed();
                        }
                    }
                    else if (reasonCode == XMODE_SOCKET_CLOSED.COP_CONNECT_FAILED)
                    {
                        if (state != STATE.IDLE)
                        {
                            nmasListener.PDXCreateCommandFailed();
                        }
                    }
                    else if (reasonCode == XMODE_SOCKET_CLOSED.OPEN_SOCKET_FAILED)
                    {
                        if (state != STATE.IDLE)
                        {
                            pdxCommandListener.PDXCommandEvent(PDXCommandEvent.REMOTE_DISCONNECTION);
                        }
                    }
                    else if (reasonCode == XMODE_SOCKET_CLOSED.XMODE_SOCKET_CLOSED_INVALIDSTATE)
                    {
                        if (state != STATE.IDLE)
                        {
                            nmasListener.PDXCreateCommandFailed();
                        }
                    }
                    else if (reasonCode == XMODE_SOCKET_CLOSED.COP_CONNECT_TIMEOUT)
                    {
                        if (state != STATE.IDLE)
                        {
                            pdxCommandListener.PDXCommandEvent(PDXCommandEvent.REMOTE_DISCONNECTION);
                        }
                    }
                }
                catch (Exception)
                {
                }

                // update state
                state = STATE.EXPIRED;
            }
        }

        // for XMODE socket
        public virtual void onSessionConnected(byte[] sessionId)
        {
            lock (syncObjState)
            {
                // The command id is reported only while the transaction is live. It is the
                // formatted session id followed by ":" and tranId, so with tranId 4 it ends in
                // ":4".
                if (state == STATE.BEGUN || state == STATE.ENDED)
                {
                    try
                    {
                        nmasListener.PDXCommandCreated(LogFactory.Log.FormatUuid(sessionId) + ":" + tranId);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        // NMAS transaction object calls this method
        public virtual void transactionOver()
        {
            // Uses the same timer-cancel and EXPIRED rules as onSessionDisconnected.
            lock (syncObjState)
            {
                // cancel command timer task
                if (state == STATE.ENDED && commandTask != null)
                {
                    msgSys.cancelTask(commandTask);
                }

                // Returning here keeps a repeated call from queuing a second end event. The event
                // is only queued below, so the state is already EXPIRED by the time
                // handleSendCommandEvent reports it.
                if (state == STATE.EXPIRED)
                    return;

                // send terminate to the session
                if (state != STATE.IDLE)
                    msgSys.send(new MessageData((byte) CMD.TRANS_SEND_COMMAND_EVENT, null), this, Thread.CurrentThread, msgSys.VRAddr[0]);

                // update session state
                state = STATE.EXPIRED;
            }
        }

        // interface Handler implementation begin

        public virtual void handleMessage(MessageData tranMsgData, Object msgSender)
        {
            Object data = tranMsgData.data;

            switch (tranMsgData.command)
            {
                case ((byte) CMD.TRANS_INIT):
                    handleInit(data);
                    break;
                case ((byte) CMD.TRANS_SEND_PARAM):
                    handleSendParam(data);
                    break;
                case ((byte) CMD.TRANS_SEND_ENROLLMENT_AUDIO):
                    handleSendEnrollmentAudio(data);
                    break;
                case ((byte) CMD.TRANS_END):
                    handleEnd(data);
                    break;
                case ((byte) CMD.TRANS_SEND_COMMAND_EVENT):
                    handleSendCommandEvent();
                    break;
                // Unknown command bytes are dropped without any event.
                default:
                    break;
            }
        }

        // private methods

        private void handleInit(Object data)
        {
            // Unpacks the array built by the constructor, so each index and cast must match that
            // packing. lcdWidth and lcdHeight were boxed as short, which lets the (short) unboxing
            // casts succeed. The query begin built from these fields is posted with BCP_BEGIN,
            // while every later message here uses BCP_DATA.
            Object[] temp = (Object[]) data;
            // get command parameters
            String uid = (String) temp[0];
            String pdxVersion = (String) temp[1];
            String clientVersion = (String) temp[2];
            String scriptVersion = (String) temp[3];
            String language = (String) temp[4];
            String region = (String) temp[5];
            TALDEMEXDefines.Codec deviceCodec = (TALDEMEXDefines.Codec) temp[6];
            String dictationLanguage = (String) temp[7];
            short lcdWidth = (short) temp[8];
            short lcdHeight = (short) temp[9];
            String carrier = (String) temp[10];
            String phoneModel = (String) temp[11];
            String phoneNumber = (String) temp[12];
            String originalSessionId = (String) temp[13];
            byte[] sessionId = (byte[]) temp[14];
            String appId = (String) temp[15];
            String command = (String) temp[16];
            Dictionary optional_keys = (Dictionary) temp[17];
            // Get the default request Id
            long defaultRequestId = nmasResource.DefaultRequestId;

            // send the query begin
            PDXQueryBegin request = new PDXQueryBegin(uid, pdxVersion,
                clientVersion, scriptVersion, language, region, deviceCodec,
                 dictationLanguage, lcdWidth, lcdHeight, carrier, phoneModel, phoneNumber, originalSessionId, sessionId, appId, command, optional_keys);
            // send a message to session for posting to service
            session.postBcpMessage(ProtocolDefines.XMODE_BCP_COMMAND_BCP_BEGIN, NET_CONTEXT.SEND_BCP_BEGIN, request.Message, null,
                tranId, defaultRequestId, this.nmasResource, false);

            // A null sessionId skips the notice here; onSessionConnected can report the command
            // later while the state is BEGUN or ENDED.
            if (sessionId != null)
            {
                try
                {
                    nmasListener.PDXCommandCreated(LogFactory.Log.FormatUuid(sessionId) + ":" + tranId);
                }
                catch (Exception)
                {
                }
            }
        }

        private void handleSendParam(Object data)
        {
            // Assumes every parameter is a PDXParam, since the casts below fail otherwise.
            NMASParameter param = (NMASParameter) data;
            // if param is audio source, bind audio source to audio stream
            if (((PDXParam) param).Type == PDXParam.TTS_PARAMETER)
            {
                // The sink is registered with the session under this AudioId before the parameter
                // itself is posted.
                session.addAudioSink(((PDXTTSParam) param).AudioId, ((PDXTTSParam) param).AudioSink);
            }

            // Get the default request Id.
            long defaultRequestId = nmasResource.DefaultRequestId;

            // send command param
            PDXQueryParameter request = new PDXQueryParameter((PDXParam) param);
            // send a message to session for posting to service
            session.postBcpMessage(ProtocolDefines.XMODE_BCP_COMMAND_BCP_DATA, NET_CONTEXT.SEND_BCP_DATA, request.toByteArray(), null,
                tranId, defaultRequestId, this.nmasResource, false);
        }

        private void handleSendEnrollmentAudio(Object data)
        {
            // Receives the private copy made by sendEnrollmentAudio, not the caller's array.
            byte[] enrollmentAudio = (byte[]) data;
            // Get the default request Id.
            long defaultRequestId = nmasResource.DefaultRequestId;

            // send enrollment audio
            PDXEnrollmentAudio request = new PDXEnrollmentAudio(enrollmentAudio);
            // send a message to session for posting to service
            session.postBcpMessage(ProtocolDefines.XMODE_BCP_COMMAND_BCP_DATA, NET_CONTEXT.SEND_BCP_DATA, request.toByteArray(), null,
                tranId, defaultRequestId, this.nmasResource, false);
        }

        /// <summary>
        /// Posts the query end first and only then starts the result timer, so the timeout measures
        /// the wait for the server's answer after end.
        /// </summary>
        private void handleEnd(Object data)
        {
            // Get the default request Id
            long defaultRequestId = nmasResource.DefaultRequestId;

            // send a query end
            PDXQueryEnd request = new PDXQueryEnd();
            // send a message to session for posting to service
            session.postBcpMessage(ProtocolDefines.XMODE_BCP_COMMAND_BCP_DATA, NET_CONTEXT.SEND_BCP_DATA, request.toByteArray(),
                null, tranId, defaultRequestId, this.nmasResource, false);

            // start command results timeout task
            commandTask = new CommandTimeoutTask(this);
            // The task is kept in commandTask so that a later result, error, retry, disconnect or
            // transactionOver can cancel it.
            msgSys.scheduleTask(commandTask, (int) commandTimeout);
        }

        /// <summary>
        /// Timer callback for the result wait. It moves the transaction to IDLE, so later sends are
        /// rejected as finished, then raises TIMED_OUT_WAITING_FOR_RESULT outside the lock.
        /// </summary>
        private class CommandTimeoutTask : ITimerSystemTask
        {
            private PDXTransactionImpl outerInstance;

            public CommandTimeoutTask(PDXTransactionImpl outerInstance)
            {
                this.outerInstance = outerInstance;
            }

            public void Run()
            {
                // The outer catch keeps any exception from leaving Run.
                try
                {
                    lock (outerInstance.syncObjState)
                    {
                        // update state
                        outerInstance.state = STATE.IDLE;
                    }

                    // post event
                    if (outerInstance.pdxCommandListener != null)
                    {
                        try
                        {
                            outerInstance.pdxCommandListener.PDXCommandEvent(PDXCommandEvent.TIMED_OUT_WAITING_FOR_RESULT);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Runs for the TRANS_SEND_COMMAND_EVENT queued by transactionOver and reports the command
        /// as ended.
        /// </summary>
        private void handleSendCommandEvent()
        {
            pdxCommandListener.PDXCommandEvent(PDXCommandEvent.COMMAND_ENDED);
        }
    }
}
