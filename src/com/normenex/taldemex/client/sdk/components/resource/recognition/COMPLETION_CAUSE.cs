/*
 * Completion causes for recognition requests. RecognitionResourceImpl treats only SUCCESS as a
 * completed recognition; it passes any other cause to recognitionFailed unchanged.
 */
namespace com.normenex.taldemex.client.sdk.components.resource.recognition
{
    public enum COMPLETION_CAUSE : short
    {  
	    /// <summary>
	    /// Compared against completionCause in onBcpRecognitionComplete to choose between
	    /// recognitionCompleted and recognitionFailed.
	    /// </summary>
	    SUCCESS                  = 0,
	
	    NO_MATCH                 = 1,
	
	    NO_INPUT_TIMEOUT         = 2,
	
	    HOTWORD_MAXTIME          = 3,
	
	    GRAMMAR_LOAD_FAILURE     = 4,
	
	    GRAMMAR_COMPILATION_FAILURE  =5,
	
	    ERROR                        = 6,
	
	    SPEECH_TOO_EARLY             = 7,
	
	    TOO_MUCH_SPEECH_TIMEOUT      = 8,
	
	    URI_FAILURE                  =9,
	
	    LANGAGE_UNSUPPORTED          =10,
	
	    CANCELLED                    =11,
	
	    SEMANTICS_FAILURE            =12,
	
	    PARTIAL_MATCH                = 13,
	
	    PARTIAL_MATCH_MAXTIME        = 14,

        RECOGNITION_TIMEOUT          = 15,

        NO_GRAMMAR_DEFINED           = 16


    };
}
