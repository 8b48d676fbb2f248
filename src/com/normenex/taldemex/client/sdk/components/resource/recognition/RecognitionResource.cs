using System.Collections.Generic;
using com.normenex.taldemex.client.sdk.components.resource.common;
using com.normenex.taldemex.client.sdk.components.resource.common.recognition;
using com.normenex.taldemex.client.sdk.components.general;
namespace com.normenex.taldemex.client.sdk.components.resource.recognition
{
    /// <summary>
    /// The recognition resource
    /// </summary>
    public interface RecognitionResource : Resource   
    {
        /// <summary>
        /// load grammar
        /// </summary>
        /// <param name="grammars">list of grammars</param>
        /// <returns>returns the request identifier for this load request</returns>
        long loadGrammar(List<com.normenex.taldemex.client.sdk.components.resource.common.recognition.Grammar> grammars);

        /// <summary>
        /// start the recognition process 
        /// </summary>
        /// <param name="audioStreamer">the audio source</param>
        /// <param name="preLoadedGrammars">a list of recognition grammar ids that has been previously loaded for this resource</param>
        /// <param name="inlineGrammars">a list of inline grammars</param>
        /// <param name="parameters">recognition parameters</param>
        /// <returns>returns the request identifier for this recognition request</returns>
        long recognize(AudioStreamer audioStreamer, List<com.normenex.taldemex.client.sdk.components.resource.common.recognition.Grammar> preLoadedGrammars, List<com.normenex.taldemex.client.sdk.components.resource.common.recognition.Grammar> inlineGrammars, List<Parameter> parameters);
        /// <summary>
        /// create a recognition audio streamer
        /// </summary>
        /// <returns>an audio streamer instance</returns>
        AudioStreamer createAudioStreamer();
    }
}
