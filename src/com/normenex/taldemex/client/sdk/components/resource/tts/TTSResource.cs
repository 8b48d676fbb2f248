/*
 * Text-to-speech contract: generateAudio queues utterances for synthesis into a sink and returns
 * the request id that later listener callbacks carry.
 */
using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.resource.common;
using com.normenex.taldemex.client.sdk.components.resource.impl.tts;
using System.Collections.Generic;

namespace com.normenex.taldemex.client.sdk.components.resource.tts
{
	public interface TTSResource : Resource
	{
		long generateAudio(List<Utterance> utterances, TALDEMEXAudioSink audioSink);
	}
}
