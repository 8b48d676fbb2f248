/*
 * Retry reply exposing a name, a numeric cause and a prompt string.
 */
namespace com.normenex.taldemex.client.sdk.components.resource.nmas
{
    public interface QueryRetry
    {
        string Name { get; }
        int Cause { get; }
        string Prompt { get; }
    }
}
