/*
 * Turns per-frame voice-activity values into endpointing events for an audio session. init resets
 * state and loads the VAD window lengths and thresholds from name/value parameters.
 * endpointer_detection is then called once per frame: it writes the value into a circular history
 * and, when stop-on-end-of-speech is on, runs a state machine that compares sums over recent
 * frames against thresholds. The machine moves through silence, speech, inter-speech and end.
 * Before init runs, vadHistoryLength is 0, so every detection call returns DETECT_NOTHING.
 * vad_process is a separate energy detector that makes a 0/1 decision from the average and median
 * of its last five gain readings, sorted with the Quicksort helper.
 */
using System;
using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.common.defines;
using System.Collections.Generic;

namespace com.normenex.taldemex.client.sdk.oem
{
    /// <summary>
    /// Provides OEM VAD processing with OEM VAD parameters.
    /// </summary>
    public class EndPointingOEM
    {
        /// <summary>
        /// init matches these names case-insensitively. This one is the same text as
        /// TALDEMEXDefines.TALDEMEX_DEFINES_ENDPOINTER.
        /// </summary>
        private static String VST_OEM_AUDIO_VAD_STOP_ON_END_OF_SPEECH = "ep.StopOnEndOfSpeech";
        private static String VST_OEM_AUDIO_VAD_HISTORY_LEN = "ep.VadHistoryLength";
        private static String VST_OEM_AUDIO_VAD_BEGIN_LEN = "ep.VadBeginLength";
        private static String VST_OEM_AUDIO_VAD_BEGIN_THRESHOLD = "ep.VadBeginThreshold";
        private static String VST_OEM_AUDIO_VAD_END_LEN = "ep.VadEndLength";
        private static String VST_OEM_AUDIO_VAD_END_THRESHOLD = "ep.VadEndThreshold";
        private static String VST_OEM_AUDIO_VAD_INTERSPEECH_LEN = "ep.VadInterSpeechLength";
        private static String VST_OEM_AUDIO_VAD_LONG_UTTERANCE = "ep.VadLongUtterance";
        private static String VST_AUDIO_PARAMETER_SPEEX_QUALITY = "Speex_Quality";

        /// <summary>
        /// All lengths count frames, meaning calls to endpointer_detection. The default end window
        /// of 50 equals the default history length, so the end-of-speech sum covers the whole
        /// history.
        /// </summary>
        private static Int16 VST_OEM_AUDIO_VAD_HISTORY_LEN_DEFAULT = 50;
        private static Int16 VST_OEM_AUDIO_VAD_BEGIN_LEN_DEFAULT = 15;
        private static Int16 VST_OEM_AUDIO_VAD_BEGIN_THRESHOLD_DEFAULT = 7;
        private static Int16 VST_OEM_AUDIO_VAD_END_LEN_DEFAULT = 50;
        private static Int16 VST_OEM_AUDIO_VAD_END_THRESHOLD_DEFAULT = 5;
        private static Int16 VST_OEM_AUDIO_VAD_INTERSPEECH_LEN_DEFAULT = 35;
        private static Int16 VST_OEM_AUDIO_VAD_LONG_UTTERANCE_DEFAULT = 0;
        private static Int16 VST_OEM_AUDIO_VAD_STOP_ON_END_OF_SPEECH_DEFAULT = 0;

        /// <summary>
        /// This array is sized from the default, but init replaces it with one of the configured
        /// vadHistoryLength.
        /// </summary>
        private Byte[] vadHistory = new byte[VST_OEM_AUDIO_VAD_HISTORY_LEN_DEFAULT];
        private VadParam vadparams;
        /// <summary>
        /// Index of the slot that holds the most recent frame's value.
        /// </summary>
        private Int64 vadHistoryPosition;
        /// <summary>
        /// Holds a VadStates value widened to Int64; the switch compares it against int-cast enum
        /// members.
        /// </summary>
        private Int64 vadState;
        /// <summary>
        /// Counts frames within the current state: grace frames after speech starts, or silent
        /// frames in inter-speech.
        /// </summary>
        private Int64 vadCounter;
        /// <summary>
        /// Set to 1 on each transition into VST_VAD_DETECT_SPEECH_END and cleared by init.
        /// </summary>
        private Int64 stopReported;


