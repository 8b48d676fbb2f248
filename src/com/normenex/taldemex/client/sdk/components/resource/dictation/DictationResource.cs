using System.Collections.Generic;

using com.normenex.taldemex.client.sdk.components.resource.common;
using com.normenex.taldemex.client.sdk.components.resource.common.recognition;

using com.normenex.taldemex.client.sdk.components.general;
namespace com.normenex.taldemex.client.sdk.components.resource.dictation
{
    /// <summary>
    /// Obtained from DictationResourceFactory. dictate returns at once with a request id.
    /// Intermediate results, the final result and failures for that id arrive later through the
    /// DictationResourceListener passed to the factory. The exceptions listed on dictate are the
    /// only synchronous errors.
    /// </summary>
    public interface DictationResource: Resource
    {
        /// <summary>
        /// The dictate method sends a request to the SpeechServer to dictate. </br>
        /// The response from the server will be sent to the listener passed to 
        /// the creation method.
        /// </summary>
        /// <param name="audioStreamer">the audioStreamer to streaming audio to recognize.</param>
        /// <param name="context">A context definition which contrains the context info.</param>
        /// <param name="parameters">The list of the parameters to the recognition engine.</param>
        /// <returns> the requestId associated with this request.</returns>
        /// <exception cref="Operation.NullReferenceException">if audioStreamer is null.</exception>
        /// <exception cref="Operation.SessionException">if the session is disconnected when perform this operation.</exception>
        /// <exception cref="Operation.ResourceException">if the resource was unloaded, or if any error happened when load resource.</exception>
        /// <exception cref="Operation.ManagerException">if the Manager is destroyed when perform this operation.</exception>
        long dictate(AudioStreamer audioStreamer, Grammar context, List<Parameter> parameters);

        /// <summary>
        /// Create an audio streamer for this resource.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="Operation.ResourceException">If can NOT create audio streamer.</exception>
        AudioStreamer createAudioStreamer();
    }
}
