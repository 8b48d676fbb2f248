namespace com.normenex.taldemex.client.sdk.components.resource.common.recognition
{
    using com.normenex.taldemex.client.sdk.components.general;

    /// <summary>
    /// Streams audio to the gateway for a recognize or dictate request; handed to a recorder as its sink.
    /// </summary>
    public interface AudioStreamer : TALDEMEXAudioSink
    {
    }
}
