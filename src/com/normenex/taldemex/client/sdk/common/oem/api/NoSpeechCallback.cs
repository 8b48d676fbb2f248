using System;

namespace com.normenex.taldemex.client.sdk.common.oem.api
{
    /// <summary>
    /// EEndpointing callback for no sppech
    /// </summary>
    public interface NoSpeechCallback
    {
        /// <summary>
        /// Invoked when the end point detects no speech.
        /// </summary>
        /// <param name="context"></param>
        void noSpeechCallback(Object context);
    }
}
