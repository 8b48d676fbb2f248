using System;

namespace com.normenex.taldemex.client.sdk.common.oem.api
{
    /// <summary>
	/// Specifies whether to read or write a file.
	/// </summary>
	public enum FileMode
	{
	    /// <summary>
	    /// Read only used in <code>fopen</code>.
	    /// </summary>
		READ=0,
	    /// <summary>
	    /// Write only used in <code>fopen</code>.
	    /// </summary>
		WRITE=1
	}

    /// <summary>
    /// File access provided by the OEM.
    /// </summary>
    public interface FileSystem
    {
        /// <summary>
        /// Opens the specified file.
        /// </summary>
        /// <param name="fileName">Name of the file to open</param>
        /// <param name="fileMode">Whether to read or write the file</param>
        /// <returns>The opened file stream</returns>
        Object fopen(String fileName, FileMode fileMode);

        /// <summary>
        /// Closes the specified file stream.
        /// </summary>
        /// <param name="fileStream">File stream obtained from fopen</param>
        void fclose(Object fileStream);

        /// <summary>
        /// Reads count items of the given size from the file stream into the buffer.
        /// </summary>
        /// <returns>The number of items read</returns>
        int fread(Object buffer, int size, int count, Object fileStream);

        /// <summary>
        /// Writes count items of the given size from the buffer to the file stream.
        /// </summary>
        /// <returns>The number of items written</returns>
        int fwrite(Object buffer, int size, int count, Object fileStream);

        /// <summary>
        /// Moves the position in the file stream.
        /// </summary>
        /// <param name="fileStream">File stream obtained from fopen</param>
        /// <param name="offset">Offset relative to origin</param>
        /// <param name="origin">Position to seek from</param>
        int fseek(Object fileStream, int offset, FileSeekOrigin origin);

        /// <summary>
        /// Gets the current position in the file stream.
        /// </summary>
        int ftell(Object fileStream);

        /// <summary>
        /// Gets the size of the specified file.
        /// </summary>
        int fsize(String fileName);

        /// <summary>
        /// Tells whether the specified file exists.
        /// </summary>
        int fexist(String fileName);

        /// <summary>
        /// Renames a file.
        /// </summary>
        int rename(String oldName, String newName);

        /// <summary>
        /// Removes the specified file.
        /// </summary>
        int remove(String fileName);
    }
}
