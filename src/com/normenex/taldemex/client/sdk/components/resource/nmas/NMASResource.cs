/*
 * Factory for commands and their building blocks. createCommand starts a command that reports to
 * the given listener. The parameter factories wrap audio, choices, raw data, text, dictionaries,
 * sequence start, chunk and end parts, and TTS requests with an audio sink. The last two methods
 * create the dictionaries and sequences those parameters carry.
 */
using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.resource.common;

namespace com.normenex.taldemex.client.sdk.components.resource.nmas
{
    using System;

    public interface NMASResource : Resource
    {
        Command createCommand(PDXCommandListener commandListener, String cmd, String appVersion, String appLanguage, String carrier, String phoneModel, String uniqueId, Dictionary optionalKeys, long commandTimeout);

        // param operations
        AudioParam createPDXAudioParam(String name);
        NMASParameter createPDXChoiceParam(String name, String choicename);
        NMASParameter createPDXDataParam(String name, byte[] data);
        NMASParameter createPDXTextParam(String name, String text);
        NMASParameter createPDXDictParam(String name, Dictionary dict);
        NMASParameter createPDXSeqStartParam(String name, Dictionary dict);
        NMASParameter createPDXSeqChunkParam(String name, Dictionary dict);
        NMASParameter createPDXSeqEndParam(String name, Dictionary dict);
        NMASParameter createPDXTTSParam(String name, Dictionary tts_dict, TALDEMEXAudioSink audioSink);

        // messge objects
        Dictionary createPDXDictionary();
        Sequence createPDXSequence();
    }
}
