namespace com.normenex.taldemex.client.sdk.components.resource.nmas
{
    /// <summary>
    /// A parameter of a PDX command, sent with Command.sendParam.
    /// </summary>
    public interface NMASParameter
    {
    }
}
