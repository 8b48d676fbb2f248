/*
 * Static factory with a private constructor; createRecorder returns a RecorderImpl built from the
 * given listener, sink, manager and parameters, so callers only ever hold the Recorder interface.
 */
using System.Collections.Generic;

using com.normenex.taldemex.client.sdk.oem;

using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.resource.common;

using com.normenex.taldemex.client.sdk.common.oem.api;

namespace com.normenex.taldemex.client.sdk.components.audiorecord {
	public class TALDEMEXAudioManager {

		private TALDEMEXAudioManager() {
		}

        public static Recorder createRecorder(TALDEMEXAudioRecordListener eventListener, TALDEMEXAudioSink audioSink, Manager manager, List<Parameter> parameters) {
			return new impl.audiorecord.RecorderImpl( eventListener, audioSink, manager, parameters);
		}
	}
}
