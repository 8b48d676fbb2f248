/*
 * Runs the speak subcommand: text from the command line goes to a TTS resource, which generates
 * audio into a started player. The exit code follows the player's last event, and the output WAV
 * path is set on DynamicSoundEffectInstance before anything is created.
 */
using System;
using System.Collections.Generic;
using System.Text;
using com.normenex.taldemex.client.sdk.common.defines;
using com.normenex.taldemex.client.sdk.components.audioplayback;
using com.normenex.taldemex.client.sdk.components.resource.common;
using com.normenex.taldemex.client.sdk.components.resource.tts;
using Microsoft.Xna.Framework.Audio;

namespace Example
{
    /// <summary>
    /// speak: text to speech played through the player; what the speaker played lands in a WAV file.
    /// </summary>
    public static class AudioOutCommand
    {
        public static int Run(string[] args)
        {
            if (args.Length < 6)
            {
                Console.Error.WriteLine("usage: speak <host> <port> <appKey> \"<text>\" <out.wav> [codec]");
                return 2;
            }
            DynamicSoundEffectInstance.OutputFile = args[5];
            // The optional seventh argument names a codec, parsed with Enum.Parse; PCM16Bit8K
            // otherwise.
            TALDEMEXDefines.Codec codec = args.Length > 6 ? (TALDEMEXDefines.Codec)Enum.Parse(typeof(TALDEMEXDefines.Codec), args[6]) : TALDEMEXDefines.Codec.PCM16Bit8K;
            AppListener listener = new AppListener(true);
            Manager manager = SessionCommand.Connect(args, codec, listener);
            TTSResource resource = TTSResourceFactory.createTTSResource(manager, listener, null, "example");
            Player player = TALDEMEXAudioManager.createPlayer(listener, manager, null);
            Console.WriteLine("bluetooth headset connected: " + player.isBluetoothHeadsetConnected());
            player.start();
            resource.generateAudio(new List<Utterance> { new Utterance(Encoding.UTF8.GetBytes(args[4]), Utterance.TYPE.TXT) }, player);
            // On a failed or missing completion the player is stopped and given one time-out to
            // report its end, and the exit code is 1.
            if (null == SessionCommand.Expect(listener, "generateAudioCompleted", "generateAudioFailed", "resourceUnloaded"))
            {
                player.stop();
                listener.WaitFor(SessionCommand.TIMEOUT, "STOPPED", "PLAYBACK_ERROR");
                return 1;
            }
            // Exit code 0 only when the player reports STOPPED within three time-outs; the
            // played-into line is printed either way.
            AppListener.Event end = listener.WaitFor(SessionCommand.TIMEOUT * 3, "STOPPED", "PLAYBACK_ERROR");
            Console.WriteLine("played into " + args[5]);
            return end != null && end.Name == "STOPPED" ? 0 : 1;
        }
    }
}
