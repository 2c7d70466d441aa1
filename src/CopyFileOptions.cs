#region Using directives
using System;
#endregion

/// <summary>
/// Define the flags used by Win32 API CopyFileEx.
/// </summary>
[Flags()]
public enum CopyFileOptions : int
{
    /// <summary>
    /// There are no any special settings.
    /// </summary>
    None = 0,
    /// <summary>
    /// Windows Desktop applications only: If the destination file already exists,
    /// the copy operation fails.
    /// </summary>
    FailIfDestinationExists = 1,
    /// <summary>
    /// Windows Desktop applications only: Progress of the copy is tracked in the destination file in the event
    /// that the copy fails.
    /// </summary>
    Restartable = 2,
    /// <summary>
    /// Windows Desktop applications only: Copying an encrypted file succeeds even if the destination
    /// cannot be encrypted.
    /// </summary>
    AllowDecryptedDestination = 8,
    /// <summary>
    /// Windows Desktop applications only: All option.
    /// </summary>
    All = FailIfDestinationExists | Restartable | AllowDecryptedDestination
}
