/*
 * Defines a single-method contract for receiving audio as byte buffers, with a flag marking the
 * last buffer.
 */
namespace com.normenex.taldemex.client.sdk.components.general
{
    public interface TALDEMEXAudioSink
    {
        void addAudioBuf(byte[] buffer, bool isLastBuf);
    }
}
