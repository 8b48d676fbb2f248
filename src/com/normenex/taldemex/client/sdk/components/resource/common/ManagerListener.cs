/*
 * Callback contract with three notifications, where only the connected notification carries data,
 * a session id as a string.
 */
namespace com.normenex.taldemex.client.sdk.components.resource.common
{
    public interface ManagerListener
    {
        void connected(string sessionId);
        void disconnected();
        void connectionFailed();
    }
}
