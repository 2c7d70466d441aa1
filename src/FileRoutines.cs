#region Using directives
using System;
using System.IO;
using System.Runtime.InteropServices;
#endregion

/// <summary>
/// Copies files with progress reports, in the manner of the Win32 API CopyFileEx.
/// </summary>
public static class FileRoutines
{
    private const int BlockSize = 64 * 1024;

    /// <summary>
    /// Copies source to destination in blocks. The callback is called once before the first byte
    /// and again after each block, with id as a UTF-16 string in its data argument; the callback
    /// owns that string and frees it with Marshal.FreeHGlobal.
    /// </summary>
    /// <exception cref="IOException">FailIfDestinationExists is set and the destination exists.</exception>
    /// <exception cref="OperationCanceledException">The callback returned Cancel or Stop.</exception>
    public static void CopyFile(string id, FileInfo source, FileInfo destination, CopyFileOptions options, CopyFileCallback callback)
    {
        FileMode mode = ((options & CopyFileOptions.FailIfDestinationExists) != 0) ? FileMode.CreateNew : FileMode.Create;
        CopyFileCallbackAction action = CopyFileCallbackAction.Continue;

        using (FileStream input = source.OpenRead())
        using (FileStream output = new FileStream(destination.FullName, mode, FileAccess.Write))
        {
            long totalFileSize = input.Length;
            long totalBytesTransferred = 0;
            IntPtr data = Marshal.StringToHGlobalUni(id);
            byte[] buffer = new byte[BlockSize];
            int read = -1;

            // Quiet copies on without calling back again; Cancel and Stop end the copy at once.
            do
            {
                if (action == CopyFileCallbackAction.Continue)
                {
                    action = callback(source, destination, null, totalFileSize, totalBytesTransferred, data);
                }
                if ((action == CopyFileCallbackAction.Cancel) || (action == CopyFileCallbackAction.Stop))
                {
                    break;
                }
                read = input.Read(buffer, 0, buffer.Length);
                output.Write(buffer, 0, read);
                totalBytesTransferred += read;
            } while (read > 0);
        }

        if ((action == CopyFileCallbackAction.Cancel) || (action == CopyFileCallbackAction.Stop))
        {
            // Cancel deletes the destination; Stop keeps what was copied for a later restart.
            if (action == CopyFileCallbackAction.Cancel)
            {
                destination.Delete();
            }
            throw new OperationCanceledException("Copy of " + source.FullName + " ended by the callback.");
        }
    }
}
