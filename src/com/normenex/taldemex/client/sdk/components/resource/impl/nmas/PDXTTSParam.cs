using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.resource.nmas;
using com.normenex.taldemex.client.sdk.components.resource.impl.common;

namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
    /// <summary>
    /// A class to create a tts parameter.
    /// </summary>
    public class PDXTTSParam : PDXParam, NMASParameter
    {
        //----------------------------------------------------------------------
        // Attributes
        //----------------------------------------------------------------------
        private PDXDictionary tts_dict;
        private TALDEMEXAudioSink audioSink;
        private int audioId;

        //----------------------------------------------------------------------
        // Constructors
        //----------------------------------------------------------------------
        /// <summary>
        /// Initializes the values of the attributes.
        /// </summary>
        /// <param name="name">     param name</param>
        /// <param name="session">  Created session</param>
        /// <param name="tts_dict"> A Dictionary containing parameters</param>
        /// <param name="audioSink"> The audio sink</param>
        public PDXTTSParam(string name, TALDEMEXSession session, PDXDictionary tts_dict, TALDEMEXAudioSink audioSink) :
            base(name, PDXParam.TTS_PARAMETER)
        {
            // The dictionary is kept by reference, not copied.
            this.tts_dict = tts_dict;
            this.audioSink = audioSink;
            // Each parameter takes a fresh id from the session; PDXTransactionImpl later registers
            // AudioSink under this id when the parameter is sent.
            this.audioId = session.NewAudioId;
            // audio_id is written into the caller's own dictionary, so the caller sees the added
            // entry.
            tts_dict.addInteger("audio_id", this.audioId);
        }

        //----------------------------------------------------------------------
        // Utility-methods
        //----------------------------------------------------------------------
        /// <summary>
        /// Returns the content.
        /// </summary>
        /// <returns> content</returns>
        protected internal virtual byte[] Content
        {
            get
            {
                // Read at encode time, so the content includes the audio_id added in the
                // constructor and any later changes to the dictionary.
                return tts_dict.getContent();
            }
        }
        /// <summary>
        /// Return the audio sink.
        /// </summary>
        /// <returns>audio sink</returns>
        protected internal virtual TALDEMEXAudioSink AudioSink
        {
            get { return audioSink; }
        }
        /// <summary>
        /// Returns the audio id.
        /// </summary>
        /// <returns> audio id</returns>
        protected internal virtual int AudioId
        {
            get
            {
                return audioId;
            }
        }
    }
}
