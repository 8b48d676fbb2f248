using System;
namespace com.normenex.taldemex.client.sdk.components.resource.common
{
    /// <summary> Thrown to indicate that an operation was requested on a Resource that has been unloaded.</summary>
    public class ResourceException : Exception
	{
		/// <summary>
		/// The message is passed to the base Exception unchanged.
		/// </summary>
		public ResourceException(string message) : base(message)
		{
		}
	}
}
