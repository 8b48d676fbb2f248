/*
 * Error reply exposing a numeric code, a description and a parameter string.
 */
namespace com.normenex.taldemex.client.sdk.components.resource.nmas
{
    public interface QueryError
    {
        int Error { get; }
        string Description { get; }
        string Parameter { get; }
    }
}
