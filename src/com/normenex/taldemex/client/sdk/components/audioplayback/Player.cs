/*
 * Audio sink that can also be started, stopped and asked whether a Bluetooth headset is the
 * output.
 */
using com.normenex.taldemex.client.sdk.components.general;

namespace com.normenex.taldemex.client.sdk.components.audioplayback {
    public interface Player : TALDEMEXAudioSink
    {
        void start();
        void stop();
        bool isBluetoothHeadsetConnected();
    }
}
