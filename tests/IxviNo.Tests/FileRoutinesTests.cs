/*
 * Checks FileRoutines.CopyFile on random files in the test's folder: when the callback runs and
 * what it receives, that Cancel throws and deletes the copy, and that FailIfDestinationExists
 * leaves an existing file as it is.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace IxviNo.Tests
{
    public class FileRoutinesTests : TestFolder
    {
        private FileInfo MakeSource(int length)
        {
            byte[] bytes = new byte[length];
            // Seeding with the length makes the bytes the same on every run for a given size.
            new Random(length).NextBytes(bytes);
            string path = Path.Combine(_folder, "source.bin");
            File.WriteAllBytes(path, bytes);
            return new FileInfo(path);
        }

        [Fact]
        public void CallsBackBeforeTheFirstByteAndAfterEachBlockUntilQuiet()
        {
            FileInfo source = MakeSource(200000);
            FileInfo destination = new FileInfo(Path.Combine(_folder, "copy.bin"));
            List<long> transferred = new List<long>();
            List<string> ids = new List<string>();

            FileRoutines.CopyFile("the-id", source, destination, CopyFileOptions.None,
                (src, dst, state, total, done, data) =>
                {
                    Assert.Equal(200000, total);
                    transferred.Add(done);
                    // The data pointer is read as UTF-16 and should give back the id on every
                    // call.
                    ids.Add(Marshal.PtrToStringUni(data));
                    // The callback returns Continue at 0 and Quiet at 65536. After that, the
                    // remaining 65536, 65536 and 3392 bytes of the 200000 are copied with no
                    // further calls, so exactly two calls are recorded.
                    return (done == 0) ? CopyFileCallbackAction.Continue : CopyFileCallbackAction.Quiet;
                });

            Assert.Equal(new long[] { 0, 65536 }, transferred);
            Assert.Equal(new[] { "the-id", "the-id" }, ids);
            Assert.Equal(File.ReadAllBytes(source.FullName), File.ReadAllBytes(destination.FullName));
        }

        [Fact]
        public void CancelStopsTheCopyAndDeletesTheDestination()
        {
            FileInfo source = MakeSource(200000);
            FileInfo destination = new FileInfo(Path.Combine(_folder, "copy.bin"));

            // Cancel, returned after the first 65536-byte block, ends the copy with an exception.
            Assert.Throws<OperationCanceledException>(() =>
                FileRoutines.CopyFile("id", source, destination, CopyFileOptions.None,
                    (src, dst, state, total, done, data) => (done == 0) ? CopyFileCallbackAction.Continue : CopyFileCallbackAction.Cancel));

            // Cancel deletes the partly written destination.
            Assert.False(File.Exists(destination.FullName));
        }

        [Fact]
        public void FailIfDestinationExistsLeavesTheExistingFile()
        {
            FileInfo source = MakeSource(1000);
            string destination = Path.Combine(_folder, "copy.bin");
            File.WriteAllText(destination, "already here");

            // FileMode.CreateNew makes opening the destination throw before anything is read and
            // before the callback runs.
            Assert.Throws<IOException>(() =>
                FileRoutines.CopyFile("id", source, new FileInfo(destination), CopyFileOptions.FailIfDestinationExists,
                    (src, dst, state, total, done, data) => CopyFileCallbackAction.Continue));

            // The existing file is untouched because the failure happens at open.
            Assert.Equal("already here", File.ReadAllText(destination));
        }
    }
}
