/*
 * Callback through which a recorder reports each RecorderEvent, with optional event data.
 */
namespace com.normenex.taldemex.client.sdk.components.audiorecord
{
	public interface TALDEMEXAudioRecordListener
	{
		void recorderUpdate (Recorder recorder, RecorderEvent recEvent, object eventData);
	}
}
