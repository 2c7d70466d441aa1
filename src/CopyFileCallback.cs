#region Using directives
using System;
using System.IO;
#endregion

/// <summary>
/// Defines the function signature of the progress callback used by the Win32 API CopyFileEx.
/// </summary>
/// <param name="source">The source file.</param>
/// <param name="destination">The destination file.</param>
/// <param name="state">An argument passed to the callback function.</param>
/// <param name="totalFileSize">The size of the file, in bytes.</param>
/// <param name="totalBytesTransferred">The total number of bytes that have been copied
/// from the source file to the destination file since the copying operation began.</param>
/// <param name="data">Pointer to a structure containing information about the stream being copied.</param>
/// <returns>A <see cref="CopyFileCallbackAction"/> value.</returns>
public delegate CopyFileCallbackAction CopyFileCallback(
    FileInfo source, 
    FileInfo destination,
    object state,
    long totalFileSize,
    long totalBytesTransferred,
    IntPtr data);
