using System;
using System.IO;
using Xunit;

// Every test points the per-user configuration folder, where Queue.xml lives, at a folder of
// its own, which is process-wide: so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxviNo.Tests
{
    /// <summary>
    /// A new folder for one test. Under Mono the per-user configuration folder follows
    /// XDG_DATA_HOME, so each WorkQueue the test makes starts from an empty queue.
    /// </summary>
    public class TestFolder : IDisposable
    {
        protected readonly string _folder;

        public TestFolder()
        {
            _folder = Path.Combine(Path.GetTempPath(), "IxviNo.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_folder, "config"));
        }

        public virtual void Dispose()
        {
            try
            {
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
