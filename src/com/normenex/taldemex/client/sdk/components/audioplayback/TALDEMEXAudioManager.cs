/*
 * Static factory for players: createPlayer wraps the listener, manager and parameters in a
 * PlayerImpl, and the private constructor prevents creating instances.
 */
using System.Collections.Generic;
using com.normenex.taldemex.client.sdk.common.defines;
using com.normenex.taldemex.client.sdk.common.util;
using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.impl.audioplayback;
using com.normenex.taldemex.client.sdk.components.resource.common;

namespace com.normenex.taldemex.client.sdk.components.audioplayback {
    public class TALDEMEXAudioManager {
        private TALDEMEXAudioManager() {
        }

        /// <summary>
        /// The manager passed must be a TALDEMEXManager, since PlayerImpl casts it.
        /// </summary>
        public static Player createPlayer(TALDEMEXAudioPlaybackListener eventListener, Manager manager, List<Parameter> parameters) {
            return new PlayerImpl(eventListener, manager, parameters);
        }
    }
}