        public EndPointingOEM()
        {
            // init can only set this to true, never back to false, so once enabled it stays on
            // across later init calls on the same instance.
            this.UseEnergyLevel = false;
        }

        public Boolean UseEnergyLevel { get; set; }



        /// <summary>
        /// Initializes the EndPointing with the specified audio parameters.
        /// </summary>
        /// <param name="audioParams">AudioParameters - audio parameters to use for endpointing.</param>
        public void init(List<Parameter> audioParams)
        {
            vadState = 0;
            vadCounter = 0;
            stopReported = 0;
            vadHistoryPosition = 0;
            int i = 0;

            for (; i < vadHistory.Length; i++)
            {
                vadHistory[i] = 0;
            }

            // Defaults are restored before each parsing pass, so a parameter absent from the list
            // falls back to its default rather than keeping a value from an earlier init.
            vadparams.stopOnEndOfSpeech = VST_OEM_AUDIO_VAD_STOP_ON_END_OF_SPEECH_DEFAULT;
            vadparams.vadLongUtterance = VST_OEM_AUDIO_VAD_LONG_UTTERANCE_DEFAULT;
            vadparams.vadHistoryLength = VST_OEM_AUDIO_VAD_HISTORY_LEN_DEFAULT;
            vadparams.vadBeginLength = VST_OEM_AUDIO_VAD_BEGIN_LEN_DEFAULT;
            vadparams.vadBeginThreshold = VST_OEM_AUDIO_VAD_BEGIN_THRESHOLD_DEFAULT;
            vadparams.vadEndLength = VST_OEM_AUDIO_VAD_END_LEN_DEFAULT;
            vadparams.vadEndThreshold = VST_OEM_AUDIO_VAD_END_THRESHOLD_DEFAULT;
            vadparams.vadInterSpeechLength = VST_OEM_AUDIO_VAD_INTERSPEECH_LEN_DEFAULT;

            if (audioParams != null)
            {
                for (i = 0; i < audioParams.Count; i += 1)
                {


                    String name = audioParams[i].Name;
                    // Parameter values arrive as bytes and are decoded as UTF-8 text before
                    // comparison or parsing.
                    String val = new string(System.Text.Encoding.UTF8.GetChars(audioParams[i].Value));
                    
                    // The flags switch on only for the text TRUE, in any case. A later duplicate
                    // with another value does not switch an earlier TRUE back off.
                    if ((name.Equals(VST_OEM_AUDIO_VAD_STOP_ON_END_OF_SPEECH, StringComparison.OrdinalIgnoreCase)) && (val.Equals("TRUE",StringComparison.OrdinalIgnoreCase)))
                    {
                        this.vadparams.stopOnEndOfSpeech = 1;

                    }

                    else if ((name.Equals(VST_OEM_AUDIO_VAD_LONG_UTTERANCE, StringComparison.OrdinalIgnoreCase)) && val.Equals("TRUE",StringComparison.OrdinalIgnoreCase))
                    {
                        this.vadparams.vadLongUtterance = 1;

                    }


                    else if (name.Equals(VST_OEM_AUDIO_VAD_HISTORY_LEN, StringComparison.OrdinalIgnoreCase))
                    {
                        // Numeric entries are read with Int32.Parse, which throws on non-numeric
                        // or out-of-range text. init then stops there: earlier entries stay
                        // applied and the history array is not resized. For duplicate names, the
                        // last entry wins.
                        this.vadparams.vadHistoryLength = Int32.Parse(val);

                    }

                    else if (name.Equals(VST_OEM_AUDIO_VAD_BEGIN_LEN, StringComparison.OrdinalIgnoreCase))
                    {
                        this.vadparams.vadBeginLength = Int32.Parse(val);

                    }

                    else if (name.Equals(VST_OEM_AUDIO_VAD_BEGIN_THRESHOLD, StringComparison.OrdinalIgnoreCase))
                    {
                        this.vadparams.vadBeginThreshold = Int32.Parse(val);

                    }

                    else if (name.Equals(VST_OEM_AUDIO_VAD_END_LEN, StringComparison.OrdinalIgnoreCase))
                    {
                        this.vadparams.vadEndLength = Int32.Parse(val);

                    }

                    else if (name.Equals(VST_OEM_AUDIO_VAD_END_THRESHOLD, StringComparison.OrdinalIgnoreCase))
                    {
                        this.vadparams.vadEndThreshold = Int32.Parse(val);

                    }

                    else if (name.Equals(VST_OEM_AUDIO_VAD_INTERSPEECH_LEN, StringComparison.OrdinalIgnoreCase))
                    {
                        this.vadparams.vadInterSpeechLength = Int32.Parse(val);

                    }
                    else if (name.Equals(TALDEMEXDefines.TALDEMEX_DEFINES_USE_ENERGY_LEVEL, StringComparison.OrdinalIgnoreCase) && val.Equals("TRUE", StringComparison.OrdinalIgnoreCase))
                    {
                        this.UseEnergyLevel = true;

                    }
                }
            }
            // The history is reallocated, zero-filled, at the configured length. A length of 0
            // gives an empty array, and a negative length makes the allocation throw.
            vadHistory = new Byte[vadparams.vadHistoryLength];
        }





