/*
 * Per-command callbacks for result, error and retry replies, and for lifecycle events such as
 * timeouts or disconnection.
 */
namespace com.normenex.taldemex.client.sdk.components.resource.nmas
{
    public interface PDXCommandListener
    {
        void PDXQueryResultReturned(QueryResult result);
        void PDXQueryErrorReturned(QueryError error);
        void PDXQueryRetryReturned(QueryRetry retry);
        void PDXCommandEvent(PDXCommandEvent eventCode);
    }
}
