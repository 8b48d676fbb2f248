/*
 * Callback receiving each player event together with the player raising it.
 */
namespace com.normenex.taldemex.client.sdk.components.audioplayback {
    public interface TALDEMEXAudioPlaybackListener
    {
        void playerUpdate(Player player, PlayerEvent playerEvent);
    }
}
