using System;

namespace com.normenex.taldemex.client.sdk.common.oem.api
{
    /// <summary>
    /// Endpointer callback for end of speech
    /// </summary>
    public interface EndOfSpeechCallback
    {
        /// <summary>
        /// Invoked when the end point detects end of speech.
        /// </summary>
        /// <param name="context"></param>
        void endOfSpeechCallback(Object context);
    }
}
