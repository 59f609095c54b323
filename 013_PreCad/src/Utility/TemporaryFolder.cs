using System;
using System.IO;

namespace PreCad.Utility
{
    /// <summary>
    /// Creates a new empty folder under the user's temporary folder and deletes it, with all it
    /// holds, on Dispose.
    /// </summary>
    class TemporaryFolder : IDisposable
    {
        public string FullPath { get; }

        public TemporaryFolder()
        {
            FullPath = Path.Combine(Path.GetTempPath(), "PreCad", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(FullPath);
        }

        public void Dispose()
        {
            try
            {
                if (Directory.Exists(FullPath))
                {
                    Directory.Delete(FullPath, true);
                }
            }
            catch (Exception e)
            {
                // A file still held open elsewhere leaves the folder behind; that is only logged.
                DebugLog.Log(this, "TemporaryFolder.Dispose: " + e.Message);
            }
        }
    }
}
