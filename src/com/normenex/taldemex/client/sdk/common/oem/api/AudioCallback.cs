using System;
using com.normenex.taldemex.client.sdk.common.oem.api;


namespace com.normenex.taldemex.client.sdk.common.oem.api
{
    /// <summary>
	/// Audio recording/playback callback interface.
	/// </summary>
	public interface AudioCallback
    {
	    /// <summary>
	    /// Callback interface for audio recording and playback.
        /// If the device is recording, the OutputBuffer should be set by the callee.
        /// If the device is playing, the InputBuffer should be set by the callee.
	    /// </summary>
        /// <param name="pcmData">isolate the namespace and set InputBuffer equals to pcmData. pcmData provided by SDK to read recording data, and is to be filled by OEM to send recording data</param>
        /// <param name="vocoderData">isolate the namespace and set VocoderBuffer equals to vocoderData. vocoderData provided by SDK to read recording data, and is to be filled by OEM to send recording data</param>
        /// <param name="pcmDataLen">isolate the namespace and set InputBuffersize euqals to pcmDataLen.  pcmDataLen provided by SDK to read recording data, and is to be set as the length of the buffer filled by OEM</param>
        /// <param name="vocoderDataLen">isolate the namespace and set VocoderBuffersize equals to vocoderDataLen. vocoderDataLen provided by SDK to read recording data, and is to be set as the length of the buffer filled by OEM</param>
        /// <param name="avgAndPeakGain">isolate the namespace and set AvgAndPeakGain equals to avgAndPeakGain. avgAndPeakGain provided by SDK to read recording data</param>
        /// <param name="context">isolate the namespace and set UserData equals to context. context, unchanged, is passed in by SDK as it was in <see cref="AudioSystem.startRecording"/>, to be used as needed by OEM</param>
	    void audioCallback(ref Byte[] pcmData, ref Byte[] vocoderData, ref int pcmDataLen, ref int vocoderDataLen, float avgAndPeakGain, Object context);

      
    }
}
