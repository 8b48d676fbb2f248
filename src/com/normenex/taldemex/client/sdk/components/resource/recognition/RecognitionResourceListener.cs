using System;
using com.normenex.taldemex.client.sdk.components.resource.common.recognition;
using com.normenex.taldemex.client.sdk.components.resource.common;

namespace com.normenex.taldemex.client.sdk.components.resource.recognition
{
    /// <summary>
    /// Recognition resource listener
    /// </summary>
    public interface RecognitionResourceListener : ResourceListener
    {
        /// <summary>
        /// load grammar is completed
        /// </summary>
        /// <param name="requestId">request id</param>
        void loadGrammarCompleted(long requestId);
        /// <summary>
        /// load grammar is failed
        /// </summary>
        /// <param name="statusCode">status code</param>
        /// <param name="completionCause">completion cause that identifies the cause of the failure</param>
        /// <param name="requestId">request id</param>
        void loadGrammarFailed(Int16 statusCode, Int16 completionCause, long requestId);
        /// <summary>
        /// recognition is completed
        /// </summary>
        /// <param name="recognitionResult">recognition result</param>
        /// <param name="completionCause">completion cause</param>
        /// <param name="requestId">request id</param>
        void recognitionCompleted(RecResults recognitionResult, Int16 completionCause, long requestId);
        /// <summary>
        /// recognition is failed
        /// </summary>
        /// <param name="statusCode">status code</param>
        /// <param name="completionCause">completion cause that identifies the cause of the failure</param>
        /// <param name="requestId">request id</param>
        void recognitionFailed(Int16 statusCode, Int16 completionCause, long requestId);
    }
}
