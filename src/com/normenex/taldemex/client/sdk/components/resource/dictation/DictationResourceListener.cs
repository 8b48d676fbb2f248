using com.normenex.taldemex.client.sdk.components.resource.common;

using com.normenex.taldemex.client.sdk.components.resource.common.recognition;

namespace com.normenex.taldemex.client.sdk.components.resource.dictation
{
    /// <summary>
    /// Every callback carries the request id returned by dictate, so one listener can serve several
    /// requests. Dictation results are RecResults buffers, read by record type through getResult.
    /// </summary>
    public interface DictationResourceListener : ResourceListener
    {
        /// <summary>
        /// A method called by the DictationResource object to return intermediate dictation result.
        /// </summary>
        /// <param name="dictationResult">Intermediate dictation result.</param>
        /// <param name="completionCause">A completion cause indicating that data was returned.</param>
        /// <param name="requestId">The request ID.</param>
        void dictationIntermediateResults(RecResults dictationResult, short completionCause, long requestId);

        /// <summary>
        /// A method called by the DictationResource object to return the dictation result.
        /// </summary>
        /// <param name="dictationResult">Final dictation result.</param>
        /// <param name="completionCause">A completion cause indicating that data was returned.</param>
        /// <param name="requestId">The request ID.</param>
        void dictationCompleted(RecResults dictationResult, short completionCause, long requestId);

        /// <summary>
        /// A method called by the DictationResource object to return error information.
        /// </summary>
        /// <param name="statusCode">Represents error code.</param>
        /// <param name="completionCause">A completion cause indicating that data was returned.</param>
        /// <param name="requestId">The request ID.</param>
        void dictationFailed(short statusCode, short completionCause, long requestId);
    }
}
