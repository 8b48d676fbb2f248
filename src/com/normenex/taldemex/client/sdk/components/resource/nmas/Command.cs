/*
 * Client handle for a running command: it can send parameters or enrollment audio, end the
 * command, and report network health.
 */
using com.normenex.taldemex.client.sdk.components.general;

namespace com.normenex.taldemex.client.sdk.components.resource.nmas
{
    public interface Command
    {
        void sendParam(NMASParameter param);
        void sendEnrollmentAudio(byte[] audio);
        void end();

        bool NetworkHealthy { get; }
    }
}
