/*
 * Result reply readable as a dictionary, plus its result type string.
 */
namespace com.normenex.taldemex.client.sdk.components.resource.nmas
{
    public interface QueryResult : Dictionary
    {
        string ResultType { get; }
    }
}
