namespace com.normenex.taldemex.client.sdk.components.resource.dictation
{
    /// <summary>
    /// Codes are stored as short and run without gaps from 0 to 16. Casting a short outside that
    /// range gives an unnamed value without throwing, so check incoming numbers with
    /// Enum.IsDefined. SUCCESS is 0, which makes it the default, so an unset field or a
    /// default(COMPLETION_CAUSE) reads as success. Renumbering a member changes what every cast
    /// from a stored number produces.
    /// </summary>
    public enum COMPLETION_CAUSE : short
    {
        /// <summary>
        /// SUCCESS completion cause code.
        /// </summary>
        SUCCESS = 0,
        /// <summary>
        /// NO_MATCH completion cause code.
        /// </summary>
        NO_MATCH = 1,
        /// <summary>
        /// NO_INPUT_TIMEOUT completion cause code.
        /// </summary>
        NO_INPUT_TIMEOUT = 2,
        /// <summary>
        /// HOTWORD_MAXTIME completion cause code.
        /// </summary>
        HOTWORD_MAXTIME = 3,
        /// <summary>
        /// GRAMMAR_LOAD_FAILURE completion cause code.
        /// </summary>
        GRAMMAR_LOAD_FAILURE = 4,
        /// <summary>
        /// GRAMMAR_COMPILATION_FAILURE completion cause code.
        /// </summary>
        GRAMMAR_COMPILATION_FAILURE = 5,
        /// <summary>
        /// ERROR completion cause code.
        /// </summary>
        ERROR = 6,
        /// <summary>
        /// SPEECH_TOO_EARLY completion cause code.
        /// </summary>
        SPEECH_TOO_EARLY = 7,
        /// <summary>
        /// TOO_MUCH_SPEECH_TIMEOUT completion cause code.
        /// </summary>
        TOO_MUCH_SPEECH_TIMEOUT = 8,
        /// <summary>
        /// URI_FAILURE completion cause code.
        /// </summary>
        URI_FAILURE = 9,
        /// <summary>
        /// LANGAGE_UNSUPPORTED completion cause code.
        /// </summary>
        LANGAGE_UNSUPPORTED = 10,
        /// <summary>
        /// CANCELLED completion cause code.
        /// </summary>
        CANCELLED = 11,
        /// <summary>
        /// SEMANTICS_FAILURE completion cause code.
        /// </summary>
        SEMANTICS_FAILURE = 12,
        /// <summary>
        /// PARTIAL_MATCH completion cause code.
        /// </summary>
        PARTIAL_MATCH = 13,
        /// <summary>
        /// PARTIAL_MATCH_MAXTIME completion cause code.
        /// </summary>
        PARTIAL_MATCH_MAXTIME = 14,
        /// <summary>
        /// RECOGNITION_TIMEOUT completion cause code.
        /// </summary>
        RECOGNITION_TIMEOUT = 15,
        /// <summary>
        /// NO_GRAMMAR_DEFINED completion cause code.
        /// </summary>
        NO_GRAMMAR_DEFINED = 16
    }
}
