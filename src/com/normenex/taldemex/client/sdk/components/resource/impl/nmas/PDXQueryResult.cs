/*
 * Wraps raw bytes as a query-result message and exposes the result type string it carries.
 */
using com.normenex.taldemex.client.sdk.components.resource.nmas;

namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
    public class PDXQueryResult : PDXMessage, QueryResult
    {
        public PDXQueryResult(byte[] input)
            : base(PDXMessage.QueryResult, input)
        {
        }

        public virtual string ResultType
        {
            get
            {
                // An absent "result_type" key and a null value both end up as an empty string, so
                // callers never get null.
                string resultType = containsKey("result_type") ? getUTF8String("result_type") : null;
                return resultType ?? "";
            }
        }
    }
}
