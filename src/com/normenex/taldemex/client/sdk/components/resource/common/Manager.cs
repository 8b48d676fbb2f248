/*
 * Declares a single shutdown operation for a manager to expose to its callers.
 */
namespace com.normenex.taldemex.client.sdk.components.resource.common
{
    public interface Manager
    {
        void shutdown();
    }
}
