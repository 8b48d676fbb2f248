namespace com.normenex.taldemex.client.sdk.components.resource.common
{
	///<summary> Completion Cause reported to the client when a request
	/// completes or fails.
	/// </summary>
	public enum COMPLETION_CAUSE : short
	{

        ///<summary>Server resources were unavailable.</summary>
	    RESOURCE_UNAVAILABLE = 14,
        
        ///<summary>Request cannot proceed because a request-specific parameter was incorrectly specified.</summary>
		INVALID_REQUEST = 600,

        ///<summary> Application error.</summary>
		THIRD_PARTY_APP_ERROR = 608,
		/// <summary>Fallback value when no defined
		/// CompletionCause is assigned
		/// </summary>
		UNDEFINED = - 1
	}
}
