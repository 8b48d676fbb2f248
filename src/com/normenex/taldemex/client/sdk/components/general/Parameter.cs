/*
 * Holds a named parameter made of a name, a raw byte value and a TYPE tag, all set only by the
 * constructors and exposed through read-only virtual properties. The name-and-type constructor
 * stores an empty array rather than null, so Value can be measured without a null check in that
 * case. The three-argument constructor stores whatever array it is given, null included.
 */
using System;

namespace com.normenex.taldemex.client.sdk.components.general
{
    public class Parameter
    {
        private String m_name;
        private byte[] m_value;
        private TYPE m_type;

        /// <summary>
        /// Each member has an explicit int value from 0 to 55, so a number stored or sent elsewhere
        /// stays tied to the same member whatever the declaration order; Parameter only stores the
        /// tag and never interprets it.
        /// </summary>
        public enum TYPE : int
        {
            SDK = 0,
            TALDEMEX = 1,
            APP = 2,
            NSS = 3,
            SLOG = 4,
            NSSLOG = 5,
            GWLOG = 6,
            SVSP = 7,
            SIP = 8,
            SDP = 9,
            UNKNOW = 10,
            F = 11,
            I = 12,
            S = 13,
            P = 14,
            M = 15,
            N = 16,
            O = 17,
            STRING = 18,
            INTEGER = 19,
            BOOLEAN = 20,
            EVENT = 21,
            LONG_ARRAY = 22,
            SHORT_ARRAY = 23,
            BYTE_ARRAY = 24,
            STRING_ARRAY = 25,
            SERVER_FEATURE = 26,
            SERVER_CONFIG = 27,
            SERVER_USER = 28,
            PARAMETER_EMAIL = 29,
            AUDIO_MODE = 30,
            AUDIO_MAX_RECORDING_TIME = 31,
            AUDIO_MIN_RECORDING_TIME = 32,
            DETECTION_SILENCE_DURATION = 33,
            DETECTION_SENSITIVITY = 34,
            DETECTION_SPEECH_THRESHOLD = 35,
            DETECTION_START_DELAY = 36,
            DETECTION_NOISE_DURATION = 37,
            RESULT = 38,
            PARM_LANGUAGE = 39,
            PARM_APP_NAME = 40,
            PARM_APP_VERSION = 41,
            PARM_MODEL = 42,
            PARM_AA_AWARE = 43,
            PARM_SOURCE = 44,
            PARM_SPEAKER = 45,
            PARM_APP_SERVER_MODE = 46,
            PARM_CODEC = 47,
            TALDEMEX_AUDIO_SINK = 48,
            TALDEMEX_TTS_AUDIO = 49,
            PDX_AUDIO = 50,
            PDX_SEQUENCE = 51,
            PDX_BYTE_STRING = 52,
            PDX_INTEGER = 53,
            PDX_NULL = 54,
            PDX_UTF8_STRING = 55
        }

        public virtual String Name
        {
            get
            {
                return m_name;
            }

        }

        /// <summary>
        /// Returns the stored array itself, so any change a caller makes to its bytes is seen by
        /// every other reader of this Parameter.
        /// </summary>
        public virtual byte[] Value
        {
            get
            {
                return m_value;
            }

        }

        public virtual TYPE Type
        {
            get { return m_type; }
        }

        public Parameter(String name, byte[] value, TYPE type)
        {
            m_name = name;
            m_value = value;
            m_type = type;
        }

        public Parameter(String name, TYPE type)
        {
            m_name = name;
            m_value = new byte[0];
            m_type = type;
        }
    }

}
