#region Using directives
#endregion

/// <summary>
/// Indicates how the copy operation should proceed.
/// This enumeration is used by the <see cref="CopyFileCallback"/> delegate declaration.
/// </summary>
public enum CopyFileCallbackAction
{
    /// <summary>
    /// Continue the operation.
    /// </summary>
    Continue,
    /// <summary>
    /// Cancel the operation and delete the destination file.
    /// </summary>
    Cancel,
    /// <summary>
    /// Stop the operation copy operation and maintain the destination file for a future restart.
    /// </summary>
    Stop,
    /// <summary>
    /// Continue to copy the entire file, but stop invoking the <see cref="CopyFileCallback"/>.
    /// </summary>
    Quiet
}
