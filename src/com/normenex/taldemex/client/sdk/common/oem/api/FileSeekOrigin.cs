namespace com.normenex.taldemex.client.sdk.common.oem.api
{
    /// <summary>
    /// Specifies the position in a stream to use for seeking.
    /// </summary>
    public enum FileSeekOrigin
    {
        /// <summary>
        /// Beginning of the stream.
        /// </summary>
        SET = 0,

        /// <summary>
        /// Current position in the stream.
        /// </summary>
        CUR = 1,

        /// <summary>
        /// End of the stream.
        /// </summary>
        END = 2
    }
}
