/*
 * Resource-level callbacks reporting whether a command was created, with its id, or failed to
 * start.
 */
using com.normenex.taldemex.client.sdk.components.resource.common;

namespace com.normenex.taldemex.client.sdk.components.resource.nmas
{
    public interface NMASResourceListener : ResourceListener
    {
        // For command creation
        void PDXCommandCreated(string sessionId);
        void PDXCreateCommandFailed();
    }
}
