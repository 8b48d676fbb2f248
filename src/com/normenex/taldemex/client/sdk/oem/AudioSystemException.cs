/*
 * Declares an exception type whose only constructor forwards a message to Exception.
 */
using System;

namespace com.normenex.taldemex.client.sdk.oem
{
    public class AudioSystemException : Exception
    {
        public AudioSystemException(String message) : base(message)
        {
        }
    }
}