        /// <summary>
        /// Endpointing detection algorithm to be implemented by OEM. Called once per frame with VAD value for that frame.
        /// </summary>
        /// <param name="vadvalue">The VAD output value: 0, 1 or 2 (0=nothing detected, 1=start of speech, 2=end of speech)</param>
        /// <returns></returns>
        public epType endpointer_detection(int vadvalue)
        {
            epType retVal = epType.DETECT_NOTHING;

            // A position outside 0 to length-1 clears the history and reports nothing, without
            // recording this frame. With a length of 0 this branch runs on every call.
            if ((vadHistoryPosition < 0) || (vadHistoryPosition >= vadparams.vadHistoryLength))
            {
                vadHistoryPosition = 0;

                for (int i = 0; i < vadHistory.Length; i++)
                    vadHistory[i] = 0;

                return retVal;
            }

            // The position is advanced before the write, so after init the first frame lands in
            // slot 1 and slot 0 is filled only after wrapping. With length 50 the order is 1..49,
            // 0, 1, and so on.
            vadHistoryPosition++;
            vadHistoryPosition %= vadparams.vadHistoryLength;

            // The cast keeps only the low 8 bits of the value.
            vadHistory[vadHistoryPosition] = (Byte)vadvalue;//Using unsigned char.

            // With stop-on-end-of-speech off, the state machine is skipped entirely. Only a raw
            // value of 2 yields SPEECH_END, SPEECH_START is never returned, and vadState stays at
            // silence.
            if (vadparams.stopOnEndOfSpeech == 0)
            {
                if (vadvalue == 2)
                {
                    retVal = epType.SPEECH_END;
                }
            }
            else
            {
                switch (vadState)
                {
                    // Once the end state is reached, every later frame reports SPEECH_END until
                    // init runs again.
                    case (int)VadStates.VST_VAD_DETECT_SPEECH_END:
                        {
                            retVal = epType.SPEECH_END;
                            break;
                        }
                    case (int)VadStates.VST_VAD_SILENCE:
                        {

                            Int64 sum, count, pos;

                            // Sums the newest vadBeginLength values, starting with the current
                            // frame and walking backward, wrapping from slot 0 to the last slot.
                            // With the defaults (length 15, threshold 7), eight frames of 1 within
                            // the last 15 give a sum of 8, which exceeds 7.
                            sum = 0; count = 0; pos = vadHistoryPosition;

                            while (count < vadparams.vadBeginLength)
                            {
                                sum += vadHistory[pos];
                                count++;
                                pos = pos == 0 ? vadparams.vadHistoryLength - 1 : pos - 1;
                            }

                            // The start test comes before the end test, so a value of 2 that
                            // pushes the sum over the threshold yields SPEECH_START, not
                            // SPEECH_END.
                            if (sum > vadparams.vadBeginThreshold)
                            {
                                // Clearing the counter starts the grace period of the speech
                                // state.
                                vadCounter = 0;
                                vadState = (int)VadStates.VST_VAD_SPEECH_DETECTED;
                                retVal = epType.SPEECH_START;

                                break;
                            }

                            // In silence, a raw end value reports SPEECH_END on this same frame,
                            // whereas the other paths into the end state report it only from the
                            // next frame.
                            if (vadvalue == 2) // END OF SPEECH HIT
                            {
                                retVal = epType.SPEECH_END;
                                stopReported = 1;
                                vadState = (int)VadStates.VST_VAD_DETECT_SPEECH_END;

                                break;
                            }
                            break;
                        }

                    case (int)VadStates.VST_VAD_SPEECH_DETECTED:
                        {
                            Int64 sum, count, pos;

                            sum = 0; count = 0; pos = vadHistoryPosition;

                            // Same backward, wrapping walk as the start test, but over
                            // vadEndLength frames, which is the whole history with the defaults.
                            while (count < vadparams.vadEndLength)
                            {
                                sum += vadHistory[pos];
                                count++;
                                pos = pos == 0 ? (vadparams.vadHistoryLength - 1) : (pos - 1);
                            }

                            // For the first vadEndLength frames after speech starts, the state
                            // only counts. With 50, the counter climbs from 0 to 50 over 50 calls,
                            // and the 51st call is the first whose sum is tested.
                            if (vadCounter < vadparams.vadEndLength)
                            {
                                vadCounter++;
                                break;
                            }

                            // A sum below vadEndThreshold means near silence across the window.
                            // With the default of 5, a window holding four frames of 1 and the
                            // rest 0 (sum 4) still ends speech.
                            if (sum < vadparams.vadEndThreshold)
                            {
                                // stopOnEndOfSpeech is nonzero in this branch. Without
                                // long-utterance mode the machine goes straight to the end state,
                                // and this frame still returns DETECT_NOTHING.
                                if (vadparams.stopOnEndOfSpeech == 1 && vadparams.vadLongUtterance == 0)
                                {
                                    stopReported = 1;
                                    vadState = (int)VadStates.VST_VAD_DETECT_SPEECH_END;
                                    break;
                                }
                                else if (vadparams.stopOnEndOfSpeech == 1 && vadparams.vadLongUtterance == 1)
                                {
                                    // In long-utterance mode, silence first moves to inter-speech,
                                    // with the counter reset to count silent frames.
                                    vadCounter = 0;
                                    vadState = (int)VadStates.VST_VAD_INTERSPEECH;
                                    break;
                                }
                                else
                                {
                                    // VST_VAD_IDLE has no case of its own, so from here the
                                    // default branch returns DETECT_NOTHING on each frame until
                                    // init.
                                    vadState = (int)VadStates.VST_VAD_IDLE;
                                    break;
                                }
                            }

                            break;
                        }

                    case (int)VadStates.VST_VAD_INTERSPEECH:
                        {
                            Int64 sum, count, pos;

                            // Uses the same window and threshold as the silence state to detect
                            // that speech has resumed.
                            sum = 0; count = 0; pos = vadHistoryPosition;

                            while (count < vadparams.vadBeginLength)
                            {
                                sum += vadHistory[pos];
                                count++;
                                pos = pos == 0 ? (uint)vadparams.vadHistoryLength - 1 : pos - 1;
                            }

                            /* count every frame since after the end-point window is expired
                             * we need to start the counter to end speech due to long silence */
                            vadCounter++;

                            // When speech resumes, the machine returns to the speech state,
                            // reports SPEECH_START and restarts the grace period.
                            if (sum > vadparams.vadBeginThreshold)
                            {
                                vadCounter = 0;
                                vadState = (int)VadStates.VST_VAD_SPEECH_DETECTED;
                                retVal = epType.SPEECH_START;

                                break;
                            }

                            /* If at this point we haven't gone back to speech drop
                             * interspeech and go to end speech state since we have
                             * seen the required silence time.         */
                            if (vadCounter >= vadparams.vadInterSpeechLength)
                            {
                                // With the default of 35, the counter reaches 35 on the 35th
                                // silent frame in this state. The machine then moves to the end
                                // state, and SPEECH_END is reported from the next frame on.
                                stopReported = 1;
                                vadState = (int)VadStates.VST_VAD_DETECT_SPEECH_END;

                                break;
                            }
                            break;
                        }

                    // Covers VST_VAD_IDLE and any value not listed; the result stays
                    // DETECT_NOTHING.
                    default:
                        break;

                }
            }


            return retVal;
        }

