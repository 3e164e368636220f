using System;
using System.IO;

namespace LANTAVEX.Tests
{
    // A new folder for each test of files, deleted after it.
    public abstract class TempFolder : IDisposable
    {
        protected readonly string Folder = Directory.CreateTempSubdirectory("lantavex-tests-").FullName;

        protected string ProjectPath => Path.Combine(Folder, "test.proj");

        public void Dispose() => Directory.Delete(Folder, true);
    }
}
