using com.normenex.taldemex.client.sdk.components.general;

namespace com.normenex.taldemex.client.sdk.components.resource.nmas
{
    /// <summary>
    /// An audio parameter of a PDX command: sent with Command.sendParam, then fed with addAudioBuf.
    /// </summary>
    public interface AudioParam : NMASParameter, TALDEMEXAudioSink
    {
    }
}