        /*****************************************************************
        Simple VAD decision on relq, the gain value of the waveform.
        The last HISTLEN values of relq are kept; the function returns 1 if both
        the average and the median of that history are above THRESHOLD, and 0 otherwise.
        ********************/
        private static int THRESHOLD = 5000;
        /// <summary>
        /// The history starts as all zeros and init does not reset it, so readings carry over
        /// between sessions on the same instance.
        /// </summary>
        private static int HISTLEN = 5;
        int[] vad_history = new int[HISTLEN];
        int[] vad_sorted = new int[HISTLEN];
        /// <summary>
        /// Slot that the next reading overwrites; it starts at 0 and cycles through 0..4.
        /// </summary>
        int vad_histpos; //position in history

        public int vad_process(float relq)
        {
            // Scales by 1000 and truncates toward zero. A relq of 5.0 becomes 5000, which does not
            // exceed THRESHOLD, while 5.001 becomes 5001, which does.
            int rq = (int)(relq * 1000.0);
            int ret = 0;

            int med, avg;

            // The newest reading is stored before computing, so it takes part in this call's
            // decision.
            vad_history[vad_histpos] = rq;

            /* copy value to sorted history */
            for (int i = 0; i < HISTLEN; i++)
            {
                // Sorting a copy keeps the circular order of vad_history intact for the next call.
                vad_sorted[i] = vad_history[i];
            }

            avg = 0;
            for (int i = 0; i < HISTLEN; i++)
                avg += vad_history[i]; /* compute average */
            // Integer division truncates the average. For example, a total of 28000 gives 5600.
            avg /= HISTLEN;

            /* sort the values to calculate the median */
            Quicksort.Sort(vad_sorted, 0, HISTLEN - 1);

            /* find the median */
            med = vad_sorted[HISTLEN / 2];

            /* If avg & median are above the threshold we have speech. Can add more
             * code to fine tune the decision
             */
            if ((med > THRESHOLD) && (avg > THRESHOLD))
            {
                // Both tests must pass. For readings {7000,7000,7000,7000,0}, the average is 5600
                // and the median 7000, giving 1. For {6000,6000,6000,0,0}, the average is 3600,
                // giving 0. Since the history starts at zero, at least three high readings are
                // needed before the median can pass.
                ret = 1;
            }
            else ret = 0;

            /* Update vad history */
            vad_histpos++;
            // The slot advances only after the decision and wraps at HISTLEN.
            vad_histpos %= HISTLEN;

            return ret;
        } //  vad_process

    }

