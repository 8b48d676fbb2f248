/*
 * Callback contract for a session: connection with a raw byte-array session id, disconnection with
 * an XMode socket-closed reason, and eight messages tagged with a one-byte transaction id, seven
 * of which also carry a long request id. Result and data payloads arrive as raw byte arrays.
 */
using com.normenex.taldemex.client.sdk.components.core;

namespace com.normenex.taldemex.client.sdk.components.resource.impl.common
{
    public interface TALDEMEXSessionListener
    {
        void onSessionConnected(byte[] sessionId);
        void onSessionDisconnected(XMode.XMODE_SOCKET_CLOSED reasonCode);
        void onBcpResponse(byte transactionId, long requestId, short statusCode, short requestState, short completionCause);
        void onBcpSetParamsComplete(byte transactionId, long requestId, short statusCode, byte[] result);
        void onBcpGetParamsComplete(byte transactionId, long requestId, short statusCode, byte[] result);
        void onBcpEvent(byte transactionId, short eventCode);
        void onBcpGenerateAudioComplete(byte transactionId, long requestId, long audioId, short completionCause);
        void onBcpRecognitionIntermediateResults(byte transactionId, long requestId, short completionCause, byte[] recResult);
        void onBcpRecognitionComplete(byte transactionId, long requestId, short completionCause, byte[] recResult);
        void onBcpData(byte transactionId, long requestId, byte[] data);
        /// <summary>
        /// The only callback with no parameters, so it carries no transaction or request id.
        /// </summary>
        void onBcpFreeResourceId();
    }
}
