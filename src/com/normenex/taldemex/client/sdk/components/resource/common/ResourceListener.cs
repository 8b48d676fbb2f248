using System.Collections.Generic;
using com.normenex.taldemex.client.sdk.components.general;

namespace com.normenex.taldemex.client.sdk.components.resource.common
{
    /// <summary>
    /// statusCode and completionCause arrive as plain shorts. The failed variants carry no
    /// parameter list, so a listener learns why a request failed only from the two codes.
    /// </summary>
    public interface ResourceListener
    {
        void setParameterCompleted(short statusCode, List<Parameter> parameters, long requestId);
        void setParameterFailed(short statusCode, short completionCause, long requestId);
        void getParameterCompleted(short statusCode, List<Parameter> parameters, long requestId);
        void getParameterFailed(short statusCode, short completionCause, long requestId);
        /// <summary>
        /// resourceUnloaded has no requestId, so it is not tied to any one request.
        /// </summary>
        void resourceUnloaded(short eventCode);
    }

    /// <summary>
    /// The underlying type is short, so a received statusCode casts directly to STATUS_CODE. The
    /// cast never fails on a value missing from this list, so check Enum.IsDefined before relying
    /// on a member name. Codes fall in the 2xx, 4xx and 5xx ranges, but PARTIAL_SUCCESS (201) still
    /// means the request failed, so success cannot be judged by range alone.
    /// </summary>
    public enum STATUS_CODE : short
    {
		/**
		 * The command request string was received and interpreted,
		 * and the request was successfully executed. 
		 */
		SUCCESS = 200,

		/**
		 * For a request containing a variable number of parameters,
		 * some parameters were processed successfully, 
		 * but the request failed. 
		 */
		PARTIAL_SUCCESS = 201, 

		/**
		 * The method in the command request was formatted correctly,
		 * but some portion of the method specified
		 * (for example, a specific operation flag within a method),
		 * is not supported by the server.  
		 */
		METHOD_NOT_ALLOWED = 401, 

		/**
		 * The method specified in the command request is not valid in
		 * the current non-idle state of the command-requesting session
		 * or in the resource state overall.  
		 */
		METHOD_NOT_VALID_IN_THIS_STATE = 402,

		/**
		 * For a request containing one or more parameters,
		 * one or more of the parameters are not supported 
		 * by the specified method for the speech resource.  
		 */
		UNSUPPORTED_PARAMETER = 403, 

		/**
		 * For a request containing one or more parameters,
		 * one or more of the parameters provide a value that is
		 * not suitable, valid or meaningful to the resource. 
		 */
		ILLEGAL_VALUE_FOR_PARAMETER = 404,

		/**
		 * All of the indicated parameter have values of NOT_FOUND.
		 * Other parameters included in the request may have values successfully obtained.
		 */
		NOT_FOUND = 405, 

		/**
		 * A required parameter for the method was missing.  
		 */
		MANDATORY_PARAMETER_MISSING = 406, 

		/**
		 * The server's actions in response to a method
		 * resulted in a failure become of some server-side
		 * failure mode. Details on the failure should
		 * be logged in a manner specific to the
		 * particular ASR or SS implementation. 
		 */
		METHOD_OR_OPERATION_FAILED = 407,

		/**
		 * The command request message contained a SEC-Header-Tag we don't understand.
		 * Specific special case when this occurs. We parse server responses assuming
		 * that they come in the exact order we expect (e.g. ResultStart contains
		 * recognizer header tags, ResultMiddle contains a body, ResultComplete contains
		 * 1:N body tags. This error can occur if you use a new server with an old software version
		 * against a new server version at the moment there's a change server side (server has 
		 * sent the unexpected SEC header). If this is detected, find the headers unparsed and break  
		 * ( don't match the body to a header ).
		 */
		UNRECOGNIZED_MESSAGE_ENTITY = 408,

		/**
		 * A parameter was set to a value that is unsupported. Overlaps with 404.
		 */
		UNSUPPORTED_PARAMETER_VALUE = 409,

		/**
		 * The server has received an unusual request from a client.
		 */
        OUT_OF_ORDER_NUMBER_ID = 410, 


        /**
		 * The server encountered a system problem that prevented
		 * the successful completion of the requested operation.
		 */
		SERVER_INTERNAL_ERROR = 501, 

		/**
		 * The protocol version specified in the command
		 * request is not supported by the server.  
		 */
		PROTOCOL_VERSION_NOT_SUPPORTED = 502, 

		/**
		 * The command request requires waiting on activity
		 * from the specific resource and the response from the
		 * resource does not occur within the required timeout period.
		 */
		PROXY_TIMEOUT = 503, 

		/**
		 * The command request specified a buffer size or length
		 * that is too large for the server to handle.  
		 */
		MESSAGE_TOO_LARGE = 504 
	}
}