    /// <summary>
    /// Results of endpointer_detection, one per frame.
    /// </summary>
    public enum epType
    {
        DETECT_NOTHING = 0,
        SPEECH_END,
        SPEECH_START
    };


    /// <summary>
    /// States of the endpointing machine, stored in vadState as Int64.
    /// </summary>
    enum VadStates
    {
        VST_VAD_SILENCE = 0,
        VST_VAD_SPEECH_DETECTED = 1,
        VST_VAD_INTERSPEECH = 2,
        VST_VAD_DETECT_SPEECH_END = 3,
        VST_VAD_IDLE = 4
    };


    /// <summary>
    /// Because vadparams is a field rather than a property, init's assignments through these
    /// setters change the stored struct in place.
    /// </summary>
    struct VadParam
    {
        private int m_stopOnEndOfSpeech;
        private int m_vadLongUtterance;

        private int m_vadHistoryLength;

        private int m_vadBeginLength;
        private int m_vadBeginThreshold;

        private int m_vadEndLength;
        private int m_vadEndThreshold;

        private int m_vadInterSpeechLength;
        public int stopOnEndOfSpeech
        {
            get
            {
                return this.m_stopOnEndOfSpeech;
            }
            set
            {
                this.m_stopOnEndOfSpeech = value;
            }
        }

