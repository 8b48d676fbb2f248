using System;

namespace com.normenex.taldemex.client.sdk.common.oem.api
{
    /// <summary>
    /// Endpointer callback for start speech
    /// </summary>
    public interface StartOfSpeechCallback
    {   
	    /// <summary>
	    /// Invoked when the end point detects start of speech.
        /// </summary>
        /// <param name="context"></param>
        void startOfSpeechCallback(Object context);
    }
}
