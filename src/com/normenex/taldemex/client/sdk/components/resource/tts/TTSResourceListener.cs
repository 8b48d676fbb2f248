/*
 * Callbacks that report the outcome of each generateAudio request, keyed by the request id it
 * returned.
 */
using com.normenex.taldemex.client.sdk.components.resource.common;

namespace com.normenex.taldemex.client.sdk.components.resource.tts
{
	public interface TTSResourceListener : ResourceListener
	{
		void generateAudioCompleted(short completionCause, long requestId);

		void generateAudioFailed(short statusCode, short completionCause, long requestId);
	}
}