        public int vadLongUtterance
        {
            get
            {
                return this.m_vadLongUtterance;
            }
            set
            {
                this.m_vadLongUtterance = value;
            }
        }

        /// <summary>
        /// Serves both as the size of the history array and as the modulus for wrapping positions.
        /// </summary>
        public int vadHistoryLength
        {
            get
            {
                return this.m_vadHistoryLength;
            }
            set
            {
                this.m_vadHistoryLength = value;
            }
        }

        public int vadBeginLength
        {
            get
            {
                return this.m_vadBeginLength;
            }
            set
            {
                this.m_vadBeginLength = value;
            }
        }

        public int vadBeginThreshold
        {
            get
            {
                return this.m_vadBeginThreshold;
            }
            set
            {
                this.m_vadBeginThreshold = value;
            }
        }

        public int vadEndLength
        {
            get
            {
                return this.m_vadEndLength;
            }
            set
            {
                this.m_vadEndLength = value;
            }
        }

        public int vadEndThreshold
        {
            get
            {
                return this.m_vadEndThreshold;
            }
            set
            {
                this.m_vadEndThreshold = value;
            }
        }

        public int vadInterSpeechLength
        {
            get
            {
                return this.m_vadInterSpeechLength;
            }
            set
            {
                this.m_vadInterSpeechLength = value;
            }
        }
    }


    /// <summary>
    /// Quicksort - provides a quick sorting algorithm
    /// </summary>
    static class Quicksort
    {
        private static void swap(int[] Array, int Left, int Right)
        {
            int tmp = Array[Right];

            Array[Right] = Array[Left];
            Array[Left] = tmp;

        }

        /// <summary>
        /// Sorts ascending between the inclusive bounds Left and Right, using the first element as
        /// the pivot.
        /// </summary>
        public static void Sort(int[] Array, int Left, int Right)
        {
            int pivot = Left;
            int LeftSave = Left;
            int RightSave = Right;

            // Scans inward from both ends. Slots left of Left end up below the pivot value, and
            // slots right of Right end up at or above it.
            Left += 1;
            while (Right >= Left)
            {
                // Both ends are on the wrong side, so they are exchanged.
                if (Array[Left] >= Array[pivot] && Array[Right] < Array[pivot])
                {
                    swap(Array, Left, Right);
                }
                else if (Array[Left] >= Array[pivot])
                {
                    Right--;
                }
                else if (Array[Right] < Array[pivot])
                {
                    Left++;
                }
                else
                {
                    Right--;
                    Left++;
                }
            }
            // At exit, Right is the last slot below the pivot value, or the pivot itself. Swapping
            // there puts the pivot in its final place.
            swap(Array, pivot, Right);
            pivot = Right;

            // The left recursion range includes the pivot's slot, and the right side is sorted
            // only when at least two elements remain.
            if (pivot > LeftSave)
            {
                Sort(Array, LeftSave, pivot);
            }
            if (RightSave > pivot + 1)
            {
                Sort(Array, pivot + 1, RightSave);
            }

        }

    }


}
